/*
 * Declares CSV columns for the five property lists of ProductEntity. ClassType, RawReference and
 * CachedQueryList are not mapped, and no per-list converter is set here.
 */
using CsvHelper.Configuration;

namespace BrateBex.NewPresentation.Models
{
    /// <summary>
    /// Map ProductEntity to a csv file
    /// </summary>
    public class ProductEntityMapper : ClassMap<ProductEntity>
    {
        public ProductEntityMapper()
        {
            Map(m => m.TypeProperties).Name("TypeProperties");
            Map(m => m.ObjectProperties).Name("ObjectProperties");
            Map(m => m.Properties).Name("Properties");
            Map(m => m.Quantities).Name("Quantities");
            Map(m => m.Materials).Name("Materials");
        }
    }
}
