// Stand-in for the HelixToolkit.Wpf 3D renderer (not served): a plain viewport over WPF's
// Viewport3D with the members 001 calls, OBJ reading/writing of the WPF model tree and bitmap
// saving. No camera interaction (rotate/pan/zoom by mouse) is rebuilt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    public class HelixViewport3D : Decorator
    {
        public Viewport3D Viewport { get; } = new Viewport3D();
        public Visual3DCollection Children => Viewport.Children;
        public CameraController CameraController { get; }

        public event RoutedEventHandler CameraChanged;
        public event RoutedEventHandler LookAtChanged;

        public HelixViewport3D()
        {
            Child = Viewport;
            Focusable = true;
            CameraController = new CameraController(this);
            CameraController.ResetCamera();
        }

        public ProjectionCamera Camera
        {
            get => Viewport.Camera as ProjectionCamera;
            set
            {
                Viewport.Camera = value;
                CameraChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        public void ZoomExtents(double animationTime = 0) => ZoomExtents(Bounds(Children), animationTime);

        /// <summary>Moves the camera back along its look direction until the box fills the view.</summary>
        public void ZoomExtents(Rect3D bounds, double animationTime = 0)
        {
            // The animationTime is ignored and the camera jumps at once, where HelixToolkit
            // animates the move over that time; an orthographic camera is left unchanged here,
            // while the library also fits those.
            if (bounds.IsEmpty || !(Camera is PerspectiveCamera cam)) return;
            var centre = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            double radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
            double distance = Math.Max(radius, 1e-3) / Math.Sin(cam.FieldOfView / 2 * Math.PI / 180);
            var dir = cam.LookDirection;
            dir.Normalize();
            Camera = new PerspectiveCamera(centre - dir * distance, dir * distance, cam.UpDirection, cam.FieldOfView);
            LookAtChanged?.Invoke(this, new RoutedEventArgs());
        }

        /// <summary>Writes the scene to a file; the format follows the extension (.obj here).</summary>
        public void Export(string fileName)
        {
            // Only .obj is accepted, and any other extension throws NotSupportedException here,
            // while HelixToolkit's Export also writes images and other 3D formats chosen by the
            // extension.
            if (!string.Equals(Path.GetExtension(fileName), ".obj", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Export format not supported: " + fileName);
            ObjExporter.Export(Viewport, fileName);
        }

        internal static Rect3D Bounds(IEnumerable<Visual3D> visuals)
        {
            var r = Rect3D.Empty;
            foreach (var v in visuals.OfType<ModelVisual3D>())
            {
                var b = v.Content?.Bounds ?? Rect3D.Empty;
                b.Union(Bounds(v.Children));
                if (v.Transform != null && !b.IsEmpty) b = v.Transform.TransformBounds(b);
                r.Union(b);
            }
            return r;
        }
    }

    public class CameraController
    {
        readonly HelixViewport3D _viewport;

        public CameraController(HelixViewport3D viewport) { _viewport = viewport; }

        public void ResetCamera() => _viewport.Camera = new PerspectiveCamera(new Point3D(10, -10, 10), new Vector3D(-10, 10, -10), new Vector3D(0, 0, 1), 45);
    }

    /// <summary>
    /// This class adds nothing to ModelVisual3D here, while HelixToolkit's MeshVisual3D builds its
    /// model from a Mesh3D it is given.
    /// </summary>
    public class MeshVisual3D : ModelVisual3D { }

    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            var g = new Model3DGroup();
            g.Children.Add(new AmbientLight(Color.FromRgb(64, 64, 64)));
            g.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2)));
            g.Children.Add(new DirectionalLight(Color.FromRgb(128, 128, 128), new Vector3D(1, 1, 1)));
            Content = g;
        }
    }

    public static class BitmapExporter
    {
        public enum OutputFormat { Png, Jpg, Bmp }
    }

    public static class Viewport3DHelper
    {
        /// <summary>Renders the viewport at m times its size and saves it in the given format.</summary>
        public static void SaveBitmap(this Viewport3D view, string fileName, Brush background = null, int m = 1, BitmapExporter.OutputFormat format = BitmapExporter.OutputFormat.Png)
        {
            int w = Math.Max(1, (int)(view.ActualWidth * m)), h = Math.Max(1, (int)(view.ActualHeight * m));
            var bmp = new RenderTargetBitmap(w, h, 96 * m, 96 * m, PixelFormats.Pbgra32);
            if (background != null)
            {
                var dv = new DrawingVisual();
                using (var dc = dv.RenderOpen()) dc.DrawRectangle(background, null, new Rect(0, 0, w, h));
                bmp.Render(dv);
            }
            bmp.Render(view);
            BitmapEncoder enc = format == BitmapExporter.OutputFormat.Jpg ? new JpegBitmapEncoder() : format == BitmapExporter.OutputFormat.Bmp ? (BitmapEncoder)new BmpBitmapEncoder() : new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bmp));
            using (var s = File.Create(fileName)) enc.Save(s);
        }
    }

    public abstract class ModelReader
    {
        public abstract Model3DGroup Read(string path);
    }

    /// <summary>Reads an OBJ file (v, vt, vn, f, o/g, usemtl, mtllib with Kd and d) into one model per group and material.</summary>
    public class ObjReader : ModelReader
    {
        public override Model3DGroup Read(string path)
        {
            var inv = CultureInfo.InvariantCulture;
            var v = new List<Point3D>();
            var vt = new List<Point>();
            var vn = new List<Vector3D>();
            var materials = new Dictionary<string, Material>();
            var group = new Model3DGroup();
            MeshGeometry3D mesh = null;
            Material material = new DiffuseMaterial(Brushes.Gray);
            foreach (var raw in File.ReadLines(path))
            {
                var p = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0) continue;
                double D(int i) => double.Parse(p[i], inv);
                switch (p[0])
                {
                    case "v": v.Add(new Point3D(D(1), D(2), D(3))); break;
                    case "vt": vt.Add(new Point(D(1), 1 - D(2))); break;
                    case "vn": vn.Add(new Vector3D(D(1), D(2), D(3))); break;
                    case "mtllib": _readMtl(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), raw.Trim().Substring(7).Trim()), materials); break;
                    case "usemtl":
                        materials.TryGetValue(p.Length > 1 ? p[1] : "", out var m);
                        material = m ?? material;
                        mesh = null;
                        break;
                    case "o":
                    case "g": mesh = null; break;
                    case "f":
                        if (mesh == null)
                        {
                            mesh = new MeshGeometry3D();
                            group.Children.Add(new GeometryModel3D(mesh, material) { BackMaterial = material });
                        }
                        int first = mesh.Positions.Count;
                        for (int i = 1; i < p.Length; i++)
                        {
                            var idx = p[i].Split('/');
                            int Ix(int k, int n) => int.Parse(idx[k], inv) is int x && x < 0 ? n + x : x - 1;
                            mesh.Positions.Add(v[Ix(0, v.Count)]);
                            if (idx.Length > 1 && idx[1].Length > 0) mesh.TextureCoordinates.Add(vt[Ix(1, vt.Count)]);
                            if (idx.Length > 2 && idx[2].Length > 0) mesh.Normals.Add(vn[Ix(2, vn.Count)]);
                            if (i >= 3) { mesh.TriangleIndices.Add(first); mesh.TriangleIndices.Add(first + i - 2); mesh.TriangleIndices.Add(first + i - 1); }
                        }
                        break;
                }
            }
            return group;
        }

        static void _readMtl(string file, Dictionary<string, Material> materials)
        {
            if (!File.Exists(file)) return;
            string name = null;
            Color c = Colors.Gray;
            foreach (var raw in File.ReadLines(file))
            {
                var p = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length < 2) continue;
                float F(int i) => float.Parse(p[i], CultureInfo.InvariantCulture);
                // Lines such as map_Kd are skipped, so a textured material comes out as its flat
                // Kd colour, where HelixToolkit's reader loads the texture image.
                if (p[0] == "newmtl") { name = p[1]; c = Colors.Gray; }
                else if (p[0] == "Kd" && p.Length > 3) c = Color.FromScRgb(c.ScA, F(1), F(2), F(3));
                else if (p[0] == "d") c.ScA = F(1);
                else continue;
                materials[name] = new DiffuseMaterial(new SolidColorBrush(c));
            }
        }
    }

    /// <summary>Writes the geometry of a Viewport3D to OBJ, with its materials in a .mtl beside it.</summary>
    internal static class ObjExporter
    {
        public static void Export(Viewport3D view, string fileName)
        {
            var inv = CultureInfo.InvariantCulture;
            var mtlName = Path.ChangeExtension(fileName, ".mtl");
            var colours = new Dictionary<Color, string>();
            using (var w = new StreamWriter(fileName))
            {
                w.WriteLine("mtllib " + Path.GetFileName(mtlName));
                int vOffset = 1, tOffset = 1, n = 0;
                foreach (var item in _models(view.Children.OfType<ModelVisual3D>(), Transform3D.Identity))
                {
                    var mesh = (MeshGeometry3D)item.Item1.Geometry;
                    var colour = ((item.Item1.Material as DiffuseMaterial)?.Brush as SolidColorBrush)?.Color ?? Colors.Gray;
                    if (!colours.TryGetValue(colour, out var mat)) colours[colour] = mat = "mat" + colours.Count;
                    w.WriteLine("o object" + (++n));
                    w.WriteLine("usemtl " + mat);
                    foreach (var p in mesh.Positions.Select(item.Item2.Transform))
                        w.WriteLine(string.Format(inv, "v {0} {1} {2}", p.X, p.Y, p.Z));
                    bool uv = mesh.TextureCoordinates.Count == mesh.Positions.Count;
                    if (uv) foreach (var t in mesh.TextureCoordinates) w.WriteLine(string.Format(inv, "vt {0} {1}", t.X, 1 - t.Y));
                    for (int i = 0; i + 2 < mesh.TriangleIndices.Count; i += 3)
                    {
                        w.Write("f");
                        for (int k = 0; k < 3; k++)
                        {
                            int a = mesh.TriangleIndices[i + k];
                            w.Write(uv ? $" {a + vOffset}/{a + tOffset}" : $" {a + vOffset}");
                        }
                        w.WriteLine();
                    }
                    vOffset += mesh.Positions.Count;
                    if (uv) tOffset += mesh.TextureCoordinates.Count;
                }
            }
            using (var w = new StreamWriter(mtlName))
                foreach (var c in colours)
                    w.WriteLine(string.Format(inv, "newmtl {0}\nKd {1} {2} {3}\nd {4}", c.Value, c.Key.ScR, c.Key.ScG, c.Key.ScB, c.Key.ScA));
        }

        static IEnumerable<Tuple<GeometryModel3D, Transform3D>> _models(IEnumerable<ModelVisual3D> visuals, Transform3D parent)
        {
            foreach (var v in visuals)
            {
                var t = Combine(v.Transform, parent);
                foreach (var m in _models(v.Content, t)) yield return m;
                foreach (var m in _models(v.Children.OfType<ModelVisual3D>(), t)) yield return m;
            }
        }

        static IEnumerable<Tuple<GeometryModel3D, Transform3D>> _models(Model3D model, Transform3D parent)
        {
            var t = Combine(model?.Transform, parent);
            if (model is GeometryModel3D g && g.Geometry is MeshGeometry3D) yield return Tuple.Create(g, t);
            if (model is Model3DGroup grp)
                foreach (var c in grp.Children)
                    foreach (var m in _models(c, t)) yield return m;
        }

        static Transform3D Combine(Transform3D inner, Transform3D outer) =>
            inner == null || inner.Value.IsIdentity ? outer : new MatrixTransform3D(inner.Value * outer.Value);
    }
}
