namespace RentaRo.Api.Apis.MPCloudWeb
{
    /// <summary>
    /// The API calls.
    /// </summary>
    public class APICalls
    {
        /// <summary>
        /// Cloud remote access.
        /// </summary>
        public const string CLOUD_REMOTE_ACCESS = "admin/MPCloudWeb/Cloud/RemoteAccess";

        /// <summary>
        /// Get clouds.
        /// </summary>
        public const string CLOUDS_GET = "admin/MPCloudWeb/Cloud/Index";

        /// <summary>
        /// Get deployments.
        /// </summary>
        public const string DEPLOYMENTS_GET = "admin/MPCloudWeb/Deployment/Index";

        /// <summary>
        /// Get Deployment url by license oid.
        /// </summary>
        public const string DEPLOYMENT_GET_URL_BY_LICENSE_OID = "admin/MPCloudWeb/Deployment/GetUrl";
    }
}
