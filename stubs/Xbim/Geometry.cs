// Stand-in for the Xbim geometry engine and its WPF presentation layer (Xbim.Geometry /
// Xbim.Presentation, not served). It does not tessellate IFC solids: each placed product gets a
// box of one metre at its placement origin (rotations ignored), enough for the viewer to build,
// pick, select and zoom.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.IO;

namespace Xbim.ModelGeometry
{
    /// <summary>
    /// RedistInstalled is fixed at true. The library's version reports whether its native geometry
    /// engine can be loaded.
    /// </summary>
    public static class XbimEnvironment
    {
        /// <summary>The stand-in engine is managed code and needs no native runtime.</summary>
        public static bool RedistInstalled() => true;
    }
}

namespace Xbim.ModelGeometry.Scene
{
    public class Xbim3DModelContext
    {
        readonly IModel _model;

        public Xbim3DModelContext(IModel model) { _model = model; }

        /// <summary>
        /// The adjustWcs argument is never read, and the method returns true for any model, even
        /// one with no placed products. In that case the store is simply left empty.
        /// </summary>
        public bool CreateContext(ReportProgressDelegate progDelegate = null, bool adjustWcs = true)
        {
            var store = _model.GeometryStore;
            store.Shapes.Clear();
            var products = _model.Instances.OfType<IIfcProduct>().Cast<PersistEntity>().Where(p => p.Raw(5) != null && p.Raw(6) != null).ToList();
            double size = 1000 * _model.ModelFactors.OneMilliMetre;
            for (int i = 0; i < products.Count; i++)
            {
                var o = _origin(products[i].Entity(products[i].Raw(5)) as PersistEntity);
                var shape = new XbimShapeInstance { EntityLabel = products[i].EntityLabel, Colour = new XbimColour(0.7f, 0.7f, 0.7f, 1, 1, 1, 0, 0, 0) };
                for (int c = 0; c < 8; c++)
                    shape.Positions.Add(new XbimPoint3D(o.X + (c & 1) * size, o.Y + (c >> 1 & 1) * size, o.Z + (c >> 2 & 1) * size));
                // two triangles for each face of the box
                shape.TriangleIndices.AddRange(new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 });
                store.Shapes.Add(shape);
                progDelegate?.Invoke((i + 1) * 100 / products.Count, "Creating geometry");
            }
            return true;
        }

        /// <summary>Sums the locations of an IfcLocalPlacement chain (PlacementRelTo, RelativePlacement.Location).</summary>
        static XbimPoint3D _origin(PersistEntity placement)
        {
            double x = 0, y = 0, z = 0;
            for (int guard = 0; placement != null && guard < 100; guard++)
            {
                var axis = placement.Entity(placement.Raw(1)) as PersistEntity;
                var coords = (axis?.Entity(axis.Raw(0)) as PersistEntity)?.Raw(0) as List<object>;
                if (coords != null)
                {
                    x += coords.Count > 0 ? (double)coords[0] : 0;
                    y += coords.Count > 1 ? (double)coords[1] : 0;
                    z += coords.Count > 2 ? (double)coords[2] : 0;
                }
                placement = placement.Entity(placement.Raw(0)) as PersistEntity;
            }
            return new XbimPoint3D(x, y, z);
        }
    }

    public class XbimModelPositioning
    {
        public IModel Model { get; internal set; }
        public XbimMatrix3D Transform { get; internal set; }
    }

    /// <summary>Places the models in one view space centred on the origin.</summary>
    public class XbimModelPositioningCollection
    {
        readonly List<XbimModelPositioning> _items = new List<XbimModelPositioning>();

        public XbimRect3D ViewSpaceBounds { get; private set; }

        public XbimModelPositioning this[IModel model] => _items.FirstOrDefault(i => i.Model == model) ?? new XbimModelPositioning { Model = model };

        public void AddModel(IModel model) => _items.Add(new XbimModelPositioning { Model = model });

        public void ComputeViewBoundsTransform()
        {
            var all = new XbimRect3D();
            foreach (var i in _items)
                foreach (var s in i.Model.GeometryStore.Shapes) all = all.Union(s.Bounds);
            if (all.IsEmpty) { ViewSpaceBounds = all; return; }
            var t = XbimMatrix3D.CreateTranslation(-(all.X + all.SizeX / 2), -(all.Y + all.SizeY / 2), -all.Z);
            foreach (var i in _items) i.Transform = t;
            var o = t.Transform(new XbimPoint3D(all.X, all.Y, all.Z));
            ViewSpaceBounds = new XbimRect3D(o.X, o.Y, o.Z, all.SizeX, all.SizeY, all.SizeZ);
        }
    }
}

