using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Presentation;

namespace BrateBex.NewPresentation.UserControls
{
    /// <summary>
    /// Builds the WPF scene of a model from the shapes of its geometry context: one mesh per
    /// material, opaque and transparent ones under their own visual.
    /// </summary>
    public class SceneBuilder
    {
        public ReportProgressDelegate ProgressChanged { get; set; }

        public SceneBuilder()
        {
        }

        /// <summary>
        /// Shapes of hidden entities and of excluded types are left out; when isolate holds
        /// entities, only those are built. Each material made is added to materials, and each
        /// geometry's Tag is its WpfMeshGeometry3D so a picked triangle leads back to its entity.
        /// </summary>
        public void BuildScene(IModel model, XbimMatrix3D transform, ModelVisual3D opaque, ModelVisual3D transparent, List<WpfMaterial> materials, List<IPersistEntity> isolate, List<IPersistEntity> hide, List<Type> exclude)
        {
            if (model?.GeometryStore == null) return;

            var shapes = model.GeometryStore.Shapes.Where(shape =>
            {
                var entity = model.Instances[shape.EntityLabel];
                if (entity == null || hide.Contains(entity)) return false;
                if (exclude.Any(type => type.IsInstanceOfType(entity))) return false;
                return isolate.Count == 0 || isolate.Contains(entity);
            }).ToList();

            int done = 0;
            foreach (var group in shapes.GroupBy(shape => shape.Colour))
            {
                var material = new WpfMaterial(group.Key);
                materials.Add(material);
                var mesh = new WpfMeshGeometry3D(material, material);
                foreach (var shape in group)
                {
                    mesh.Add(shape, 0, transform);
                    ProgressChanged?.Invoke(++done * 100 / shapes.Count, "Building scene");
                }
                GeometryModel3D geometry = mesh;
                geometry.SetValue(FrameworkElement.TagProperty, mesh);
                (material.IsTransparent ? transparent : opaque).Children.Add(new ModelVisual3D() { Content = geometry });
            }
        }
    }
}
