/*
 * Licence records and their search criteria, linked by Oid: activations and hardware keys point at
 * a licence through LicenseOid, and hardware-key activations point at a key through
 * HardwareKeyOid. Each search criteria class holds only the nullable link field of the record it
 * matches.
 */
namespace RentaRo.Api.Models
{
    // Licence admin models.
    public class LicenseRestModel
    {
        public int Oid { get; set; }
    }

    public class LicenseRestModelSearchCriteria
    {
        public int? Oid { get; set; }
    }

    public class LicenseActivationRestModel
    {
        public int Oid { get; set; }
        public int LicenseOid { get; set; }
    }

    public class LicenseActivationRestModelSearchCriteria
    {
        public int? LicenseOid { get; set; }
    }

    public class LicenseAttributeRestModel
    {
        public int Oid { get; set; }
        /// <summary>
        /// Value is a string, whatever the attribute holds.
        /// </summary>
        public string Value { get; set; }
    }

    public class LicenseHardwareKeyRestModel
    {
        public int Oid { get; set; }
        public int LicenseOid { get; set; }
    }

    public class LicenseHardwareKeyRestModelSearchCriteria
    {
        public int? LicenseOid { get; set; }
    }

    public class LicenseHardwareKeyActivationRestModel
    {
        public int Oid { get; set; }
        public int HardwareKeyOid { get; set; }
    }

    public class LicenseHardwareKeyActivationRestModelSearchCriteria
    {
        public int? HardwareKeyOid { get; set; }
    }
}
