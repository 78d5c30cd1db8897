// Stand-in for the Xbim IFC schema classes (Xbim.Ifc4 / Xbim.Ifc2x3, not served): the IFC
// interfaces 001 reads (products, types, property sets, quantities, units, materials) over the entities
// IfcStore reads. Attribute positions follow the IFC schema; other types stay plain entities.
using System;
using System.Collections.Generic;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.Kernel;
using Xbim.IO;

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcValue { object Value { get; } }
    /// <summary>
    /// In this stub GlobalId, Name and Description are plain strings, null when the attribute is $,
    /// and no OwnerHistory is exposed; Xbim's IIfcRoot gives typed values (IfcGloballyUniqueId,
    /// IfcLabel?, IfcText?) and exposes OwnerHistory.
    /// </summary>
    public interface IIfcRoot : Common.IPersistEntity { string GlobalId { get; } string Name { get; } string Description { get; } }
    public interface IIfcObjectDefinition : IIfcRoot { IEnumerable<IIfcRelAssociates> HasAssociations { get; } }
    public interface IIfcObject : IIfcObjectDefinition
    {
        string ObjectType { get; }
        IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy { get; }
        IEnumerable<IIfcRelDefinesByType> IsTypedBy { get; }
    }
    public interface IIfcProduct : IIfcObject { }
    public interface IIfcElement : IIfcProduct { string Tag { get; } }
    public interface IIfcTypeObject : IIfcObjectDefinition { IEnumerable<IIfcPropertySetDefinition> HasPropertySets { get; } }
    public interface IIfcRelDefinesByProperties : IIfcRoot { IIfcPropertySetDefinition RelatingPropertyDefinition { get; } }
    public interface IIfcRelDefinesByType : IIfcRoot { IIfcTypeObject RelatingType { get; } }
    public interface IIfcRelAssociates : IIfcRoot { }
    public interface IIfcRelAssociatesMaterial : IIfcRelAssociates { IIfcMaterialSelect RelatingMaterial { get; } }
    public interface IIfcPropertySetDefinition : IIfcRoot { }
    public interface IIfcPropertySet : IIfcPropertySetDefinition { IEnumerable<IIfcProperty> HasProperties { get; } }
    public interface IIfcProperty : Common.IPersistEntity { string Name { get; } }
    public interface IIfcPropertySingleValue : IIfcProperty { IIfcValue NominalValue { get; } }
    public interface IIfcElementQuantity : IIfcPropertySetDefinition { IEnumerable<IIfcPhysicalQuantity> Quantities { get; } }
    public interface IIfcPhysicalQuantity : Common.IPersistEntity { string Name { get; } }
    public interface IIfcPhysicalSimpleQuantity : IIfcPhysicalQuantity { IIfcNamedUnit Unit { get; } }
    public interface IIfcQuantityLength : IIfcPhysicalQuantity { double LengthValue { get; } }
    public interface IIfcQuantityArea : IIfcPhysicalQuantity { double AreaValue { get; } }
    public interface IIfcQuantityVolume : IIfcPhysicalQuantity { double VolumeValue { get; } }
    public interface IIfcQuantityCount : IIfcPhysicalQuantity { double CountValue { get; } }
    public interface IIfcQuantityWeight : IIfcPhysicalQuantity { double WeightValue { get; } }
    public interface IIfcProject : IIfcObjectDefinition { IIfcUnitAssignment UnitsInContext { get; } }
    public interface IIfcUnitAssignment : Common.IPersistEntity { IEnumerable<IIfcUnit> Units { get; } }
    public interface IIfcUnit : Common.IPersistEntity { }
    public interface IIfcNamedUnit : IIfcUnit { IfcUnitEnum UnitType { get; } }
    public interface IIfcSIUnit : IIfcNamedUnit { IfcSIPrefix? Prefix { get; } IfcSIUnitName Name { get; } }
    // The enumerations of the IFC schema, as a file spells them.
    public enum IfcUnitEnum { ABSORBEDDOSEUNIT, AMOUNTOFSUBSTANCEUNIT, AREAUNIT, DOSEEQUIVALENTUNIT, ELECTRICCAPACITANCEUNIT, ELECTRICCHARGEUNIT, ELECTRICCONDUCTANCEUNIT, ELECTRICCURRENTUNIT, ELECTRICRESISTANCEUNIT, ELECTRICVOLTAGEUNIT, ENERGYUNIT, FORCEUNIT, FREQUENCYUNIT, ILLUMINANCEUNIT, INDUCTANCEUNIT, LENGTHUNIT, LUMINOUSFLUXUNIT, LUMINOUSINTENSITYUNIT, MAGNETICFLUXDENSITYUNIT, MAGNETICFLUXUNIT, MASSUNIT, PLANEANGLEUNIT, POWERUNIT, PRESSUREUNIT, RADIOACTIVITYUNIT, SOLIDANGLEUNIT, THERMODYNAMICTEMPERATUREUNIT, TIMEUNIT, VOLUMEUNIT, USERDEFINED }
    public enum IfcSIPrefix { EXA, PETA, TERA, GIGA, MEGA, KILO, HECTO, DECA, DECI, CENTI, MILLI, MICRO, NANO, PICO, FEMTO, ATTO }
    public enum IfcSIUnitName { AMPERE, BECQUEREL, CANDELA, COULOMB, CUBIC_METRE, DEGREE_CELSIUS, FARAD, GRAM, GRAY, HENRY, HERTZ, JOULE, KELVIN, LUMEN, LUX, METRE, MOLE, NEWTON, OHM, PASCAL, RADIAN, SECOND, SIEMENS, SIEVERT, SQUARE_METRE, STERADIAN, TESLA, VOLT, WATT, WEBER }
    public interface IIfcMaterialSelect : Common.IPersistEntity { }
    public interface IIfcMaterial : IIfcMaterialSelect { string Name { get; } }
    public interface IIfcMaterialLayer : IIfcMaterialSelect { IIfcMaterial Material { get; } double LayerThickness { get; } }
    public interface IIfcMaterialLayerSet : IIfcMaterialSelect { IEnumerable<IIfcMaterialLayer> MaterialLayers { get; } }
    public interface IIfcMaterialLayerSetUsage : IIfcMaterialSelect { IIfcMaterialLayerSet ForLayerSet { get; } }
    public interface IIfcMaterialList : IIfcMaterialSelect { IEnumerable<IIfcMaterial> Materials { get; } }
}

