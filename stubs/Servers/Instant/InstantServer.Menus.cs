// Stand-in for the Instant service's menu routes (admin/MPConfigWeb/Menu/..., admin/MPDradarixWeb/Dradarix/Save,
// the share server's menu search, media upload, lookups and event sign-up). Menus, sections and contents
// are kept in memory under the names the client reads back; only a menu's owner changes it. The purchase
// check (CheckUserAccess) is a billing stand-in: it always answers unpaid. The QR code is a PNG of the
// menu's page URL made with QRCoder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using QRCoder;

namespace Servers
{
    public partial class InstantServer
    {
        /// <summary>
        /// Menus, sections, contents and menu users live in shared in-memory tables reached through
        /// Rows, Get, Must, Save and Remove, and uploaded files live in m_cFiles; every route here
        /// reads and writes those same rows. A menu save goes from SaveMenu to SaveSectionRow for
        /// each posted section, then drops that menu's sections that were not posted again, and
        /// MenuView answers with a deep copy of the menu carrying its sections sorted by Sort.
        /// Routes that change a menu, section or content first pass OwnMenu or OwnSection, which
        /// throw a Refusal unless the signed-in user owns the menu. Most reads need only a
        /// signed-in user, and the page, search, access check and media download need none.
        /// Deleting a menu also drops its sections, their contents and its user links.
        /// </summary>
        static readonly string[] MENU_FIELDS = { "MenuName", "Description", "Typology", "TypeShared", "PaymentMode", "MenuPrice", "Expiration", "TranslationEnabled", "Options", "SplashScreen", "SplashScreenType" };

        /// <summary>The menu as the client reads it, with its sections.</summary>
        JObject MenuView(JObject cMenu)
        {
            var cView = (JObject)cMenu.DeepClone();
            cView["Sections"] = new JArray(Rows("Sections").Where(s => (int)s["MenuOid"] == (int)cMenu["Oid"]).OrderBy(s => (int?)s["Sort"] ?? 0).Select(s => s.DeepClone()));
            return cView;
        }

        JObject OwnMenu(Request r, int nMenuOid)
        {
            var cMenu = Must("Menus", nMenuOid);
            if ((int)cMenu["OwnerId"] != (int)Need(r)["Oid"])
                throw new Refusal(ACCESS_DENIED, "Not the menu's owner");
            return cMenu;
        }

        JObject OwnSection(Request r, int nSectionOid)
        {
            var cSection = Must("Sections", nSectionOid);
            OwnMenu(r, (int)cSection["MenuOid"]);
            return cSection;
        }

        /// <summary>Gives each new attachment an Oid.</summary>
        JToken Attachments(JToken cAttachments)
        {
            foreach (JObject cMedia in (cAttachments as JArray ?? new JArray()).OfType<JObject>().Where(m => ((int?)m["Oid"] ?? 0) <= 0))
                cMedia["Oid"] = ++m_nLastOid;
            return cAttachments ?? new JArray();
        }

        JObject SaveSectionRow(int nMenuOid, JObject cPosted)
        {
            int nOid = (int?)cPosted["SectionOid"] ?? 0;
            var cSection = nOid > 0 ? Get("Sections", nOid) : null;
            if (cSection != null && (int)cSection["MenuOid"] != nMenuOid)
                throw new Refusal(ACCESS_DENIED, "Section of another menu");
            cSection = cSection ?? new JObject { ["MenuOid"] = nMenuOid, ["Sort"] = Rows("Sections").Count(s => (int)s["MenuOid"] == nMenuOid), ["TypeVisibility"] = 0, ["ParentSectionOid"] = 0, ["Attachments"] = new JArray() };
            foreach (var cProperty in cPosted.Properties().Where(p => p.Name != "Dradarix" && p.Name != "SectionOid"))
                cSection[cProperty.Name] = cProperty.Name == "Attachments" ? Attachments(cProperty.Value) : cProperty.Value;
            Save("Sections", cSection);
            cSection["SectionOid"] = cSection["Oid"];
            return cSection;
        }

