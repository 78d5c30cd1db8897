// Stand-in for the RentaRo admin REST service (the maker's server, not to be had): an HTTP server on
// 127.0.0.1 answering the routes the RentaRoApi client calls. Everything saved is kept in memory;
// lists are filtered by what was posted. Sign-in checks the account's password and then a session
// cookie or bearer token. It is also the licence server: the licence calls, the CDE licence info
// and the sign-in by serial are always refused, and no key is ever made. External identities
// (Facebook, Google, Firebase) are taken as given, and speech-to-text has no recogniser behind it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class RentaRoServer : HttpStandIn
    {
        const int OK = 0, FAILED = 1;
        const string SESSION_COOKIE = "RRSESSION";

        readonly object m_cLock = new object();
        readonly Dictionary<string, string> m_cPasswords = new Dictionary<string, string>();
        readonly Dictionary<string, JObject> m_cSessions = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> m_cTokens = new Dictionary<string, JObject>();
        readonly Dictionary<string, List<JObject>> m_cStore = new Dictionary<string, List<JObject>>();
        int m_nLastOid;

        /// <summary>Servers.exe rentaro &lt;port&gt; [user password]: serves until killed (account demo/demo by default).</summary>
        public static int Run(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int nPort))
            {
                Console.Error.WriteLine("usage: Servers.exe rentaro <port> [user password]");
                return 2;
            }
            using (var cServer = new RentaRoServer(nPort, args.Length > 2 ? args[1] : "demo", args.Length > 2 ? args[2] : "demo"))
            {
                Console.WriteLine("RentaRo stand-in listening on " + cServer.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        /// <summary>Starts a server in-process on a free 127.0.0.1 port (for tests).</summary>
        public static RentaRoServer Start(string csUser = "demo", string csPassword = "demo")
        {
            return new RentaRoServer(FreePort(), csUser, csPassword);
        }

        public RentaRoServer(int nPort, string csUser, string csPassword) : base(nPort)
        {
            m_cPasswords[csUser] = csPassword;
            Save("Users", new JObject { ["Username"] = csUser, ["PersonOid"] = Save("Persons", new JObject { ["Name"] = csUser })["Oid"] });
            SeedPricing();
            StartListening();
        }

        protected override void Answer(HttpListenerContext cContext)
        {
            int nHttp = 200;
            JObject cReply;
            try
            {
                lock (m_cLock)
                {
                    cReply = Route(cContext, ref nHttp);
                }
            }
            catch (Exception cException)
            {
                nHttp = 500;
                cReply = Reply(FAILED, "Message", cException.Message);
            }
            byte[] aBytes = Encoding.UTF8.GetBytes(cReply.ToString());
            cContext.Response.StatusCode = nHttp;
            cContext.Response.ContentType = "application/json";
            cContext.Response.ContentLength64 = aBytes.Length;
            cContext.Response.OutputStream.Write(aBytes, 0, aBytes.Length);
            cContext.Response.Close();
        }

        JObject Route(HttpListenerContext cContext, ref int nHttp)
        {
            var cRequest = cContext.Request;
            string csPath = cRequest.Url.AbsolutePath.Trim('/').ToLowerInvariant();
            var cForm = new Dictionary<string, string>();
            byte[] aFile = null;
            JObject cBody = new JObject();
            using (var cMem = new MemoryStream())
            {
                cRequest.InputStream.CopyTo(cMem);
                if ((cRequest.ContentType ?? "").StartsWith("multipart/form-data"))
                    aFile = ReadMultipart(cMem.ToArray(), cRequest.ContentType, cForm);
                else if (cMem.Length > 0)
                    cBody = JObject.Parse(Encoding.UTF8.GetString(cMem.ToArray()));
            }

            // Open routes: the sign-in calls.
            switch (csPath)
            {
                case "admin/login/login":
                    {
                        string csUser = (string)cBody["Login"]?["Username"] ?? "";
                        if (!m_cPasswords.TryGetValue(csUser, out var csPassword) || csPassword != (string)cBody["Login"]?["Password"])
                            return Reply(FAILED, "Message", "Wrong user name or password");
                        var cUser = Rows("Users").First(u => (string)u["Username"] == csUser);
                        return SignIn(cContext, (int)cUser["PersonOid"], csUser);
                    }
                case "admin/login/loginbyserial":
                    return Reply(FAILED, "Message", "Licence server: sign-in by serial refused");
                case "admin/login/firebaselogin":
                    {
                        if (string.IsNullOrEmpty((string)cBody["FirebaseIdToken"]) || !(cBody["Person"] is JObject cPerson))
                            return Reply(FAILED, "Message", "Firebase token missing");
                        var cKnown = string.IsNullOrEmpty((string)cPerson["Email"]) ? null : Rows("Persons").FirstOrDefault(p => (string)p["Email"] == (string)cPerson["Email"]);
                        cPerson.Remove("Oid");
                        var cSaved = cKnown ?? Save("Persons", cPerson);
                        return SignIn(cContext, (int)cSaved["Oid"], (string)cSaved["Email"] ?? (string)cSaved["Name"]);
                    }
                case "site/mppersonweb/person/facebooklogin":
                case "site/mppersonweb/person/googlelogin":
                    {
                        string csIdentity = csPath.Contains("facebook")
                            ? (string.IsNullOrEmpty((string)cBody["AccessToken"]) ? null : "facebook:" + cBody["UserId"])
                            : (string.IsNullOrEmpty((string)cBody["GoogleIdToken"]) ? null : "google:" + cBody["GoogleIdToken"]);
                        if (csIdentity == null)
                            return Reply(FAILED, "Message", "Token missing");
                        var cPerson = Rows("Persons").FirstOrDefault(p => (string)p["Identity"] == csIdentity)
                                      ?? Save("Persons", new JObject { ["Name"] = csIdentity, ["Identity"] = csIdentity });
                        return SignIn(cContext, (int)cPerson["Oid"], csIdentity);
                    }
                case "admin/mpcloudweb/cloud/remoteaccess":
                    return RemoteAccess(cBody);
            }

            // Every other route needs a session cookie, a bearer token or (visitor only) ?TOKEN=.
            string csToken = cRequest.QueryString["TOKEN"] ?? cRequest.Headers["Authorization"]?.Replace("Bearer ", "");
            JObject cVisitor = null;
            var cCookie = cRequest.Cookies[SESSION_COOKIE];
            if (cCookie != null)
                m_cSessions.TryGetValue(cCookie.Value, out cVisitor);
            if (cVisitor == null && csToken != null)
                m_cTokens.TryGetValue(csToken, out cVisitor);
            if (cVisitor == null)
            {
                nHttp = 401;
                return Reply(FAILED, "Message", "Not signed in");
            }

            if (csPath.StartsWith("admin/mplicenseweb/") || csPath.EndsWith("/licenseinfo") || csPath == "admin/mpcdeweb/license/info")
                return Reply(FAILED, "Message", "Licence server: refused");

            if (csPath.StartsWith("admin/mpcdeweb/microservice/") && string.IsNullOrEmpty((string)cBody["serviceKey"] ?? (cForm.TryGetValue("serviceKey", out var csKey) ? csKey : null)))
                return Reply(FAILED, "Message", "serviceKey missing");

            switch (csPath)
            {
                case "admin/login/logout":
                    if (cCookie != null)
                        m_cSessions.Remove(cCookie.Value);
                    cContext.Response.AppendCookie(new Cookie(SESSION_COOKIE, "", "/") { Expires = DateTime.Now.AddDays(-1) });
                    return Reply(OK);
                case "admin/account/getcurrentvisitor":
                    {
                        var cReply = Reply(OK, "Visitor", cVisitor);
                        if ((bool?)cBody["bGetVisitorDetail"] == true)
                        {
                            cReply["Person"] = Get("Persons", cVisitor["PersonOid"]);
                            cReply["User"] = Rows("Users").FirstOrDefault(u => JToken.DeepEquals(u["Username"], cVisitor["Username"]));
                        }
                        return cReply;
                    }

                // Persons
                case "admin/mppersonweb/home/index":
                    {
                        var cFound = Find("Persons", cBody["Criteria"]);
                        return Reply(OK, "Persons", new JArray(cFound), "Total", cFound.Count);
                    }
                case "admin/mppersonweb/person/getpersonbycriteria":
                    return Found("Person", Find("Persons", cBody["Criteria"]).FirstOrDefault());

                // Lookup
                case "admin/mplookup/generator/allocateurl":
                    {
                        if (string.IsNullOrEmpty((string)cBody["Url"]) || string.IsNullOrEmpty((string)cBody["ResUrl"]))
                            return Reply(FAILED, "Message", "Url and ResUrl required");
                        var cCriteria = new JObject { ["Url"] = cBody["Url"] };
                        int nSlot = Find("Allocations", cCriteria).Count;
                        Save("Allocations", new JObject { ["Url"] = cBody["Url"], ["ResolveUrl"] = cBody["ResUrl"], ["Entry"] = DateTime.Now, ["Slot"] = nSlot });
                        var cAll = Find("Allocations", cCriteria);
                        return Reply(OK, "Allocations", new JArray(cAll), "Total", cAll.Count);
                    }
                case "admin/mplookup/generator/unbindurl":
                    {
                        var cRows = Rows("Allocations");
                        cRows.RemoveAll(a => (string)a["Url"] == (string)cBody["Url"] && (cBody["ResUrl"] == null || cBody["ResUrl"].Type == JTokenType.Null || (string)a["ResolveUrl"] == (string)cBody["ResUrl"]));
                        return Reply(OK, "Total", Find("Allocations", new JObject { ["Url"] = cBody["Url"] }).Count);
                    }
                case "admin/mplookup/res/r":
                    {
                        var cAllocation = Rows("Allocations").LastOrDefault(a => (string)a["Url"] == (string)cBody["p"]);
                        return cAllocation == null ? Reply(FAILED, "Message", "Not bound: " + cBody["p"]) : Reply(OK, "ResolveUrl", cAllocation["ResolveUrl"]);
                    }
                case "admin/mplookup/transaction/get":
                    return Reply(OK, "Transactions", new JArray(Find("Transactions", cBody["Criteria"])));
                case "admin/mplookup/transaction/save":
                    return Reply(OK, "Transaction", Save("Transactions", (JObject)cBody["Transaction"]));
                case "admin/mplookup/transaction/addslots":
                    {
                        int nMany = (int)cBody["Many"];
                        if (Get("Transactions", cBody["TransactionOid"]) == null || nMany <= 0)
                            return Reply(FAILED, "Message", "Unknown transaction or no slots asked");
                        int nFirst = Find("Slots", new JObject { ["TransactionOid"] = cBody["TransactionOid"] }).Count + 1;
                        var cSlots = Enumerable.Range(nFirst, nMany).Select(n => Save("Slots", new JObject { ["TransactionOid"] = cBody["TransactionOid"], ["Number"] = n }));
                        return Reply(OK, "Slots", new JArray(cSlots));
                    }

                // Cloud
                case "admin/mpcloudweb/cloud/index":
                    return Reply(OK, "Clouds", new JArray(Find("Clouds", cBody["Criteria"])));
                case "admin/mpcloudweb/deployment/index":
                    return Reply(OK, "Deployments", new JArray(Find("Deployments", cBody["Criteria"])));
                case "admin/mpcloudweb/deployment/geturl":
                    {
                        var cReply = Reply(OK);
                        var cDeployment = Rows("Deployments").FirstOrDefault(d => (int?)d["LicenseOid"] == (int?)cBody["LicenseOid"]);
                        if (cDeployment != null)
                            cReply["Deployment"] = cDeployment;
                        return cReply;
                    }

                // CDE
                case "admin/mpcdeweb/project/getprojects":
                    return Reply(OK, "Projects", new JArray(Find("Projects", cBody["model"])));
                case "admin/mpcdeweb/microservice/saveproject":
                    return Reply(OK, "Project", Save("Projects", (JObject)cBody["model"]));
                case "admin/mpcdeweb/microservice/getproject":
                    return Found("Project", Get("Projects", cBody["oid"]));
                case "admin/mpcdeweb/microservice/savefolder":
                    return Reply(OK, "Folder", Save("Folders", (JObject)cBody["model"]));
                case "admin/mpcdeweb/microservice/getfolder":
                    return Found("Folder", Get("Folders", cBody["oid"]));
                case "admin/mpcdeweb/microservice/getitem":
                    return Found("Item", Get("Items", cBody["oid"]));
                case "admin/mpcdeweb/microservice/inititemuploadshadow":
                case "admin/mpcdeweb/microservice/inititemuploadjson":
                    {
                        var cItem = (JObject)cBody["item"];
                        cItem["Size"] = cBody["size"];
                        cItem["Completed"] = false;
                        Save("Items", cItem);
                        var cHandler = Save("Handlers", new JObject { ["ItemOid"] = cItem["Oid"], ["Size"] = cBody["size"], ["Expires"] = DateTime.Now.AddSeconds((int)cBody["durationSecond"]) });
                        if (cBody["component"] is JObject cComponent)
                        {
                            cComponent["ItemOid"] = cItem["Oid"];
                            cComponent["Size"] = cBody["size"];
                            Save("Components", cComponent);
                        }
                        var cReply = Reply(OK, "Item", cItem, "Handler", cHandler, "Credential", new JObject { ["Url"] = $"{BaseUrl}upload/{cHandler["Oid"]}", ["Token"] = Guid.NewGuid().ToString("N") });
                        if (csPath.EndsWith("json"))
                            cReply["Components"] = new JArray(Find("Components", new JObject { ["ItemOid"] = cItem["Oid"] }));
                        return cReply;
                    }
                case "admin/mpcdeweb/microservice/gethandler":
                    return Found("Handler", Get("Handlers", cBody["oid"]));
                case "admin/mpcdeweb/microservice/completeitemuploadshadow":
                case "admin/mpcdeweb/microservice/completeitemuploadjson":
                    {
                        var cHandler = Get("Handlers", cBody["oid"]);
                        if (cHandler == null)
                            return Reply(FAILED, "Message", "Unknown handler");
                        Rows("Handlers").Remove(cHandler);
                        var cItem = Get("Items", cHandler["ItemOid"]);
                        cItem["Completed"] = true;
                        var cComponents = Find("Components", new JObject { ["ItemOid"] = cItem["Oid"] });
                        if (cComponents.Count == 0)
                            cComponents.Add(Save("Components", new JObject { ["ItemOid"] = cItem["Oid"], ["Name"] = cItem["Name"], ["Size"] = cHandler["Size"] }));
                        return Reply(OK, "Item", cItem, "Components", new JArray(cComponents));
                    }
                case "admin/mpcdeweb/microservice/rollbackitemuploadshadow":
                case "admin/mpcdeweb/microservice/rollbackitemuploadjson":
                    {
                        var cHandler = Get("Handlers", cBody["oid"]);
                        if (cHandler == null)
                            return Reply(FAILED, "Message", "Unknown handler");
                        Rows("Handlers").Remove(cHandler);
                        Rows("Items").RemoveAll(i => JToken.DeepEquals(i["Oid"], cHandler["ItemOid"]));
                        Rows("Components").RemoveAll(c => JToken.DeepEquals(c["ItemOid"], cHandler["ItemOid"]));
                        return Reply(OK, "Result", true);
                    }
                case "admin/mpcdeweb/microservice/sharepublicshadow":
                    {
                        var cItem = Get("Items", cBody["itemOid"]);
                        if (cItem == null || !(bool)cItem["Completed"])
                            return Reply(FAILED, "Message", "No completed item " + cBody["itemOid"]);
                        var cShare = Save("Shares", new JObject { ["ItemOid"] = cItem["Oid"] });
                        cShare["Url"] = $"{BaseUrl}share/{cShare["Oid"]}";
                        return Reply(OK, "Share", cShare);
                    }
                case "admin/mpcdeweb/microservice/sharepublicshadowremove":
                    {
                        var cShare = Get("Shares", cBody["oid"]);
                        if (cShare == null)
                            return Reply(FAILED, "Message", "Unknown share");
                        Rows("Shares").Remove(cShare);
                        return Reply(OK, "Share", cShare);
                    }
                case "admin/mpcdeweb/microservice/speechtotext":
                    if (aFile == null)
                        return Reply(FAILED, "Message", "No attachment");
                    return Reply(OK, "Result", new JObject { ["Name"] = cForm["Name"], ["Lang"] = cForm["Lang"], ["Size"] = aFile.Length, ["Text"] = null });

                // Products and categories
                case "admin/mpproductweb/product/index":
                    return List("Products", cBody["oSearch"], "Products");
                case "admin/mpproductweb/product/saveproduct":
                    return Reply(OK, "Product", Save("Products", (JObject)cBody["oProduct"]));
                case "admin/mpproductweb/product/deleteproductsbyoids":
                    return Delete("Products", cBody["nOids"]);
                case "admin/mpproductweb/product/getdownloadlinksbyproductoid":
                    return Reply(OK, "DownloadLinks", new JArray(Find("DownloadLinks", new JObject { ["ProductOid"] = cBody["nOid"] })
                        .Select(l => new JObject { ["Name"] = l["Name"], ["Url"] = l["Url"] })));
                case "admin/mpproductweb/productpersonrow/index":
                    return List("PersonRows", cBody["oSearch"], "ProductPersonRows");
                case "admin/mpproductweb/productpersonrow/save":
                    return Reply(OK, "ProductPersonRow", Save("PersonRows", (JObject)cBody["oProductPersonRow"]));
                case "admin/mpproductweb/productpersonrow/delete":
                    return Delete("PersonRows", cBody["nOids"]);
                case "admin/mpproductweb/productdownloadlink/index":
                    return List("DownloadLinks", cBody["oSearch"], "ProductDownloadLinks");
                case "admin/mpproductweb/productdownloadlink/save":
                    return Reply(OK, "ProductDownloadLink", Save("DownloadLinks", (JObject)cBody["oProductDownloadLink"]));
                case "admin/mpproductweb/productdownloadlink/delete":
                    return Delete("DownloadLinks", cBody["nOids"]);
                case "admin/mpconfigweb/category/categories":
                    return List("Categories", cBody["oSearch"], "Categories");
                case "admin/mpconfigweb/category/savecategory":
                    return Reply(OK, "Category", Save("Categories", (JObject)cBody["oCategory"]));
                case "admin/mpconfigweb/category/deletecategories":
                    return Delete("Categories", cBody["nOids"]);

                // Pricing
                case "admin/mppricingweb/pricing/get":
                    return List("Pricings", cBody, "Pricings");
                case "admin/mppricingweb/pricing/search":
                case "admin/mppricingweb/pricing/searchvoices":
                    {
                        string csText = (string)cBody["Text"] ?? "";
                        var cFound = Find("Chapters", new JObject { ["PricingOid"] = cBody["PricingOid"] })
                            .Where(c => csPath.EndsWith("search") || (decimal)c["Price"] > 0)
                            .Where(c => ((string)c["Code"] + " " + c["Description"]).IndexOf(csText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                        return Reply(OK, "Chapters", new JArray(cFound), "Total", cFound.Count);
                    }
                case "admin/mppricingweb/pricing/getrows":
                    {
                        // With an Oid, that chapter and the chapters under it; else the whole price list.
                        var cRows = Find("Chapters", new JObject { ["PricingOid"] = cBody["PricingOid"] });
                        if ((int?)cBody["Oid"] > 0)
                        {
                            var cOids = new HashSet<int> { (int)cBody["Oid"] };
                            cRows = cRows.Where(c => cOids.Contains((int)c["Oid"]) || (cOids.Contains((int)c["IDPAR"]) && cOids.Add((int)c["Oid"]))).ToList();
                        }
                        return Reply(OK, "Chapters", new JArray(cRows), "Total", cRows.Count);
                    }
            }
            nHttp = 404;
            return Reply(FAILED, "Message", "No route " + csPath);
        }

        /// <summary>Remote access to a deployment: checks the account, then binds the deployment to a cloud.</summary>
        JObject RemoteAccess(JObject cBody)
        {
            if (!m_cPasswords.TryGetValue((string)cBody["Username"] ?? "", out var csPassword) || csPassword != (string)cBody["Password"])
                return Reply(FAILED, "Message", "Wrong user name or password");
            string csUrl = (string)cBody["DeploymentUrl"];
            var cDeployment = Rows("Deployments").FirstOrDefault(d => (string)d["Url"] == csUrl);
            if (cDeployment == null)
            {
                var cCloud = Get("Clouds", cBody["CloudOid"]) ?? Save("Clouds", new JObject { ["Name"] = new Uri(csUrl).Host, ["Url"] = csUrl });
                cDeployment = Save("Deployments", new JObject { ["CloudOid"] = cCloud["Oid"], ["Url"] = csUrl, ["LicenseOid"] = null });
            }
            return Reply(OK, "CloudOid", cDeployment["CloudOid"]);
        }

        JObject SignIn(HttpListenerContext cContext, int nPersonOid, string csUsername)
        {
            var cVisitor = Save("Visitors", new JObject { ["Username"] = csUsername, ["PersonOid"] = nPersonOid, ["Token"] = Guid.NewGuid().ToString("N") });
            string csSession = Guid.NewGuid().ToString("N");
            m_cSessions[csSession] = cVisitor;
            m_cTokens[(string)cVisitor["Token"]] = cVisitor;
            cContext.Response.AppendCookie(new Cookie(SESSION_COOKIE, csSession, "/"));
            return Reply(OK, "Visitor", cVisitor);
        }

        static JObject Reply(int nStatus, params object[] aPairs)
        {
            var cReply = new JObject { ["Status"] = nStatus };
            for (int i = 0; i + 1 < aPairs.Length; i += 2)
                cReply[(string)aPairs[i]] = aPairs[i + 1] == null ? JValue.CreateNull() : JToken.FromObject(aPairs[i + 1]);
            return cReply;
        }

        static JObject Found(string csKey, JObject cRow)
        {
            return cRow == null ? Reply(FAILED, "Message", csKey + " not found") : Reply(OK, csKey, cRow);
        }

        JObject List(string csKind, JToken cCriteria, string csKey)
        {
            var cFound = Find(csKind, cCriteria);
            return Reply(OK, csKey, new JArray(cFound), "Total", cFound.Count);
        }

        JObject Delete(string csKind, JToken cOids)
        {
            var cSet = new HashSet<int>((cOids ?? new JArray()).Select(o => (int)o));
            int nRemoved = Rows(csKind).RemoveAll(r => cSet.Contains((int)r["Oid"]));
            return Reply(OK, "Total", nRemoved);
        }

        List<JObject> Rows(string csKind)
        {
            if (!m_cStore.TryGetValue(csKind, out var cRows))
                m_cStore[csKind] = cRows = new List<JObject>();
            return cRows;
        }

        JObject Get(string csKind, JToken cOid)
        {
            return Rows(csKind).FirstOrDefault(r => JToken.DeepEquals(r["Oid"], cOid));
        }

        /// <summary>Stores a row under a new Oid, or replaces the row with the same Oid.</summary>
        JObject Save(string csKind, JObject cRow)
        {
            var cRows = Rows(csKind);
            int nOid = (int?)cRow["Oid"] ?? 0;
            int nAt = cRows.FindIndex(r => (int)r["Oid"] == nOid);
            if (nOid <= 0 || nAt < 0)
            {
                cRow["Oid"] = ++m_nLastOid;
                cRows.Add(cRow);
            }
            else
                cRows[nAt] = cRow;
            return cRow;
        }

        /// <summary>Rows holding a matching value for every criteria field that is set: text contains, else equal. Unset (null, "", 0) fields and fields no row of the kind has are ignored.</summary>
        List<JObject> Find(string csKind, JToken cCriteria)
        {
            var cRows = Rows(csKind);
            var cSet = (cCriteria as JObject)?.Properties().Where(p => p.Value.Type != JTokenType.Null && p.Value.ToString() != "" && !(p.Value.Type == JTokenType.Integer && (long)p.Value == 0) && cRows.Any(r => r[p.Name] != null)).ToList()
                       ?? new List<JProperty>();
            return cRows.Where(r => cSet.All(p => r[p.Name] != null
                && (p.Value.Type == JTokenType.String ? ((string)r[p.Name] ?? "").IndexOf((string)p.Value, StringComparison.OrdinalIgnoreCase) >= 0 : JToken.DeepEquals(r[p.Name], p.Value)))).ToList();
        }

        /// <summary>The price list the service holds: one list with two chapters and their voices.</summary>
        void SeedPricing()
        {
            int nPricing = (int)Save("Pricings", new JObject { ["Name"] = "Building works", ["Year"] = 2024 })["Oid"];
            foreach (var (csCode, csDescription, csParent, csUnit, dPrice) in new[]
            {
                ("01", "Excavation", null, null, 0m),
                ("01.01", "Excavation by machine", "01", "m3", 8.5m),
                ("01.02", "Excavation by hand", "01", "m3", 42m),
                ("02", "Concrete", null, null, 0m),
                ("02.01", "Concrete C25/30 for foundations", "02", "m3", 125m),
                ("02.02", "Reinforcing steel B450C", "02", "kg", 1.6m),
            })
            {
                int nParent = csParent == null ? 0 : (int)Rows("Chapters").First(c => (string)c["Code"] == csParent)["Oid"];
                Save("Chapters", new JObject { ["PricingOid"] = nPricing, ["IDPAR"] = nParent, ["Code"] = csCode, ["Description"] = csDescription, ["Unit"] = csUnit, ["Price"] = dPrice });
            }
        }

        /// <summary>Reads a multipart/form-data body: text fields into cForm, returns the file's bytes.</summary>
        static byte[] ReadMultipart(byte[] aBody, string csContentType, Dictionary<string, string> cForm)
        {
            var cLatin1 = Encoding.GetEncoding(28591);
            string csBoundary = "--" + csContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            byte[] aFile = null;
            foreach (string csPart in cLatin1.GetString(aBody).Split(new[] { csBoundary }, StringSplitOptions.None))
            {
                int nSplit = csPart.IndexOf("\r\n\r\n");
                if (nSplit < 0)
                    continue;
                string csHeaders = csPart.Substring(0, nSplit);
                string csValue = csPart.Substring(nSplit + 4);
                if (csValue.EndsWith("\r\n"))
                    csValue = csValue.Substring(0, csValue.Length - 2);
                string csName = csHeaders.Split(new[] { "name=" }, StringSplitOptions.None).ElementAtOrDefault(1)?.Split(';', '\r')[0].Trim('"');
                if (csHeaders.Contains("filename="))
                    aFile = cLatin1.GetBytes(csValue);
                else if (csName != null)
                    cForm[csName] = Encoding.UTF8.GetString(cLatin1.GetBytes(csValue));
            }
            return aFile;
        }
    }
}