namespace Xbim.Ifc4.Kernel
{
    public abstract class IfcRoot : PersistEntity, IIfcRoot
    {
        public string GlobalId => Str(0);
        public string Name => Str(2);
        public string Description => Str(3);
    }

    public abstract class IfcObjectDefinition : IfcRoot, IIfcObjectDefinition
    {
        /// <summary>
        /// HasAssociations here finds only IfcRelAssociatesMaterial relations and rescans every
        /// instance of the model on each read; in Xbim it covers every IfcRelAssociates subtype
        /// that names the object, such as classification or document associations.
        /// </summary>
        public IEnumerable<IIfcRelAssociates> HasAssociations => Inverse<IfcRelAssociatesMaterial>(r => r.RelatedObjects);
    }

    public class IfcObject : IfcObjectDefinition, IIfcObject
    {
        public string ObjectType => Str(4);
        public IEnumerable<IIfcRelDefinesByProperties> IsDefinedBy => Inverse<IfcRelDefinesByProperties>(r => r.RelatedObjects);
        public IEnumerable<IIfcRelDefinesByType> IsTypedBy => Inverse<IfcRelDefinesByType>(r => r.RelatedObjects);
    }

    /// <summary>
    /// IfcProduct has an empty body in this stub, so ObjectPlacement and Representation, which
    /// Xbim's IfcProduct exposes, cannot be read.
    /// </summary>
    public class IfcProduct : IfcObject, IIfcProduct { }

