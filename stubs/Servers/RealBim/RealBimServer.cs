// Stand-in for the RealBIM web service (the SOAP service bim_wsdl at /realbim/services and the
// rest api at /realbim/rest/...), which can't be had here. It serves https on 127.0.0.1 with the
// certificate setup.sh makes, over an in-memory store of users, projects (with their date slots),
// resources and resource ACLs. A session cookie set by the login is asked for by every other call.
// SOAP requests are read as they come (the name/value of each datafield, Base64 values), replies
// are literal SOAP in urn:bim_wsdl; rest replies are JSON with state.id/state.value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class RealBimServer
    {
        public const string CertificatePath = "/usr/local/share/program-standin/standin.pfx";

        public class Project { public int Oid; public string Title, DateType = "free"; public List<string> Dates = new List<string>(), Labels = new List<string>(); }
        public class Resource { public int Oid, ProjectId; public string FileName, Type, Date; public byte[] Bytes; public List<int> Acl = new List<int>(); }

        /// <summary>A reply: state "0" is success; Items are rendered under Key (one item, or a list when IsList).</summary>
        class Reply
        {
            public string State = "0", Error = "";
            public string Key; public bool IsList;
            public List<List<KeyValuePair<string, string>>> Items = new List<List<KeyValuePair<string, string>>>();
            public static Reply Fail(string state, string error) { return new Reply { State = state, Error = error }; }
        }

        readonly TcpListener m_cListener;
        readonly X509Certificate2 m_cCertificate;
        readonly Dictionary<string, string> m_cUsers = new Dictionary<string, string>();
        readonly Dictionary<string, string> m_cSessions = new Dictionary<string, string>();
        int m_nNextOid = 1;

        public List<Project> Projects { get; } = new List<Project>();
        public List<Resource> Resources { get; } = new List<Resource>();
        public int Port { get { return ((IPEndPoint)m_cListener.LocalEndpoint).Port; } }

        /// <summary>Starts serving on 127.0.0.1:port (0 takes a free port) with one user.</summary>
        public RealBimServer(int nPort, string csUser, string csPassword)
        {
            m_cUsers[csUser] = csPassword;
            m_cCertificate = new X509Certificate2(CertificatePath, "");
            m_cListener = new TcpListener(IPAddress.Loopback, nPort);
            m_cListener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Servers.exe realbim [port] [user] [password]: serves until the process ends.</summary>
        public static int Run(string[] args)
        {
            var cServer = new RealBimServer(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? args[1] : "admin", args.Length > 2 ? args[2] : "admin");
            Console.WriteLine("RealBIM stand-in on https://localhost:" + cServer.Port + "/realbim");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Stop() { m_cListener.Stop(); }

        void Accept()
        {
            while (true)
            {
                TcpClient cClient;
                try { cClient = m_cListener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(cClient)) { IsBackground = true }.Start();
            }
        }

        #region HTTP
        void Serve(TcpClient cClient)
        {
            using (cClient)
            using (var cSsl = new SslStream(cClient.GetStream()))
            {
                try
                {
                    cSsl.AuthenticateAsServer(m_cCertificate, false, SslProtocols.Tls12, false);
                    var cHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string[] csStart = ReadLine(cSsl).Split(' ');
                    for (string csLine; (csLine = ReadLine(cSsl)).Length > 0;)
                    {
                        int n = csLine.IndexOf(':');
                        cHeaders[csLine.Substring(0, n).Trim()] = csLine.Substring(n + 1).Trim();
                    }
                    if (cHeaders.TryGetValue("Expect", out var csExpect) && csExpect.StartsWith("100"))
                        Write(cSsl, "HTTP/1.1 100 Continue\r\n\r\n");
                    byte[] cBody = ReadBody(cSsl, cHeaders);

                    string csSession = null;
                    if (cHeaders.TryGetValue("Cookie", out var csCookie))
                        csSession = csCookie.Split(';').Select(c => c.Trim()).Where(c => c.StartsWith("RBSESSION=")).Select(c => c.Substring(10)).FirstOrDefault();

                    string csPath = csStart[1], csType = "text/plain", csSetCookie = null, csReply = "RealBIM stand-in";
                    if (csStart[0] == "POST" && csPath.StartsWith("/realbim/services"))
                    {
                        csType = "text/xml; charset=utf-8";
                        csReply = Soap(cBody, ref csSession, out csSetCookie);
                    }
                    else if (csStart[0] == "POST" && csPath.StartsWith("/realbim/rest/"))
                    {
                        csType = "application/json";
                        csReply = Rest(csPath.Substring(csPath.LastIndexOf('/') + 1), cHeaders.TryGetValue("Content-Type", out var csCt) ? csCt : "", cBody, ref csSession, out csSetCookie);
                    }
                    byte[] cOut = Encoding.UTF8.GetBytes(csReply);
                    Write(cSsl, "HTTP/1.1 200 OK\r\nContent-Type: " + csType + "\r\nContent-Length: " + cOut.Length + "\r\n"
                        + (csSetCookie != null ? "Set-Cookie: RBSESSION=" + csSetCookie + "; path=/\r\n" : "") + "Connection: close\r\n\r\n");
                    cSsl.Write(cOut, 0, cOut.Length);
                    cSsl.Flush();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("RealBIM stand-in: " + ex.Message);
                }
            }
        }

        static string ReadLine(Stream cIn)
        {
            var cLine = new StringBuilder();
            for (int c; (c = cIn.ReadByte()) != '\n';)
            {
                if (c < 0) throw new IOException("connection closed");
                if (c != '\r') cLine.Append((char)c);
            }
            return cLine.ToString();
        }

        static byte[] ReadBody(Stream cIn, Dictionary<string, string> cHeaders)
        {
            var cBody = new MemoryStream();
            if (cHeaders.TryGetValue("Transfer-Encoding", out var csTe) && csTe.Contains("chunked"))
            {
                for (int n; (n = Convert.ToInt32(ReadLine(cIn).Split(';')[0], 16)) > 0; ReadLine(cIn))
                    Copy(cIn, cBody, n);
                ReadLine(cIn);
            }
            else if (cHeaders.TryGetValue("Content-Length", out var csLen))
                Copy(cIn, cBody, int.Parse(csLen));
            return cBody.ToArray();
        }

        static void Copy(Stream cIn, Stream cOut, int nCount)
        {
            byte[] cBuf = new byte[65536];
            for (int n; nCount > 0 && (n = cIn.Read(cBuf, 0, Math.Min(cBuf.Length, nCount))) > 0; nCount -= n)
                cOut.Write(cBuf, 0, n);
            if (nCount > 0) throw new IOException("body cut short");
        }

        static void Write(Stream cOut, string csText)
        {
            byte[] cBytes = Encoding.ASCII.GetBytes(csText);
            cOut.Write(cBytes, 0, cBytes.Length);
        }
        #endregion

        #region SOAP and rest
        string Soap(byte[] cBody, ref string csSession, out string csSetCookie)
        {
            XNamespace ns = "urn:bim_wsdl", env = "http://schemas.xmlsoap.org/soap/envelope/";
            XElement cCall = XDocument.Parse(Encoding.UTF8.GetString(cBody)).Root.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
            var cFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            byte[] cFile = null;
            foreach (XElement cField in cCall.Descendants().Where(e => e.Name.LocalName == "datafield"))
            {
                string csName = cField.Elements().First(e => e.Name.LocalName == "name").Value;
                string csValue = cField.Elements().First(e => e.Name.LocalName == "value").Value;
                if (csName == "FileBytes")
                    cFile = Convert.FromBase64String(csValue);
                else
                    cFields[csName] = Encoding.UTF8.GetString(Convert.FromBase64String(csValue));
            }
            string csOp = cCall.Name.LocalName;
            Reply cReply = Call(csOp.StartsWith("MAP") ? csOp.Substring(3) : csOp, cFields, cFile, ref csSession, out csSetCookie);

            Func<List<KeyValuePair<string, string>>, XElement> fItem = cItem => new XElement(ns + "item", new XElement(ns + "itemfields",
                cItem.Select(f => new XElement(ns + "itemfield", new XElement(ns + "name", f.Key), new XElement(ns + "value", Convert.ToBase64String(Encoding.UTF8.GetBytes(f.Value)))))));
            var cReturn = new XElement(ns + "return", new XElement(ns + "state", cReply.State), new XElement(ns + "ErrorMessage", cReply.Error));
            if (cReply.Key != null)
                cReturn.Add(cReply.IsList ? new XElement(ns + cReply.Key, cReply.Items.Select(fItem)) : new XElement(ns + cReply.Key, fItem(cReply.Items[0]).Elements()));
            return new XDocument(new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "s", env),
                new XElement(env + "Body", new XElement(ns + (csOp + "Response"), cReturn)))).ToString(SaveOptions.DisableFormatting);
        }

        static readonly Dictionary<string, string> RestOps = new Dictionary<string, string> { { "Login", "Login" }, { "ProjectNew", "ProjectNew" }, { "ProjectDelete", "ProjectDelete" }, { "ResourceUpload", "ProjectResourceUpload" } };

        string Rest(string csRoute, string csContentType, byte[] cBody, ref string csSession, out string csSetCookie)
        {
            var cFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            byte[] cFile = null;
            var cLatin1 = Encoding.GetEncoding(28591);
            if (csContentType.StartsWith("multipart/form-data"))
            {
                string csBoundary = "--" + csContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
                foreach (string csPart in cLatin1.GetString(cBody).Split(new[] { csBoundary }, StringSplitOptions.None).Skip(1))
                {
                    int n = csPart.IndexOf("\r\n\r\n");
                    if (n < 0) continue;
                    string csHead = csPart.Substring(0, n), csData = csPart.Substring(n + 4, csPart.Length - n - 6);
                    string csName = csHead.Split(new[] { "name=" }, StringSplitOptions.None)[1].Split(';', '\r')[0].Trim('"');
                    if (csHead.Contains("filename="))
                    {
                        cFile = cLatin1.GetBytes(csData);
                        cFields["FileName"] = csHead.Split(new[] { "filename=" }, StringSplitOptions.None)[1].Split(';', '\r')[0].Trim('"');
                    }
                    else cFields[csName] = Encoding.UTF8.GetString(cLatin1.GetBytes(csData));
                }
            }
            else
            {
                foreach (string csPair in Encoding.UTF8.GetString(cBody).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] cKv = csPair.Split('=');
                    cFields[WebUtility.UrlDecode(cKv[0])] = WebUtility.UrlDecode(cKv.Length > 1 ? cKv[1] : "");
                }
            }
            Reply cReply = Call(RestOps.TryGetValue(csRoute, out var csOp) ? csOp : csRoute, cFields, cFile, ref csSession, out csSetCookie);

            var cJson = new JObject { ["state"] = new JObject { ["id"] = cReply.State, ["value"] = cReply.Error } };
            if (cReply.Key != null)
                cJson[cReply.Key] = new JObject(cReply.Items[0].Select(f => new JProperty(f.Key, int.TryParse(f.Value, out int n) ? (JToken)n : f.Value)));
            return cJson.ToString();
        }
        #endregion

        #region Store
        Reply Call(string csOp, Dictionary<string, string> cFields, byte[] cFile, ref string csSession, out string csSetCookie)
        {
            csSetCookie = null;
            lock (this)
            {
                if (csOp == "Login")
                {
                    string csUser = Get(cFields, "username"), csPwd;
                    if (!m_cUsers.TryGetValue(csUser, out csPwd) || !(Get(cFields, "password") == csPwd || string.Equals(Get(cFields, "passwordMD5"), Md5(csPwd), StringComparison.OrdinalIgnoreCase)))
                        return Reply.Fail("1", "Wrong username or password");
                    csSession = csSetCookie = Guid.NewGuid().ToString("N");
                    m_cSessions[csSession] = csUser;
                    return Item("user", new KeyValuePair<string, string>("userid", (Array.IndexOf(m_cUsers.Keys.ToArray(), csUser) + 1).ToString()),
                        new KeyValuePair<string, string>("username", csUser));
                }
                if (csSession == null || !m_cSessions.ContainsKey(csSession))
                    return Reply.Fail("2", "Not logged in");

                Project cProject = Projects.FirstOrDefault(p => p.Oid.ToString() == Get(cFields, "ProjectId"));
                Resource cResource = Resources.FirstOrDefault(r => r.Oid.ToString() == Get(cFields, "ResourceId"));
                switch (csOp)
                {
                    case "IsLogged":
                    case "ProjectResourcesTypeList":
                        return new Reply();
                    case "Logout":
                        m_cSessions.Remove(csSession);
                        return new Reply();
                    case "ProjectsList":
                        return new Reply { Key = "projects", IsList = true, Items = Projects.Select(ProjectFields).ToList() };
                    case "ProjectNew":
                        if (string.IsNullOrWhiteSpace(Get(cFields, "ProjectTitle")))
                            return Reply.Fail("3", "Project title is required");
                        cProject = new Project { Oid = m_nNextOid++ };
                        Projects.Add(cProject);
                        Edit(cProject, cFields);
                        return new Reply { Key = "project", Items = { ProjectFields(cProject) } };
                }
                if (csOp == "ProjectResourceEdit" || csOp == "ProjectResourceDelete" || csOp.StartsWith("ProjectResourceAcl"))
                {
                    if (cResource == null)
                        return Reply.Fail("5", "Resource not found");
                }
                else if (cProject == null)
                    return Reply.Fail("4", "Project not found");
                switch (csOp)
                {
                    case "ProjectEdit":
                        Edit(cProject, cFields);
                        return new Reply();
                    case "ProjectDelete":
                        Projects.Remove(cProject);
                        Resources.RemoveAll(r => r.ProjectId == cProject.Oid);
                        return new Reply();
                    case "ProjectAclList":
                    case "ProjectSend":
                        return new Reply();
                    case "ProjectResourcesList":
                        return new Reply { Key = "resources", IsList = true, Items = Resources.Where(r => r.ProjectId == cProject.Oid).Select(ResourceFields).ToList() };
                    case "ProjectResourceUpload":
                        if (cFile == null || !DateTime.TryParse(Get(cFields, "Date"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime cDate))
                            return Reply.Fail("6", "File and date are required");
                        cResource = new Resource { Oid = m_nNextOid++, ProjectId = cProject.Oid, FileName = Get(cFields, "FileName"), Type = Get(cFields, "Type"), Date = cDate.ToString("yyyy-MM-dd HH:mm:ss"), Bytes = cFile };
                        Resources.Add(cResource);
                        return new Reply { Key = "resource", Items = { ResourceFields(cResource) } };
                    case "ProjectResourceEdit":
                        cResource.FileName = Get(cFields, "FileName") ?? cResource.FileName;
                        return new Reply();
                    case "ProjectResourceDelete":
                        Resources.Remove(cResource);
                        return new Reply();
                    case "ProjectResourceAclNew":
                    case "ProjectResourceAclDelete":
                        foreach (string csId in (Get(cFields, "Ids") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            cResource.Acl.Remove(int.Parse(csId));
                            if (csOp == "ProjectResourceAclNew") cResource.Acl.Add(int.Parse(csId));
                        }
                        return new Reply();
                }
                return Reply.Fail("9", "Unknown operation " + csOp);
            }
        }

        static string Get(Dictionary<string, string> cFields, string csName) { return cFields.TryGetValue(csName, out var csValue) ? csValue : null; }

        static string Md5(string csText)
        {
            using (var cMd5 = MD5.Create())
                return string.Concat(cMd5.ComputeHash(Encoding.UTF8.GetBytes(csText)).Select(b => b.ToString("x2")));
        }

        static Reply Item(string csKey, params KeyValuePair<string, string>[] cFields) { return new Reply { Key = csKey, Items = { cFields.ToList() } }; }

        static void Edit(Project cProject, Dictionary<string, string> cFields)
        {
            cProject.Title = Get(cFields, "ProjectTitle") ?? cProject.Title;
            cProject.DateType = Get(cFields, "DateType") ?? cProject.DateType;
            if (Get(cFields, "DateCustomJson") is string csDates) cProject.Dates = JArray.Parse(csDates).Select(t => (string)t).ToList();
            if (Get(cFields, "DateCustomLabelJson") is string csLabels) cProject.Labels = JArray.Parse(csLabels).Select(t => (string)t).ToList();
        }

        static List<KeyValuePair<string, string>> ProjectFields(Project cProject)
        {
            var cExt = new JObject { ["ExtensionField"] = new JArray(
                new JObject { ["Key"] = "DateSelect", ["Value"] = cProject.DateType },
                new JObject { ["Key"] = "DateCustomJson", ["Value"] = new JArray(cProject.Dates).ToString(Newtonsoft.Json.Formatting.None) },
                new JObject { ["Key"] = "DateCustomLabelJson", ["Value"] = new JArray(cProject.Labels).ToString(Newtonsoft.Json.Formatting.None) }) };
            return new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Oid", cProject.Oid.ToString()),
                new KeyValuePair<string, string>("Title", cProject.Title), new KeyValuePair<string, string>("ExtendedFields", cExt.ToString(Newtonsoft.Json.Formatting.None)) };
        }

        static List<KeyValuePair<string, string>> ResourceFields(Resource cResource)
        {
            return new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Oid", cResource.Oid.ToString()),
                new KeyValuePair<string, string>("ProjectId", cResource.ProjectId.ToString()), new KeyValuePair<string, string>("Type", cResource.Type),
                new KeyValuePair<string, string>("IssueDate", cResource.Date), new KeyValuePair<string, string>("FileName", cResource.FileName) };
        }
        #endregion
    }
}
