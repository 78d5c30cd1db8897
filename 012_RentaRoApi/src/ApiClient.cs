using RentaRo.Api.Managers;
using RentaRo.Api.Models;

namespace RentaRo.Api
{
    /// <summary>
    /// One connection to the service: the settings, the REST manager every request class shares,
    /// and the visitor signed in by the last successful login.
    /// </summary>
    public class ApiClient
    {
        public ApiClientSettings Settings { get; private set; }
        public RESTManager RestManager { get; private set; }
        public MPVisitorRestModel Visitor { get; set; }
        public bool HasAccess { get; set; }

        public ApiClient(ApiClientSettings cSettings)
        {
            Settings = cSettings;
            RestManager = new RESTManager(cSettings);
        }
    }
}
