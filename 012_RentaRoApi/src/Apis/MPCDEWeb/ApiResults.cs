/*
 * Defines one result type for each kind of MPCDEWeb response. Each type derives from RestResult
 * and adds the typed fields that the request methods fill from the keys of Result. Those fields
 * are only assigned after an e_OK status, so after a failure they keep their default of null.
 * Every nested type has the same three constructors: a parameterless one, one taking a status with
 * an optional exception, and one taking a status with error text.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RentaRo.Api.Managers;
using RentaRo.Api.Models;

namespace RentaRo.Api.Apis.MPCDEWeb
{
    /// <summary>
    /// Serves only as a container for the nested result types; its own constructor does nothing.
    /// </summary>
    public class ApiResults
    {
        public ApiResults()
        {

        }
        public class CDEProjectsResult : RestResult
        {
            public List<CDEProjectRestModel> CDEProjects;
            public CDEProjectsResult() : base() { }

            /// <summary>
            /// The request methods use this overload in their catch blocks, passing
            /// e_GENERIC_EXCEPTION and the caught exception.
            /// </summary>
            public CDEProjectsResult(Utility.Status.eStatus eStatus, System.Exception cException = null) : base(eStatus, cException) { }

            public CDEProjectsResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }

        public class CDEProjectResult : RestResult
        {
            public CDEProjectRestModel CDEProject;
            public CDEProjectResult() : base() { }

            public CDEProjectResult(Utility.Status.eStatus eStatus, System.Exception cException = null) : base(eStatus, cException) { }

            public CDEProjectResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }

        public class CDEFolderResult : RestResult
        {
            public CDEFolderRestModel CDEFolder;
            public CDEFolderResult() : base() { }

            public CDEFolderResult(Utility.Status.eStatus eStatus, System.Exception cException = null) : base(eStatus, cException) { }

            public CDEFolderResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Shared by five calls that fill different fields. GetItem and the Json completion set
        /// only CDEItem. The shadow init sets CDEItem, CDEHandler and CDECredential, the shadow
        /// completion sets CDEItem and CDEComponents, and the Json init sets all four.
        /// </summary>
        public class CDEItemResult : RestResult
        {
            public CDEItemRestModel CDEItem;
            public CDEHandlerRestModel CDEHandler;
            public List<CDEComponentRestModel> CDEComponents;
            /// <summary>
            /// Filled from the Credential token of an init response, with both keys and values as
            /// strings.
            /// </summary>
            public Dictionary<string, string> CDECredential;
            public CDEItemResult() : base() { }

            public CDEItemResult(Utility.Status.eStatus eStatus, System.Exception cException = null) : base(eStatus, cException) { }

            public CDEItemResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }

        public class CDELicenseResult : RestResult
        {
            public CDELicenseRestModel CDELicense;
            public CDELicenseResult() : base() { }

            public CDELicenseResult(Utility.Status.eStatus eStatus, System.Exception cException = null) : base(eStatus, cException) { }

            public CDELicenseResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }
        public class CDEHandlerResult : RestResult
        {
            public CDEHandlerRestModel CDEHandler;
            public CDEHandlerResult() : base() { }

            public CDEHandlerResult(Utility.Status.eStatus eStatus, System.Exception cException = null) : base(eStatus, cException) { }

            public CDEHandlerResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }

        public class CDERestResult : RestResult
        {
            /// <summary>
            /// Typed as object because it holds the raw Result value of rollback responses without
            /// conversion.
            /// </summary>
            public object CDEResult;
            public CDERestResult() : base() { }

            public CDERestResult(Utility.Status.eStatus eStatus, System.Exception cException = null) : base(eStatus, cException) { }

            public CDERestResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Returned by both share creation and share removal, and each fills CDEShare from the
        /// Share key.
        /// </summary>
        public class CDEShareResult : RestResult
        {
            public CDEShareRestModel CDEShare;
            public CDEShareResult() : base() { }

            public CDEShareResult(Utility.Status.eStatus eStatus, System.Exception cException = null) : base(eStatus, cException) { }

            public CDEShareResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }
    }
}
