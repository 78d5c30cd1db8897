using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrateBex.NewPresentation;
using BrateBex.NewPresentation.Models;
using DraroVik;
using Xunit;

namespace Program.Tests.DraroVik
{
    /// <summary>Sets ConversionEngine.ConversionCulture, as the 001 tests do: one collection with them.</summary>
    [Collection("ConversionEngine culture")]
    public class FilterQueryTests
    {
        /// <summary>
        /// The filter panel's search: the query text of the filters, run on the model's products.
        /// The entity overload the panel calls also drops the viewer's ignored types, read from the
        /// WPF IFCViewer that Mono can't load, so the products are made here as it makes them.
        /// </summary>
        private static List<string> _search(FilterList filters, string logic)
        {
            ConversionEngine.ConversionCulture = CultureInfo.InvariantCulture;
            string query = filters.GetQueryString(logic);
            var walls = DraroVikSamples.OpenWalls(DraroVikSamples.NewFolder()).Select(e => new ProductEntity(e)).ToList();
            int count = IFCQueryAPI.Query(walls, query, out List<ProductEntity> found);
            Assert.Equal(found?.Count ?? -1, count);
            return found.Select(p => p.ObjectProperties["Name"].Value).OrderBy(n => n).ToList();
        }

        [Fact]
        public void NumericFilterSelectsTheMatchingProduct()
        {
            var filters = new FilterList();
            filters.AddProperty(new AtomicProductProperty("Width", "0.5"));
            filters[0].CriteriaOperator = PropertyFilterAdapter.OP_GREATER;

            Assert.Equal(new[] { "Wall B" }, _search(filters, "&&"));
        }

        [Fact]
        public void FiltersJoinedByOrAndEqualityCompareText()
        {
            // Equality compares the text as given; "||" joins the filters (its two characters are
            // cut off the end like "&&").
            var filters = new FilterList();
            filters.AddProperty(new AtomicProductProperty("Width", "0.3"));
            filters.AddProperty(new AtomicProductProperty("Width", "0.8"));
            filters[1].CriteriaOperator = PropertyFilterAdapter.OP_GREATER_EQ;

            Assert.Equal(new[] { "Wall A", "Wall B" }, _search(filters, "||"));
        }

        [Fact]
        public void QuoteInAValueIsPartOfTheComparedText()
        {
            // An inch mark must not end the query's string early.
            var filters = new FilterList();
            filters.AddProperty(new AtomicProductProperty("Width", "12\""));

            Assert.Empty(_search(filters, "&&"));
        }
    }
}
