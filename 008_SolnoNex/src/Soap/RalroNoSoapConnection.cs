/*
 * Creates clients for the SOAP service over HTTPS and closes them again. ConnectService builds a
 * new transport-secured binding on each call, with size quotas at their maximum and ten-minute
 * timeouts, and returns a client aimed at the given URL. Proxy settings are process-wide: the
 * first call that asks for a proxy installs it as the default for all web requests, and later
 * calls reuse it. A client from ConnectService is handed to Disconnect when done.
 */
namespace SolnoNex.Soap
{
    using System;
    using System.Net;
    using System.ServiceModel;
    using SolnoNex.RalroNoService;


    public class RalroNoSoapConnection
    {
        /// <summary>
        /// Set by the first call with bUseProxy true; proxy arguments of later calls are ignored
        /// while it is non-null.
        /// </summary>
        private static WebProxy m_cWebProxy;

        /// <summary>
        /// 
        /// RalroNo Web service connection
        /// 
        /// </summary>
        public static RalroNoService.bim_wsdlPortTypeClient ConnectService(string csServiceUrl , string csServiceEndPoint , bool bUseProxy,
                                                                                    string csProxyIp , string csProxyLogin , string csProxyPsw,
                                                                                    bool bAllowCookie = true )
        {
            try
            {
                // Connexion par certificat SSL
                var cWebServiceBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);

                cWebServiceBinding.Name = csServiceEndPoint;
                cWebServiceBinding.MaxReceivedMessageSize = System.Int32.MaxValue;
                // BasicHttpBinding in buffered mode requires MaxBufferSize to equal
                // MaxReceivedMessageSize, so both are raised together.
                cWebServiceBinding.MaxBufferSize = int.MaxValue;
                cWebServiceBinding.MaxBufferPoolSize = System.Int32.MaxValue;
                cWebServiceBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                cWebServiceBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                cWebServiceBinding.ReaderQuotas.MaxDepth = int.MaxValue;
                cWebServiceBinding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
                cWebServiceBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                cWebServiceBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                // TimeSpan(0, 10, 00) is ten minutes, used alike for open, close, send and
                // receive.
                cWebServiceBinding.OpenTimeout = new TimeSpan(0, 10, 00);              
                cWebServiceBinding.CloseTimeout = new TimeSpan(0, 10, 00);
                cWebServiceBinding.SendTimeout = new TimeSpan(0, 10, 00);
                cWebServiceBinding.ReceiveTimeout = new TimeSpan(0, 10, 00);
                cWebServiceBinding.AllowCookies = bAllowCookie;

                // Proxy config
                if ( bUseProxy && m_cWebProxy == null )
                {
                    // The true argument makes local addresses bypass the proxy.
                    m_cWebProxy = new WebProxy(csProxyIp, true);
                    m_cWebProxy.Credentials = new NetworkCredential(csProxyLogin, csProxyPsw);
                    WebRequest.DefaultWebProxy = m_cWebProxy;
                    // With Expect100Continue off, requests to this URL send their body without
                    // first waiting for a 100 Continue reply.
                    ServicePointManager.FindServicePoint(csServiceUrl, m_cWebProxy).Expect100Continue = false;
                }

                // Finally WebSevice client connecting
                return new   RalroNoService.bim_wsdlPortTypeClient(cWebServiceBinding, new EndpointAddress(new Uri(csServiceUrl)));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void Disconnect( RalroNoService.bim_wsdlPortTypeClient cClient )
        {
            if ( cClient != null )
                cClient.Close();
        }
    }
}
