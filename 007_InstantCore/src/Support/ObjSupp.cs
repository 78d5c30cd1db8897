/*
 * Tells whether a dynamic value exposes a named member, whatever its runtime shape.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace InstantCore.Support
{
    public static class ObjSupp
    {

        /// <summary>
        /// JObject is checked by top-level keys, ExpandoObject by its keys, anything else by public
        /// properties through reflection; all matches are case-sensitive.
        /// </summary>
        public static bool HasProperty(dynamic obj, string name)
        {
            Type objectType = obj.GetType();

            if (objectType == typeof(JObject))
            {
                return ((JObject)obj).ToObject<Dictionary<string, object>>().ContainsKey(name);
            }

            if (objectType == typeof(System.Dynamic.ExpandoObject))
            {
                return ((IDictionary<string, object>)obj).ContainsKey(name);
            }

            return objectType.GetProperty(name) != null;
        }
    }
}
