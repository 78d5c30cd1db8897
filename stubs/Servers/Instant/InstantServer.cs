// Stand-in for the Dradarix/Instant REST service (the maker's server, not to be had): an HTTP server on
// 127.0.0.1 answering the routes the InstantCore client calls, from an in-memory store. Bodies come
// as forms, JSON or multipart; answers are JSON objects with the service's Status numbers. Sign-in is
// plain (the given user and password; the token it hands out is then taken from TOKEN in the query,
// form, JSON, multipart fields or the TOKEN cookie). Routes are added by Map(...) in the Map* methods,
// one partial file per group of routes (InstantServer.*.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class InstantServer : HttpStandIn
    {
        // InstantStatus numbers the client reads.
        public const int SUCCESS = 0, INVALID_INPUT = 1, NO_ITEM_FIND = 5, ACCESS_DENIED = 12, INVALID_LOGIN = 14, FAILED = 23, EXPIRED = 47;

        /// <summary>Thrown by a route to answer {"Status": status, "Message": message}.</summary>
        public class Refusal : Exception
        {
            public int Status { get; }
            public Refusal(int nStatus, string csMessage) : base(csMessage) { Status = nStatus; }
        }

        /// <summary>One request, its arguments read from the query, form, JSON body and multipart fields.</summary>
        public class Request
        {
            public HttpListenerContext Context;
            public string Method, Path;
            public Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public JToken Json;
            public Dictionary<string, KeyValuePair<string, byte[]>> Files = new Dictionary<string, KeyValuePair<string, byte[]>>();
            public string Token;
            public JObject User;

            /// <summary>A query/form/multipart field, else a top-level member of the JSON body.</summary>
            public string this[string csName] =>
                Fields.TryGetValue(csName, out var csValue) ? csValue
                : Json is JObject cJson && cJson.GetValue(csName, StringComparison.OrdinalIgnoreCase) is JToken cToken && cToken.Type != JTokenType.Null
                    ? (cToken.Type == JTokenType.String ? (string)cToken : cToken.ToString(Formatting.None)) : null;

            public int Int(string csName, int nDefault = 0) => int.TryParse(this[csName], out int n) ? n : nDefault;

            /// <summary>A field holding JSON (e.g. csSection), or the JSON body itself when csName is null.</summary>
            public JToken Parse(string csName = null) => csName == null ? Json : this[csName] is string cs && cs.Length > 0 ? JToken.Parse(cs) : null;
        }

        readonly object m_cLock = new object();
        readonly Dictionary<string, Func<Request, JToken>> m_cRoutes = new Dictionary<string, Func<Request, JToken>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, JObject> m_cTokens = new Dictionary<string, JObject>();
        readonly Dictionary<string, List<JObject>> m_cStore = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        int m_nLastOid;

        /// <summary>Method and path with query of each request answered (for tests and tries to read).</summary>
        public List<string> Log { get; } = new List<string>();

        /// <summary>Servers.exe instant &lt;port&gt; [user password]: serves until killed (account demo/demo by default).</summary>
        public static int Run(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int nPort))
            {
                Console.Error.WriteLine("usage: Servers.exe instant <port> [user password]");
                return 2;
            }
            using (var cServer = new InstantServer(nPort, args.Length > 2 ? args[1] : "demo", args.Length > 2 ? args[2] : "demo"))
            {
                Console.WriteLine("Instant stand-in listening on " + cServer.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        /// <summary>Starts a server in-process on a free 127.0.0.1 port; BaseUrl is the provider's Url.</summary>
        public static InstantServer Start(string csUser = "demo", string csPassword = "demo")
        {
            return new InstantServer(FreePort(), csUser, csPassword);
        }

        public InstantServer(int nPort, string csUser, string csPassword) : base(nPort)
        {
            Save("Users", new JObject { ["Username"] = csUser, ["Password"] = csPassword, ["Nickname"] = csUser, ["Type"] = 0 });
            Save("Users", new JObject { ["Username"] = "guest", ["Password"] = "guest", ["Nickname"] = "guest", ["Type"] = 2 });
            MapAccount();
            MapMenus();
            MapMarket();
            MapChat();
            MapServices();
            StartListening();
        }

        // One per partial file; a group not written is left out.
        partial void MapAccount();
        partial void MapMenus();
        partial void MapMarket();
        partial void MapChat();
        partial void MapServices();

        /// <summary>Adds a route (path without leading '/', any case). A path ending in '/' takes every path under it.
        /// The handler's JObject is sent as JSON (Status 0 added when missing); null means it answered itself.</summary>
        protected void Map(string csPath, Func<Request, JToken> fHandler) => m_cRoutes[csPath.Trim('/') + (csPath.EndsWith("/") ? "/" : "")] = fHandler;

        protected override void Answer(HttpListenerContext cContext)
        {
            JToken cReply;
            try
            {
                var cRequest = Read(cContext);
                lock (Log)
                    Log.Add(cRequest.Method + " " + cContext.Request.Url.PathAndQuery);
                var fHandler = m_cRoutes.TryGetValue(cRequest.Path, out var f) ? f
                    : m_cRoutes.Where(r => r.Key.EndsWith("/") && cRequest.Path.StartsWith(r.Key, StringComparison.OrdinalIgnoreCase)).OrderByDescending(r => r.Key.Length).Select(r => r.Value).FirstOrDefault();
                if (fHandler == null)
                {
                    cContext.Response.StatusCode = 404;
                    cReply = Reply(FAILED, "Message", "No route " + cRequest.Path);
                }
                else
                    lock (m_cLock)
                    {
                        cReply = fHandler(cRequest);
                        if (cReply == null)
                            return;
                        if (cReply is JObject cObject && cObject["Status"] == null)
                            cObject.AddFirst(new JProperty("Status", SUCCESS));
                    }
            }
            catch (Refusal cRefusal)
            {
                cReply = Reply(cRefusal.Status, "Message", cRefusal.Message);
            }
            catch (Exception cException)
            {
                cContext.Response.StatusCode = 500;
                cReply = Reply(FAILED, "Message", cException.Message);
            }
            Send(cContext, Encoding.UTF8.GetBytes(cReply.ToString(Formatting.None)), "application/json");
        }

        /// <summary>Writes a whole answer (for routes that answer with bytes, e.g. an image).</summary>
        public static void Send(HttpListenerContext cContext, byte[] aBytes, string csContentType)
        {
            cContext.Response.ContentType = csContentType;
            cContext.Response.ContentLength64 = aBytes.Length;
            cContext.Response.OutputStream.Write(aBytes, 0, aBytes.Length);
            cContext.Response.Close();
        }

        Request Read(HttpListenerContext cContext)
        {
            var cHttp = cContext.Request;
            var cRequest = new Request { Context = cContext, Method = cHttp.HttpMethod, Path = cHttp.Url.AbsolutePath.Trim('/') };
            foreach (string csKey in cHttp.QueryString.AllKeys.Where(k => k != null))
                cRequest.Fields[csKey] = cHttp.QueryString[csKey];
            byte[] aBody;
            using (var cMem = new MemoryStream())
            {
                if (cHttp.Headers["Content-Encoding"] == "gzip")
                    using (var cZip = new System.IO.Compression.GZipStream(cHttp.InputStream, System.IO.Compression.CompressionMode.Decompress))
                        cZip.CopyTo(cMem);
                else
                    cHttp.InputStream.CopyTo(cMem);
                aBody = cMem.ToArray();
            }
            string csType = cHttp.ContentType ?? "";
            if (csType.StartsWith("multipart/form-data"))
                ReadMultipart(aBody, csType, cRequest);
            else if (csType.StartsWith("application/x-www-form-urlencoded"))
                ReadForm(Encoding.UTF8.GetString(aBody), cRequest.Fields);
            else if (aBody.Length > 0)
            {
                string csBody = Encoding.UTF8.GetString(aBody).Trim();
                if (csBody.StartsWith("{") || csBody.StartsWith("["))
                    cRequest.Json = JToken.Parse(csBody);
            }
            cRequest.Token = cRequest["TOKEN"] ?? cHttp.Headers["TOKEN"] ?? cHttp.Cookies["TOKEN"]?.Value;
            if (cRequest.Token != null)
                m_cTokens.TryGetValue(cRequest.Token, out cRequest.User);
            return cRequest;
        }

        static void ReadForm(string csForm, Dictionary<string, string> cFields)
        {
            foreach (var csPair in csForm.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int n = csPair.IndexOf('=');
                cFields[WebUtility.UrlDecode(n < 0 ? csPair : csPair.Substring(0, n))] = n < 0 ? "" : WebUtility.UrlDecode(csPair.Substring(n + 1));
            }
        }

        /// <summary>Named parts become fields or files; an unnamed url-encoded part adds its fields.</summary>
        static void ReadMultipart(byte[] aBody, string csType, Request cRequest)
        {
            string csBoundary = "--" + csType.Split(';').Select(p => p.Trim()).First(p => p.StartsWith("boundary=")).Substring(9).Trim('"');
            var cLatin = Encoding.GetEncoding("ISO-8859-1");
            string csBody = cLatin.GetString(aBody);
            foreach (var csPart in csBody.Split(new[] { csBoundary }, StringSplitOptions.None).Skip(1))
            {
                int nHead = csPart.IndexOf("\r\n\r\n");
                if (nHead < 0)
                    continue;
                string csHead = csPart.Substring(0, nHead);
                string csData = csPart.Substring(nHead + 4);
                if (csData.EndsWith("\r\n"))
                    csData = csData.Substring(0, csData.Length - 2);
                string csName = Header(csHead, "name"), csFile = Header(csHead, "filename");
                if (csFile != null)
                    cRequest.Files[csName ?? csFile] = new KeyValuePair<string, byte[]>(csFile, cLatin.GetBytes(csData));
                else if (csName != null)
                    cRequest.Fields[csName] = Encoding.UTF8.GetString(cLatin.GetBytes(csData));
                else if (csHead.IndexOf("x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) >= 0)
                    ReadForm(Encoding.UTF8.GetString(cLatin.GetBytes(csData)), cRequest.Fields);
            }
        }

        static string Header(string csHead, string csParameter)
        {
            var cMatch = System.Text.RegularExpressions.Regex.Match(csHead, "[; ]" + csParameter + "=\"?([^\";\r\n]*)\"?");
            return cMatch.Success ? cMatch.Groups[1].Value : null;
        }

        // ---- helpers for the routes ----

        public static JObject Reply(int nStatus, params object[] aPairs)
        {
            var cReply = new JObject { ["Status"] = nStatus };
            for (int i = 0; i + 1 < aPairs.Length; i += 2)
                cReply[(string)aPairs[i]] = aPairs[i + 1] == null ? JValue.CreateNull() : JToken.FromObject(aPairs[i + 1]);
            return cReply;
        }

        /// <summary>The signed-in user, else the request is refused with ACCESS_DENIED.</summary>
        protected static JObject Need(Request cRequest) => cRequest.User ?? throw new Refusal(ACCESS_DENIED, "Not signed in");

        /// <summary>Hands out a new token for the user (also set as the TOKEN cookie).</summary>
        protected string SignIn(Request cRequest, JObject cUser)
        {
            string csToken = Guid.NewGuid().ToString("N");
            m_cTokens[csToken] = cUser;
            cRequest.Context.Response.AppendCookie(new Cookie("TOKEN", csToken, "/"));
            cRequest.User = cUser;
            cRequest.Token = csToken;
            return csToken;
        }

        protected void SignOut(Request cRequest)
        {
            if (cRequest.Token != null)
                m_cTokens.Remove(cRequest.Token);
        }

        public List<JObject> Rows(string csTable) => m_cStore.TryGetValue(csTable, out var cRows) ? cRows : m_cStore[csTable] = new List<JObject>();

        /// <summary>Stores the row (a new Oid when it has none or 0, else replaces the row with that Oid) and returns it.</summary>
        public JObject Save(string csTable, JObject cRow)
        {
            var cRows = Rows(csTable);
            int nOid = (int?)cRow["Oid"] ?? 0;
            if (nOid <= 0)
                cRow["Oid"] = ++m_nLastOid;
            else
                cRows.RemoveAll(r => (int)r["Oid"] == nOid);
            cRows.Add(cRow);
            return cRow;
        }

        public JObject Get(string csTable, int nOid) => Rows(csTable).FirstOrDefault(r => (int)r["Oid"] == nOid);

        /// <summary>The row, else the request is answered NO_ITEM_FIND.</summary>
        protected JObject Must(string csTable, int nOid) => Get(csTable, nOid) ?? throw new Refusal(NO_ITEM_FIND, csTable + " " + nOid + " not found");

        public bool Remove(string csTable, int nOid) => Rows(csTable).RemoveAll(r => (int)r["Oid"] == nOid) > 0;
    }
}
