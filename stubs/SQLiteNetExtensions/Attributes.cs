// Stand-in for SQLiteNetExtensions' attributes: relationship properties are ignored by sqlite-net
// and filled by the *WithChildren calls in Extensions.cs.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public Type ForeignType { get; }
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public string ForeignKey { get; }
        public CascadeOperation CascadeOperations { get; set; }
        /// <summary>
        /// The library's attribute also carries an inverse foreign key, an inverse property and a
        /// ReadOnly flag; this stub keeps only ForeignKey and CascadeOperations.
        /// </summary>
        protected RelationshipAttribute(string foreignKey) { ForeignKey = foreignKey; }
    }

    public class OneToOneAttribute : RelationshipAttribute
    {
        public OneToOneAttribute(string foreignKey = null) : base(foreignKey) { }
    }

    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null) : base(foreignKey) { }
    }

    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null) : base(inverseForeignKey) { }
    }

    public class ManyToManyAttribute : RelationshipAttribute
    {
        public Type IntermediateType { get; }
        public ManyToManyAttribute(Type intermediateType) : base(null) { IntermediateType = intermediateType; }
    }
}
