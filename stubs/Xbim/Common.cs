// Stand-in for the Xbim toolkit's common layer (Xbim.Common, not served): the entity, model and
// geometry value types 001 calls, written from its callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common.Geometry;
using Xbim.Common.Metadata;

namespace Xbim.Common
{
    public delegate void ReportProgressDelegate(int percentProgress, object userState);

    public interface IPersistEntity
    {
        int EntityLabel { get; }
        IModel Model { get; }
        ExpressType ExpressType { get; }
    }

    public interface IEntityCollection : IEnumerable<IPersistEntity>
    {
        IPersistEntity this[int label] { get; }
    }

    public interface IModelFactors
    {
        double DeflectionAngle { get; set; }
        double DeflectionTolerance { get; set; }
        double OneMilliMetre { get; }
    }

    public interface IModel
    {
        IEntityCollection Instances { get; }
        IModelFactors ModelFactors { get; }
        XbimGeometryStore GeometryStore { get; }
    }
}

namespace Xbim.Common.Metadata
{
    /// <summary>One shared instance per EXPRESS type name.</summary>
    public class ExpressType
    {
        static readonly ConcurrentDictionary<string, ExpressType> _types = new ConcurrentDictionary<string, ExpressType>();

        public string ExpressName { get; private set; }
        public Type Type { get; private set; }

        internal static ExpressType Get(string name, Type type) => _types.GetOrAdd(name, n => new ExpressType { ExpressName = n, Type = type });

        public override string ToString() => ExpressName;
    }
}

namespace Xbim.Common.Geometry
{
    public struct XbimPoint3D
    {
        public double X, Y, Z;
        public XbimPoint3D(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public struct XbimRect3D
    {
        public double X, Y, Z, SizeX, SizeY, SizeZ;
        bool _set;

        public XbimRect3D(double x, double y, double z, double sizeX, double sizeY, double sizeZ)
        {
            X = x; Y = y; Z = z; SizeX = sizeX; SizeY = sizeY; SizeZ = sizeZ; _set = true;
        }

        public bool IsEmpty => !_set;

        public XbimRect3D Union(XbimRect3D o)
        {
            if (IsEmpty) return o;
            if (o.IsEmpty) return this;
            double x = Math.Min(X, o.X), y = Math.Min(Y, o.Y), z = Math.Min(Z, o.Z);
            return new XbimRect3D(x, y, z, Math.Max(X + SizeX, o.X + o.SizeX) - x, Math.Max(Y + SizeY, o.Y + o.SizeY) - y, Math.Max(Z + SizeZ, o.Z + o.SizeZ) - z);
        }
    }

    /// <summary>Stand-in transform: a translation only (the stand-in engine places shapes without rotation).</summary>
    public struct XbimMatrix3D
    {
        public double OffsetX, OffsetY, OffsetZ;

        public static XbimMatrix3D CreateTranslation(double x, double y, double z) => new XbimMatrix3D { OffsetX = x, OffsetY = y, OffsetZ = z };

        /// <summary>
        /// Only the three offsets are added. The library's XbimMatrix3D is a full 4×4 matrix, and
        /// its Transform also applies the rotation and scale parts.
        /// </summary>
        public XbimPoint3D Transform(XbimPoint3D p) => new XbimPoint3D(p.X + OffsetX, p.Y + OffsetY, p.Z + OffsetZ);
    }

    /// <summary>A tessellated shape of one product: triangles over its own positions.</summary>
    public class XbimShapeInstance
    {
        public int EntityLabel { get; set; }
        public Xbim.Ifc.XbimColour Colour { get; set; }
        public List<XbimPoint3D> Positions { get; } = new List<XbimPoint3D>();
        public List<int> TriangleIndices { get; } = new List<int>();

        public XbimRect3D Bounds
        {
            get
            {
                var r = new XbimRect3D();
                foreach (var p in Positions) r = r.Union(new XbimRect3D(p.X, p.Y, p.Z, 0, 0, 0));
                return r;
            }
        }
    }

    /// <summary>The shapes the geometry context made for a model.</summary>
    public class XbimGeometryStore
    {
        public List<XbimShapeInstance> Shapes { get; } = new List<XbimShapeInstance>();

        public IEnumerable<XbimShapeInstance> ShapesOf(int entityLabel) => Shapes.Where(s => s.EntityLabel == entityLabel);
    }
}
