namespace SolnoNex.WebApi
{
    using System;
    using System.Net;
    using System.Net.Http;

    /// <summary>
    /// HTTP client of the RealBIM rest api: relative paths resolve against the base url, and the
    /// session cookie set by the login is kept for the later calls.
    /// </summary>
    public class RalroNoRestConnection
    {
        public HttpClient Client { get; private set; }

        public void Connect(string csBaseUrl, bool bUseProxy, string csProxyIp, string csProxyLogin, string csProxyPsw)
        {
            HttpClientHandler cHandler = new HttpClientHandler() { UseCookies = true, CookieContainer = new CookieContainer() };

            if (bUseProxy)
            {
                cHandler.Proxy = new WebProxy(csProxyIp, true) { Credentials = new NetworkCredential(csProxyLogin, csProxyPsw) };
                cHandler.UseProxy = true;
            }

            Client = new HttpClient(cHandler) { BaseAddress = new Uri(csBaseUrl) };
        }
    }
}
