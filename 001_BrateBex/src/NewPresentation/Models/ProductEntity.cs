/*
 * Gathers what is shown about one model entity into five property lists: type, object, properties,
 * quantities and materials. The entity constructor records the entity's express type as ClassType,
 * lets ProductFillerEngine populate the lists, then copies Properties and Quantities into
 * CachedQueryList. That copy is taken once, so items added later through AddProp or
 * AddQuantityProp do not appear in it. Each Add method stamps the item with this entity's
 * ClassType before adding it.
 */
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xbim.Common;

namespace BrateBex.NewPresentation.Models
{
    /// <summary>
    /// This class contains all informations relative to a specific entity.
    /// It is usefull because an entity in raw format doesn't contain all
    /// the needed informations to chose it with a simple selection action
    /// i.e. Object, Type, Properties and MaterialProperties.
    /// </summary>
    public class ProductEntity
    {
        [Ignore, JsonIgnore]
        public string ClassType { get; internal set; }

        [Ignore, JsonIgnore]
        public IPersistEntity RawReference { get; internal set; }

        [Name("TypeProperties")]
        public AtomicPropertyList TypeProperties { get; set; } = new AtomicPropertyList();

        [Name("ObjectProperties")]
        public AtomicPropertyList ObjectProperties { get; set; } = new AtomicPropertyList();

        [Name("Properties")]
        public AtomicPropertyList Properties { get; set; } = new AtomicPropertyList();

        [Name("Quantities")]
        public AtomicPropertyList Quantities { get; set; } = new AtomicPropertyList();

        [Name("Materials")]
        public AtomicPropertyList Materials { get; set; } = new AtomicPropertyList();

        [Ignore, JsonIgnore]
        public AtomicPropertyList CachedQueryList { get; internal set; } = new AtomicPropertyList();

        public ProductEntity()
        {
            // Instances built without an entity have no RawReference and group under "Default".
            ClassType = "Default";
        }

        public ProductEntity(IPersistEntity entity)
        {
            this.RawReference = entity;
            // This is set before Fill, so any Add method called during filling stamps the express
            // type rather than null.
            this.ClassType = entity.ExpressType.ToString();
            ProductFillerEngine.Fill(this, entity);
            this.CachedQueryList.AddRange(Properties);
            this.CachedQueryList.AddRange(Quantities);
        }

        public void AddTypeProp(AtomicProductProperty p)
        {
            p.ClassType = this.ClassType;
            TypeProperties.Add(p);
        }

        public void AddObjProp(AtomicProductProperty p)
        {
            p.ClassType = this.ClassType;
            ObjectProperties.Add(p);
        }

        public void AddProp(AtomicProductProperty p)
        {
            p.ClassType = this.ClassType;
            Properties.Add(p);
        }

        public void AddQuantityProp(AtomicProductProperty p)
        {
            p.ClassType = this.ClassType;
            Quantities.Add(p);
        }

        public void AddMaterialProp(AtomicProductProperty p)
        {
            p.ClassType = this.ClassType;
            Materials.Add(p);
        }

        public override string ToString()
        {
            // Lists Properties and then Quantities, one "Name = Value" per line, with a blank line
            // between them. Trim drops the outer line breaks, so two empty lists give an empty
            // string.
            var result = "";
            foreach (var item in this.Properties)
            {
                result += item.ToString() + "\r\n";
            }
            result += "\r\n";
            foreach (var item in this.Quantities)
            {
                result += item.ToString() + "\r\n";
            }
            return result.Trim();
        }
    }
}
