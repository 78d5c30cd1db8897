using System;
using Newtonsoft.Json.Linq;
using static Utility.Status;

namespace RentaRo.Api.Managers
{
    /// <summary>
    /// Result of one REST call: the status (the reply's "Status" when it has one), the error, the
    /// parsed reply and, in debug mode, the time the call took.
    /// </summary>
    public class RestResult
    {
        public eStatus Status { get; set; }
        public Exception Error { get; set; }
        public JObject Result { get; set; }
        public long ExecutionTime { get; set; }

        public RestResult()
        {
        }

        public RestResult(eStatus eStatus, Exception cException = null)
        {
            Status = eStatus;
            Error = cException;
        }

        public RestResult(eStatus eStatus, string csError) : this(eStatus, new Exception(csError))
        {
        }
    }
}
