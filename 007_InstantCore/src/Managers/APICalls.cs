/*
 * Builds the relative routes, query strings and request bodies for the provider's REST calls,
 * holding no state and sending nothing itself. Each method either returns a route or fills out
 * parameters. GET routes carry their values in the query, escaped through Escape, while POST calls
 * get a form dictionary or a JSON string to send with the URL. DradarixService passes these
 * results to its REST manager. ShowcaseItems and ShowcaseSearch hold the shared showcase path and
 * fields, so each public showcase wrapper only names its action.
 */
using InstantCore.Search.Models;
using InstantCore.Social;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        /// <summary>
        /// The service's calls are the routes of DradarixManager.APICalls.
        /// </summary>
        class APICalls : DradarixManager.APICalls { }
    }

    public partial class DradarixManager
    {
        /// <summary>
        /// Routes relative to the provider's Url (which ends with '/'); the session token travels
        /// as TOKEN, in the query of GET calls and in the body of POST calls.
        /// </summary>
        public partial class APICalls
        {
            /// <summary>
            /// Null becomes an empty value instead of a throw, and reserved characters are
            /// percent-encoded so a value can't split the query: "a b&amp;c" gives "a%20b%26c", and
            /// SerialAccess(null) gives "admin/Login/SerialLogin?csSerial=&amp;eResponse=1".
            /// </summary>
            static string Escape(string value) => Uri.EscapeDataString(value ?? "");

            // Sign-in and accounts
            public static string SerialAccess(string serial) => "admin/Login/SerialLogin?csSerial=" + Escape(serial) + "&eResponse=1";
            /// <summary>
            /// The token goes in the query of a GET, unlike the credential calls below, which put
            /// the password in form parameters rather than in the URL.
            /// </summary>
            public static string TokenAccess(string token) => "admin/Login/TokenLogin?TOKEN=" + Escape(token) + "&eResponse=1";
            /// <summary>
            /// Fills the URL and the form fields for the caller to POST. The URL is the Login route
            /// with "?eResponse=1" appended, and login and password go as csLogin and csPassword.
            /// </summary>
            public static void CredentialsAccess(string login, string password, out string url, out Dictionary<string, object> parameters)
            {
                url = Login + "?eResponse=1";
                parameters = new Dictionary<string, object> { { "csLogin", login }, { "csPassword", password } };
            }
            /// <summary>
            /// Uses the same form fields as CredentialsAccess but sends them to the LoginPswdCrypt
            /// route. The password is passed on here exactly as given.
            /// </summary>
            public static void CredentialsAccessPswdCrypt(string login, string password, out string url, out Dictionary<string, object> parameters)
            {
                url = "admin/Login/LoginPswdCrypt?eResponse=1";
                parameters = new Dictionary<string, object> { { "csLogin", login }, { "csPassword", password } };
            }
            /// <summary>
            /// The URL comes back through an out parameter although there is no other output, so
            /// callers declare a variable instead of using a return value.
            /// </summary>
            public static void LoginByDevice(string deviceId, out string url) => url = "admin/Login/DeviceLogin?csDeviceId=" + Escape(deviceId) + "&eResponse=1";
            /// <summary>
            /// The device id is wrapped in a JSON object for a JSON POST body rather than form
            /// fields: "d1" becomes {"DeviceId":"d1"}.
            /// </summary>
            public static void SaveDevice(string deviceId, out string url, out string json)
            {
                url = "admin/Account/SaveDevice";
                json = JsonConvert.SerializeObject(new { DeviceId = deviceId });
            }
            public static string SetVisitorDevice(string deviceIdentifier) => "admin/Account/SetVisitorDevice?csDeviceId=" + Escape(deviceIdentifier);
            /// <summary>
            /// The whole InstantUser is serialized with Json.NET's default settings, so every
            /// public property it exposes goes into the body.
            /// </summary>
            public static void SaveUser(InstantUser user, out string url, out string json)
            {
                url = "admin/Account/SaveUser";
                json = JsonConvert.SerializeObject(user);
            }
            /// <summary>
            /// The password sits in the JSON body next to the other fields. Null arguments are
            /// serialized as JSON null.
            /// </summary>
            public static void SaveLightUser(string nickname, string username, string deviceId, string password, out string url, out string json)
            {
                url = "admin/Account/SaveLightUser";
                json = JsonConvert.SerializeObject(new { Nickname = nickname, Username = username, DeviceId = deviceId, Password = password });
            }
            public static string PasswordRecovery(string login) => "admin/Account/PasswordRecovery?csLogin=" + Escape(login);
            /// <summary>
            /// The two passwords become the form fields csCurrentPassword and csNewPassword. Unlike
            /// the menu calls, no TOKEN field is added.
            /// </summary>
            public static void PasswordChange(string currentPassword, string newPassword, out string url, out Dictionary<string, object> parameters)
            {
                url = "admin/Account/PasswordChange";
                parameters = new Dictionary<string, object> { { "csCurrentPassword", currentPassword }, { "csNewPassword", newPassword } };
            }
            /// <summary>
            /// The int needs no escaping and is appended as is: companyId 12 gives
            /// "admin/Account/GetUsersByCompany?nCompanyOid=12".
            /// </summary>
            public static void GetUsersByCompany(int companyId, out string url) => url = "admin/Account/GetUsersByCompany?nCompanyOid=" + companyId;

            // Menus
            public static void GetDradarixs(string token, int take, int from, out string url, out Dictionary<string, object> parameters)
            {
                url = "admin/MPConfigWeb/Menu/GetMenus";
                // take and from are stored as numbers under nTake and nFrom, next to TOKEN in the
                // POST form.
                parameters = new Dictionary<string, object> { { "TOKEN", token }, { "nTake", take }, { "nFrom", from } };
            }
            public static void BuildDradarix(string token, string base64Menu, out string url, out Dictionary<string, object> parameters)
            {
                url = "admin/MPConfigWeb/Menu/Build";
                // The menu text is passed as given under csMenu, and nothing here encodes it.
                parameters = new Dictionary<string, object> { { "TOKEN", token }, { "csMenu", base64Menu } };
            }
            public static void SaveSection(string token, object sectionModel, out string url, out Dictionary<string, object> parameters)
            {
                url = "admin/MPConfigWeb/Menu/SaveSection";
                // The section object is serialized to a JSON string and sent as one form field, so
                // the server receives JSON nested inside a form body.
                parameters = new Dictionary<string, object> { { "TOKEN", token }, { "csSection", JsonConvert.SerializeObject(sectionModel) } };
            }
            public static void GetSectionByTag(string token, int dradarixId, string sectionTag, out string url, out Dictionary<string, object> parameters)
            {
                url = "admin/MPConfigWeb/Menu/GetSectionByTag";
                parameters = new Dictionary<string, object> { { "TOKEN", token }, { "nMenuOid", dradarixId }, { "csTag", sectionTag } };
            }
            public static void DeleteDradarix(string token, int[] dradarixOids, out string url, out Dictionary<string, object> parameters)
            {
                url = "admin/MPConfigWeb/Menu/Delete";
                // The id array becomes a single JSON text field: { 3, 4 } is sent as
                // csMenuOids="[3,4]".
                parameters = new Dictionary<string, object> { { "TOKEN", token }, { "csMenuOids", JsonConvert.SerializeObject(dradarixOids) } };
            }
            public static void AssignUserToDradaRix(int userOid, int dradarixOid, eRole role, string unlockCode, out string url, out string json)
            {
                url = "admin/MPConfigWeb/Menu/AssignUser";
                // Role is cast to its int value, so the JSON carries a number such as "Role":2
                // rather than the enum name.
                json = JsonConvert.SerializeObject(new { UserOid = userOid, MenuOid = dradarixOid, Role = (int)role, UnlockCode = unlockCode });
            }
            public static void AddDradarixToUserMaster(string token, string base64Menu, string base64Sections, int userId, string sectionTag, string sectionName, out string url, out Dictionary<string, dynamic> parameters)
            {
                url = "admin/MPConfigWeb/Menu/AddToUserMaster";
                // This sends the same csMenu field as BuildDradarix plus the sections, user id,
                // tag and name, all in one POST form.
                parameters = new Dictionary<string, dynamic> { { "TOKEN", token }, { "csMenu", base64Menu }, { "csSections", base64Sections }, { "nUserOid", userId }, { "csTag", sectionTag }, { "csName", sectionName } };
            }
            public static void GetUserMaster(string token, int userId, out string url, out Dictionary<string, dynamic> parameters)
            {
                url = "admin/MPConfigWeb/Menu/GetUserMaster";
                parameters = new Dictionary<string, dynamic> { { "TOKEN", token }, { "nUserOid", userId } };
            }
            /// <summary>
            /// Both values go in the query of a GET. The device id is escaped, and the menu id is a
            /// plain int.
            /// </summary>
            public static string CheckUserAccess(string deviceId, int dradarixId) =>
                "admin/MPConfigWeb/Menu/CheckUserAccess?nMenuOid=" + dradarixId + "&csDeviceId=" + Escape(deviceId) + "&eResponse=1";
            public static string GetDradarixQR(int dradarixId) => "admin/MPConfigWeb/Menu/QRCode?nMenuOid=" + dradarixId + "&eResponse=1";
            /// <summary>
            /// This is the only absolute route here: providerUrl is prefixed as given, so
            /// providerUrl "p/" and id "7" give "p/site/Menu?nMenuOid=7&amp;TOKEN=" followed by the
            /// escaped token.
            /// </summary>
            public static string GetDradarixWebPage(string providerUrl, string dradarixId, string token) =>
                providerUrl + "site/Menu?nMenuOid=" + Escape(dradarixId) + "&TOKEN=" + Escape(token);

            // Lookups and media
            public static string GetCities(string name, string nationCode) => "admin/MPConfigWeb/City/Search?csName=" + Escape(name) + "&csNationCode=" + Escape(nationCode);
            public static string GetCategory(int oid) => "admin/MPConfigWeb/Category/Get?nOid=" + oid;
            /// <summary>
            /// Even this fixed request goes out as a JSON body, {"Global":true}, which
            /// GetCategories POSTs.
            /// </summary>
            public static void GetGlobalCategories(out string url, out string json)
            {
                url = "admin/MPConfigWeb/Category/Categories";
                json = JsonConvert.SerializeObject(new { Global = true });
            }
            /// <summary>
            /// tableName is escaped, while relatedId, an int, is appended directly.
            /// </summary>
            public static string GetExtraFields(int relatedId, string tableName) => "admin/MPConfigWeb/ExtraField/Get?nRelatedId=" + relatedId + "&csTableName=" + Escape(tableName);
            public static void UploadMedia(string tableName, out string url, out Dictionary<string, string> headers, string token)
            {
                url = "admin/MPConfigWeb/Media/Upload";
                // Here the token and table name travel as headers, not as query or body fields.
                // The token is the method's last parameter, after the two out parameters.
                headers = new Dictionary<string, string> { { "TOKEN", token }, { "csTableName", tableName } };
            }

            // Market
            public static string GetListing(int listingOid) => "MPListingWeb/Listing/Get?nOid=" + listingOid;
            public static string DeleteListing(int listingOid) => "MPListingWeb/Listing/Delete?nOid=" + listingOid;
            public static string RemoveFavoriteListing(int listingOid) => "MPListingWeb/FavoriteListing/Remove?nListingOid=" + listingOid;
            public static string GetCompany(int oid) => "MPCompanyWeb/Company/Get?nOid=" + oid;
            public static string RemoveComment(int commentOid) => "admin/MPDradarixWeb/Comment/RemoveComment?nOid=" + commentOid;
            public static string GetShowcase(int oid) => "MPListingWeb/Showcase/Get?nOid=" + oid;
            /// <summary>
            /// The bool prints through bool.ToString, so it appears capitalised. The state filter
            /// is appended only when non-null: (5, false, null) gives
            /// "MPListingWeb/Showcase/GetByCompany?nCompanyOid=5&amp;bLight=False".
            /// </summary>
            public static string GetShowcasesByCompany(int companyId, bool light, eState? state) =>
                "MPListingWeb/Showcase/GetByCompany?nCompanyOid=" + companyId + "&bLight=" + light + (state == null ? "" : "&eState=" + (int)state);
            public static string DeleteShowcase(int showcaseId) => "MPListingWeb/Showcase/Delete?nOid=" + showcaseId;
            /// <summary>
            /// The associate wrappers always pass a flag, so bDeleteOldItems is always sent. The
            /// delete wrappers below pass null and leave it out.
            /// </summary>
            public static string AssociateProducts(int showcaseId, List<int> products, bool deleteOldItems, out Dictionary<string, object> data) =>
                ShowcaseItems("AssociateProducts", showcaseId, products, deleteOldItems, out data);
            public static string AssociateCategories(int showcaseId, List<int> categories, bool deleteOldItems, out Dictionary<string, object> data) =>
                ShowcaseItems("AssociateCategories", showcaseId, categories, deleteOldItems, out data);
            public static string DeleteShowcaseProducts(int showcaseId, List<int> products, out Dictionary<string, object> data) =>
                ShowcaseItems("DeleteProducts", showcaseId, products, null, out data);
            public static string DeleteShowcaseCategories(int showcaseId, List<int> categories, out Dictionary<string, object> data) =>
                ShowcaseItems("DeleteCategories", showcaseId, categories, null, out data);
            /// <summary>
            /// Returns the route and fills the form data with the showcase id and the oid list as
            /// one JSON text: showcase 9 with [1,2] gives nShowcaseOid=9 and csOids="[1,2]", while
            /// a null list gives "null".
            /// </summary>
            static string ShowcaseItems(string action, int showcaseId, List<int> oids, bool? deleteOldItems, out Dictionary<string, object> data)
            {
                data = new Dictionary<string, object> { { "nShowcaseOid", showcaseId }, { "csOids", JsonConvert.SerializeObject(oids) } };
                // The key is added only when a value exists, so delete requests never carry it.
                if (deleteOldItems != null) data.Add("bDeleteOldItems", deleteOldItems);
                return "MPListingWeb/Showcase/" + action;
            }
            public static string GetShowcaseProducts(string productName, int showcaseId, eState? state) => ShowcaseSearch("GetProducts", productName, showcaseId, state);
            public static string GetShowcaseCategories(string productName, int showcaseId, eState? state) => ShowcaseSearch("GetCategories", productName, showcaseId, state);
            /// <summary>
            /// Shared by the product and category searches. The name is escaped, with null becoming
            /// empty, and eState is appended as its int only when set.
            /// </summary>
            static string ShowcaseSearch(string action, string name, int showcaseId, eState? state) =>
                "MPListingWeb/Showcase/" + action + "?nShowcaseOid=" + showcaseId + "&csName=" + Escape(name) + (state == null ? "" : "&eState=" + (int)state);

            // Chat
            public static string SaveChatMessage(bool withMedia) => "MPChatWeb/Message/SaveMessage" + (withMedia ? "?bWithMedia=true" : "");
            public static string ChangeMessageState(int messageOid, InstantMessage.Status state) => "MPChatWeb/Message/ChangeMessageState?nOid=" + messageOid + "&eState=" + (int)state;
            /// <summary>
            /// Returns only through the out dictionary, and the caller supplies the route. The enum
            /// is stored as the enum value itself, not cast to int as in ChangeMessageState.
            /// </summary>
            public static void ChangeMessagesState(List<int> messageOids, InstantMessage.Status state, out Dictionary<string, object> parameters) =>
                parameters = new Dictionary<string, object> { { "MessageOids", messageOids }, { "State", state } };
            /// <summary>
            /// Returns the route and stores the id list object itself, not a JSON string, in the
            /// parameters.
            /// </summary>
            public static string GetMessagesStates(List<int> messageOids, out Dictionary<string, object> parameters)
            {
                parameters = new Dictionary<string, object> { { "MessageOids", messageOids } };
                return "MPChatWeb/Message/GetMessagesStates";
            }
        }
    }
}
