/*
 * Checks that NorvaRaWrapper.GenerateUV adds texture coordinates to a one-triangle OBJ. It writes
 * the input into a fresh temporary folder and runs the mapper from the test's base folder,
 * restoring the working folder afterwards. It then compares the vt lines and the rewritten face
 * line of the output.
 */
using System;
using System.IO;
using System.Linq;
using NorvaRa;
using Xunit;

namespace Program.Tests.NorvaRa
{
    public class NorvaRaTests
    {
        [Fact]
        public void GeneratesTextureCoordinates()
        {
            string csDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "norvara-" + Guid.NewGuid().ToString("N"))).FullName;
            // The input name contains a space, so the call is exercised with a path that has one.
            string csIn = Path.Combine(csDir, "in obj.obj"), csOut = Path.Combine(csDir, "out.obj");
            File.WriteAllText(csIn, "v 0 0 0\nv 4 0 0\nv 4 2 0\nf 1 2 3\n");
            string csCwd = Environment.CurrentDirectory;
            try
            {
                // The mapper is started by bare name from the working folder, where the build puts it.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Assert.Equal(0, NorvaRaWrapper.GenerateUV(csIn, csOut, 4));
            }
            finally
            {
                Environment.CurrentDirectory = csCwd;
            }
            string[] lines = File.ReadAllLines(csOut);
            // Each expected vt equals the vertex's x and y divided by the triangle's extents 4 and
            // 2. For example, vertex (4,2) gives 1 1.
            Assert.Equal(new[] { "vt 0 0", "vt 1 0", "vt 1 1" }, lines.Where(l => l.StartsWith("vt ")));
            Assert.Contains("f 1/1 2/2 3/3", lines);
            Directory.Delete(csDir, true);
        }
    }
}
