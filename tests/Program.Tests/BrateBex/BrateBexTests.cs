/*
 * Checks the BrateBex product layer against a small IFC4 model that the constructor writes to a
 * temporary folder and opens with IfcStore. ProductEntity wraps walls #4 and #5 and door #6, and
 * the tests cover what it collects, filtering and querying lists of products, JSON and CSV output,
 * OBJ texture coordinates, argument validation, culture-dependent numbers and error logging.
 * ConversionEngine.ConversionCulture and ErrorMngr are static, so Dispose resets the culture and
 * the logging test restores the log file name, keeping other tests on invariant numbers such as
 * 2.5.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrateBex;
using BrateBex.NewPresentation;
using BrateBex.NewPresentation.Models;
using BrateBex.NewPresentation.Utils;
using Xbim.Common;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xunit;

namespace Program.Tests.BrateBex
{
    // One class: the jobs share ConversionEngine.ConversionCulture and ErrorMngr's static state.
    [Collection("ConversionEngine culture")]
    public class BrateBexTests : IDisposable
    {
        /// <summary>
        /// Both walls share one property set, but only wall #4 has a quantity set, a type and a
        /// material, and the door shares that material. The quantities mix an explicit unit, #27 on
        /// the volume, with project units #28 (length in millimetres) and #29 (area), and the count
        /// has no unit.
        /// </summary>
        const string Ifc = @"ISO-10303-21;
HEADER;FILE_SCHEMA(('IFC4'));ENDSEC;
DATA;
#1=IFCCARTESIANPOINT((1000.,2000.,0.));
#2=IFCAXIS2PLACEMENT3D(#1,$,$);
#3=IFCLOCALPLACEMENT($,#2);
#4=IFCWALL('w1',$,'Wall 1','Outer, ''north''',$,#3,#20,$,$);
#5=IFCWALL('w2',$,'Wall 2',$,$,#3,#20,$,$);
#6=IFCDOOR('d1',$,'Door 1',$,$,#3,#20,$,$,$,$,$,$);
#10=IFCPROPERTYSINGLEVALUE('FireRating',$,IFCLABEL('EI 60'),$);
#11=IFCPROPERTYSINGLEVALUE('Height',$,IFCLENGTHMEASURE(2.5),$);
#12=IFCPROPERTYSET('p1',$,'Pset_WallCommon',$,(#10,#11));
#13=IFCRELDEFINESBYPROPERTIES('r1',$,$,$,(#4,#5),#12);
#14=IFCQUANTITYLENGTH('Width',$,$,300.,$);
#15=IFCQUANTITYAREA('NetSideArea',$,$,12.5,$);
#16=IFCELEMENTQUANTITY('q1',$,'Qto_WallBaseQuantities',$,$,(#14,#15,#25,#26));
#17=IFCRELDEFINESBYPROPERTIES('r2',$,$,$,(#4),#16);
#18=IFCWALLTYPE('t1',$,'Basic 300',$,$,(#21),$,$,$,.STANDARD.);
#19=IFCRELDEFINESBYTYPE('r3',$,$,$,(#4),#18);
#20=IFCPRODUCTDEFINITIONSHAPE($,$,());
#21=IFCPROPERTYSET('p2',$,'Pset_Type',$,(#22));
#22=IFCPROPERTYSINGLEVALUE('Manufacturer',$,IFCLABEL('ACME'),$);
#23=IFCMATERIAL('Concrete',$,$);
#24=IFCRELASSOCIATESMATERIAL('r4',$,$,$,(#4,#6),#23);
#25=IFCQUANTITYVOLUME('NetVolume',$,#27,3.75,$);
#26=IFCQUANTITYCOUNT('Openings',$,$,2.,$);
#27=IFCSIUNIT(*,.VOLUMEUNIT.,$,.CUBIC_METRE.);
#28=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);
#29=IFCSIUNIT(*,.AREAUNIT.,$,.SQUARE_METRE.);
#30=IFCUNITASSIGNMENT((#28,#29));
#31=IFCPROJECT('p0',$,'Site',$,$,$,$,(),#30);
ENDSEC;
END-ISO-10303-21;
";
        readonly string _dir = Path.Combine(Path.GetTempPath(), "bratebex-" + Guid.NewGuid().ToString("N"));
        readonly IfcStore _store;

        public BrateBexTests()
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, "model.ifc"), Ifc);
            _store = IfcStore.Open(Path.Combine(_dir, "model.ifc"));
        }

        public void Dispose()
        {
            ConversionEngine.ConversionCulture = CultureInfo.InvariantCulture;
            Directory.Delete(_dir, true);
        }

        List<ProductEntity> Products() => new[] { 4, 5, 6 }.Select(l => new ProductEntity(_store.Instances[l])).ToList();

        [Fact]
        public void SelectingAnEntityFillsTypePropertiesQuantitiesMaterialsAndObjectProperties()
        {
            var wall = new ProductEntity(_store.Instances[4]);

            Assert.Equal("IfcWall", wall.ClassType);
            Assert.Equal("Wall 1", wall.ObjectProperties["Name"].Value);
            // Quoted STEP text may hold commas and doubles its single quotes, and the parsed value
            // shows the doubled quote read back as one.
            Assert.Equal("Outer, 'north'", wall.ObjectProperties["Description"].Value);
            Assert.Equal("Basic 300", wall.TypeProperties["Type"].Value);
            Assert.Equal("ACME", wall.TypeProperties["Manufacturer"].Value);
            Assert.Equal(new[] { "FireRating", "Height" }, wall.Properties.Select(p => p.Name));
            Assert.Equal(2.5, wall.Properties["Height"].NumericValue);
            // sorted by name, and both cached for queries
            Assert.Equal(new[] { "NetSideArea", "NetVolume", "Openings", "Width" }, wall.Quantities.Select(p => p.Name));
            Assert.Equal(300, wall.Quantities["Width"].NumericValue);
            // the project's units for their kind, the quantity's own unit first, none for counts
            Assert.Equal(new[] { "m2", "m3", null, "mm" }, wall.Quantities.Select(p => p.Units));
            Assert.Equal(6, wall.CachedQueryList.Count);
            Assert.Equal("Concrete", wall.Materials["Material"].Value);
            Assert.All(wall.Properties, p => Assert.Equal("IfcWall", p.ClassType));

            var door = new ProductEntity(_store.Instances[6]);
            Assert.Empty(door.Properties);
            // The door has no type relation, so its Type entry holds *.
            Assert.Equal("*", door.TypeProperties["Type"].Value);
        }

        [Fact]
        public void FilterByTypeAndQueryWithTheFilterControlsString()
        {
            var list = new List<IPersistEntity>();
            // The same list is passed to every call, and the door is expected at list[0] after the
            // wall calls; an empty type name gives -1.
            Assert.Equal(2, _store.FilterBy<Xbim.Ifc4.SharedBldgElements.IfcWall>(list));
            Assert.Equal(3, _store.FilterBy<IIfcElement>(list));
            Assert.Equal(1, _store.FilterBy("IfcDoor", list));
            Assert.Same(_store.Instances[6], list[0]);
            Assert.Equal(-1, _store.FilterBy("", list));

            var products = Products();
            // Only wall #4 carries a Width quantity, of 300, so it alone passes, while wall #5 and
            // the door have no Width entry.
            Assert.Equal(1, products.Query("(CachedQueryList[ \"Width\" ].NumericValue > 100 && CachedQueryList[ \"Width\" ].Value != \"*\")", out var wide));
            Assert.Equal("Wall 1", wide.Single().ObjectProperties["Name"].Value);
            // @0 binds to the first extra argument, EI 60, which both walls carry through the
            // shared property set.
            Assert.Equal(2, products.Query("CachedQueryList[ \"FireRating\" ].Value == @0", out var rated, "EI 60"));
            Assert.Equal(-1, products.Query("NoSuchMember == 1", out var failed));
        }

        [Fact]
        public void SerializeWritesJsonSingleCsvAndMultiCsv()
        {
            var products = Products();
            var json = Path.Combine(_dir, "out.json");
            Assert.True(products.Serialize(json, ProductIOEngine.SerializationFormat.JSON));
            Assert.Contains("\"Value\": \"EI 60\"", File.ReadAllText(json));

            var csv = Path.Combine(_dir, "out.csv");
            Assert.True(products.Serialize(csv, ProductIOEngine.SerializationFormat.CSV));
            Assert.Contains("EI 60", File.ReadAllText(csv));

            // CSV_MULTI, here called on a list of raw entities, writes one file per group next to
            // the target, named by inserting the group before the extension, as in
            // out.properties.csv.
            Assert.True(new List<IPersistEntity> { _store.Instances[4] }.Serialize(csv, ProductIOEngine.SerializationFormat.CSV_MULTI));
            var props = File.ReadAllLines(Path.Combine(_dir, "out.properties.csv"));
            // Height has no unit, so its Units column is empty; 2.5 appears with a dot because
            // ConversionCulture is invariant, which Dispose restores after the culture test.
            Assert.Equal(new[] { "Name,Value,Units", "FireRating,EI 60,", "Height,2.5," }, props);
            Assert.Contains("Width,300,mm", File.ReadAllLines(Path.Combine(_dir, "out.quantities.csv")));
            foreach (var part in new[] { "types", "objs", "materials" })
                Assert.True(File.Exists(Path.Combine(_dir, "out." + part + ".csv")));

            Assert.False(products.Serialize(" ", ProductIOEngine.SerializationFormat.JSON));
        }

        [Fact]
        public void UVMapperWritesTextureCoordinatesAndReportsFailure()
        {
            // The file names contain spaces, and the mtllib line names the _temp material file,
            // while the output is expected to point at out obj.mtl to match the output name.
            var objIn = Path.Combine(_dir, "out obj_temp.obj");
            var objOut = Path.Combine(_dir, "out obj.obj");
            File.WriteAllLines(objIn, new[] { "mtllib out obj_temp.mtl", "v 0 0 0", "v 2 0 0", "v 2 1 0", "usemtl mat0", "f 1 2 3" });

            Assert.Equal(0, UVMapperUtils.GenerateUVForObj(objIn, objOut, 40));
            var lines = File.ReadAllLines(objOut);
            Assert.Equal(3, lines.Count(l => l.StartsWith("vt ")));
            // Each of the 3 vertices gets one texture coordinate, and faces are rewritten as
            // vertex/texture index pairs.
            Assert.Contains("f 1/1 2/2 3/3", lines);
            Assert.Contains("mtllib out obj.mtl", lines);

            Assert.NotEqual(0, UVMapperUtils.GenerateUVForObj(Path.Combine(_dir, "missing.obj"), objOut, 40));
        }

        [Fact]
        public void ValidationNumbersUnderACultureAndErrorLog()
        {
            int idx = 0;
            var file = Path.Combine(_dir, "model.ifc");
            Assert.Equal(Status.Success, Valid.Validate(ref idx, "a", "file:" + file, new[] { 1 }));
            Assert.Equal(Status.InvalidFile, Valid.Validate(ref idx, "a", "file:" + file + ".x"));
            Assert.Equal(2, idx);
            // A file: prefix with nothing after it is rejected as an invalid string, and a blank
            // array entry as an invalid entry.
            Assert.Equal(Status.InvalidString, Valid.Validate(ref idx, "file:"));
            Assert.Equal(Status.InvalidArrayEntry, Valid.Validate(ref idx, 1, new[] { "a", " " }));

            ConversionEngine.ConversionCulture = new CultureInfo("it-IT");
            // In it-IT the dot groups thousands and the comma marks decimals, so 1.234,5 is
            // 1234.5; text that is not a number gives 0 here and null from TryGetAsNumber.
            Assert.Equal(1234.5, "1.234,5".GetAsNumber());
            Assert.Equal(0, "abc".GetAsNumber());
            Assert.Null("abc".TryGetAsNumber());
            // values are filled in the conversion culture, so NumericValue reads them back
            Assert.Equal("2,5", new ProductEntity(_store.Instances[4]).Properties["Height"].Value);

            var log = ErrorMngr.LogFilename;
            // LogFilename is static, so it is pointed at the test folder here and restored in
            // finally, which keeps other tests logging to the usual place.
            ErrorMngr.LogFilename = Path.Combine(_dir, "log.txt");
            try
            {
                // A null product list fails validation, so Serialize returns false and
                // ErrorMngr.LastEx names the parameter and the ParamNotReferenced status.
                Assert.False(ProductIOEngine.Serialize((List<ProductEntity>)null, "x.json", ProductIOEngine.SerializationFormat.JSON));
                Assert.Contains("'products' is not valid: ParamNotReferenced", ErrorMngr.LastEx.Message);
                Assert.Equal(Status.ExceptionThrow, ErrorMngr.RaiseEx(new InvalidOperationException("boom")));
                Assert.Contains("boom", File.ReadAllText(ErrorMngr.LogFilename));
            }
            finally { ErrorMngr.LogFilename = log; }
        }
    }
}
