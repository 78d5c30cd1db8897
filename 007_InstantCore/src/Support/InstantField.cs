/*
 * Describes one form field, built either by Json.NET deserialization or from a dynamic server
 * object. Its type-specific settings are kept as a raw JSON string and only turned into a typed
 * object when Params is read. The Type value picks that object, and only Dropdown fields get one.
 * Values is left out of JSON and is instead expanded by BuildModel into rows tied to the field's
 * Oid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstantCore.Support 
{
    public class InstantField
    {

        public int Oid { get; set; }

        public string Name { get; set; }

        public string Placeholder { get; set; }

        public FieldType Type { get; set; }

        public bool Required { get; set; }

        public bool ShowDetail { get; set; }

        public bool ShowSummary { get; set; }

        public bool Searchable { get; set; }

        public int State { get; set; }

        public int Sort { get; set; }

        /// <summary>
        /// The attribute lets Json.NET read and write this private member under the name "Params",
        /// holding the unparsed settings JSON.
        /// </summary>
        [JsonProperty("Params")]
        string _params { get; set; }

        [JsonIgnore]
        public FieldParams Params
        {
            get
            {
                // A null or empty string gives null without parsing. Otherwise the JSON is parsed
                // again on every read, so each access returns a new object.
                if(!String.IsNullOrEmpty(this._params))
                {
                    return CastParamsFromType(this.Type, JsonConvert.DeserializeObject(this._params));
                }
                return null;
            }
        }

        public string ValidationExpression { get; set; }

        [JsonIgnore]
        public List<string> Values { get; set; } = new List<string>();

        /// <summary>
        /// default instant form field.
        /// </summary>
        public InstantField() { }

        /// <summary>
        /// default field builder from server object; gets values from args.
        /// </summary>
        /// <param name="field">The object received server-side (object at this point)</param>
        public InstantField(dynamic field)
        {
            Oid = field.Oid;
            Name = field.Name;
            Placeholder = field.Placeholder;
            // The server sends the type as text, so it goes through FieldTypeFromString. A missing
            // value becomes Text.
            Type = FieldTypeFromString((string)field.Type);
            Searchable = field.Searchable;
            ShowDetail = field.ShowDetail;
            ShowSummary = field.ShowSummary;
            Required = field.Required;
            Sort = field.Sort;
            State = field.State;
            // The server names this member Regex.
            ValidationExpression = (string)field.Regex;
            _params = (string)field.Params;
        }

        /// <summary>
        /// converts string to InstantFieldType enum variable.
        /// </summary>
		/// <param name = "type" >the field type string</param>
		/// <returns>returns FieldType.</returns>
        public static FieldType FieldTypeFromString(string type)
        {
            FieldType fieldType = FieldType.Text;

            // On a failed parse, TryParse sets fieldType to the enum's zero value and does not
            // keep Text. Only a null or empty input is guaranteed Text.
            if(!String.IsNullOrEmpty(type))
            {
                Enum.TryParse(type, out fieldType);
            }

            return fieldType;
        }

        public static FieldParams CastParamsFromType(FieldType type, dynamic @params)
        {
            if(@params == null)
            {
                return null;
            }
            
            // Any type other than Dropdown has no settings class, so it gets null.
            switch (type)
            {
                case FieldType.Dropdown:
                    return new DropdownParams(@params);
                default:
                    return null;
            }
        }

        /// <summary>
        /// builder for options dynamic (for db use only as of now). 
        /// </summary>
        public List<dynamic> BuildModel()
        {
            List<dynamic> returnList = new List<dynamic>();

            foreach (string item in this.Values)
            {
                // With Oid 5 and Values ["x","y"], this yields {o=5,d="x"} and {o=5,d="y"}. An
                // empty Values list gives an empty list.
                returnList.Add((dynamic)new {
                    o = Oid,
                    d = item
                });
            }

            return returnList;
        }

        public class FieldParams
        {
            public FieldParams() { }
        }

        public class DropdownParams : FieldParams
        {
            [JsonProperty("Options")]
            string _options;

            public DropdownParams() { }

            public DropdownParams(dynamic @params)
            {
                // Reads Options from the parsed JSON object passed in by CastParamsFromType.
                _options = @params.Options;
            }

            [JsonIgnore]
            public Dictionary<string, string> Options
            {
                get
                {
                    return getOptions();
                }
            }

            Dictionary<string, string> getOptions()
            {
                Dictionary<string, string> returnValue = new Dictionary<string, string>();

                if(String.IsNullOrEmpty(_options))
                {
                    return returnValue;
                }

                // Splits on '\n' only, so a '\r' from CRLF text stays on each entry, and a
                // trailing newline adds an empty-string option.
                List<string> optionsList = new List<string>(_options.Split('\n'));

                if(!optionsList.Any())
                {
                    return returnValue;
                }

                foreach(var item in optionsList)
                {
                    // Each line is both key and label. The indexer overwrites repeats, so
                    // "Red\nBlue\nRed" gives two entries.
                    returnValue[item] = item;
                }

                return returnValue;
            }
        }
    }
}
