// Part of the PoissonRecon and SurfaceTrimmer stand-ins (the real programs are not served):
// ASCII PLY reading/writing and "--name value" argument parsing shared by both.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PoissonStandIn
{
    class Ply
    {
        public List<string> VertexProps = new List<string>();
        public List<double[]> Vertices = new List<double[]>();
        public List<int[]> Faces = new List<int[]>();

        public int Col(string name) { return VertexProps.IndexOf(name); }

        static bool IsColor(string p) { return p == "red" || p == "green" || p == "blue"; }

        public static Ply Read(string path)
        {
            Ply ply = new Ply();
            int nVertices = 0, nFaces = 0, line = 0;
            string element = null;
            string[] lines = File.ReadAllLines(path);
            // Only ASCII PLY is read here, unlike PoissonRecon, which also reads binary PLY.
            for (; line < lines.Length && lines[line].Trim() != "end_header"; line++)
            {
                string[] t = lines[line].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 3 && t[0] == "element")
                {
                    element = t[1];
                    if (element == "vertex") nVertices = int.Parse(t[2]);
                    if (element == "face") nFaces = int.Parse(t[2]);
                }
                else if (t.Length >= 3 && t[0] == "property" && element == "vertex")
                    ply.VertexProps.Add(t[t.Length - 1]);
                else if (t.Length == 3 && t[0] == "format" && t[1] != "ascii")
                    throw new InvalidDataException("Only ASCII PLY is read: " + path);
            }
            for (int i = 0; i < nVertices + nFaces; i++)
            {
                string[] t = lines[++line].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (i < nVertices)
                    ply.Vertices.Add(t.Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray());
                else
                    ply.Faces.Add(t.Skip(1).Select(int.Parse).ToArray());
            }
            return ply;
        }

        public void Write(string path)
        {
            using (StreamWriter w = new StreamWriter(path))
            {
                w.NewLine = "\n";
                w.WriteLine("ply");
                w.WriteLine("format ascii 1.0");
                w.WriteLine("element vertex " + Vertices.Count);
                foreach (string p in VertexProps)
                    w.WriteLine("property " + (IsColor(p) ? "uchar " : "float ") + p);
                w.WriteLine("element face " + Faces.Count);
                w.WriteLine("property list uchar int vertex_indices");
                w.WriteLine("end_header");
                foreach (double[] v in Vertices)
                    w.WriteLine(string.Join(" ", v.Select((d, i) => IsColor(VertexProps[i]) ? Math.Round(d).ToString(CultureInfo.InvariantCulture) : ((float)d).ToString(CultureInfo.InvariantCulture))));
                foreach (int[] f in Faces)
                    w.WriteLine(f.Length + " " + string.Join(" ", f));
            }
        }

        /// <summary>"--name value" pairs; a flag without a value maps to "". Null (usage printed) without --in and --out.</summary>
        public static Dictionary<string, string> Args(string[] args, string usage)
        {
            Dictionary<string, string> a = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
                if (args[i].StartsWith("--"))
                    a[args[i]] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";
            if (a.ContainsKey("--in") && a.ContainsKey("--out"))
                return a;
            Console.Error.WriteLine("usage: " + usage);
            return null;
        }

        public static double Num(Dictionary<string, string> a, string name, double def)
        {
            return a.ContainsKey(name) ? double.Parse(a[name], CultureInfo.InvariantCulture) : def;
        }
    }
}
