/*
 * A dialog action that may send a request when run. Only ActionType.GetRequest does any work. For
 * it, buildGetRequest appends the given fields to the Action URL as query parameters, and
 * RESTManager sends a GET whose result is not read. Every other type reports success without doing
 * anything. Any exception is caught and returned as a FAILED result.
 */
using InstantCore.Managers;
using System;
using System.Collections.Generic;

namespace InstantCore.Workflow
{
    public class InstantDialogAction
    {
        public string Label { get; set; }
        public string Action { get; set; }
        public ActionType Type { get; set; }
        public ActionClass Class { get; set; }

        public InstantDialogAction()
        {

        }

        public InstantDialogAction(string action, ActionType type, ActionClass @class = ActionClass.Neutral, string label = "")
        {
            Action = action;
            Type = type;
            Label = label;
            Class = @class;
        }

        /// <summary>
        /// The timeout, -1 by default, goes straight to RESTManager.Get. SUCCESS only means nothing
        /// threw; restResult is never inspected.
        /// </summary>
        public InstantResult Execute(List<InstantDialogField> @params, int timeout = -1)
        {
            InstantResult result = new InstantResult();
            try
            {
                if (Type == ActionType.GetRequest)
                {
                    string csQuery = buildGetRequest(@params);
                    RESTManager manager = new RESTManager(csQuery);
                    RestResult restResult;
                    manager.Get(csQuery, ResultType.String, out restResult, timeout, false);
                }
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch(Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// Values are URL encoded before being appended. A URL without "?" gives "url?&amp;a=1", and
        /// fields with null values are left out.
        /// </summary>
        private string buildGetRequest(List<InstantDialogField> fields)
        {
            string query = Action;
            // A null Action throws here, and Execute turns that into a FAILED result.
            if (!Action.Contains("?"))
            {
                query = query + "?";
            }
            foreach (InstantDialogField field in fields)
            {
                if (field.Value != null)
                {
                    // Field names are appended exactly as given; only the value is escaped.
                    query = query + "&" + field.Name + "=" + Uri.EscapeDataString(field.Value.ToString() ?? "");
                }
            }
            return query;
        }
    }
}
