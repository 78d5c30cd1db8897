/*
 * Cloud and deployment records, each with search criteria whose fields are nullable ints or
 * strings, so any of them can be left unset; a deployment refers to its cloud by CloudOid.
 */
namespace RentaRo.Api.Models
{
    // Cloud and deployment models.
    public class CloudRestModel
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class CloudRestModelSearchCriteria
    {
        public int? Oid { get; set; }
        public string Name { get; set; }
    }

    public class CloudDeploymentRestModel
    {
        public int Oid { get; set; }
        public int CloudOid { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Nullable, so a deployment can exist with no licence.
        /// </summary>
        public int? LicenseOid { get; set; }
    }

    public class CloudDeploymentRestModelSearchCriteria
    {
        public int? Oid { get; set; }
        public int? CloudOid { get; set; }
        public string Url { get; set; }
    }
}
