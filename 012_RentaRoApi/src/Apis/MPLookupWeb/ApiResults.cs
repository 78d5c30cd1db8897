/*
 * Typed result and payload classes for the lookup requests. Each result class extends RestResult
 * with the fields that ApiRequests fills from the raw Result after a successful post. Each also
 * offers a parameterless constructor and two failure constructors, taking an exception or an error
 * string, that forward to RestResult.
 */
using RentaRo.Api.Managers;
using System;
using System.Collections.Generic;
using System.Net.Http;



using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

using RestSharp;
using System.Security.Policy;
using RentaRo.Api.Models;

namespace RentaRo.Api.Apis.MPLookupWeb
{
    /// <summary>
    /// Contains only nested types and acts as their container.
    /// </summary>
    public class ApiResults
    {
        public class LookupResolveResult : RestResult
        {
            public string ResolveUrl { get; set; }

            public LookupResolveResult() : base() { }
            public LookupResolveResult(Utility.Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public LookupResolveResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }

        public class TransactionGetResult : RestResult
        {
            public TransactionLKRestModel Transaction { get; set; }

            public TransactionGetResult() : base() { }
            public TransactionGetResult(Utility.Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public TransactionGetResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }
        /// <summary>
        /// Total is declared but GetTransactions never sets it, so it reads 0.
        /// </summary>
        public class TransactionsGetResult : RestResult
        {
            public List<TransactionLKRestModel> Transactions { get; set; }
            public int Total { get; set; }

            public TransactionsGetResult() : base() { }
            public TransactionsGetResult(Utility.Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public TransactionsGetResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }
        public class SlotGetResult : RestResult
        {
            public List<SlotLKRestModel> Slots { get; set; }
            /// <summary>
            /// AddSlots fills only Slots; Total keeps its default of 0.
            /// </summary>
            public int Total { get; set; }

            public SlotGetResult() : base() { }
            public SlotGetResult(Utility.Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public SlotGetResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }


        /// <summary>
        /// Shared by AllocateUrl, which fills Lookup and Total, and UnbindUrl, which sets Total and
        /// leaves Lookup empty.
        /// </summary>
        public class LookupBaseResult : RestResult
        {
            public List<LookupBaseRestModel> Lookup { get; set; }
            public int Total { get; set; }

            public LookupBaseResult() : base() { }
            public LookupBaseResult(Utility.Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public LookupBaseResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }
        /// <summary>
        /// Each Allocations item is mapped onto this type by ToObject, so its property names must
        /// match the JSON keys the server sends.
        /// </summary>
        public class LookupBaseRestModel
        {
            public int Oid { get; set; }
            public DateTime Entry { get; set; }
            public string ResolveUrl { get; set; }
            public int Slot { get; set; }
            public LookupBaseRestModel() { }
        }
        /// <summary>
        /// Serialized as {"Url":...,"ResUrl":...} for both the allocate and unbind routes.
        /// </summary>
        public class LookupAssociateUrlRestModel
        {
            public string Url { get; set; }
            public string ResUrl { get; set; }
            public LookupAssociateUrlRestModel() { }
        }
        /// <summary>
        /// Its property names become the JSON keys posted to the resolve route, so renaming them
        /// changes the request body.
        /// </summary>
        public class DispatchModel
        {
            public string p { get; set; }
            public string t { get; set; }
            public DispatchModel() { }
        }
    }
}
