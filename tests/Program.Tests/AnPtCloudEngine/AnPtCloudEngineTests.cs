/*
 * Runs the point-cloud engine on synthetic LAS files whose every coordinate and colour is known.
 * WriteLas builds an n by n grid, Load reads it back through LASFile.Load, and each test converts
 * it to a PLY cloud, a PLY mesh or OBJ, then checks counts and values that follow from the grid.
 * Ok turns any status other than Success into a failed assertion carrying ErrorMngr.LastError.
 * PlyData reads an ASCII PLY's declared vertex count and its data lines.
 */
using System;
using System.IO;
using System.Linq;
using AnPtCloudEngine;
using Xunit;
using Engine = AnPtCloudEngine.AnPtCloudEngine;

namespace Program.Tests.PtCloud
{
    public class AnPtCloudEngineTests : IDisposable
    {
        /// <summary>
        /// xUnit makes one instance per test, so each test writes into its own temporary folder,
        /// which Dispose deletes with everything in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "anpt_" + Guid.NewGuid().ToString("N"));

        public AnPtCloudEngineTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>Writes a LAS 1.2 file, point format 2 (16-bit colour), n x n points 1 m apart, scale 0.01.
        /// Points listed in badScan get a scan angle out of the LAS range (invalid).</summary>
        internal static string WriteLas(string path, int n, params int[] badScan)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write("LASF".ToCharArray()); w.Write(new byte[20]); w.Write((byte)1); w.Write((byte)2);
                w.Write(new byte[68]); w.Write((short)227);
                // Point data starts at byte 227, right after the header, since no variable-length
                // records follow; each format 2 record is 26 bytes, the 20 core bytes plus 16-bit
                // red, green and blue.
                w.Write(227u); w.Write(0u); w.Write((byte)2); w.Write((short)26); w.Write((uint)(n * n)); w.Write(new byte[20]);
                foreach (double d in new[] { 0.01, 0.01, 0.01, 1000.0, 2000.0, 0.0 }) w.Write(d);
                foreach (double d in new[] { 1000.0 + n - 1, 1000.0, 2000.0 + n - 1, 2000.0, 10.0 + n, 10.0 }) w.Write(d);
                for (int i = 0; i < n * n; i++)
                {
                    // Point i sits at column i % n and row i / n. With scale 0.01 a raw step of
                    // 100 is 1 m, and z climbs 0.1 m per column, so for n = 10 point 1 lands at
                    // (1001, 2000, 10.1).
                    w.Write(i % n * 100); w.Write(i / n * 100); w.Write(1000 + i % n * 10);
                    // A scan angle of 120 is outside the LAS range of -90 to 90 degrees, which is
                    // what marks the listed points as invalid.
                    w.Write((short)0); w.Write((byte)0); w.Write((byte)0); w.Write((byte)(badScan.Contains(i) ? 120 : 0)); w.Write((byte)0); w.Write((short)0);
                    // Red 65280 has high byte 255, green is 32768 (high byte 128) on even points
                    // and 0 on odd ones, and blue 256 has high byte 1.
                    w.Write((ushort)65280); w.Write((ushort)(i % 2 == 0 ? 32768 : 0)); w.Write((ushort)256);
                }
            }
            return path;
        }

        static void Ok(AnPtCloudEngineStatus s)
        {
            Assert.True(s == AnPtCloudEngineStatus.Success, s + ": " + ErrorMngr.LastError);
        }

        static string[] PlyData(string path, out int nDeclared)
        {
            string[] lines = File.ReadAllLines(path);
            nDeclared = int.Parse(lines.First(l => l.StartsWith("element vertex ")).Substring(15));
            return lines.SkipWhile(l => l != "end_header").Skip(1).ToArray();
        }

        LASFile Load(int n, params int[] badScan)
        {
            AnPtCloudEngineStatus s;
            LASFile las = LASFile.Load(WriteLas(Path.Combine(dir, "m" + Guid.NewGuid().ToString("N") + ".las"), n, badScan), out s);
            Ok(s);
            return las;
        }

        [Fact]
        public void LasToPlyCloud_DecimatesShiftsAndKeepsColourAndCountsOnlyWrittenPoints()
        {
            LASFile las = Load(10, 3, 4);
            string ply = Path.Combine(dir, "cloud.ply");
            Ok(AnLAS2Mesh.ConvertToPLYCloudPoints(las, ply, 50));

            int nDeclared;
            string[] data = PlyData(ply, out nDeclared);
            // 98 valid points, every 2nd kept.
            Assert.Equal(49, data.Length);
            // Matches the points written, not the 100 records or the 98 valid ones, so the header
            // counts only kept points.
            Assert.Equal(data.Length, nDeclared);
            // Valid point 2 is point index 1: x 1, y 0, z 10.1 less the minimum (0, 0, 10); colour 65280 -> 255, 0, 1.
            Assert.Equal(new[] { 1.0, 0, 0.1, 0, 0, -1, 255, 0, 1 }, data[0].Split(' ').Select(t => Math.Round(double.Parse(t, System.Globalization.CultureInfo.InvariantCulture), 3)));
        }

        [Fact]
        public void LasToPlyCloud_EmptyLasGivesEmptyCloud()
        {
            string ply = Path.Combine(dir, "empty.ply");
            Ok(AnLAS2Mesh.ConvertToPLYCloudPoints(Load(0), ply));
            int nDeclared;
            Assert.Empty(PlyData(ply, out nDeclared));
            Assert.Equal(0, nDeclared);
        }

        [Fact]
        public void LasToPlyMesh_RunsPoissonReconAndTrimmerWithProgress()
        {
            string mesh = Path.Combine(dir, "mesh.ply");
            var steps = new System.Collections.Generic.List<long>();
            // A 10 by 10 grid meshes to its 100 points and 9 x 9 squares of two triangles each,
            // giving 162 faces; 99 is the index of the last of the 100 points reported to the
            // progress callback.
            Ok(AnLAS2Mesh.ConvertToPLYMesh(Load(10), PoissonExportationParams.DefaultPreset, mesh, -1, 6, 5, (m, i, t) => steps.Add(i)));
            Assert.Contains(99L, steps);
            string[] lines = File.ReadAllLines(mesh);
            Assert.Contains("element vertex 100", lines);
            Assert.Contains("element face 162", lines);
        }

        [Fact]
        public void PlyMeshToObj_WritesVertexColoursAndOneBasedFaces()
        {
            string mesh = Path.Combine(dir, "mesh.ply"), obj = Path.Combine(dir, "mesh.obj");
            Ok(AnLAS2Mesh.ConvertToPLYMesh(Load(3), PoissonExportationParams.DefaultPreset, mesh));
            AnPtCloudEngineStatus s;
            PLYFile ply = PLYFile.Load(mesh, out s);
            Ok(s);
            Ok(ply.ConvertToOBJ(obj));

            string[] lines = File.ReadAllLines(obj);
            string[] v = lines.Where(l => l.StartsWith("v ")).ToArray();
            Assert.Equal(9, v.Length);
            // Field 4 is red, 255 / 255 = 1 for every vertex; green 128 / 255 and blue 1 / 255
            // give the ending the next line looks for on even points.
            Assert.All(v, l => Assert.Equal("1", l.Split(' ')[4]));
            Assert.Contains(v, l => l.EndsWith(" 0.5019608 0.003921569"));
            string[] f = lines.Where(l => l.StartsWith("f ")).ToArray();
            // A 3 by 3 grid gives 9 vertices and 2 x 2 squares of two triangles, 8 faces, whose
            // OBJ indices are 1-based.
            Assert.Equal(8, f.Length);
            Assert.All(f, l => Assert.All(l.Split(' ').Skip(1), i => Assert.InRange(int.Parse(i), 1, 9)));
        }

        [Fact]
        public void RunPoissonReconAndTrimmer_WithPreset()
        {
            string cloud = Path.Combine(dir, "cloud.ply"), mesh = Path.Combine(dir, "mesh.ply"), trimmed = Path.Combine(dir, "trimmed.ply");
            Ok(AnLAS2Mesh.ConvertToPLYCloudPoints(Load(10), cloud));
            PoissonExportationParams p = PoissonExportationParams.CreateFromPreset(PoissonExportationParams.GoodPreset);
            p.Depth = 2;
            Ok(Engine.RunPoissonRecon(cloud, mesh, p));
            // Depth 2: a 4 x 4 grid, so 16 vertices and 18 triangles.
            Assert.Contains("element vertex 16", File.ReadAllLines(mesh));
            Ok(Engine.RunSurfaceTrimmer(mesh, trimmed, false, 1, 0));
            Assert.Contains("element face 18", File.ReadAllLines(trimmed));
            // The cloud file holds points but no faces, so trimming it is expected to return
            // Error.
            Assert.Equal(AnPtCloudEngineStatus.Error, Engine.RunSurfaceTrimmer(cloud, trimmed));
        }
    }
}
