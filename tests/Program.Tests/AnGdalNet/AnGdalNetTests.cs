/*
 * Exercises the GDAL facade end to end against real files. Each test instance creates its own temp
 * folder, builds inputs with GDAL's command-line tools through Tool and Tiff, and then calls the
 * facade's static methods. The tests check both the returned Status and the files left on disk.
 * Tiff produces a 20x10 single-band raster filled with 7, with its bounds given in the units of
 * the chosen EPSG code. The transform test sets a transform before applying it, since
 * ApplyTrasform takes no transform argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using AnGdalNet;
using AnGdalNet.Support;
using Xunit;
using Facade = AnGdalNet.AnGdalNet;

namespace Program.Tests.AnGdalNetPart
{
    /// <summary>The GDAL facade on Debian's libgdal; inputs are made with GDAL's own tools in a temp folder.</summary>
    public class AnGdalNetTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format is 32 hex digits with no hyphens, so each instance gets a fresh,
        /// unique folder name.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "angdal-" + Guid.NewGuid().ToString("N"));

        // Mono loads native libraries globally: once libgdal (with the system libsqlite3 under PROJ)
        // is in, sqlite-net's e_sqlite3 loaded later binds its own calls to the system copy and
        // crashes the test process. Loading e_sqlite3 first keeps one SQLite for both.
        static AnGdalNetTests() { new SQLite.SQLiteConnection(":memory:").Dispose(); }

        /// <summary>
        /// xUnit builds a new instance for every test, so no test sees another test's files.
        /// </summary>
        public AnGdalNetTests() { Directory.CreateDirectory(dir); }

        /// <summary>
        /// The recursive delete removes everything a test wrote, including the out and target
        /// subfolders.
        /// </summary>
        public void Dispose() { Directory.Delete(dir, true); }

        static void Tool(string exe, string args)
        {
            // Only stderr is redirected, because it is all the failure message needs.
            var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardError = true });
            // Stderr is read to the end before waiting, so a full pipe can't stall the child while
            // the test waits for it to exit.
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, exe + ": " + err);
        }

        /// <summary>A 20x10 one-band GeoTIFF in the given EPSG over lon 14..15, lat 45..46 (or the given bounds).</summary>
        string Tiff(string name, int epsg, string ullr = "14 46 15 45")
        {
            string path = Path.Combine(dir, name);
            // -a_ullr takes upper-left x, y and then lower-right x, y, so the default "14 46 15
            // 45" spans x 14..15 and y 46..45. The path is quoted so that spaces in the temp path
            // survive.
            Tool("gdal_create", "-q -outsize 20 10 -bands 1 -burn 7 -a_srs EPSG:" + epsg + " -a_ullr " + ullr + " \"" + path + "\"");
            return path;
        }

        [Fact]
        public void GeoTiff2Twf_ReprojectsWithWorldFile_AndCloneTfwCopiesIt()
        {
            string output;
            // 32633 is UTM zone 33N. The output is named after the input with "_out", and no
            // "_tmp" file may remain.
            Assert.Equal(Status.SUCCESS, Facade.GeoTiff2Twf(Tiff("in.tif", 4326), "32633", out output));
            Assert.Equal(Path.Combine(dir, "in_out.tif"), output);
            Assert.True(File.Exists(Path.Combine(dir, "in_out.tfw")));
            Assert.False(File.Exists(Path.Combine(dir, "in_tmp.tif")));
            var data = new AnGdalData { Info = InfoType.CENTRAL_MERIDIAN };
            Assert.Equal(Status.SUCCESS, Facade.GDALInfo(output, ref data));
            // A UTM zone's central meridian is 6·zone − 183, so zone 33 gives 6·33 − 183 = 15.
            Assert.Equal(15, data.Value);
            // UTM 33N eastings of lon 14..15 at lat 45..46 lie around 420000..500000.
            double easting = double.Parse(File.ReadAllLines(Path.Combine(dir, "in_out.tfw"))[4], System.Globalization.CultureInfo.InvariantCulture);
            // Index 4 is the world file's fifth line, the x of the upper-left pixel centre, which
            // lies on the western edge near lon 14.
            Assert.InRange(easting, 400000, 430000);

            string copy = Path.Combine(dir, "copy.tif");
            Assert.Equal(Status.SUCCESS, Facade.CloneTfw(output, copy));
            Assert.Equal(File.ReadAllText(Path.Combine(dir, "in_out.tfw")), File.ReadAllText(Path.Combine(dir, "copy.tfw")));
            // Cloning onto the same target again is expected to fail, as is cloning from none.tif,
            // whose world file doesn't exist.
            Assert.Equal(Status.FAIL, Facade.CloneTfw(output, copy));
            Assert.Equal(Status.FAIL, Facade.CloneTfw(copy.Replace("copy", "none"), copy));
        }

        [Fact]
        public void GeoTiff2Twf_UnreadableInput_FailsWithoutEndingTheProcess()
        {
            string output;
            Assert.Equal(Status.FAIL, Facade.GeoTiff2Twf(Path.Combine(dir, "missing.tif"), "32633", out output));
            Assert.Contains("missing.tif", Facade.LastError);
            // An empty path reports BAD_PARAM, kept apart from the FAIL of a path that can't be
            // read.
            Assert.Equal(Status.BAD_PARAM, Facade.GeoTiff2Twf("", "32633", out output));
        }

        [Fact]
        public void GDALInfo_ReadsCentralMeridian()
        {
            var data = new AnGdalData { Info = InfoType.CENTRAL_MERIDIAN };
            Assert.Equal(Status.SUCCESS, Facade.GDALInfo(Tiff("utm32.tif", 32632, "500000 5000000 520000 4990000"), ref data));
            // The bounds are in metres for zone 32, whose central meridian is 6·32 − 183 = 9. The
            // same data object is reused below, so each call overwrites Value.
            Assert.Equal(9, data.Value);
            Assert.Equal(Status.SUCCESS, Facade.GDALInfo(Tiff("geo.tif", 4326), ref data));
            Assert.Equal(0, data.Value);
            Assert.Equal(Status.FAIL, Facade.GDALInfo(Path.Combine(dir, "missing.tif"), ref data));
        }

        [Fact]
        public void OgrLoadShp_GivesOneGmlPerGeometry()
        {
            string json = Path.Combine(dir, "in.geojson"), shp = Path.Combine(dir, "lines.shp");
            File.WriteAllText(json, "{\"type\":\"FeatureCollection\",\"features\":[" +
                "{\"type\":\"Feature\",\"properties\":{},\"geometry\":{\"type\":\"LineString\",\"coordinates\":[[1,2],[3,4]]}}," +
                "{\"type\":\"Feature\",\"properties\":{},\"geometry\":{\"type\":\"LineString\",\"coordinates\":[[5,6],[7,8],[9,10]]}}]}");
            // Converts the two GeoJSON LineStrings into a shapefile with one feature each, in
            // order.
            Tool("ogr2ogr", "-f \"ESRI Shapefile\" \"" + shp + "\" \"" + json + "\"");

            List<string> gml;
            Assert.Equal(Status.SUCCESS, Facade.OgrLoadShp(shp, out gml));
            Assert.Equal(2, gml.Count);
            Assert.Contains("<gml:LineString", gml[0]);
            // The expected coordinates use the "x,y x,y" tuple form, with one GML string per
            // feature in input order.
            Assert.Contains("1,2 3,4", gml[0]);
            Assert.Contains("5,6 7,8 9,10", gml[1]);
            Assert.Equal(Status.FAIL, Facade.OgrLoadShp(Path.Combine(dir, "missing.shp"), out gml));
        }

        [Fact]
        public void Transforms_MapLongitudeLatitudeToTheTarget()
        {
            double x, y;
            Facade.OgrCreateTrasform();
            Facade.ApplyTrasform(15, 0, out x, out y);
            // With no arguments, lon 15, lat 0 is expected at 500000, 0, which is the false
            // easting on a zone's central meridian at the equator.
            Assert.Equal(500000, x, 3);
            Assert.Equal(0, y, 3);

            Facade.OgrCreateTrasformEx(4326, 3857);
            Facade.ApplyTrasform(180, 0, out x, out y);
            // Web Mercator x at 180° is π·6378137 ≈ 20037508.343, checked to two decimals.
            Assert.Equal(20037508.343, x, 2);
        }

        [Fact]
        public void SplitTiffEx_AndCreateFileName()
        {
            string tif = Tiff("split.tif", 4326);
            Assert.Equal(Status.SUCCESS, Facade.SplitTiffEx(tif, 3, 2));
            Assert.Equal(Status.FAIL, Facade.SplitTiffEx(tif, 0, 2));
            Assert.Equal(Status.FAIL, Facade.SplitTiffEx(Path.Combine(dir, "missing.tif"), 3, 2));
            // The suffix is appended after the whole name, extension included, so arguments 2 and
            // 3 give "d\\x.tif" + "2_c3.tif".
            Assert.Equal("d\\x.tif2_c3.tif", Facade.CreateFileName("d\\x.tif", 2, 3));
        }

        [Fact]
        public void UnsharpImage_SharpensEachImageIntoOut()
        {
            using (var bmp = new Bitmap(20, 10))
            {
                for (int x = 0; x < 20; x++)
                    for (int y = 0; y < 10; y++)
                        bmp.SetPixel(x, y, x < 10 ? Color.FromArgb(100, 100, 100) : Color.FromArgb(150, 150, 150));
                bmp.Save(Path.Combine(dir, "a.png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            // This file has a .png name but its contents can't be read as an image.
            File.WriteAllText(Path.Combine(dir, "note.png"), "not an image");
            var progress = new List<string>();

            // The file that can't be read is reported; the others are still sharpened.
            Assert.Equal((int)Status.FAIL, Facade.UnsharpImage(dir, (cur, tot) => progress.Add(cur + "/" + tot)));

            // The callback fires once per file, including the unreadable one, with a count of 2.
            Assert.Equal(new[] { "1/2", "2/2" }, progress);
            Assert.False(File.Exists(Path.Combine(dir, "out", "note.png")));
            using (var sharp = new Bitmap(Path.Combine(dir, "out", "a.png")))
            {
                // The 20x10 image comes out on a square canvas as wide as its longer side.
                Assert.Equal(new Size(20, 20), sharp.Size);
                // The image sits in rows 5..14 of the square canvas; away from its border, the dark side of the edge gets darker and the light side lighter.
                Assert.True(sharp.GetPixel(9, 9).R < 100 && sharp.GetPixel(10, 9).R > 150);
            }
        }

        [Fact]
        public void InitAndDecompress_ExtractWhereAsked()
        {
            Facade.Init();
            string asmDir = Path.GetDirectoryName(typeof(Facade).Assembly.Location);
            Assert.True(File.Exists(Path.Combine(asmDir, "gdal-data", "gdalvrt.xsd")));
            Facade.SetVariablesEx();
            // An empty path reports BAD_PARAM.
            Assert.Equal(Status.BAD_PARAM, Facade.SetVariables(""));

            string zip = Path.Combine(dir, "z.zip"), target = Path.Combine(dir, "target");
            using (var z = new ZipOutputStream(File.Create(zip)))
                foreach (string name in new[] { "sub/a.txt", "../evil.txt" })
                {
                    z.PutNextEntry(new ZipEntry(name));
                    // Each entry holds the single byte 65, so a correctly extracted file reads
                    // "A". The "../evil.txt" entry names a path above the target.
                    z.Write(new byte[] { 65 }, 0, 1);
                }
            Assert.Equal(Status.SUCCESS, Facade.Decompress(zip, target));
            Assert.Equal("A", File.ReadAllText(Path.Combine(target, "sub", "a.txt")));
            // target is a subfolder of dir, so this checks that the "../" entry was not written
            // outside the target.
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
            Assert.Equal(Status.FAIL, Facade.Decompress(Path.Combine(dir, "none.zip"), target));
        }
    }
}
