// Stand-in for the PoissonRecon executable (not served). It takes the same command line
// (--in cloud.ply --out mesh.ply --depth N | --width W, --samplesPerNode S, --density, --colors; other
// options are accepted and not used) but builds a plain height-field mesh, not a Poisson surface:
// the points are binned in a square XY grid (2^depth cells a side at most, fewer so that a cell holds
// about samplesPerNode points), each filled cell gives one vertex (mean position and colour), and
// neighbouring filled cells are joined by triangles. With --density each vertex gets a "value": the
// depth plus log2 of its cell's point count over the mean count, which SurfaceTrimmer trims by.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoissonStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            Dictionary<string, string> a = Ply.Args(args, "PoissonRecon --in cloud.ply --out mesh.ply [--depth N] [--width W] [--samplesPerNode S] [--density] [--colors]");
            if (a == null)
                return 1;
            Ply cloud = Ply.Read(a["--in"]);
            int ix = cloud.Col("x"), iy = cloud.Col("y"), iz = cloud.Col("z"), ir = cloud.Col("red");
            bool bColors = a.ContainsKey("--colors") && ir >= 0, bDensity = a.ContainsKey("--density");
            int nDepth = (int)Ply.Num(a, "--depth", 8);
            List<double[]> pts = cloud.Vertices;

            double minX = pts.Count > 0 ? pts.Min(p => p[ix]) : 0, minY = pts.Count > 0 ? pts.Min(p => p[iy]) : 0;
            double extent = pts.Count > 0 ? Math.Max(pts.Max(p => p[ix]) - minX, pts.Max(p => p[iy]) - minY) : 0;
            int n = (int)Math.Max(1, Math.Min(1 << Math.Min(nDepth, 15), Math.Sqrt(pts.Count / Ply.Num(a, "--samplesPerNode", 1))));
            double width = Ply.Num(a, "--width", 0);
            if (width > 0)
                n = Math.Max(1, (int)Math.Ceiling(extent / width));
            double cell = extent > 0 ? extent / n : 1;

            // Per cell: sums of x, y, z, r, g, b and the point count.
            Dictionary<long, double[]> cells = new Dictionary<long, double[]>();
            foreach (double[] p in pts)
            {
                long i = Math.Min(n - 1, (int)((p[ix] - minX) / cell)), j = Math.Min(n - 1, (int)((p[iy] - minY) / cell));
                double[] s;
                if (!cells.TryGetValue(i * n + j, out s))
                    cells[i * n + j] = s = new double[7];
                for (int k = 0; k < 3; k++)
                    s[k] += p[new[] { ix, iy, iz }[k]];
                for (int k = 0; bColors && k < 3; k++)
                    s[3 + k] += p[ir + k];
                s[6]++;
            }

            Ply mesh = new Ply();
            mesh.VertexProps.AddRange(new[] { "x", "y", "z" });
            if (bDensity)
                mesh.VertexProps.Add("value");
            if (bColors)
                mesh.VertexProps.AddRange(new[] { "red", "green", "blue" });
            double meanCount = cells.Count > 0 ? (double)pts.Count / cells.Count : 1;
            Dictionary<long, int> index = new Dictionary<long, int>();
            foreach (KeyValuePair<long, double[]> c in cells)
            {
                double[] s = c.Value;
                List<double> v = new List<double> { s[0] / s[6], s[1] / s[6], s[2] / s[6] };
                if (bDensity)
                    v.Add(nDepth + Math.Log(s[6] / meanCount, 2));
                if (bColors)
                    v.AddRange(new[] { s[3] / s[6], s[4] / s[6], s[5] / s[6] });
                index[c.Key] = mesh.Vertices.Count;
                mesh.Vertices.Add(v.ToArray());
            }

            // Each grid square with 3 or 4 filled corners, taken counter-clockwise, gives 1 or 2 triangles.
            foreach (long key in cells.Keys)
            {
                long i = key / n, j = key % n;
                if (i + 1 >= n || j + 1 >= n)
                    continue;
                List<int> ring = new List<int>();
                foreach (long k in new[] { key, key + n, key + n + 1, key + 1 })
                    if (index.ContainsKey(k))
                        ring.Add(index[k]);
                if (ring.Count >= 3)
                    mesh.Faces.Add(new[] { ring[0], ring[1], ring[2] });
                if (ring.Count == 4)
                    mesh.Faces.Add(new[] { ring[0], ring[2], ring[3] });
            }
            mesh.Write(a["--out"]);
            Console.WriteLine("PoissonRecon stand-in: {0} points, {1} vertices, {2} triangles", pts.Count, mesh.Vertices.Count, mesh.Faces.Count);
            return 0;
        }
    }
}
