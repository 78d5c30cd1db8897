// Stand-in for AssimpNet (not served): the scene types 010_Obj2Drc uses and an AssimpContext that
// imports and exports Wavefront OBJ only (v/vn/vt/f, usemtl/mtllib, o/g; polygons fan-triangulated
// with Triangulate). Only faces are read, so SortByPrimitiveType finds nothing to split.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Assimp
{
    [Flags]
    public enum PostProcessSteps
    {
        None = 0,
        Triangulate = 0x8,
        SortByPrimitiveType = 0x8000
    }

    [Flags]
    public enum PrimitiveType
    {
        Point = 1,
        Line = 2,
        Triangle = 4,
        Polygon = 8
    }

    public struct Vector3D
    {
        public float X, Y, Z;

        public Vector3D(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Color3D
    {
        public float R, G, B;

        public Color3D(float r, float g, float b) { R = r; G = g; B = b; }
    }

    public class Face
    {
        public List<int> Indices { get; private set; }
        public int IndexCount { get { return Indices.Count; } }

        public Face() { Indices = new List<int>(); }
        public Face(int[] indices) { Indices = new List<int>(indices); }
    }

    public class Material
    {
        public string Name { get; set; } = "";
    }

    public class Mesh
    {
        public string Name { get; set; } = "";
        public PrimitiveType PrimitiveType { get; set; }
        public int MaterialIndex { get; set; }
        public List<Vector3D> Vertices { get; private set; } = new List<Vector3D>();
        public List<Vector3D> Normals { get; private set; } = new List<Vector3D>();
        /// <summary>
        /// There is a single texture-coordinate channel here, where AssimpNet's Mesh has eight, so
        /// HasTextureCoords is false for channel 1 and up, and indexing those channels throws.
        /// </summary>
        public List<Vector3D>[] TextureCoordinateChannels { get; private set; } = { new List<Vector3D>() };
        public List<Face> Faces { get; private set; } = new List<Face>();
        public int VertexCount { get { return Vertices.Count; } }
        public bool HasNormals { get { return Normals.Count > 0; } }

        public Mesh() : this(PrimitiveType.Triangle) { }
        public Mesh(PrimitiveType type) { PrimitiveType = type; }

        public bool HasTextureCoords(int channel) { return channel < TextureCoordinateChannels.Length && TextureCoordinateChannels[channel].Count > 0; }
    }

    public class Node
    {
        public string Name { get; set; }
        public List<Node> Children { get; private set; } = new List<Node>();
        public List<int> MeshIndices { get; private set; } = new List<int>();

        public Node() : this("") { }
        public Node(string name) { Name = name; }
    }

    public class Scene
    {
        public Node RootNode { get; set; }
        public List<Mesh> Meshes { get; private set; } = new List<Mesh>();
        public List<Material> Materials { get; private set; } = new List<Material>();
        public bool HasMaterials { get { return Materials.Count > 0; } }
    }

    public class AssimpContext : IDisposable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Reads an OBJ file: one mesh per object/group and material, one vertex per face corner.</summary>
        public Scene ImportFile(string file, PostProcessSteps steps)
        {
            List<Vector3D> v = new List<Vector3D>(), vn = new List<Vector3D>(), vt = new List<Vector3D>();
            Scene scene = new Scene { RootNode = new Node(Path.GetFileNameWithoutExtension(file)) };
            Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();
            string group = "", material = null;
            foreach (string raw in File.ReadLines(file))
            {
                string[] t = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0)
                    continue;
                Func<int, float> num = i => i < t.Length ? float.Parse(t[i], Inv) : 0f;
                string rest = string.Join(" ", t.Skip(1));
                switch (t[0])
                {
                    case "v": v.Add(new Vector3D(num(1), num(2), num(3))); break;
                    case "vn": vn.Add(new Vector3D(num(1), num(2), num(3))); break;
                    case "vt": vt.Add(new Vector3D(num(1), num(2), num(3))); break;
                    case "o":
                    case "g": group = rest; break;
                    case "usemtl": material = rest; _material(scene, material); break;
                    case "mtllib":
                        string mtl = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), rest);
                        if (File.Exists(mtl))
                            foreach (string line in File.ReadLines(mtl).Where(l => l.TrimStart().StartsWith("newmtl ")))
                                _material(scene, line.Trim().Substring(7).Trim());
                        break;
                    case "f":
                        int mat = _material(scene, material ?? "DefaultMaterial");
                        Mesh mesh;
                        if (!meshes.TryGetValue(group + "\n" + mat, out mesh))
                        {
                            meshes[group + "\n" + mat] = mesh = new Mesh { Name = group, MaterialIndex = mat };
                            scene.RootNode.MeshIndices.Add(scene.Meshes.Count);
                            scene.Meshes.Add(mesh);
                        }
                        int first = mesh.VertexCount;
                        for (int i = 1; i < t.Length; i++)
                        {
                            string[] c = t[i].Split('/');
                            mesh.Vertices.Add(v[_index(c[0], v.Count)]);
                            _put(mesh.TextureCoordinateChannels[0], mesh.VertexCount, c.Length > 1 ? c[1] : "", vt);
                            _put(mesh.Normals, mesh.VertexCount, c.Length > 2 ? c[2] : "", vn);
                        }
                        int n = t.Length - 1;
                        // The fan from the first corner turns a pentagon 1-2-3-4-5 into 1-2-3,
                        // 1-3-4 and 1-4-5, and it can put triangles outside a concave polygon,
                        // where Assimp's Triangulate step cuts ears and keeps them inside.
                        if ((steps & PostProcessSteps.Triangulate) != 0 && n > 3)
                            for (int i = 1; i + 1 < n; i++)
                                mesh.Faces.Add(new Face(new[] { first, first + i, first + i + 1 }));
                        else
                            mesh.Faces.Add(new Face(Enumerable.Range(first, n).ToArray()));
                        if (n > 3 && (steps & PostProcessSteps.Triangulate) == 0)
                            mesh.PrimitiveType |= PrimitiveType.Polygon;
                        break;
                }
            }
            return scene;
        }

        /// <summary>Writes the meshes the nodes name as OBJ (one "o" per node) and their materials as a .mtl beside it.</summary>
        public bool ExportFile(Scene scene, string file, string formatId)
        {
            // Any format id but "obj" gives false here, while AssimpNet also writes Assimp's other
            // export formats, such as Collada or STL.
            if (formatId != "obj" || scene == null || scene.RootNode == null)
                return false;
            string mtl = Path.ChangeExtension(file, ".mtl");
            File.WriteAllLines(mtl, scene.Materials.Select(m => "newmtl " + m.Name));
            using (StreamWriter w = new StreamWriter(file))
            {
                w.WriteLine("mtllib " + Path.GetFileName(mtl));
                int offset = 1;
                Stack<Node> nodes = new Stack<Node>(new[] { scene.RootNode });
                while (nodes.Count > 0)
                {
                    Node node = nodes.Pop();
                    foreach (Node child in Enumerable.Reverse(node.Children))
                        nodes.Push(child);
                    foreach (Mesh mesh in node.MeshIndices.Select(i => scene.Meshes[i]))
                    {
                        w.WriteLine("o " + node.Name);
                        mesh.Vertices.ForEach(p => w.WriteLine(string.Format(Inv, "v {0} {1} {2}", p.X, p.Y, p.Z)));
                        mesh.TextureCoordinateChannels[0].ForEach(p => w.WriteLine(string.Format(Inv, "vt {0} {1}", p.X, p.Y)));
                        mesh.Normals.ForEach(p => w.WriteLine(string.Format(Inv, "vn {0} {1} {2}", p.X, p.Y, p.Z)));
                        if (mesh.MaterialIndex < scene.Materials.Count)
                            w.WriteLine("usemtl " + scene.Materials[mesh.MaterialIndex].Name);
                        string format = mesh.HasNormals ? (mesh.HasTextureCoords(0) ? "{0}/{0}/{0}" : "{0}//{0}") : (mesh.HasTextureCoords(0) ? "{0}/{0}" : "{0}");
                        foreach (Face f in mesh.Faces)
                            w.WriteLine("f " + string.Join(" ", f.Indices.Select(i => string.Format(format, i + offset))));
                        offset += mesh.VertexCount;
                    }
                }
            }
            return true;
        }

        public void Dispose() { }

        static int _material(Scene scene, string name)
        {
            int i = scene.Materials.FindIndex(m => m.Name == name);
            if (i >= 0)
                return i;
            scene.Materials.Add(new Material { Name = name });
            return scene.Materials.Count - 1;
        }

        /// <summary>Adds the corner's normal or texture coordinate; once a mesh has some, corners without get zeros, so they stay in step with the vertices.</summary>
        static void _put(List<Vector3D> list, int nVertices, string index, List<Vector3D> source)
        {
            if (index == "" && list.Count == 0)
                return;
            while (list.Count < nVertices - 1)
                list.Add(new Vector3D());
            list.Add(index == "" ? new Vector3D() : source[_index(index, source.Count)]);
        }

        /// <summary>OBJ indices are 1-based; negative ones count back from the last element read.</summary>
        static int _index(string s, int count)
        {
            int i = int.Parse(s, Inv);
            return i < 0 ? count + i : i - 1;
        }
    }
}