    public class IfcProject : IfcObjectDefinition, IIfcProject
    {
        public IIfcUnitAssignment UnitsInContext => Ref<IIfcUnitAssignment>(8);
    }

    public class IfcTypeObject : IfcObjectDefinition, IIfcTypeObject
    {
        public IEnumerable<IIfcPropertySetDefinition> HasPropertySets => Refs<IIfcPropertySetDefinition>(5);
    }

    public class IfcPropertySet : IfcRoot, IIfcPropertySet
    {
        public IEnumerable<IIfcProperty> HasProperties => Refs<IIfcProperty>(4);
    }

    public class IfcRelDefinesByProperties : IfcRoot, IIfcRelDefinesByProperties
    {
        public IEnumerable<object> RelatedObjects => Refs<object>(4);
        public IIfcPropertySetDefinition RelatingPropertyDefinition => Ref<IIfcPropertySetDefinition>(5);
    }

    public class IfcRelDefinesByType : IfcRoot, IIfcRelDefinesByType
    {
        public IEnumerable<object> RelatedObjects => Refs<object>(4);
        public IIfcTypeObject RelatingType => Ref<IIfcTypeObject>(5);
    }

    public class IfcRelAssociatesMaterial : IfcRoot, IIfcRelAssociatesMaterial
    {
        public IEnumerable<object> RelatedObjects => Refs<object>(4);
        public IIfcMaterialSelect RelatingMaterial => Ref<IIfcMaterialSelect>(5);
    }
}

namespace Xbim.Ifc4.ProductExtension
{
    public class IfcElement : IfcProduct, IIfcElement { public string Tag => Str(7); }
    public class IfcBuildingElement : IfcElement { }
    public class IfcSpatialStructureElement : IfcProduct { }
    public class IfcSite : IfcSpatialStructureElement { }
    public class IfcBuilding : IfcSpatialStructureElement { }
    public class IfcBuildingStorey : IfcSpatialStructureElement { }
    public class IfcSpace : IfcSpatialStructureElement { }
    public class IfcFeatureElement : IfcElement { }
    public class IfcOpeningElement : IfcFeatureElement { }
    public class IfcFurnishingElement : IfcElement { }
    public class IfcDistributionElement : IfcElement { }
    public class IfcElementType : IfcTypeObject { }

    public class IfcElementQuantity : IfcRoot, IIfcElementQuantity
    {
        public IEnumerable<IIfcPhysicalQuantity> Quantities => Refs<IIfcPhysicalQuantity>(5);
    }
}

namespace Xbim.Ifc4.SharedBldgElements
{
    using Xbim.Ifc4.ProductExtension;

    public class IfcWall : IfcBuildingElement { }
    public class IfcWallStandardCase : IfcWall { }
    public class IfcSlab : IfcBuildingElement { }
    public class IfcRoof : IfcBuildingElement { }
    public class IfcBeam : IfcBuildingElement { }
    public class IfcColumn : IfcBuildingElement { }
    public class IfcMember : IfcBuildingElement { }
    public class IfcPlate : IfcBuildingElement { }
    public class IfcDoor : IfcBuildingElement { }
    public class IfcWindow : IfcBuildingElement { }
    public class IfcStair : IfcBuildingElement { }
    public class IfcRailing : IfcBuildingElement { }
    public class IfcCovering : IfcBuildingElement { }
    public class IfcBuildingElementProxy : IfcBuildingElement { }
    public class IfcWallType : IfcElementType { }
    public class IfcSlabType : IfcElementType { }
    public class IfcBeamType : IfcElementType { }
    public class IfcColumnType : IfcElementType { }
    public class IfcDoorType : IfcElementType { }
    public class IfcWindowType : IfcElementType { }
}

namespace Xbim.Ifc4.PropertyResource
{
    public class IfcPropertySingleValue : PersistEntity, IIfcPropertySingleValue
    {
        public string Name => Str(0);
        /// <summary>
        /// NominalValue yields this stub's StepValue, whose Value is the raw string, double or bool
        /// parsed from the file; Xbim returns the schema's own value types, such as IfcLabel or
        /// IfcLengthMeasure.
        /// </summary>
        public IIfcValue NominalValue => Raw(2) as IIfcValue;
    }
}

