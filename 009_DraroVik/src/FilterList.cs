/*
 * Builds a textual query expression from a list of property criteria. Each PropertyFilterAdapter
 * holds a property name, an operator code and a comparison value taken from a product property.
 * FilterList collects these, and GetQueryString joins one clause per item with a logic operator.
 * Equality compares the text Value. The other operators compare NumericValue with the number
 * parsed from the value, and they exclude entries whose Value is "*".
 */
using BrateBex.NewPresentation;
using BrateBex.NewPresentation.Models;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace DraroVik
{
    public class PropertyFilterAdapter
    {
        /// <summary>
        /// These codes are also indexes into FilterList.Symbols (0 "==", 1 "&lt;", 2 "&lt;=", 3
        /// "&gt;", 4 "&gt;="), so a CriteriaOperator outside 0 to 4 makes GetQueryString throw.
        /// </summary>
        public const int OP_EQUAL = 0;
        public const int OP_LESS = 1;
        public const int OP_LESS_EQ = 2;
        public const int OP_GREATER = 3;
        public const int OP_GREATER_EQ = 4;

        public string Name { get; set; }

        public int CriteriaOperator { get; set; }

        public string CompareValue { get; set; }

        /// <summary>
        /// CriteriaOperator is left at 0, so a new filter starts as an equality test on the
        /// property's current value.
        /// </summary>
        public PropertyFilterAdapter(AtomicProductProperty property)
        {
            Name = property.Name;
            CompareValue = property.Value;
        }
    }

    public class FilterList : ObservableCollection<PropertyFilterAdapter>
    {
        public static readonly string[] Symbols = new string[] { "==", "<", "<=", ">", ">=" };

        public static PropertyFilterAdapter DefaultItem { get; private set; } = new PropertyFilterAdapter(AtomicPropertyList.DefaultItem);

        public CultureInfo Culture { get; set; }

        public PropertyFilterAdapter this[string name]
        {
            get
            {
                // The lookup is by exact name; a miss returns the shared static DefaultItem
                // instead of null.
                return this.FirstOrDefault(item => item.Name == name) ?? DefaultItem;
            }
        }

        public void AddProperty(AtomicProductProperty prop)
        {
            Add(new PropertyFilterAdapter(prop));
        }

        public string GetQueryString(string logicOperator = "&&")
        {
            if (Count == 0)
                return "";

            string query = "";
            for (int i = 0; i < Count; i++)
            {
                PropertyFilterAdapter item = this[i];
                string formattedValue = _getFormattedValue(item);
                string compareValue = _getCompareValue(item);
                // Example: Name "H", operator 1 and GetAsNumber giving 3 append "(CachedQueryList[
                // \"H\" ].NumericValue < 3 && CachedQueryList[ \"H\" ].Value != \"*\") && ".
                query = query + formattedValue + " " + Symbols[item.CriteriaOperator] + " " + compareValue + " " + logicOperator + " ";
            }

            int length = query.Length;
            if (length <= 0)
                return query;
            // Removes the trailing separator, which is the operator plus its two spaces: 4
            // characters for "&&". A null operator concatenates as empty, so only the 2 spaces are
            // cut.
            return query.Substring(0, length - ((logicOperator?.Length ?? 0) + 2));
        }

        private string _getFormattedValue(PropertyFilterAdapter item)
        {
            string value = "CachedQueryList[ \"" + _escape(item.Name) + "\" ].Value";
            if (item.CriteriaOperator != PropertyFilterAdapter.OP_EQUAL)
                return "(CachedQueryList[ \"" + _escape(item.Name) + "\" ].NumericValue";
            return value;
        }

        private static string _escape(string text)
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again. A null name stays null and concatenates as empty.
            return text?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private string _getCompareValue(PropertyFilterAdapter item)
        {
            if (item.CriteriaOperator != PropertyFilterAdapter.OP_EQUAL)
            {
                string notWildcard = "CachedQueryList[ \"" + _escape(item.Name) + "\" ].Value != \"*\"";
                // The invariant culture writes the number with "." as the decimal separator
                // whatever the Culture property holds.
                return ConversionEngine.GetAsNumber(item.CompareValue).ToString(CultureInfo.InvariantCulture) + " && " + notWildcard + ")";
            }
            return "\"" + _escape(item.CompareValue) + "\"";
        }
    }
}
