// Part of the stand-in servers: the HTTP listener on 127.0.0.1 that the REST stand-ins share,
// answering each request on the thread pool.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Servers
{
    public abstract class HttpStandIn : IDisposable
    {
        readonly HttpListener m_cListener = new HttpListener();

        /// <summary>Base address, e.g. http://127.0.0.1:5080/</summary>
        public string BaseUrl { get; }

        /// <summary>A port free on 127.0.0.1 now (for servers and brokers that tests start).</summary>
        public static int FreePort()
        {
            var cProbe = new TcpListener(IPAddress.Loopback, 0);
            cProbe.Start();
            int nPort = ((IPEndPoint)cProbe.LocalEndpoint).Port;
            cProbe.Stop();
            return nPort;
        }

        protected HttpStandIn(int nPort)
        {
            BaseUrl = $"http://127.0.0.1:{nPort}/";
        }

        /// <summary>Starts answering; called once the server's state is set up.</summary>
        protected void StartListening()
        {
            m_cListener.Prefixes.Add(BaseUrl);
            m_cListener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose() => m_cListener.Close();

        void Listen()
        {
            while (m_cListener.IsListening)
            {
                HttpListenerContext cContext;
                try { cContext = m_cListener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(cContext));
            }
        }

        protected abstract void Answer(HttpListenerContext cContext);
    }
}
