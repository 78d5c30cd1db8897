using System;
using System.Collections.Generic;

using Utility;

using RentaRo.Api.Managers;
using RentaRo.Api.Models;

namespace RentaRo.Api.Apis.MPLicenseWeb
{
    /// <summary>
    /// The API results.
    /// </summary>
    public class ApiResults
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ApiResults()
        {
        }

        /// <summary>
        /// Used to return count.
        /// </summary>
        public class CountResult : RestResult
        {
            /// <summary>
            /// Total.
            /// </summary>
            public int Total;

            /// <summary>
            /// Constructor
            /// </summary>
            public CountResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public CountResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public CountResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return licenses.
        /// </summary>
        public class LicensesResult : RestResult
        {
            /// <summary>
            /// Licenses.
            /// </summary>
            public List<LicenseRestModel> Licenses;

            /// <summary>
            /// Constructor
            /// </summary>
            public LicensesResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicensesResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicensesResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return license.
        /// </summary>
        public class LicenseResult : RestResult
        {
            /// <summary>
            /// License.
            /// </summary>
            public LicenseRestModel License;

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return license key.
        /// </summary>
        public class GenerateLicenseKeyResult : RestResult
        {
            /// <summary>
            /// License  key.
            /// </summary>
            public string LicenseKey;

            /// <summary>
            /// Constructor
            /// </summary>
            public GenerateLicenseKeyResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public GenerateLicenseKeyResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public GenerateLicenseKeyResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return license activations.
        /// </summary>
        public class LicenseActivationsResult : RestResult
        {
            /// <summary>
            /// Licenses activations.
            /// </summary>
            public List<LicenseActivationRestModel> LicenseActivations;

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseActivationsResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseActivationsResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseActivationsResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return license activation.
        /// </summary>
        public class LicenseActivationResult : RestResult
        {
            /// <summary>
            /// License activation.
            /// </summary>
            public LicenseActivationRestModel LicenseActivation;

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseActivationResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseActivationResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseActivationResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return license attribute.
        /// </summary>
        public class LicenseAttributeResult : RestResult
        {
            /// <summary>
            /// License attribute.
            /// </summary>
            public LicenseAttributeRestModel LicenseAttribute;

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseAttributeResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseAttributeResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseAttributeResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return hardware keys.
        /// </summary>
        public class LicenseHardwareKeysResult : RestResult
        {
            /// <summary>
            /// Hardware keys.
            /// </summary>
            public List<LicenseHardwareKeyRestModel> HardwareKeys;

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeysResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeysResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeysResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return hardware key.
        /// </summary>
        public class LicenseHardwareKeyResult : RestResult
        {
            /// <summary>
            /// Hardware key.
            /// </summary>
            public LicenseHardwareKeyRestModel HardwareKey;

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeyResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeyResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeyResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return hardware key activations.
        /// </summary>
        public class LicenseHardwareKeyActivationsResult : RestResult
        {
            /// <summary>
            /// Hardware key activations.
            /// </summary>
            public List<LicenseHardwareKeyActivationRestModel> Activations;

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeyActivationsResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeyActivationsResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeyActivationsResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return hardware key activation.
        /// </summary>
        public class LicenseHardwareKeyActivationResult : RestResult
        {
            /// <summary>
            /// Hardware key activation.
            /// </summary>
            public LicenseHardwareKeyActivationRestModel Activation;

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeyActivationResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeyActivationResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public LicenseHardwareKeyActivationResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }
    }
}
