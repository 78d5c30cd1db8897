/*
 * Tests WbsManager, a project model of nodes, priced entries, measure lines whose fields are
 * formulas over named variables, and totals. The tests also cover XML and JSON round trips,
 * merges, block-handle updates and reactor-driven updates. Build makes the common fixture: entry
 * A.01 with two measure lines, for quantity 24 and amount 240, and entry B.07 with one line tied
 * to block handle 7, for 400, giving 640 overall. Each fact builds its own managers. File-writing
 * facts use a temporary folder that belongs to the test instance and is deleted in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using IxlaLor;
using Newtonsoft.Json;
using Xunit;

namespace Program.Tests.IxlaLor
{
    public class IxlaLorTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every fact, so each fact gets its own folder and
        /// Dispose removes it recursively.
        /// </summary>
        readonly string m_csDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ixlalor-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(m_csDir, true);

        // A project with one node, a wall entry measured with formulas and an "@h" variable, and a door entry.
        static WbsManager Build(out TarVoice cWall)
        {
            WbsManager cMng = new WbsManager();
            cMng.CreateNewWbsPrj();
            // Formulas refer to the variable by its name @h. It only carries 2.5 after its type is
            // set to Double and its value is assigned.
            VarItem cH = cMng.AddVar(0, 1, "height", "@h", 0);
            cH.TypeVar = VarItem.eType.Double;
            cH.ValueDbl = 2.5;
            cWall = cMng.AddEDP(new TarVoice() { ID = 101, Code = "A.01", Descr = "Wall", UM = "m2", Price = 10 });
            MisItem cMis = cMng.AttachMis(cWall);
            cMis.LU = "4+2";
            cMis.AL = "@h";
            cMis = cMng.AttachMis(cWall);
            cMis.PU = "2";
            cMis.LU = "3*1.5";
            // The entry's MovItem gets the manager's variable list before ReCalc and Calc. The
            // tests always refresh quantities in that order after a formula changes.
            MovItem cMov = cMis.MovItem;
            cMov.Vars = cMng.VarItems;
            cMov.ReCalc();
            cMov.Calc();
            // The door gets one line tied to block handle 7 with a count of 2, so its amount is 2
            // × 200 = 400.
            cMng.AttachMis(cMng.AddEDP(new TarVoice() { ID = 102, Code = "B.07", Descr = "Door", UM = "n", Price = 200 })).UpdateBlockInsert(2, new IntPtr(7));
            return cMng;
        }

        [Fact]
        public void BuildsProjectAndTotalsFormulas()
        {
            WbsManager cMng = Build(out TarVoice cWall);

            // Wall: (4+2) × 2.5 + 2 × (3 × 1.5) = 15 + 9 = 24, and 24 × 10 = 240. The whole
            // project adds the door's 400 for 640. The two nodes have ParentIDs 0 and 1.
            cMng.Calc(cWall, out double dQta, out double dImporto);
            Assert.Equal(6 * 2.5 + 2 * 4.5, dQta, 6);
            Assert.Equal(240, dImporto, 6);
            Assert.Equal(640, cMng.Calc(), 6);
            Assert.Equal(new[] { 0, 1 }, cMng.WbsItems.Select(w => w.ParentID));

            // A formula whose variable is not set yet is kept, and counts once the variable is there.
            MisItem cLate = cMng.AttachMis(cWall);
            cLate.LU = "@w";
            cLate.MovItem.ReCalc();
            Assert.Equal("@w", cLate.LU);
            // Once @w = 3 exists, ReCalc then Calc adds 3 to the wall, for 24 + 3 = 27.
            VarItem cW = cMng.AddVar(0, 2, "width", "@w", 0);
            cW.TypeVar = VarItem.eType.Double;
            cW.ValueDbl = 3;
            cLate.MovItem.ReCalc();
            cLate.MovItem.Calc();
            cMng.Calc(cWall, out dQta, out _);
            Assert.Equal(6 * 2.5 + 2 * 4.5 + 3, dQta, 6);
        }

        [Fact]
        public void ExportsAndImportsQuantoXml()
        {
            WbsManager cMng = Build(out _);
            string csXml = Path.Combine(m_csDir, "p.xml");
            // Export and Import report failures through LastError, which is passed as the
            // assertion message.
            Assert.True(Export.Save(cMng, csXml), Export.LastError);

            WbsManager cIn = new WbsManager();
            Import cImport = new Import();
            Assert.True(cImport.ImportXml(cIn, csXml), cImport.LastError);
            Assert.Equal(640, cIn.Calc(), 6);
            Assert.Equal(new[] { "A.01", "B.07" }, cIn.EDP.Select(e => e.Code));

            // Appending the same file again keeps nodes and entries and adds the lines once more,
            // also when the kept entry of a code has another ID than the file's.
            cIn.EDP[0].ID = 7;
            // This overload takes the file bytes and true to append. Nodes and entries stay at 2
            // each, while the total doubles from 640 to 1280.
            Assert.True(cImport.ImportXml(cIn, csXml, File.ReadAllBytes(csXml), true), cImport.LastError);
            Assert.Equal(2, cIn.WbsItems.Count);
            Assert.Equal(2, cIn.EDP.Count);
            Assert.Equal(1280, cIn.Calc(), 6);
        }

        [Fact]
        public void ImportedProjectHandsOutUnusedIds()
        {
            WbsManager cMng = Build(out _);
            // The extra node gives the exported file more IDs. After import, AddWbs must pick an
            // ID used by no earlier node and by no line in any node's MovItems.
            cMng.AddWbs(cMng.WbsItems[0], "Site");
            string csXml = Path.Combine(m_csDir, "p.xml");
            Export.Save(cMng, csXml);

            WbsManager cIn = new WbsManager();
            new Import().ImportXml(cIn, csXml);
            int nId = cIn.AddWbs(cIn.CurWbs, "Roof").ID;
            Assert.DoesNotContain(nId, cIn.WbsItems.Take(cIn.WbsItems.Count - 1).Select(w => w.ID).Concat(cIn.WbsItems.SelectMany(w => w.MovItems).Select(m => m.ID)));
        }

        [Fact]
        public void LoadsProjectFromJson()
        {
            WbsManager cMng = Build(out _);
            string csJson = Path.Combine(m_csDir, "p.json");
            // PreserveReferencesHandling.Objects writes each object once and refers to it
            // elsewhere, so LoadFromFile can rebuild the links between entries, nodes and lines.
            File.WriteAllText(csJson, JsonConvert.SerializeObject(cMng, new JsonSerializerSettings() { PreserveReferencesHandling = PreserveReferencesHandling.Objects }));

            WbsManager cIn = WbsManager.LoadFromFile(csJson);
            Assert.Equal(640, cIn.Calc(), 6);
            // GetEDP finds the entry by code. The door quantity is still 2 after the reload.
            cIn.Calc(cIn.GetEDP("B.07"), out double dQta, out _);
            Assert.Equal(2, dQta);
        }

        [Fact]
        public void MergesProjectAndModule()
        {
            WbsManager cMng = Build(out TarVoice cWall);
            // Merging a second Build project under Floor 2 gives 2 + 1 + 2 = 5 nodes, with
            // distinct IDs and every non-first node's parent present. Entries with matching codes
            // are shared, so EDP stays at 2 and the wall amount doubles from 240 to 480.
            WbsItem cFloor = cMng.AddWbs(cMng.WbsItems[0], "Floor 2");
            Assert.True(cMng.Merge(cFloor, Build(out _)), cMng.LastError);

            Assert.Equal(5, cMng.WbsItems.Count);
            Assert.Equal(cMng.WbsItems.Count, cMng.WbsItems.Select(w => w.ID).Distinct().Count());
            Assert.All(cMng.WbsItems.Skip(1), w => Assert.Contains(cMng.WbsItems, p => p.ID == w.ParentID));
            Assert.Equal(2, cMng.EDP.Count);
            cMng.Calc(cWall, out double dQta, out double dImporto);
            Assert.Equal(480, dImporto, 6);

            WbsManager cOther = Build(out _);
            // MergeModule moves cOther's lines into a module named Annex under Floor 2 and leaves
            // cOther with none. The total grows by another 640 to 1920, and the wall amount by 240
            // to 720.
            Assert.True(cMng.MergeModule("Annex", cFloor, cOther), cMng.LastError);
            Assert.Equal(2, cFloor.GetModule("Annex").MovItems.Count);
            Assert.Empty(cOther.WbsItems.SelectMany(w => w.MovItems));
            Assert.Equal(1920, cMng.Calc(), 6);
            cMng.Calc(cWall, out dQta, out dImporto);
            Assert.Equal(720, dImporto, 6);
        }

        [Fact]
        public void FollowsBlocksAndReactors()
        {
            WbsManager cMng = Build(out TarVoice cWall);
            TarVoice cDoor = cMng.GetEDP("B.07");
            IntPtr nBlock = new IntPtr(7);
            cMng.UpdateBlocks(5, nBlock);
            cMng.UpdateBlocks(9, new IntPtr(8));
            cMng.EraseBlocks(nBlock);
            // After these block calls the door quantity is 4, for an amount of 4 × 200 = 800.
            cMng.Calc(cDoor, out double dQta, out double dImporto);
            Assert.Equal(4, dQta);
            Assert.Equal(800, dImporto, 6);

            object cLine = new object();
            MisItem cEdge = cMng.AttachMis(cWall);
            // The new wall line is tied to a plain object in linear mode and registered as a
            // reactor. ReactorUpdate returns false for an unregistered object and true for the
            // registered one. The handler writes 3.5 into the line and recalculates, which raises
            // the wall from 24 to 27.5.
            cEdge.SetObject(2, cLine, EntModeCalc.Linear);
            cMng.AddReactor(new TakeOffReactorElem() { EntDBObject = cLine, EntMisItem = cEdge, ModeCalc = EntModeCalc.Linear });
            cMng.UpdateFromReactor += (s, e) => { MisItem m = (MisItem)s; m.UpdateSubItem("3.5", e.EntDBObject); m.Calc(); m.MovItem.Calc(); };
            Assert.False(cMng.ReactorUpdate(new object()));
            Assert.True(cMng.ReactorUpdate(cLine));
            cMng.Calc(cWall, out dQta, out _);
            Assert.Equal(24 + 3.5, dQta, 6);
        }

        [Fact]
        public void ProcessesTechniquesCategoriesAndVariables()
        {
            WbsManager cMng = Build(out _);
            // TechniquesProcess turns a line named @TEC001 into a single technique whose code
            // drops the @.
            cMng.CurWbs.GetMov(cMng, cMng.AddEDP(new TarVoice() { Code = "T.01" })).Name = "@TEC001";
            cMng.TechniquesProcess();
            Assert.Equal("TEC001", Assert.IsType<TechniqueFacadeFE>(Assert.Single(cMng.TechniqueItems)).Code());

            // Categories hang under the parent ID given first. One whose parent 9 is missing stays
            // out of the tree and leaves one Log entry. AddVar accepts the missing parent 5 but
            // returns null for ID 0, so @h and @w are the only variables.
            cMng.AddCat(0, 1, "Works", "Building works");
            cMng.AddCat(1, 2, "Walls", "Masonry");
            cMng.AddCat(9, 3, "Lost", "No parent");
            Assert.Equal("Walls", Assert.Single(Assert.Single(cMng.CatItems).CatItems).Name);
            Assert.Single(cMng.Log);
            Assert.NotNull(cMng.AddVar(5, 2, "width", "@w", 0));
            Assert.Null(cMng.AddVar(0, 0, "bad", "@b", 0));
            Assert.Equal(2, cMng.VarItems.Count);
        }

        [Fact]
        public void ImportsCategoriesAndVariablesForFormulas()
        {
            string csXml = Path.Combine(m_csDir, "v.xml");
            // The XML declares @h = 2.5 and one line with FPUS 2, FLUS 4 and FALS @h, giving 2 × 4
            // × 2.5 = 20 and an amount of 20 × 10 = 200. The line's category ID 1 links it to the
            // imported category.
            File.WriteAllText(csXml, "<QuantoDocument><QuantoData>" +
                "<PrjCats><PrjCat ID=\"1\" IDP=\"0\"><Name>Works</Name><Descr>Building works</Descr></PrjCat></PrjCats>" +
                "<PrjVars><PrjVar ID=\"3\" IDP=\"0\" Class=\"0\"><Name>@h</Name><Descr>height</Descr><Value Type=\"5\" Val=\"2.5\" /></PrjVar></PrjVars>" +
                "<Wbs><WbsPrj ID=\"1\" IDP=\"0\"><Descr>Prj</Descr></WbsPrj></Wbs>" +
                "<QuantoEDPList><QuantoEDP ID=\"4\"><TarEDP>A.01</TarEDP><TarUM>m2</TarUM><Descr>Wall</Descr><Price>10</Price></QuantoEDP></QuantoEDPList>" +
                "<QuantoMOVItems><QuantoMOVItem ID=\"5\"><QuantoMOVWbsPrj ID=\"1\" /><QuantoMOVEDPItem ID=\"4\" /><QuantoMOVCATItem ID=\"1\" />" +
                "<QuantoMOVGItem ID=\"5\"><QuantoMOVMis><FPUS>2</FPUS><FLUS>4</FLUS><FALS>@h</FALS></QuantoMOVMis></QuantoMOVGItem></QuantoMOVItem></QuantoMOVItems>" +
                "</QuantoData></QuantoDocument>");
            WbsManager cMng = new WbsManager();
            Import cImport = new Import();
            Assert.True(cImport.ImportXml(cMng, csXml), cImport.LastError);
            MovItem cMov = Assert.Single(cMng.WbsItems[0].MovItems);
            Assert.Equal(1, cMov.Cat.ID);
            Assert.Equal(20, cMov.Qta, 6);
            Assert.Equal(200, cMng.Calc(), 6);
        }

        [Fact]
        public void ShortensLongDescriptions()
        {
            // The 367-character description is shortened to its first 200 characters, then " ...
            // ", and it keeps the closing " tail end".
            string csDescr = new string('x', 250) + " middle " + new string('y', 100) + " tail end";
            TarVoice cVoice = new TarVoice() { Descr = csDescr };
            Assert.StartsWith(new string('x', 200) + " ... ", cVoice.DescrRid);
            Assert.EndsWith(" tail end", cVoice.DescrRid);
        }
    }
}