        /// <summary>Creates or updates (owner only, version + 1) a menu from a posted MenuModel; its posted sections replace the old ones.</summary>
        JObject SaveMenu(Request r, JObject cPosted)
        {
            var cUser = Need(r);
            int nOid = (int?)cPosted["MenuOid"] ?? 0;
            var cMenu = nOid > 0 ? OwnMenu(r, nOid) : new JObject { ["OwnerId"] = cUser["Oid"], ["MenuVersion"] = 0, ["StatsId"] = 0 };
            foreach (string csField in MENU_FIELDS.Where(f => cPosted[f] != null))
                cMenu[csField] = cPosted[csField];
            cMenu["SplashScreen"] = (string)cMenu["SplashScreen"] ?? "";
            cMenu["MenuVersion"] = (int)cMenu["MenuVersion"] + 1;
            Save("Menus", cMenu);
            cMenu["MenuOid"] = cMenu["Oid"];
            cMenu["StatsId"] = cMenu["Oid"];
            if (cPosted["Sections"] is JArray cSections)
            {
                var cKept = cSections.OfType<JObject>().Select(s => (int)SaveSectionRow((int)cMenu["Oid"], s)["Oid"]).ToList();
                Rows("Sections").RemoveAll(s => (int)s["MenuOid"] == (int)cMenu["Oid"] && !cKept.Contains((int)s["Oid"]));
            }
            return MenuView(cMenu);
        }

        /// <summary>A base64 field holding UTF-16 JSON, as the client posts menus and sections.</summary>
        static JToken Base64Json(Request r, string csName) =>
            string.IsNullOrEmpty(r[csName]) ? null : JToken.Parse(Encoding.Unicode.GetString(Convert.FromBase64String(r[csName])));

        IEnumerable<JObject> VisibleMenus(JObject cUser) =>
            Rows("Menus").Where(m => (int)m["OwnerId"] == (int)cUser["Oid"] || Rows("MenuUsers").Any(u => (int)u["MenuOid"] == (int)m["Oid"] && (int)u["UserOid"] == (int)cUser["Oid"]));

        /// <summary>The page of a menu, as OpenInBrowser and the QR code name it.</summary>
        public string MenuPageUrl(int nMenuOid) => BaseUrl + "site/Menu?nMenuOid=" + nMenuOid;

