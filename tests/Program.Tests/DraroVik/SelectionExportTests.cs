/*
 * Builds small inputs for the DraroVik tests: a fresh temp folder, and an IFC4 file with two walls
 * that is opened with Xbim. SelectionExportTests serializes those walls through ProductIOEngine to
 * CSV and to JSON. It then checks that both wall widths come back in the output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrateBex.NewPresentation;
using Newtonsoft.Json.Linq;
using Xbim.Common;
using Xbim.Ifc;
using Xunit;

namespace Program.Tests.DraroVik
{
    /// <summary>Small inputs written by the 009 tests: a temp folder and an IFC file with two walls.</summary>
    internal static class DraroVikSamples
    {
        public static string NewFolder()
        {
            // A new GUID in the name gives each call a folder of its own, so the tests never share
            // files.
            var dir = Path.Combine(Path.GetTempPath(), "drarovik-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Two walls with a Pset_WallCommon Width of 0.3 and 0.9 and the same FireRating.</summary>
        public static List<IPersistEntity> OpenWalls(string dir)
        {
            // Other tests rely on this file name, for example by copying walls.ifc out of the
            // folder.
            var file = Path.Combine(dir, "walls.ifc");
            // Each wall is linked to its own Pset_WallCommon through an IfcRelDefinesByProperties.
            // The FireRating property #4 appears in both sets, so only Width tells the walls
            // apart.
            File.WriteAllText(file, string.Join("\n",
                "ISO-10303-21;", "HEADER;", "FILE_DESCRIPTION((''),'2;1');", "FILE_NAME('walls.ifc','',(''),(''),'','','');",
                "FILE_SCHEMA(('IFC4'));", "ENDSEC;", "DATA;",
                "#1=IFCWALL('1a',$,'Wall A',$,$,$,$,$,$);",
                "#2=IFCWALL('1b',$,'Wall B',$,$,$,$,$,$);",
                "#3=IFCPROPERTYSINGLEVALUE('Width',$,IFCLENGTHMEASURE(0.3),$);",
                "#4=IFCPROPERTYSINGLEVALUE('FireRating',$,IFCLABEL('REI60'),$);",
                "#5=IFCPROPERTYSET('1c',$,'Pset_WallCommon',$,(#3,#4));",
                "#6=IFCRELDEFINESBYPROPERTIES('1d',$,$,$,(#1),#5);",
                "#7=IFCPROPERTYSINGLEVALUE('Width',$,IFCLENGTHMEASURE(0.9),$);",
                "#8=IFCPROPERTYSET('1e',$,'Pset_WallCommon',$,(#7,#4));",
                "#9=IFCRELDEFINESBYPROPERTIES('1f',$,$,$,(#2),#8);",
                "ENDSEC;", "END-ISO-10303-21;"));
            // The Express name is matched without regard to case, so only the two IfcWall entities
            // are returned. Property sets and relations are left out.
            return IfcStore.Open(file).Instances.Where(e => string.Equals(e.ExpressType.ExpressName, "IfcWall", StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }

    public class SelectionExportTests
    {
        [Fact]
        public void SelectionDataIsWrittenAsCsvAndJson()
        {
            // As the main window's "Export data": one CSV and one "_interop.json" of the selection.
            var dir = DraroVikSamples.NewFolder();
            var selected = DraroVikSamples.OpenWalls(dir);
            var csv = Path.Combine(dir, "Tower.csv");
            var json = Path.Combine(dir, "Tower_interop.json");

            Assert.True(ProductIOEngine.Serialize(selected, csv, ProductIOEngine.SerializationFormat.CSV));
            Assert.True(ProductIOEngine.Serialize(selected, json, ProductIOEngine.SerializationFormat.JSON));

            // A width appearing in the text shows that property values, not just names, reach the
            // CSV.
            Assert.Contains("0.9", File.ReadAllText(csv));
            var products = JArray.Parse(File.ReadAllText(json));
            Assert.Equal(2, products.Count);
            // The JSON is read as an array of products, each with a Properties list of Name/Value
            // pairs. The values are sorted because the test does not fix the product order.
            Assert.Equal(new[] { "0.3", "0.9" }, products.Select(p => (string)p["Properties"].First(x => (string)x["Name"] == "Width")["Value"]).OrderBy(v => v));
        }
    }
}
