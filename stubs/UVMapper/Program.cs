// Stand-in for the UV mapper executables (VELSABEX_UVMapper.exe, ANP_UVMapper.exe): not the real
// unwrapper. Reads an OBJ and writes it with one texture coordinate per vertex, a planar projection
// onto the two widest axes of the bounding box, snapped to a grid of the given resolution.
// Usage: VELSABEX_UVMapper.exe <in.obj> <out.obj> <resolution>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UVMapper
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3 || !File.Exists(args[0]) || !int.TryParse(args[2], out int nRes) || nRes <= 0)
            {
                Console.Error.WriteLine("usage: VELSABEX_UVMapper.exe <in.obj> <out.obj> <resolution>");
                return 1;
            }
            var inv = CultureInfo.InvariantCulture;
            string[] lines = File.ReadAllLines(args[0]);
            var verts = lines.Where(l => l.StartsWith("v ")).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(3).Select(s => double.Parse(s, inv)).ToArray()).ToList();
            double[] min = new double[3], size = new double[3];
            for (int i = 0; i < 3 && verts.Count > 0; i++)
            {
                min[i] = verts.Min(v => v[i]);
                size[i] = verts.Max(v => v[i]) - min[i];
            }
            // The two widest axes make the projection plane.
            int[] axes = Enumerable.Range(0, 3).OrderByDescending(i => size[i]).Take(2).OrderBy(i => i).ToArray();
            double Uv(double[] v, int a) => size[a] == 0 ? 0 : Math.Round((v[a] - min[a]) / size[a] * nRes) / nRes;

            var output = new List<string>();
            int nVert = 0;
            foreach (string line in lines)
            {
                if (line.StartsWith("vt ")) continue;
                // The output names its own material file, which its caller puts beside it.
                if (line.StartsWith("mtllib "))
                {
                    output.Add("mtllib " + Path.GetFileNameWithoutExtension(args[1]) + ".mtl");
                    continue;
                }
                if (line.StartsWith("f "))
                {
                    // Each vertex gets the texture coordinate of the same index: a, a//n, a/t/n -> a/a[/n].
                    output.Add("f " + string.Join(" ", line.Substring(2).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(c =>
                    {
                        string[] p = c.Split('/');
                        return p[0] + "/" + p[0] + (p.Length > 2 ? "/" + p[2] : "");
                    })));
                    continue;
                }
                output.Add(line);
                if (line.StartsWith("v "))
                {
                    double[] v = verts[nVert++];
                    output.Add(string.Format(inv, "vt {0} {1}", Uv(v, axes[0]), Uv(v, axes[1])));
                }
            }
            File.WriteAllLines(args[1], output);
            return 0;
        }
    }
}
