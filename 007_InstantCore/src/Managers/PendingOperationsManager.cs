/*
 * Declares the abstract contract for queuing operations that could not run and executing them
 * later, along with the stored PendingOperation record: a type plus its string parameters,
 * serialized with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace InstantCore.Managers
{
    public abstract class PendingOperationsManager
    {
        public List<PendingOperation> pendingOperations;
        public bool isRunning;

        public abstract void ProcessPendingOperations();
        public abstract void Execute(PendingOperation operation);
    }

    public class PendingOperation
    {

        public OperationType type;
        public List<string> @params;
        /// <summary>
        /// Left out of JSON, so a reloaded operation starts with the enum default, Completed.
        /// </summary>
        [JsonIgnore] public OperationResult result;

        public PendingOperation() { }
        public PendingOperation(OperationType type, params string[] @params)
        {
            this.type = type;
            // The stats manager passes one parameter, the full GET query string.
            this.@params = @params.ToList();
        }

        public enum OperationResult
        {
            Completed,
            Postponed,
            Error
        }

        public enum OperationType
        {
            PostRequest,
            GetRequest,
            Notification,
            EventSign
        }
    }
}
