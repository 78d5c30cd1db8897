/*
 * A property list that can be looked up by name, returning a shared "*"/"*" placeholder instead of
 * null when nothing matches.
 */
using CsvHelper.Configuration.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace BrateBex.NewPresentation.Models
{
    public class AtomicPropertyList : List<AtomicProductProperty>
    {
        public static AtomicProductProperty DefaultItem { get; private set; }

        static AtomicPropertyList()
        {
            DefaultItem = new AtomicProductProperty("*", "*");
        }

        /// <summary>
        /// Returns the first item whose Name matches exactly, so the match is case-sensitive and
        /// any later duplicates are never reached. Every failed lookup returns the same DefaultItem
        /// instance.
        /// </summary>
        public AtomicProductProperty this[string name] => this.FirstOrDefault(item => item.Name == name) ?? DefaultItem;
    }
}
