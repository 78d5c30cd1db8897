/*
 * Holds a REST call's status and dynamically typed result; Error never returns null but gives an
 * exception with an empty message when none was set.
 */
using System;

namespace InstantCore.Managers
{
    public class RestResult
    {
        private Exception _error;

        public InstantStatus Status { get; set; }
        public dynamic Result { get; set; }
        public Exception Error { get => _error != null ? _error : new Exception(""); set => _error = value; }

        public RestResult(InstantStatus eStatus, object cResult)
        {
            this.Status = eStatus;
            this.Result = cResult;
        }

        public RestResult() { }
    }
}