namespace Xbim.Presentation
{
    public class EntitySelection : IEnumerable<IPersistEntity>
    {
        readonly List<IPersistEntity> _items = new List<IPersistEntity>();
        readonly bool _allowDuplicates;

        public EntitySelection(bool allowDuplicates = false) { _allowDuplicates = allowDuplicates; }

        public void Add(IPersistEntity entity)
        {
            if (entity != null && (_allowDuplicates || !_items.Contains(entity))) _items.Add(entity);
        }

        public void AddRange(IEnumerable<IPersistEntity> entities)
        {
            foreach (var e in entities) Add(e);
        }

        public IEnumerator<IPersistEntity> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WpfMaterial
    {
        public Material Material { get; }
        public bool IsTransparent { get; }

        public WpfMaterial(XbimColour colour)
        {
            var c = Color.FromScRgb(colour.Alpha, colour.Red, colour.Green, colour.Blue);
            Material = new DiffuseMaterial(new SolidColorBrush(c));
            IsTransparent = colour.IsTransparent;
        }

        public static implicit operator Material(WpfMaterial m) => m?.Material;
    }

    /// <summary>The part of a mesh's positions that belongs to one entity.</summary>
    public struct XbimMeshFragment
    {
        public int StartPosition, EndPosition, EntityLabel;
        public short ModelId;
        public bool IsEmpty => EndPosition <= StartPosition;
    }

    public class XbimMeshFragmentCollection : List<XbimMeshFragment>
    {
        public XbimMeshFragment Find(int vertexIndex) => this.FirstOrDefault(f => vertexIndex >= f.StartPosition && vertexIndex < f.EndPosition);
    }

    /// <summary>One WPF mesh holding the shapes of many entities, with the fragment of each.</summary>
    public class WpfMeshGeometry3D
    {
        public GeometryModel3D WpfModel { get; }
        public MeshGeometry3D Mesh { get; } = new MeshGeometry3D();
        public XbimMeshFragmentCollection Meshes { get; } = new XbimMeshFragmentCollection();

        public WpfMeshGeometry3D(Material material, Material backMaterial = null)
        {
            WpfModel = new GeometryModel3D(Mesh, material) { BackMaterial = backMaterial };
        }

        public void Add(XbimShapeInstance shape, short modelId, XbimMatrix3D transform)
        {
            int start = Mesh.Positions.Count;
            foreach (var p in shape.Positions.Select(transform.Transform)) Mesh.Positions.Add(new Point3D(p.X, p.Y, p.Z));
            foreach (var i in shape.TriangleIndices) Mesh.TriangleIndices.Add(start + i);
            Meshes.Add(new XbimMeshFragment { StartPosition = start, EndPosition = Mesh.Positions.Count, EntityLabel = shape.EntityLabel, ModelId = modelId });
        }

        public XbimRect3D GetBounds()
        {
            var b = Mesh.Bounds;
            return b.IsEmpty ? new XbimRect3D() : new XbimRect3D(b.X, b.Y, b.Z, b.SizeX, b.SizeY, b.SizeZ);
        }

        public static WpfMeshGeometry3D GetGeometry(EntitySelection selection, Xbim.ModelGeometry.Scene.XbimModelPositioningCollection positions, Material material)
        {
            var mesh = new WpfMeshGeometry3D(material, material);
            foreach (var e in selection)
                foreach (var s in e.Model.GeometryStore.ShapesOf(e.EntityLabel))
                    mesh.Add(s, 0, positions[e.Model].Transform);
            return mesh;
        }

        public static implicit operator GeometryModel3D(WpfMeshGeometry3D m) => m?.WpfModel;
    }
}
