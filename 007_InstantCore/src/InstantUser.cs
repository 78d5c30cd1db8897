/*
 * Models a user stored in the SQLite "Users" table; only Oid, device identifier, nickname,
 * username, device and company Oids and the provider key are columns, while the rest are marked
 * Ignore and live only in memory. The user links one-to-one to an InstantProvider through
 * providerId, and SetProvider sets both together. The topic builders join prefixes, the provider
 * identifier and the Oid into messaging, status and chat topic names. They return empty text when
 * no provider is set. Equality prefers positive Oids and falls back to device identifiers.
 */
using InstantCore.Support;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstantCore
{
    [Table("Users")]
    public class InstantUser
    {
        public const string USER_PREFIX = "U_";
        public const string DEVICE_PREFIX = "D_";
        public const string STATUS_PREFIX = "ST_";
        /// <summary>
        /// One shared static instance, so every caller reads and changes the same object.
        /// </summary>
        public static InstantUser GUEST = new InstantUser()
        {
            Oid = 2,
            Username = "guest",
            Password = "guest",
        };

        [Ignore]
        public eVisitorType Type { get; set; } = eVisitorType.Guest;
        [Ignore]
        public bool Confirmed { get; set; } = true;

        public InstantUser()
        {
        }

        /// <summary>
        /// Copy constructor; Groups, Location and Provider are reference assignments, so the list
        /// and those objects stay shared with sender.
        /// </summary>
        public InstantUser(InstantUser sender)
        {
            Oid = sender.Oid;
            Name = sender.Name;
            Birthdate = sender.Birthdate;
            CompanyOid = sender.CompanyOid;
            Confirmed = sender.Confirmed;
            Denomination = sender.Denomination;
            DeviceId = sender.DeviceId;
            DeviceOid = sender.DeviceOid;
            Email = sender.Email;
            Gender = sender.Gender;
            Groups = sender.Groups;
            Location = sender.Location;
            Mobile = sender.Mobile;
            Password = sender.Password;
            Phone = sender.Phone;
            Provider = sender.Provider;
            // providerId is copied with Provider so that the foreign key matches the copied
            // object.
            providerId = sender.providerId;
            Role = sender.Role;
            Surname = sender.Surname;
            Nickname = sender.Nickname;
            Title = sender.Title;
            Token = sender.Token;
            Type = sender.Type;
            Username = sender.Username;
        }

        [Column("Oid")]
        [PrimaryKey]
        public Int32 Oid { get; set; }
        [Ignore]
        public String Token { get; set; }
        [Column("deviceIdentifier")]
        public String DeviceId { get; set; }
        [Ignore]
        public String Title { get; set; }
        [Ignore]
        public String Name { get; set; }
        [Ignore]
        public String Surname { get; set; }
        [Column("nickname")]
        public String Nickname { get; set; }
        [Column("username")]
        public String Username { get; set; }
        [Ignore]
        public String Password { get; set; }
        [Ignore]
        public String Denomination { get; set; }
        [Ignore]
        public String Email { get; set; }
        [Ignore]
        public String Phone { get; set; }
        [Ignore]
        public String Mobile { get; set; }
        [Ignore]
        public Gender? Gender { get; set; }
        [Ignore]
        public DateTime? Birthdate { get; set; }
        [Ignore]
        public InstantCity Location { get; set; }
        [Ignore]
        public eRole? Role { get; set; }
        [Column("deviceOid")]
        public Int32 DeviceOid { get; set; }
        [Column("companyOid")]
        public Int32 CompanyOid { get; set; }
        [Ignore]
        public List<Int32> Groups { get; set; }

        /// <summary>
        /// With these cascade flags, SQLiteNetExtensions fills Provider from providerId on reads
        /// and inserts it along with the user.
        /// </summary>
        [OneToOne(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public InstantProvider Provider { get; set; }

        [Column("provider")]
        [ForeignKey(typeof(InstantProvider))]
        public string providerId { get; set; }

        /// <summary>
        /// Empty when no provider is set; e.g. provider "p1" and Oid 7 give "U_p1_7".
        /// </summary>
        public string GetMessagingTopic()
        {
            if (Provider == null)
            {
                return "";
            }
            return USER_PREFIX + Provider.Identifier + "_" + Oid;
        }
        /// <summary>
        /// No null check here: a null DeviceId gives just "D_".
        /// </summary>
        public string GetDeviceTopic()
        {
            return DEVICE_PREFIX + DeviceId;
        }
        public string GetStatusTopic()
        {
            if (Provider == null)
            {
                return "";
            }
            // e.g. provider "p1" and Oid 7 give "U_ST_p1_7"; empty when no provider is set.
            return "U_" + STATUS_PREFIX + Provider.Identifier + "_" + Oid;
        }

        /// <summary>
        /// Sorts the pair by Oid, so both argument orders give the same topic: Oids 9 and 4 with
        /// provider "p" give "INSTANT_CHAT_U_p_4_U_p_9". It returns empty when either user has no
        /// provider.
        /// </summary>
        public static string GetUsersChatTopic(InstantUser firstUser, InstantUser secondUser)
        {
            List<InstantUser> users = new List<InstantUser>() { firstUser, secondUser };
            users = users.OrderBy(prop => prop.Oid).ToList();
            if (String.IsNullOrEmpty(users.First().GetMessagingTopic()) || String.IsNullOrEmpty(users.Last().GetMessagingTopic()))
            {
                return "";
            }
            else
            {
                return "INSTANT_CHAT_" + users.First().GetMessagingTopic() + "_" + users.Last().GetMessagingTopic();
            }
        }

        /// <summary>
        /// Oids decide only when both are positive, and device identifiers decide only when both
        /// are non-empty. Otherwise the result is false, so a user with neither does not even equal
        /// itself.
        /// </summary>
        public bool Equals(InstantUser user)
        {
            if (Oid > 0 && user.Oid > 0)
            {
                return Oid == user.Oid;
            }
            else if (!String.IsNullOrEmpty(DeviceId) && !String.IsNullOrEmpty(user.DeviceId))
            {
                return DeviceId == user.DeviceId;
            }
            return false;
        }

        /// <summary>
        /// True when any list entry matches under the rule above; an empty list gives false.
        /// </summary>
        public bool Equals(List<InstantUser> users)
        {
            foreach (InstantUser itrUser in users)
            {
                if (itrUser.Equals(this))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The constant hash puts every user in one bucket, so hashed collections such as Distinct
        /// or HashSet leave each decision to Equals.
        /// </summary>
        public class Comparer:IEqualityComparer<InstantUser>
        {
            public bool Equals(InstantUser x, InstantUser y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(InstantUser obj)
            {
                return 1;
            }
        }

        /// <summary>
        /// Only a positive Oid counts as existing.
        /// </summary>
        public bool Exists() {
            return Oid > 0;
        }

        /// <summary>
        /// Builds JSON by string concatenation. Only double quotes in the password are escaped, and
        /// a null Password throws.
        /// </summary>
        public string GetJsonCredentials()
        {
            return "{\"Username\":\"" + Username + "\", \"Password\":\"" + Password.Replace("\"", "\\\"") + "\"}";
        }

        /// <summary>
        /// Sets the navigation property and the foreign key together; a null provider throws after
        /// Provider has already been set to null.
        /// </summary>
        public void SetProvider(InstantProvider provider)
        {
            Provider = provider;
            providerId = provider.Identifier;

        }
    }

    /// <summary>
    /// Row in "Blocked_Users" that holds only the blocked user's Oid as primary key.
    /// </summary>
    [Table("Blocked_Users")]
    public class BlockedUser
    {
        [Column("Oid")]
        [PrimaryKey]
        public Int32 Oid { get; set; }

        public BlockedUser() { }
        public BlockedUser(InstantUser cUser) {
            Oid = cUser.Oid;
        }
    }
}
