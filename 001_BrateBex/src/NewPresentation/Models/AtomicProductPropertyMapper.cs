/*
 * Maps the Name, Value and Units properties of AtomicProductProperty to CSV columns of the same
 * names. No other member is mapped here.
 */
using CsvHelper.Configuration;

namespace BrateBex.NewPresentation.Models
{
    /// <summary>
    /// Csv mapper for AtomicProductProperty
    /// </summary>
    public class AtomicProductPropertyMapper : ClassMap<AtomicProductProperty>
    {
        public AtomicProductPropertyMapper()
        {
            Map(m => m.Name).Name("Name");
            Map(m => m.Value).Name("Value");
            Map(m => m.Units).Name("Units");
        }
    }
}
