using System;
using System.IO;
using IxlaLor;
using Newtonsoft.Json;

namespace Examples
{
    /// <summary>ixlalor &lt;folder&gt;: builds a take-off project, saves it as Quanto XML and JSON there, reads both back, merges, follows blocks.</summary>
    public static class IxlaLorExample
    {
        public static int Run(string[] args)
        {
            string csDir = args.Length > 0 ? args[0] : Path.GetTempPath();
            Directory.CreateDirectory(csDir);

            // 1. WBS, price entries, measurements with formulas and an "@" variable.
            WbsManager cMng = new WbsManager();
            cMng.CreateNewWbsPrj();
            WbsItem cFloor = cMng.AddWbs(cMng.CurWbs, "Floor 1");
            cMng.CurWbs = cFloor;
            cMng.AddCat(0, 1, "Works", "Building works");
            cMng.AddCat(1, 2, "Walls", "Masonry walls");
            VarItem cH = cMng.AddVar(0, 1, "height", "@h", 0);
            cH.TypeVar = VarItem.eType.Double;
            cH.ValueDbl = 2.7;
            TarVoice cWall = cMng.AddEDP(new TarVoice() { ID = 101, Code = "A.01", Descr = "Brick wall", UM = "m2", Price = 35.5 });
            TarVoice cDoor = cMng.AddEDP(new TarVoice() { ID = 102, Code = "B.07", Descr = "Door", UM = "n", Price = 210 });
            MisItem cMis = cMng.AttachMis(cWall);
            cMis.Descr = "North wall";
            cMis.LU = "4.5+1.5";
            cMis.AL = "@h";
            cMis = cMng.AttachMis(cWall);
            cMis.PU = "2";
            cMis.LU = "3*1.2";
            cMis.AL = "@h";
            MovItem cMov = cFloor.GetMov(cMng, cWall);
            cMov.Vars = cMng.VarItems;
            cMov.ReCalc();
            cMov.Calc();

            // 5. A door block counted in the drawing: the host sends the block count and erasures.
            IntPtr nBlockId = new IntPtr(0x1f0);
            cMng.AttachMis(cDoor).UpdateBlockInsert(3, nBlockId);
            cMng.UpdateBlocks(4, nBlockId);
            cMng.EraseBlocks(nBlockId);
            // ... and a measurement bound to a polyline that the host reports changed.
            object cPolyline = new object();
            MisItem cEdge = cMng.AttachMis(cWall);
            cEdge.SetObject(2, cPolyline, EntModeCalc.Linear);
            cMng.AddReactor(new TakeOffReactorElem() { EntDBObject = cPolyline, EntMisItem = cEdge, ModeCalc = EntModeCalc.Linear });
            cMng.UpdateFromReactor += (s, e) => { MisItem m = (MisItem)s; m.UpdateSubItem("2.25", e.EntDBObject); m.Calc(); m.MovItem.Calc(); };
            cMng.ReactorUpdate(cPolyline);
            cMng.AddWbs(cMng.WbsItems[0], "Site");
            Print("built", cMng);

            // 2. Quanto XML out and back, from the path and from bytes.
            string csXml = Path.Combine(csDir, "project.xml");
            if (!Export.Save(cMng, csXml)) { Console.Error.WriteLine(Export.LastError); return 1; }
            WbsManager cXml = new WbsManager();
            Import cImport = new Import();
            if (!cImport.ImportXml(cXml, csXml)) { Console.Error.WriteLine(cImport.LastError); return 1; }
            Print("xml", cXml);
            cImport.ImportXml(cXml, csXml, File.ReadAllBytes(csXml));
            Print("xml bytes", cXml);
            Console.WriteLine("new node after import: ID " + cXml.AddWbs(cXml.CurWbs, "Roof").ID);

            // 3. JSON out (as the plug-in saves it) and back.
            string csJson = Path.Combine(csDir, "project.json");
            File.WriteAllText(csJson, JsonConvert.SerializeObject(cMng, new JsonSerializerSettings() { PreserveReferencesHandling = PreserveReferencesHandling.Objects }));
            WbsManager cJson = WbsManager.LoadFromFile(csJson);
            Print("json", cJson);

            // 4. Merge the XML copy under a new node, and the JSON copy into a module.
            cMng.Merge(cMng.AddWbs(cMng.WbsItems[0], "Floor 2"), cXml);
            Print("merged", cMng);
            cMng.MergeModule("Annex", cFloor, cJson);
            Print("merged module", cMng);
            // 6. A technique line.
            cFloor.GetMov(cMng, cMng.AddEDP(new TarVoice() { ID = 103, Code = "T.01", Descr = "Facade", UM = "m2", Price = 0 })).Name = "@TEC001";
            cMng.TechniquesProcess();
            Console.WriteLine("techniques: " + cMng.TechniqueItems.Count + " " + (cMng.TechniqueItems.Count > 0 ? cMng.TechniqueItems[0].Code() : ""));

            return 0;
        }

        static void Print(string csWhat, WbsManager cMng)
        {
            Console.WriteLine("{0}: {1} WBS nodes, total {2:0.00}", csWhat, cMng.WbsItems.Count, cMng.Calc());
            foreach (TarVoice cEdp in cMng.EDP)
            {
                cMng.Calc(cEdp, out double dQta, out double dImporto);
                Console.WriteLine("  {0,-5} {1,-10} Qta {2,8:0.00} {3,-3} Importo {4,9:0.00}", cEdp.Code, cEdp.Descr, dQta, cEdp.UM, dImporto);
            }
        }
    }
}