namespace Xbim.Ifc4.QuantityResource
{
    /// <summary>Simple quantities: Name, Description, Unit, then the value.</summary>
    public abstract class IfcPhysicalSimpleQuantity : PersistEntity, IIfcPhysicalSimpleQuantity
    {
        public string Name => Str(0);
        public IIfcNamedUnit Unit => Ref<IIfcNamedUnit>(2);
        protected double Value => Num(3);
    }

    public class IfcQuantityLength : IfcPhysicalSimpleQuantity, IIfcQuantityLength { public double LengthValue => Value; }
    public class IfcQuantityArea : IfcPhysicalSimpleQuantity, IIfcQuantityArea { public double AreaValue => Value; }
    public class IfcQuantityVolume : IfcPhysicalSimpleQuantity, IIfcQuantityVolume { public double VolumeValue => Value; }
    public class IfcQuantityCount : IfcPhysicalSimpleQuantity, IIfcQuantityCount { public double CountValue => Value; }
    public class IfcQuantityWeight : IfcPhysicalSimpleQuantity, IIfcQuantityWeight { public double WeightValue => Value; }
}

namespace Xbim.Ifc4.MeasureResource
{
    public class IfcUnitAssignment : PersistEntity, IIfcUnitAssignment { public IEnumerable<IIfcUnit> Units => Refs<IIfcUnit>(0); }

    /// <summary>Dimensions (derived), UnitType, Prefix, Name.</summary>
    public class IfcSIUnit : PersistEntity, IIfcSIUnit
    {
        public IfcUnitEnum UnitType => (IfcUnitEnum)Enum.Parse(typeof(IfcUnitEnum), Str(1));
        public IfcSIPrefix? Prefix => Str(2) == null ? (IfcSIPrefix?)null : (IfcSIPrefix)Enum.Parse(typeof(IfcSIPrefix), Str(2));
        public IfcSIUnitName Name => (IfcSIUnitName)Enum.Parse(typeof(IfcSIUnitName), Str(3));
    }
}

namespace Xbim.Ifc4.MaterialResource
{
    public class IfcMaterial : PersistEntity, IIfcMaterial { public string Name => Str(0); }

    public class IfcMaterialLayer : PersistEntity, IIfcMaterialLayer
    {
        public IIfcMaterial Material => Ref<IIfcMaterial>(0);
        public double LayerThickness => Num(1);
    }

    public class IfcMaterialLayerSet : PersistEntity, IIfcMaterialLayerSet { public IEnumerable<IIfcMaterialLayer> MaterialLayers => Refs<IIfcMaterialLayer>(0); }
    public class IfcMaterialLayerSetUsage : PersistEntity, IIfcMaterialLayerSetUsage { public IIfcMaterialLayerSet ForLayerSet => Ref<IIfcMaterialLayerSet>(0); }
    public class IfcMaterialList : PersistEntity, IIfcMaterialList { public IEnumerable<IIfcMaterial> Materials => Refs<IIfcMaterial>(0); }
}

namespace Xbim.Ifc2x3.Kernel
{
    /// <summary>IFC2X3 keeps the type relation among IsDefinedBy; read the same way here.</summary>
    public class IfcRelDefinesByType : Xbim.Ifc4.Kernel.IfcRelDefinesByType { }
}

namespace Xbim.Ifc2x3.ProductExtension
{
    /// <summary>
    /// Only these few IFC2X3 classes exist here, and an IFC2X3 file's other entities are built from
    /// the Ifc4 classes, while Xbim has a separate, full Ifc2x3 schema with its own attribute
    /// layouts.
    /// </summary>
    public class IfcSpace : Xbim.Ifc4.ProductExtension.IfcSpatialStructureElement { }
    public class IfcFeatureElement : Xbim.Ifc4.ProductExtension.IfcElement { }
    public class IfcOpeningElement : IfcFeatureElement { }
}
