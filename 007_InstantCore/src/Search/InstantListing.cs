/*
 * InstantListing holds one listing's data and turns it into other shapes: a flat dynamic model, a
 * small JSON string of identifiers, and a share link. Options holds raw JSON text. ParseOptions
 * turns it into a dynamic object, and GetCommands reads that object to refill the Commands list.
 * BuildModel copies selected properties into an ExpandoObject, adding location members only when a
 * location with a value is present. GetShareLink passes the provider and this listing to
 * InstantSearchManager.EncryptShareString, then appends the result to a URL.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using InstantCore.Support;
using System.Linq;
using System.ComponentModel;
using InstantCore.Social;
using Newtonsoft.Json.Linq;
using InstantCore.Managers;
using System;
using InstantCore.Features;
using System.Dynamic;

namespace InstantCore.Search
{
    public class InstantListing
    {
        public const string TABLE_NAME = "LST_tblListing";

        public int ShowcaseOid { get; set; } = 0;
        public int Oid { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string EAN { get; set; }
        public string Description { get; set; }
        public double Price { get; set; }
        public int VatOid { get; set; }
        public DateTime Entry { get; set; }
        public InstantCategory Category { get; set; }
        public int OwnerId { get; set; }
        public InstantCity Location { get; set; }
        public List<InstantMedia> Attachments { get; set; } = new List<InstantMedia>();
        public List<InstantCategory> Tags { get; set; } = new List<InstantCategory>();
        public List<InstantFieldValue> CustomFields { get; set; }
        public int CompanyOid { get; set; } = 0;
        public eVisibility Visibility { get; set; }
        public List<InstantComment> Comments = new List<InstantComment>();
        public string Options { get; set; }
        public InstantProvider Provider { get; set; }
        public int Sort { get; set; }
        public ListingKind Kind { get; set; } = ListingKind.Listing;
        public bool ShowPrice { get; set; }
        public List<InstantCommand> Commands { get; set; } = new List<InstantCommand>();
        public string LanguageCode { get; set; }

        /// <summary>
        /// Returns true only when Options parses and exposes a non-null Commands member; each
        /// element's Command member is converted to an InstantCommand. Any exception gives false.
        /// Because Clear runs before the loop, a conversion that fails midway leaves Commands
        /// holding only the items added so far.
        /// </summary>
        public bool GetCommands()
        {
            if (string.IsNullOrEmpty(Options))
                return false;

            try
            {
                // A "{}" Options yields an ExpandoObject with no Commands member, so reading it
                // throws and the catch returns false. A parsed JObject without that property
                // yields null instead.
                dynamic model = this.ParseOptions();

                if (model.Commands != null)
                {
                    if (this.Commands == null)
                        this.Commands = new List<InstantCommand>();

                    this.Commands.Clear();

                    foreach (var item in model.Commands)
                        this.Commands.Add(item.Command.ToObject<InstantCommand>());

                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only a null or empty string, or exactly "{}", returns an empty ExpandoObject; text such
        /// as "{ }" goes through Json.NET. Untyped DeserializeObject gives a JObject for an object,
        /// a JArray for an array, or a JValue for a scalar.
        /// </summary>
        public object ParseOptions()
        {
            if (string.IsNullOrEmpty(this.Options))
                return new ExpandoObject();

            if (this.Options == "{}")
                return new ExpandoObject();

            return JsonConvert.DeserializeObject(this.Options);
        }

        /// <summary>
        /// Each attachment maps to one entry, but AddRange lets a single custom field add several
        /// entries. Category is exposed under the name ModelCategory.
        /// </summary>
        public object BuildModel()
        {
            List<object> attachments = new List<object>();

            // Attachments must not be null here, unlike CustomFields, which is checked; the
            // initializer starts it as an empty list.
            foreach (var attach in this.Attachments)
                attachments.Add(attach.BuildAttachmentModel());

            List<object> customFields = new List<object>();

            if (this.CustomFields != null)
            {
                foreach (var field in this.CustomFields)
                    customFields.AddRange(field.BuildModel());
            }

            dynamic myObject = new ExpandoObject();

            myObject.Oid = this.Oid;
            myObject.Name = this.Name;
            myObject.Code = this.Code;
            myObject.EAN = this.EAN;
            myObject.Description = this.Description;
            myObject.Price = this.Price;
            myObject.VatOid = this.VatOid;
            myObject.Visibility = this.Visibility;
            myObject.ModelCategory = this.Category;
            myObject.Attachments = attachments;
            myObject.CustomFields = customFields;
            myObject.Options = this.Options;
            myObject.Kind = this.Kind;
            myObject.Tags = this.Tags;
            myObject.LanguageCode = this.LanguageCode;
            myObject.Sort = this.Sort;
            myObject.ShowPrice = this.ShowPrice;

            // Location members are added only when a location exists and HasValue is true;
            // otherwise they are absent from the model rather than set to null.
            if (this.Location != null)
            {
                if (this.Location.HasValue())
                {
                    myObject.CityOid = this.Location.Oid;
                    myObject.Address = this.Location.Address;
                    myObject.ZipCode = this.Location.ZIPCode;
                    myObject.City = this.Location.Name;
                    myObject.Province = this.Location.County;
                    myObject.ProvinceCode = this.Location.CountyCode;
                    myObject.Region = this.Location.Region;
                    myObject.RegionCode = this.Location.RegionCode;
                    myObject.Nation = this.Location.Nation;
                    myObject.Latitude = this.Location.Latitude;
                    myObject.Longitude = this.Location.Longitude;
                }
            }

            if (this.Tags?.Count() > 0) myObject.Tags = this.Tags;

            return myObject;
        }

        /// <summary>
        /// Values are concatenated into the text as they are, and the numeric ids are quoted. For
        /// example, Oid 42 and OwnerId 7 produce "LId":"42" and "OId":"7".
        /// </summary>
        public string GetJsonData(InstantProvider provider)
        {
            return "{ \"Url\":\"" + provider.Url + "\","+
                   "\"PId\":\"" + provider.Identifier + "\"," +
                   "\"LId\":\"" + this.Oid.ToString() + "\"," +
                   "\"OId\":\"" + this.OwnerId.ToString() + "\" }";
        }

        /// <summary>
        /// True only for a non-null, non-empty Attachments list.
        /// </summary>
        public bool HasAttachments()
        {
            if (this.Attachments == null)
                return false;

            if (!this.Attachments.Any())
                return false;

            return true;
        }

        private string SHARE_URL = "https://share.example/api/sharelisting.php";

        /// <summary>
        /// Name and the encrypted payload are each escaped with Uri.EscapeDataString, which throws
        /// ArgumentNullException on null, so Name must be set before this is called.
        /// </summary>
        public string GetShareLink()
        {
            string url = SHARE_URL + "?name=" + Uri.EscapeDataString(this.Name);

            string encrypt = InstantSearchManager.EncryptShareString(this.Provider, this);

            return url + "&data=" + Uri.EscapeDataString(encrypt);
        }

        /// <summary>
        /// Stored in Kind, which defaults to Listing; BuildModel passes the enum value through
        /// unchanged.
        /// </summary>
        public enum ListingKind
        {
            Listing,
            Product,
            Post
        }
    }
}
