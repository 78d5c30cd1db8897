// Stand-in for the SurfaceTrimmer executable (not served). Same command line (--in mesh.ply
// --out trimmed.ply --trim T --smooth S; --polygonMesh is accepted, triangles are written): the
// vertices' density "value" is smoothed S times (each vertex averaged with its mesh neighbours),
// then every triangle with a vertex whose value is below T is dropped, and unused vertices with it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoissonStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            Dictionary<string, string> a = Ply.Args(args, "SurfaceTrimmer --in mesh.ply --out trimmed.ply [--trim T] [--smooth S]");
            if (a == null)
                return 1;
            Ply mesh = Ply.Read(a["--in"]);
            int iv = mesh.Col("value");
            if (iv < 0)
            {
                Console.Error.WriteLine("SurfaceTrimmer: the input mesh has no density value");
                return 1;
            }
            double trim = Ply.Num(a, "--trim", 0);
            int nSmooth = (int)Ply.Num(a, "--smooth", 5);

            List<HashSet<int>> near = mesh.Vertices.Select(v => new HashSet<int>()).ToList();
            foreach (int[] f in mesh.Faces)
                foreach (int i in f)
                    near[i].UnionWith(f.Where(k => k != i));
            for (int s = 0; s < nSmooth; s++)
            {
                double[] values = mesh.Vertices.Select((v, i) => (v[iv] + near[i].Sum(k => mesh.Vertices[k][iv])) / (1 + near[i].Count)).ToArray();
                for (int i = 0; i < values.Length; i++)
                    mesh.Vertices[i][iv] = values[i];
            }

            Ply trimmed = new Ply { VertexProps = mesh.VertexProps };
            Dictionary<int, int> index = new Dictionary<int, int>();
            foreach (int[] f in mesh.Faces.Where(f => f.All(i => mesh.Vertices[i][iv] >= trim)))
            {
                foreach (int i in f.Where(i => !index.ContainsKey(i)))
                {
                    index[i] = trimmed.Vertices.Count;
                    trimmed.Vertices.Add(mesh.Vertices[i]);
                }
                trimmed.Faces.Add(f.Select(i => index[i]).ToArray());
            }
            trimmed.Write(a["--out"]);
            Console.WriteLine("SurfaceTrimmer stand-in: {0} of {1} triangles kept", trimmed.Faces.Count, mesh.Faces.Count);
            return 0;
        }
    }
}
