/*
 * Result types for the pricing requests; each extends RestResult and forwards a status, with an
 * optional exception or error text, to its constructors.
 */
using RentaRo.Api.Managers;
using RentaRo.Api.Models;
using System;
using System.Collections.Generic;
using Utility;

namespace RentaRo.Api.Apis.MPPricingWeb
{
    public class ApiResults
    {
        public ApiResults()
        {
        }

        /// <summary>
        /// Returned by Get; Pricings is filled only when the call succeeded.
        /// </summary>
        public class PricingBaseResult : RestResult
        {
            public List<PricingBaseRestModel> Pricings { get; set; }            
            public int Total { get; set; }
            
            public PricingBaseResult() : base() { }
            public PricingBaseResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public PricingBaseResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Shared by SearchVoices, Search and GetRows; for GetRows, Total is the unfiltered count
        /// while Chapters may hold fewer items.
        /// </summary>
        public class PricingChapterResult : RestResult
        {
            public List<PricingChapterBaseRestModel> Chapters { get; set; }
            public int Total { get; set; }            

            public PricingChapterResult() : base() { }
            public PricingChapterResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public PricingChapterResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }
    }
}
