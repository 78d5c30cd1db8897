/*
 * Holds one name, value and units entry of a product, with CSV columns for Name, Value and Units
 * and read-only views derived from it: a numeric reading of Value, a label URI built from LabelId,
 * a label flag and a check on whether Value is a web or file link. Callers set ClassType and
 * PropertyName, and CSV output leaves them out.
 */
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace BrateBex.NewPresentation.Models
{
    public class AtomicProductProperty
    {
        internal static readonly string[] Schemas = new[] { "file", "ftp", "http", "https" };

        [Ignore]
        public string ClassType { get; set; }
        [Ignore]
        public string PropertyName { get; set; }
        [Name("Name")]
        public string Name { get; set; }
        [Name("Value")]
        public string Value { get; set; }
        [Name("Units")]
        public string Units { get; set; }

        [Ignore]
        public int LabelId { get; set; }

        [Ignore]
        public double NumericValue => Value is null ? 0 : ConversionEngine.GetAsNumber(Value);

        [Ignore]
        public string Uri => "bratebex://Label/" + LabelId.ToString();

        /// <summary>
        /// A LabelId of zero or less means no label. Uri still builds a string in that case, ending
        /// in "/0" for the default.
        /// </summary>
        [Ignore]
        public bool IsLabel => LabelId > 0;

        [Ignore]
        public bool IsLink
        {
            get
            {
                // Relative or unparsable text, such as "12 mm", is not a link.
                if (!System.Uri.TryCreate(Value, UriKind.Absolute, out var webLink))
                    return false;
                return Schemas.Contains(webLink.Scheme);
            }
        }

        public AtomicProductProperty()
        {
        }

        public AtomicProductProperty(string name, string value)
        {
            PropertyName = "AtomNameValue";
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return Name + " = " + Value;
        }
    }
}
