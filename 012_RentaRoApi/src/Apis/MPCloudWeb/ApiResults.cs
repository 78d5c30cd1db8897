using System;
using System.Collections.Generic;

using Utility;

using RentaRo.Api.Managers;
using RentaRo.Api.Models;

namespace RentaRo.Api.Apis.MPCloudWeb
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
        /// Used to return result of Remote Access.
        /// </summary>
        public class RemoteAccessResult : RestResult
        {
            /// <summary>
            /// Cloud Oid.
            /// </summary>
            public int CloudOid;

            /// <summary>
            /// Constructor
            /// </summary>
            public RemoteAccessResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public RemoteAccessResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public RemoteAccessResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return clouds.
        /// </summary>
        public class CloudsResult : RestResult
        {
            /// <summary>
            /// Clouds.
            /// </summary>
            public List<CloudRestModel> Clouds;

            /// <summary>
            /// Constructor
            /// </summary>
            public CloudsResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public CloudsResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public CloudsResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return cloud deployments.
        /// </summary>
        public class CloudDeploymentsResult : RestResult
        {
            /// <summary>
            /// Deployments.
            /// </summary>
            public List<CloudDeploymentRestModel> Deployments;

            /// <summary>
            /// Constructor
            /// </summary>
            public CloudDeploymentsResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public CloudDeploymentsResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public CloudDeploymentsResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }

        /// <summary>
        /// Used to return cloud deployment.
        /// </summary>
        public class CloudDeploymentResult : RestResult
        {
            /// <summary>
            /// Deployment.
            /// </summary>
            public CloudDeploymentRestModel Deployment;

            /// <summary>
            /// Constructor
            /// </summary>
            public CloudDeploymentResult() : base()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public CloudDeploymentResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public CloudDeploymentResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {
            }
        }
    }
}
