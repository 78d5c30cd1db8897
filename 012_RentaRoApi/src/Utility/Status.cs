using System;

namespace Utility
{
    /// <summary>
    /// Status codes shared by every call and the plain result of the calls that return no data.
    /// The files read the same codes under several spellings; each group below is one value, and a
    /// reply's "Status" number is converted straight into it.
    /// </summary>
    public static class Status
    {
        public enum eStatus
        {
            OK = 0,
            STATUS_OK = OK,
            e_OK = OK,
            SUCCESS = OK,
            Success = OK,

            FAILED = 1,
            FAILURE = FAILED,
            Fail = FAILED,
            STATUS_EXCEPTION = FAILED,

            GENERAL_EXCEPTION = 2,
            EXCEPTION = GENERAL_EXCEPTION,
            e_GENERIC_EXCEPTION = GENERAL_EXCEPTION,
            Error = GENERAL_EXCEPTION,
        }

        public class Result
        {
            public eStatus Status { get; set; }
            public Exception Error { get; set; }

            public Result()
            {
            }

            public Result(eStatus eStatus, string csError) : this(eStatus, new Exception(csError))
            {
            }

            public Result(Exception cException) : this(eStatus.GENERAL_EXCEPTION, cException)
            {
            }

            public Result(eStatus eStatus, Exception cException)
            {
                Status = eStatus;
                Error = cException;
            }
        }
    }
}
