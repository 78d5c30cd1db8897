using System;
using System.Linq;

namespace InstantCore
{
    /// <summary>
    /// Represents a result of a query to the Model side of things, also accoutning for any errors that may have occurred
    /// in the process.
    /// </summary>
    public class InstantResult
    {
        /// <summary>
        /// The status of the result, indicating whether it is an error, whether it is successful, etc.
        /// </summary>
        public InstantStatus Status { get; set; }

        /// <summary>
        /// The exception that occurred with any error, or null for success.
        /// </summary>
        public Exception Error { get; set; } = null;

        /// <summary>
        /// The result object from the query, if the query was successful and returned one.
        /// </summary>
        public object Result { get; set; } = null;
        
        /// <summary>
        /// Initialise the InstantResult with a status and indication of an exception.
        /// </summary>
        /// <param name="eStatus">The status of the result.</param>
        /// <param name="cException">The exception, if any, that occurred.</param>
        public InstantResult(InstantStatus eStatus, Exception cException = null)
        {
            // Status is set before Error so a caller passing only a status still gets a null Error
            // by default.
            this.Status = eStatus;
            // Error is overwritten here even though it already defaults to null, so the latest
            // argument always wins.
            this.Error = cException;
        }

        /// <summary>
        /// Initialise the InstantResult for creating an InstantResult in an Controller.
        /// </summary>
        public InstantResult()
        {

        }

        /// <summary>
        /// Quick check for status.
        /// </summary>
        /// <param name="status">The status to check for.</param>
        /// <returns>T/F whether the instance is of the corresponding status.</returns>
        public bool Is(InstantStatus status)
        {
            // Compares the stored status by value; with the parameterless constructor Status holds
            // the enum's default value until set.
            return Status == status;
        }
    }
}
