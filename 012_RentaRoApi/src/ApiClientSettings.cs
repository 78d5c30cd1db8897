using log4net;

namespace RentaRo.Api
{
    /// <summary>
    /// Settings read by RESTManager when it builds its client.
    /// </summary>
    public class ApiClientSettings
    {
        /// <summary>
        /// Base address of the service, e.g. http://127.0.0.1:5080/
        /// </summary>
        public string RestUrl { get; set; }
        public bool EnableCookies { get; set; }
        public string JwtToken { get; set; }
        public string UserAgent { get; set; }
        public bool DebugMode { get; set; }
        public ILog Logger { get; set; }
    }
}
