// Stand-in for the Instant service's sign-in and account routes (admin/Login/..., admin/Account/...).
// Accounts live in the "Users" table; passwords are compared as given (or as the upper-case SHA-256
// hex of the stored one for the crypted sign-in). The sign-in by serial is a licence check: it is
// always refused (PERMISSION_DENIED), and no serial is ever accepted.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class InstantServer
    {
        const int KEY_EXIST = 11, PERMISSION_DENIED = 41;

        /// <summary>The user as the client reads it: no password or devices, with the session token when given.</summary>
        static JObject Visitor(JObject cUser, string csToken = null)
        {
            var cVisitor = (JObject)cUser.DeepClone();
            cVisitor.Remove("Password");
            cVisitor.Remove("Devices");
            if (csToken != null)
                cVisitor["Token"] = csToken;
            return cVisitor;
        }

        JObject UserNamed(string csUsername) => Rows("Users").FirstOrDefault(u => string.Equals((string)u["Username"], csUsername, StringComparison.OrdinalIgnoreCase));

        static string Sha256(string csText) => string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(csText ?? "")).Select(b => b.ToString("X2")));

        JObject Login(Request r, Func<JObject, string, bool> fMatches)
        {
            var cBody = r.Json as JObject;
            string csUser = r["csLogin"] ?? (string)cBody?["Username"], csPassword = r["csPassword"] ?? (string)cBody?["Password"];
            var cUser = UserNamed(csUser) ?? throw new Refusal(NO_ITEM_FIND, "Unknown user " + csUser);
            if (!fMatches(cUser, csPassword ?? ""))
                throw new Refusal(ACCESS_DENIED, "Wrong password");
            string csToken = SignIn(r, cUser);
            return new JObject { ["Token"] = csToken, ["Visitor"] = Visitor(cUser, csToken) };
        }

        /// <summary>Adds the device to the user's devices (once).</summary>
        static void AddDevice(JObject cUser, string csDeviceId)
        {
            var cDevices = cUser["Devices"] as JArray ?? (JArray)(cUser["Devices"] = new JArray());
            if (!string.IsNullOrEmpty(csDeviceId) && !cDevices.Any(d => (string)d == csDeviceId))
                cDevices.Add(csDeviceId);
            cUser["DeviceId"] = csDeviceId;
        }

        partial void MapAccount()
        {
            Map("Admin/Login/Login", r => Login(r, (u, p) => (string)u["Password"] == p));
            Map("admin/Login/LoginPswdCrypt", r => Login(r, (u, p) => string.Equals(Sha256((string)u["Password"]), p, StringComparison.OrdinalIgnoreCase)));
            Map("admin/Login/SerialLogin", r => Reply(PERMISSION_DENIED, "Message", "Licence server: access by serial refused"));
            Map("admin/Login/TokenLogin", r =>
            {
                var cUser = Need(r);
                r.Context.Response.AppendCookie(new System.Net.Cookie("TOKEN", r.Token, "/"));
                return new JObject { ["Visitor"] = Visitor(cUser, r.Token) };
            });
            Map("admin/Login/DeviceLogin", r =>
            {
                string csDevice = r["csDeviceId"];
                var cUser = Rows("Users").FirstOrDefault(u => (u["Devices"] as JArray)?.Any(d => (string)d == csDevice) == true)
                    ?? throw new Refusal(NO_ITEM_FIND, "No user with device " + csDevice);
                return new JObject { ["Visitor"] = Visitor(cUser, SignIn(r, cUser)) };
            });
            Map("admin/Login/Logout", r =>
            {
                SignOut(r);
                return new JObject();
            });
            Map("admin/Account/GetCurrentVisitor", r => new JObject { ["Visitor"] = Visitor(Need(r), r.Token) });
            Map("admin/Account/SaveDevice", r =>
            {
                AddDevice(Need(r), (string)r.Json?["DeviceId"]);
                return new JObject();
            });
            Map("admin/Account/SetVisitorDevice", r =>
            {
                AddDevice(Need(r), r["csDeviceId"]);
                return new JObject { ["Visitor"] = Visitor(r.User, r.Token) };
            });
            Map("admin/Account/SaveUser", r =>
            {
                var cPosted = (JObject)r.Json;
                var cKnown = UserNamed((string)cPosted["Username"]);
                int nOid = (int?)cPosted["Oid"] ?? 0;
                if (nOid > 0 && r.User != null && (int)r.User["Oid"] == nOid)
                {
                    // The signed-in user updates the account; the password and devices stay unless posted.
                    if (cKnown != null && cKnown != r.User)
                        return Reply(KEY_EXIST, "Message", "Username taken");
                    foreach (var cProperty in cPosted.Properties().Where(p => p.Value.Type != JTokenType.Null && p.Name != "Devices" && p.Name != "Token"))
                        r.User[cProperty.Name] = cProperty.Value;
                    return new JObject { ["User"] = Visitor(r.User) };
                }
                if (cKnown != null)
                    return Reply(KEY_EXIST, "Message", "Username taken");
                if (string.IsNullOrEmpty((string)cPosted["Username"]))
                    return Reply(INVALID_INPUT, "Message", "Username required");
                cPosted.Remove("Oid");
                cPosted.Remove("Token");
                cPosted["Type"] = 0;
                return new JObject { ["User"] = Visitor(Save("Users", cPosted)) };
            });
            Map("admin/Account/SaveLightUser", r =>
            {
                var cPosted = (JObject)r.Json;
                if (string.IsNullOrEmpty((string)cPosted["Username"]))
                    return Reply(INVALID_INPUT, "Message", "Username required");
                if (UserNamed((string)cPosted["Username"]) != null)
                    return Reply(KEY_EXIST, "Message", "Username taken");
                var cUser = Save("Users", new JObject { ["Username"] = cPosted["Username"], ["Nickname"] = cPosted["Nickname"], ["Password"] = cPosted["Password"], ["Type"] = 0 });
                AddDevice(cUser, (string)cPosted["DeviceId"]);
                return new JObject { ["User"] = Visitor(cUser) };
            });
            Map("admin/Account/PasswordRecovery", r =>
            {
                var cUser = UserNamed(r["csLogin"]) ?? throw new Refusal(NO_ITEM_FIND, "Unknown user");
                Save("PasswordRecoveries", new JObject { ["UserOid"] = cUser["Oid"], ["Entry"] = DateTime.UtcNow });
                return new JObject();
            });
            Map("admin/Account/PasswordChange", r =>
            {
                var cUser = Need(r);
                if ((string)cUser["Password"] != r["csCurrentPassword"])
                    return Reply(ACCESS_DENIED, "Message", "Wrong password");
                if (string.IsNullOrEmpty(r["csNewPassword"]))
                    return Reply(INVALID_INPUT, "Message", "New password required");
                cUser["Password"] = r["csNewPassword"];
                return new JObject();
            });
            Map("admin/Account/GetUsersByCompany", r =>
            {
                Need(r);
                int nCompany = r.Int("nCompanyOid");
                return new JObject { ["Users"] = new JArray(Rows("Users").Where(u => (int?)u["CompanyOid"] == nCompany).Select(u => Visitor(u))) };
            });
        }
    }
}
