/*
 * Holds the relative admin route strings for the license service as public constants, grouped by
 * resource: licenses, license attributes, license activations, hardware keys and hardware key
 * activations.
 */
namespace RentaRo.Api.Apis.MPLicenseWeb
{
    public class APICalls
    {
        /// <summary>
        /// Every route shares the admin/MPLicenseWeb prefix and has no leading slash, so it is
        /// meant to be joined to a base address; changing a string changes which server action is
        /// called.
        /// </summary>
        public const string LICENSE_SAVE = "admin/MPLicenseWeb/License/Save";
        public const string LICENSES_GET = "admin/MPLicenseWeb/License/Index";
        public const string LICENSES_GET_COUNT = "admin/MPLicenseWeb/License/GetCount";

        public const string LICENSE_GENERATE_LICENSE_KEY = "admin/MPLicenseWeb/License/GenerateLicenseKey";

        public const string LICENSE_ATTRIBUTE_SET_VALUE_BY_OID = "admin/MPLicenseWeb/LicenseAttribute/SetValueByOid";

        public const string LICENSE_ACTIVATION_SAVE = "admin/MPLicenseWeb/LicenseActivation/Save";
        public const string LICENSE_ACTIVATIONS_GET = "admin/MPLicenseWeb/LicenseActivation/Index";
        public const string LICENSE_ACTIVATIONS_GET_COUNT = "admin/MPLicenseWeb/LicenseActivation/GetCount";


        public const string LICENSE_HARDWARE_KEY_SAVE = "admin/MPLicenseWeb/HardwareKey/Save";
        public const string LICENSE_HARDWARE_KEYS_GET = "admin/MPLicenseWeb/HardwareKey/Index";
        public const string LICENSE_HARDWARE_KEYS_GET_COUNT = "admin/MPLicenseWeb/HardwareKey/GetCount";
        /// <summary>
        /// Only the hardware key group has a second count route, GetMacCount, beside its plain
        /// GetCount.
        /// </summary>
        public const string LICENSE_HARDWARE_KEYS_GET_MAC_COUNT = "admin/MPLicenseWeb/HardwareKey/GetMacCount";

        public const string LICENSE_HARDWARE_KEY_ACTIVATION_SAVE = "admin/MPLicenseWeb/HardwareKeyActivation/Save";
        public const string LICENSE_HARDWARE_KEY_ACTIVATIONS_GET = "admin/MPLicenseWeb/HardwareKeyActivation/Index";
        /// <summary>
        /// This constant is named GET_ACTIVATIONS_COUNT rather than ACTIVATIONS_GET_COUNT like its
        /// siblings, so search by the route string when looking for users.
        /// </summary>
        public const string LICENSE_HARDWARE_KEY_GET_ACTIVATIONS_COUNT = "admin/MPLicenseWeb/HardwareKeyActivation/GetCount";
    }
}
