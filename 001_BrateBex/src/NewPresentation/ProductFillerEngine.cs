/*
 * Populates a ProductEntity from a raw IFC entity. The class type is taken from the entity's
 * EXPRESS type, the legacy helper calls fill the remaining data in a fixed order, and properties
 * and quantities are then sorted by name. Returns false only when validation fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.QuantityResource;
using Xbim.IO;
using ProductEntity = BrateBex.NewPresentation.Models.ProductEntity;

namespace BrateBex.NewPresentation
{
    public static class ProductFillerEngine
    {
        public static bool Fill(this ProductEntity product, IPersistEntity entity)
        {
            int idx = 0;
            if (ErrorMngr.Check(Valid.Validate(ref idx, product, entity), idx)) return false;

            product.ClassType = entity.ExpressType.ToString();
            LegacyFillerHelper.InternalFillTypeData(product, entity);
            LegacyFillerHelper.InternalFillPropertyData(product, entity);
            LegacyFillerHelper.InternalFillQuantityData(product, entity);
            LegacyFillerHelper.InternalFillMaterialData(product, entity);
            LegacyFillerHelper.InternalFillObjectPropertyData(product, entity);

            // Sorting into a copy and then refilling keeps the same list instances the product
            // already exposes; OrderBy is stable, so equal names keep their fill order.
            var lst = product.Properties.OrderBy(item => item.Name).ToList();
            product.Properties.Clear();
            product.Properties.AddRange(lst);

            lst = product.Quantities.OrderBy(item => item.Name).ToList();
            product.Quantities.Clear();
            product.Quantities.AddRange(lst);

            return true;
        }
    }
}
