/*
 * Tests the OBJ-to-Draco conversion in Obj2DrcAPI. Each test writes a small two-material house
 * model into its own temporary folder and runs Convert or UnpackAsProject on it. It checks the
 * results by decoding the .drc files with the draco_decoder command and counting the faces it
 * writes back. The constructor creates the folder and Dispose deletes it with all its contents,
 * and xunit makes a new instance per test, so no test sees another's files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Obj2Drc;
using Xunit;

namespace Program.Tests.Obj2DrcPart
{
    public class Obj2DrcTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps runs from sharing output folders.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "obj2drc_" + Guid.NewGuid().ToString("N"));

        public Obj2DrcTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>A box with two materials: "wall" in two objects (one with normals and UVs, one without), "roof" a quad.</summary>
        string WriteObj(string extra = "")
        {
            File.WriteAllText(Path.Combine(dir, "house.mtl"), "newmtl wall\nKd 1 1 1\nnewmtl roof\nKd 1 0 0\n");
            string obj = Path.Combine(dir, "house.obj");
            // OBJ indices are 1-based. The extra text is appended after the side object's faces,
            // so any faces in it come after the last wall triangle.
            File.WriteAllText(obj, "mtllib house.mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\nv 1 1 1\nv 0 1 1\n" +
                "vn 0 0 -1\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\n" +
                "o base\nusemtl wall\nf 1/1/1 4/4/1 3/3/1 2/2/1\n" +
                "o top\nusemtl roof\nf 5 6 7 8\n" +
                "o side\nusemtl wall\nf 2 3 7\nf 2 7 6\n" + extra);
            return obj;
        }

        /// <summary>Decodes with Debian's draco_decoder; returns the decoded OBJ's vertex and face counts.</summary>
        static Tuple<int, int> Decode(string drc)
        {
            string obj = drc + ".obj";
            // The decoder's output is redirected and read to the end before WaitForExit, so a full
            // output pipe cannot stall the process.
            using (Process p = Process.Start(new ProcessStartInfo("draco_decoder", $"-i \"{drc}\" -o \"{obj}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            string[] lines = File.ReadAllLines(obj);
            // The prefixes include the space, so "vn" and "vt" lines are not counted as vertices.
            return Tuple.Create(lines.Count(l => l.StartsWith("v ")), lines.Count(l => l.StartsWith("f ")));
        }

        [Fact]
        public void Convert_WritesDrcThatDecodes()
        {
            string drc = Path.Combine(dir, "out model.drc");
            Obj2DrcAPI.Convert(WriteObj(), drc);
            // The model has a quad, another quad and two triangles; triangulated that is 2 + 2 + 2
            // = 6 faces.
            Assert.Equal(6, Decode(drc).Item2);
            // A missing input makes Convert throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Obj2DrcAPI.Convert(Path.Combine(dir, "missing.obj"), drc));
        }

        [Fact]
        public void UnpackAsProject_OneDrcPerMaterialWithProjectJson()
        {
            string outDir = Path.Combine(dir, "web");
            Obj2DrcAPI.UnpackAsProject(WriteObj(), outDir);

            JObject project = JObject.Parse(File.ReadAllText(Path.Combine(outDir, "house.json")));
            Assert.Equal("house.mtl", (string)project["MaterialFilename"]);
            // Parts are listed in order of each material's first use, wall then roof, and meshes
            // are numbered from 0 after the model's file name.
            Assert.Equal(new[] { "wall:house_mesh_0", "roof:house_mesh_1" }, project["Parts"].Select(p => p["Material"] + ":" + p["Mesh"]));
            // Both "wall" objects joined in one part: quad + 2 triangles = 4 triangles; the roof quad = 2.
            Assert.Equal(4, Decode(Path.Combine(outDir, "house_mesh_0.drc")).Item2);
            Assert.Equal(2, Decode(Path.Combine(outDir, "house_mesh_1.drc")).Item2);
            // The scene file is written alongside the project file; only the camera's X coordinate
            // is checked.
            Assert.Equal(-500, (int)JObject.Parse(File.ReadAllText(Path.Combine(outDir, "sceneinfo.json")))["CameraPosition"]["X"]);
            // No per-part .obj file may remain in the output folder.
            Assert.False(File.Exists(Path.Combine(outDir, "house_mesh_0.obj")));
        }

        [Fact]
        public void UnpackAsProject_LeavesOutPartsDracoCannotEncode()
        {
            string outDir = Path.Combine(dir, "web");
            // The extra face repeats vertex 8 three times, so it has no area, and it sits under a
            // third material, "dot".
            Obj2DrcAPI.UnpackAsProject(WriteObj("usemtl dot\nf 8 8 8\n"), outDir);
            JObject project = JObject.Parse(File.ReadAllText(Path.Combine(outDir, "house.json")));
            // Only the two wall and roof parts are listed, so the "dot" part is dropped, and each
            // listed mesh must have its .drc file.
            Assert.Equal(new[] { "house_mesh_0", "house_mesh_1" }, project["Parts"].Select(p => (string)p["Mesh"]));
            Assert.All(project["Parts"], p => Assert.True(File.Exists(Path.Combine(outDir, p["Mesh"] + ".drc"))));
        }
    }
}
