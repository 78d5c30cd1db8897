/*
 * Copies an IFC entity's data into the lists of a ProductEntity: object attributes, type data,
 * single-value properties, quantities with unit symbols, and material names. Each Fill method
 * stands alone and can be called in any order; most return without adding anything when the entity
 * lacks the IFC interface they need. Property sets from both types and instances go through
 * _addSingleValues. Quantities get their unit from the quantity itself, else from the project's
 * units, and _symbol turns that unit into a short symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrateBex.NewPresentation.Models;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;

namespace BrateBex.NewPresentation
{
    /// <summary>
    /// Reads an IFC entity into the lists of a ProductEntity. Numbers are written in
    /// ConversionEngine.ConversionCulture, the culture NumericValue reads them back with.
    /// </summary>
    internal static class LegacyFillerHelper
    {
        /// <summary>
        /// Each type linked through IsTypedBy adds its own Type and TypeClass rows and then its
        /// property sets, so an object with two types gets two sets of rows.
        /// </summary>
        internal static void InternalFillTypeData(ProductEntity product, IPersistEntity entity)
        {
            if (!(entity is IIfcObject obj)) return;
            foreach (var type in obj.IsTypedBy.Select(rel => rel.RelatingType).Where(type => type != null))
            {
                product.AddTypeProp(new AtomicProductProperty("Type", type.Name));
                product.AddTypeProp(new AtomicProductProperty("TypeClass", type.ExpressType.ToString()));
                // Only property sets are read here; other property definitions on the type add
                // nothing.
                foreach (var pset in type.HasPropertySets.OfType<IIfcPropertySet>())
                    _addSingleValues(pset, product.AddTypeProp);
            }
        }

        /// <summary>
        /// The OfType filter keeps element quantity sets out of these rows;
        /// InternalFillQuantityData reads them instead.
        /// </summary>
        internal static void InternalFillPropertyData(ProductEntity product, IPersistEntity entity)
        {
            if (!(entity is IIfcObject obj)) return;
            foreach (var pset in obj.IsDefinedBy.Select(rel => rel.RelatingPropertyDefinition).OfType<IIfcPropertySet>())
                _addSingleValues(pset, product.AddProp);
        }

        internal static void InternalFillQuantityData(ProductEntity product, IPersistEntity entity)
        {
            if (!(entity is IIfcObject obj)) return;
            // Null when the model has no IIfcProject or the project has no units, so quantities
            // without their own unit then get null Units.
            var projectUnits = entity.Model.Instances.OfType<IIfcProject>().FirstOrDefault()?.UnitsInContext?.Units.OfType<IIfcNamedUnit>().ToList();
            foreach (var qset in obj.IsDefinedBy.Select(rel => rel.RelatingPropertyDefinition).OfType<IIfcElementQuantity>())
            {
                foreach (var q in qset.Quantities)
                {
                    double? value = null;
                    IfcUnitEnum? kind = null;
                    // Quantity kinds not matched here leave value null and are skipped. A count
                    // gets a value but no kind, so it gets no unit.
                    switch (q)
                    {
                        case IIfcQuantityLength l: value = l.LengthValue; kind = IfcUnitEnum.LENGTHUNIT; break;
                        case IIfcQuantityArea a: value = a.AreaValue; kind = IfcUnitEnum.AREAUNIT; break;
                        case IIfcQuantityVolume v: value = v.VolumeValue; kind = IfcUnitEnum.VOLUMEUNIT; break;
                        case IIfcQuantityWeight w: value = w.WeightValue; kind = IfcUnitEnum.MASSUNIT; break;
                        case IIfcQuantityCount c: value = c.CountValue; break;
                    }
                    if (value == null) continue;
                    // The quantity's own unit, else the project's unit of that kind; counts have none.
                    var unit = kind == null ? null : (q as IIfcPhysicalSimpleQuantity)?.Unit ?? projectUnits?.FirstOrDefault(u => u.UnitType == kind);
                    // Example: a length of 2.5 whose unit is SI METRE with prefix MILLI gives
                    // Value "2.5" in ConversionCulture and Units "mm".
                    product.AddQuantityProp(new AtomicProductProperty { PropertyName = qset.Name, Name = q.Name, Value = _number(value.Value), Units = _symbol(unit) });
                }
            }
        }

        /// <summary>
        /// Takes IIfcObjectDefinition rather than IIfcObject, so type objects are read too. Every
        /// row is named "Material". Material selects other than a material, list, layer set or
        /// layer set usage add nothing.
        /// </summary>
        internal static void InternalFillMaterialData(ProductEntity product, IPersistEntity entity)
        {
            if (!(entity is IIfcObjectDefinition obj)) return;
            foreach (var select in obj.HasAssociations.OfType<IIfcRelAssociatesMaterial>().Select(rel => rel.RelatingMaterial))
            {
                // Resolved before the branches; a layer set usage contributes the layer set it
                // points to.
                var layerSet = (select as IIfcMaterialLayerSetUsage)?.ForLayerSet ?? select as IIfcMaterialLayerSet;
                if (select is IIfcMaterial material)
                    product.AddMaterialProp(new AtomicProductProperty("Material", material.Name));
                else if (select is IIfcMaterialList list)
                    foreach (var m in list.Materials) product.AddMaterialProp(new AtomicProductProperty("Material", m.Name));
                else if (layerSet != null)
                    foreach (var layer in layerSet.MaterialLayers)
                        product.AddMaterialProp(new AtomicProductProperty("Material", layer.Material?.Name));
            }
        }

        /// <summary>
        /// Class is added for any entity; Name, GlobalId and Description only for IIfcRoot;
        /// ObjectType only for IIfcObject.
        /// </summary>
        internal static void InternalFillObjectPropertyData(ProductEntity product, IPersistEntity entity)
        {
            product.AddObjProp(new AtomicProductProperty("Class", entity.ExpressType.ToString()));
            if (!(entity is IIfcRoot root)) return;
            product.AddObjProp(new AtomicProductProperty("Name", root.Name));
            product.AddObjProp(new AtomicProductProperty("GlobalId", root.GlobalId));
            product.AddObjProp(new AtomicProductProperty("Description", root.Description));
            if (entity is IIfcObject obj)
                product.AddObjProp(new AtomicProductProperty("ObjectType", obj.ObjectType));
        }

        /// <summary>
        /// Adds one row per single-value property, with the set's name as PropertyName. A property
        /// with no NominalValue gets a null Value. Doubles go through _number; any other value uses
        /// its own ToString.
        /// </summary>
        private static void _addSingleValues(IIfcPropertySet pset, Action<AtomicProductProperty> add)
        {
            foreach (var prop in pset.HasProperties.OfType<IIfcPropertySingleValue>())
            {
                var value = prop.NominalValue?.Value;
                add(new AtomicProductProperty { PropertyName = pset.Name, Name = prop.Name, Value = value is double d ? _number(d) : value?.ToString() });
            }
        }

        /// <summary>
        /// SI prefixes that _symbol can write in front of a unit symbol.
        /// </summary>
        private static readonly Dictionary<IfcSIPrefix, string> _prefixes = new Dictionary<IfcSIPrefix, string>
        {
            { IfcSIPrefix.KILO, "k" }, { IfcSIPrefix.HECTO, "h" }, { IfcSIPrefix.DECA, "da" }, { IfcSIPrefix.DECI, "d" },
            { IfcSIPrefix.CENTI, "c" }, { IfcSIPrefix.MILLI, "m" }, { IfcSIPrefix.MICRO, "µ" }
        };

        /// <summary>
        /// _symbol returns a symbol only for these SI units. A kilogram is GRAM with prefix KILO,
        /// so it comes out as "kg".
        /// </summary>
        private static readonly Dictionary<IfcSIUnitName, string> _units = new Dictionary<IfcSIUnitName, string>
        {
            { IfcSIUnitName.METRE, "m" }, { IfcSIUnitName.SQUARE_METRE, "m2" }, { IfcSIUnitName.CUBIC_METRE, "m3" }, { IfcSIUnitName.GRAM, "g" }
        };

        /// <summary>The usual symbol of an SI unit with its prefix (mm, m2, kg); null for other units.</summary>
        private static string _symbol(IIfcNamedUnit unit)
        {
            // Returns null for non-SI units, such as conversion-based ones, and for SI units
            // missing from _units. Example: SQUARE_METRE with no prefix gives "m2".
            if (!(unit is IIfcSIUnit si) || !_units.TryGetValue(si.Name, out var symbol)) return null;
            return (si.Prefix != null && _prefixes.TryGetValue(si.Prefix.Value, out var prefix) ? prefix : "") + symbol;
        }

        private static string _number(double d) => d.ToString(ConversionEngine.ConversionCulture);
    }
}