        partial void MapMenus()
        {
            Map("", r => new JObject { ["Service"] = "Instant stand-in" });
            Map("admin/MPDradarixWeb/Dradarix/Save", r => new JObject { ["item"] = SaveMenu(r, (JObject)r.Json) });
            Map("admin/MPConfigWeb/Menu/Build", r => new JObject { ["Dradarix"] = SaveMenu(r, (JObject)Base64Json(r, "csMenu")) });
            Map("admin/MPConfigWeb/Menu/SaveSection", r =>
            {
                var cPosted = (JObject)r.Parse("csSection");
                var cSection = SaveSectionRow((int)OwnMenu(r, (int)cPosted["Dradarix"]["Oid"])["Oid"], cPosted);
                return new JObject { ["item"] = cSection };
            });
            Map("admin/MPConfigWeb/Menu/SaveSmartContent", r =>
            {
                var cPosted = (JObject)r.Json;
                OwnSection(r, (int)cPosted["SectionOid"]);
                int nOid = (int?)cPosted["Oid"] ?? 0;
                if (nOid > 0 && (int?)Must("Contents", nOid)["SectionOid"] != (int)cPosted["SectionOid"])
                    throw new Refusal(ACCESS_DENIED, "Content of another section");
                cPosted["Attachments"] = Attachments(cPosted["Attachments"]);
                var cContent = Save("Contents", cPosted);
                return new JObject { ["moniker"] = new JArray(new JObject { ["Oid"] = cContent["Oid"] }).ToString() };
            });
            Map("admin/MPConfigWeb/Menu/GetMenus", r =>
            {
                var cMenus = VisibleMenus(Need(r)).ToList();
                int nTake = r.Int("nTake");
                return new JObject { ["Total"] = cMenus.Count, ["Items"] = new JArray(cMenus.Skip(r.Int("nFrom")).Take(nTake > 0 ? nTake : int.MaxValue).Select(MenuView)) };
            });
            Map("admin/MPConfigWeb/Menu/Menu", r =>
            {
                Need(r);
                var cMenu = Must("Menus", r.Int("csIdValue"));
                if (r["firstDownload"] == "True")
                    cMenu["DownloadCount"] = ((int?)cMenu["DownloadCount"] ?? 0) + 1;
                return new JObject { ["Menu"] = MenuView(cMenu) };
            });
            Map("admin/MPConfigWeb/Menu/MenuVersion", r =>
            {
                Need(r);
                return new JObject { ["Version"] = Must("Menus", r.Int("nMenuOid"))["MenuVersion"] };
            });
            Map("admin/MPConfigWeb/Menu/GetSectionContent", r =>
            {
                Need(r);
                int nSection = (int)Must("Sections", r.Int("nSectionOid"))["Oid"], nTake = r.Int("nTake");
                var cContents = Rows("Contents").Where(c => (int)c["SectionOid"] == nSection).OrderBy(c => (int?)c["Sort"] ?? 0).ToList();
                var cPage = cContents.Skip(r.Int("nFrom")).Take(nTake > 0 ? nTake : int.MaxValue);
                return new JObject { ["Total"] = cContents.Count, ["Contents"] = new JObject { ["items"] = new JArray(cPage.Select(c => c.DeepClone())) } };
            });
            Map("admin/MPConfigWeb/Menu/GetSectionByTag", r =>
            {
                Need(r);
                int nMenu = r.Int("nMenuOid");
                var cSection = Rows("Sections").FirstOrDefault(s => (int)s["MenuOid"] == nMenu && (string)s["Tag"] == r["csTag"]);
                return cSection == null ? Reply(NO_ITEM_FIND, "Message", "No section tagged " + r["csTag"]) : new JObject { ["Section"] = cSection };
            });
            Map("admin/MPConfigWeb/Menu/Delete", r =>
            {
                foreach (int nOid in JArray.Parse(r["csMenuOids"] ?? "[]").Select(o => (int)o))
                {
                    OwnMenu(r, nOid);
                    Remove("Menus", nOid);
                    var cSections = Rows("Sections").Where(s => (int)s["MenuOid"] == nOid).Select(s => (int)s["Oid"]).ToList();
                    Rows("Contents").RemoveAll(c => cSections.Contains((int)c["SectionOid"]));
                    Rows("Sections").RemoveAll(s => (int)s["MenuOid"] == nOid);
                    Rows("MenuUsers").RemoveAll(u => (int)u["MenuOid"] == nOid);
                }
                return new JObject();
            });
            Map("admin/MPConfigWeb/Menu/AssignUser", r =>
            {
                var cPosted = (JObject)r.Json;
                int nMenu = (int)OwnMenu(r, (int)cPosted["MenuOid"])["Oid"], nUser = (int)Must("Users", (int)cPosted["UserOid"])["Oid"];
                if (Rows("MenuUsers").Any(u => (int)u["MenuOid"] == nMenu && (int)u["UserOid"] == nUser))
                    return Reply(KEY_EXIST, "Message", "Already assigned");
                Save("MenuUsers", new JObject { ["MenuOid"] = nMenu, ["UserOid"] = nUser, ["Role"] = cPosted["Role"], ["UnlockCode"] = cPosted["UnlockCode"] });
                return new JObject();
            });
            Map("admin/MPConfigWeb/Menu/GetIeUsers", r =>
            {
                int nMenu = (int)OwnMenu(r, r.Int("nMenuId"))["Oid"];
                return new JObject { ["MenuUsers"] = new JArray(Rows("MenuUsers").Where(u => (int)u["MenuOid"] == nMenu).Select(u => new JObject { ["User"] = Visitor(Get("Users", (int)u["UserOid"])), ["Role"] = u["Role"] })) };
            });
            Map("admin/MPConfigWeb/Menu/AddToUserMaster", r =>
            {
                var cUser = Must("Users", r.Int("nUserOid"));
                var cPosted = (JObject)Base64Json(r, "csMenu");
                cPosted["Sections"] = Base64Json(r, "csSections") ?? cPosted["Sections"];
                var cMenu = SaveMenu(r, cPosted);
                if (!string.IsNullOrEmpty(r["csTag"]) && !Rows("Sections").Any(s => (int)s["MenuOid"] == (int)cMenu["Oid"] && (string)s["Tag"] == r["csTag"]))
                    SaveSectionRow((int)cMenu["Oid"], new JObject { ["Tag"] = r["csTag"], ["Label"] = r["csName"] });
                cUser["MasterMenuOid"] = cMenu["Oid"];
                return new JObject { ["Dradarix"] = MenuView(Get("Menus", (int)cMenu["Oid"])) };
            });
            Map("admin/MPConfigWeb/Menu/GetUserMaster", r =>
            {
                Need(r);
                int? nMaster = (int?)Must("Users", r.Int("nUserOid"))["MasterMenuOid"];
                var cMenu = nMaster == null ? null : Get("Menus", nMaster.Value);
                return new JObject { ["Dradarix"] = cMenu == null ? null : MenuView(cMenu) };
            });
            Map("admin/MPConfigWeb/Menu/CheckUserAccess", r =>
            {
                Must("Menus", r.Int("nMenuOid"));
                return new JObject { ["IsUnlocked"] = false };
            });
            Map("admin/MPConfigWeb/Menu/QRCode", r =>
            {
                Need(r);
                int nMenu = (int)Must("Menus", r.Int("nMenuOid"))["Oid"];
                using (var cGenerator = new QRCodeGenerator())
                using (var cData = cGenerator.CreateQrCode(MenuPageUrl(nMenu), QRCodeGenerator.ECCLevel.M))
                    return new JObject { ["QrCode"] = Convert.ToBase64String(new PngByteQRCode(cData).GetGraphic(8)) };
            });
            Map("site/Menu", r =>
            {
                var cMenu = Must("Menus", r.Int("nMenuOid"));
                Send(r.Context, Encoding.UTF8.GetBytes("<html><body><h1>" + System.Net.WebUtility.HtmlEncode((string)cMenu["MenuName"]) + "</h1></body></html>"), "text/html");
                return null;
            });
            Map("admin/MPConfigWeb/Menu/Search", r =>
            {
                var cCriteria = (JObject)r.Json ?? new JObject();
                string csText = (string)cCriteria["FullText"] ?? (string)cCriteria["Name"] ?? "";
                var cFound = Rows("Menus").Where(m => (int)m["TypeShared"] == 0 && ((string)m["MenuName"] ?? "").IndexOf(csText, StringComparison.OrdinalIgnoreCase) >= 0
                    && (cCriteria["OwnerId"]?.Type != JTokenType.Integer || (int)m["OwnerId"] == (int)cCriteria["OwnerId"])).ToList();
                int nTake = (int?)cCriteria["Take"] ?? 0;
                return new JObject { ["SearchTotal"] = cFound.Count, ["SearchResult"] = new JArray(cFound.Skip((int?)cCriteria["From"] ?? 0).Take(nTake > 0 ? nTake : int.MaxValue).Select(m => m.DeepClone())) };
            });
            Map("site/MPCrmWeb/Event/RegisterAndSign", r =>
            {
                int nUser = (int)Need(r)["Oid"], nEvent = r.Int("nEventOid");
                var cSigned = Rows("EventSigns").FirstOrDefault(s => (int)s["UserOid"] == nUser && (int)s["EventOid"] == nEvent);
                if (cSigned != null)
                    Remove("EventSigns", (int)cSigned["Oid"]);
                else
                    Save("EventSigns", new JObject { ["UserOid"] = nUser, ["EventOid"] = nEvent, ["Date"] = r["cDate"] });
                // The message names what the user may do next.
                return new JObject { ["Message"] = cSigned == null ? "Sign OUT" : "Sign IN" };
            });
            Map("admin/MPConfigWeb/Media/Upload", r =>
            {
                Need(r);
                var cFile = r.Files.Values.FirstOrDefault();
                if (cFile.Value == null)
                    return Reply(INVALID_INPUT, "Message", "No file");
                var cMedia = Save("Medias", new JObject { ["FileName"] = cFile.Key, ["TableName"] = r["csTableName"] });
                m_cFiles[(int)cMedia["Oid"]] = cFile.Value;
                string csUrl = BaseUrl + "media/" + cMedia["Oid"] + "/" + Uri.EscapeDataString(cFile.Key);
                return new JObject { ["initialPreview"] = new JArray(csUrl), ["initialPreviewConfig"] = new JArray(new JObject { ["key"] = cMedia["Oid"], ["caption"] = cFile.Key }) };
            });
            Map("media/", r =>
            {
                string[] aParts = r.Path.Split('/');
                if (aParts.Length < 2 || !int.TryParse(aParts[1], out int nOid) || !m_cFiles.TryGetValue(nOid, out byte[] aBytes))
                    throw new Refusal(NO_ITEM_FIND, "No media " + r.Path);
                Send(r.Context, aBytes, "application/octet-stream");
                return null;
            });
        }

        readonly Dictionary<int, byte[]> m_cFiles = new Dictionary<int, byte[]>();
    }
}
