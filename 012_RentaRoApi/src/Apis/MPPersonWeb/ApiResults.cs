/*
 * Result types for the person requests. Each extends RestResult with public fields that
 * ApiRequests fills after a successful post, and forwards its two failure constructors to
 * RestResult.
 */
using RentaRo.Api.Managers;
using RentaRo.Api.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;



using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

using RestSharp;
using System.Security.Policy;

namespace RentaRo.Api.Apis.MPPersonWeb
{
    public class ApiResults 
    {
        public class VisitorResult : RestResult
        {
            /// <summary>
            /// Starts as null and stays null on any failure; the login methods return failure
            /// rather than success with a null Visitor.
            /// </summary>
            public MPVisitorRestModel Visitor = null;

            public VisitorResult() : base() { }
            public VisitorResult(Utility.Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public VisitorResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }
        public class PersonsResult : RestResult
        {
            /// <summary>
            /// Stays 0 when the response has no Total key.
            /// </summary>
            public int Total;
            /// <summary>
            /// Null on failure; on success GetPersons always assigns a list, possibly empty.
            /// </summary>
            public List<PersonRestModel> Persons = null;

            public PersonsResult() : base() { }
            public PersonsResult(Utility.Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public PersonsResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }
        public class PersonResult : RestResult
        {
            public PersonRestModel Person = null;

            public PersonResult() : base() { }
            public PersonResult(Utility.Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public PersonResult(Utility.Status.eStatus eStatus, string csError) : base(eStatus, csError) { }
        }
    }
}
