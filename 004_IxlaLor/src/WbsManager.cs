/*
 * Holds a whole take-off project: the node tree, the price list, categories, variables, reactor
 * links, techniques and one handle counter that issues rising IDs. Nodes, lines and measurements
 * are created from here, and totals are added up through the tree with Calc. Another manager
 * loaded from JSON can be merged in, either as a subtree or as a module. ReactorUpdate passes
 * object changes on to the UpdateFromReactor event, and AddEDP keeps price entries unique by Code.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxlaLor
{
    public class WbsManager
    {
        /// <summary>
        /// Last handle issued; NewHandle increments before returning, so the first handle is 1 and
        /// 0 stays free to mean no parent.
        /// </summary>
        private int m_nHandle = 0;
        public String LastError { get; set; }

        public List<CatItem> CatItems { get; set; } = new List<CatItem>();
        public List<TechniqueItem> TechniqueItems { get; set; } = new List<TechniqueItem>();

        public static WbsManager LoadFromFile(String csFile)
        {
            // A missing or unreadable file throws here, since nothing catches it; Newtonsoft.Json
            // runs the parameterless constructor first, so lists absent from the file start empty.
            return JsonConvert.DeserializeObject<WbsManager>(System.IO.File.ReadAllText(csFile));
        }
        public event EventHandler<AcadEventArgs> UpdateFromReactor;

        #region properties
        public WbsItem CurWbs { get; set; }
        public List<TakeOffReactorElem> Reactors { get; set; }
        public List<WbsItem> WbsItems { get; set; }
        public List<String> Log { get; set; } = new List<String>();
        public List<VarItem> VarItems { get; set; } = new List<VarItem>();
        public List<TarVoice> EDP { get; set; }
        #endregion properties

        public WbsManager()
        {
            this.Reactors = new List<TakeOffReactorElem>();
            this.EDP = new List<TarVoice>();
            this.WbsItems = new List<WbsItem>();
            WDec.Create();
            LastError = String.Empty;
        }
        /// <summary>
        /// Creates a root "Wbs" and a child "Prj" under it and makes the child current, so
        /// AttachMis has a node to use; on a fresh manager their IDs are 1 and 2.
        /// </summary>
        public void CreateNewWbsPrj()
        {
            WbsItem curWbs = new WbsItem() { Name = "Wbs", ID = NewHandle };
            WbsItems.Add(curWbs);
            WbsItem prj = new WbsItem() { Name = "Prj", ID = NewHandle };
            prj.ParentID = curWbs.ID;
            WbsItems.Add(prj);
            CurWbs = prj;
        }
        /// <summary>
        /// Each read uses up a number, so two reads give two different IDs; setting it resets the
        /// counter.
        /// </summary>
        public int NewHandle { get { return ++m_nHandle; } set { m_nHandle = value;  } }
        public void Unselect()
        {
            foreach (WbsItem cWbs in WbsItems)
            {
                cWbs.Selected = false;
            }
            foreach (TarVoice cEDPItem in EDP)
            {
                cEDPItem.Selected = false;
            }
            foreach (WbsItem cWbs in WbsItems)
            {
                foreach(MovItem cEDPItem in cWbs.MovItems)
                {
                    cEDPItem.Selected = false;
                }
            }
        }
        public void SetupSelection(MovItem cMov)
        {
            if (cMov == null) throw new Exception("Invalid MovItem");
            cMov.Selected = true;
            cMov.Wbs.Selected = true;
            cMov.EdpVoice.Selected = true;
        }
        // called from reactor
        public bool ReactorUpdate(Object CurDbObject)
        {
            Int32 nCount = 0;
            foreach (TakeOffReactorElem cTakeOffReactorElem in Reactors)
            {
                if (cTakeOffReactorElem.EntDBObject.Equals(CurDbObject) == true)
                {
                    // update 
                    if (UpdateFromReactor != null)
                    {
                        AcadEventArgs cUpdateFromReactorArgs = new AcadEventArgs() { EntDBObject = CurDbObject, 
                            ModeCalc = cTakeOffReactorElem.ModeCalc };
                        UpdateFromReactor(cTakeOffReactorElem.EntMisItem, cUpdateFromReactorArgs);
                        nCount++;    
                    }
                }
            }
            return (nCount > 0);
        }
        // add wbs work breakdown structure
        public WbsItem AddWbs(WbsItem curWbs, String csName )
        {
            if(String.IsNullOrEmpty(csName))
                csName = "Wbs";

            WbsItem item = new WbsItem() { Name = csName , ID = NewHandle};
            WbsItems.Add(item);
            if(curWbs != null)
                item.ParentID = curWbs.ID;

            return item;
        }

        public WbsItem GetWbs(int nID)
        {
            foreach(WbsItem cItem in WbsItems)
            {
                if(cItem.ID == nID)
                {
                    return cItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds up each node's Calc, which also stores that node's total in Value.
        /// </summary>
        public double Calc()
        {
            double dSum = 0;
            foreach (WbsItem cWbsItem in WbsItems)
            {
                dSum += cWbsItem.Calc();
            }
            return dSum;
        }

        /// <summary>
        /// Totals for one price entry over all nodes; EDPItems uses it for its summary lines.
        /// </summary>
        public void Calc(TarVoice cTarVoice, out double dQta, out double dImporto)
        {
            dQta = 0;
            dImporto = 0;
            foreach (WbsItem cWbsItem in WbsItems)
            {
                double dCurQta;
                double dCurImporto;
                cWbsItem.Calc(cTarVoice, out dCurQta, out dCurImporto);
                dQta += dCurQta;
                dImporto += dCurImporto;
            }
        }
        public void AddReactor(TakeOffReactorElem cReactorItem)
        {
            Reactors.Add(cReactorItem);
        }
        /// <summary>
        /// Entries are unique by Code: if one with the same Code exists it is returned and the
        /// given object is not stored, so callers must use the returned entry.
        /// </summary>
        public TarVoice AddEDP(TarVoice cVoice)
        {
            TarVoice curEDP = EDP.Find(o => o.Code == cVoice.Code);
            if (curEDP != null) 
                return curEDP;
            EDP.Add(cVoice);
            return cVoice;
        }

        public void UpdateBlocks(Int32 nCount, IntPtr oldIdPtr)
        {
            foreach (WbsItem cWbsItem in WbsItems)
            {
                cWbsItem.UpdateBlocks(nCount, oldIdPtr);
            }
        }
        public void EraseBlocks(IntPtr nPtr)
        {
            foreach (WbsItem cWbsItem in WbsItems)
            {
                cWbsItem.EraseBlocks(nPtr);
            }
        }

        /// <summary>
        /// Empties reactors, price list and nodes and resets the handle to 0, while categories,
        /// variables, techniques and the log are kept.
        /// </summary>
        public void Clear()
        {
            Reactors.Clear();
            this.EDP.Clear();
            this.WbsItems.Clear();
            this.m_nHandle = 0;
            this.CurWbs = null;
        }
        /// <summary>
        /// Puts another manager's nodes under cCurWbs, shifting IDs and ParentIDs by a fresh
        /// handle. Example: handle 5 gives offset 6, so an incoming root with ID 1 becomes 7 under
        /// cCurWbs, and a child with ID 2 and parent 1 becomes 8 under 7. The incoming objects are
        /// moved, not copied, so the other manager is changed.
        /// </summary>
        public bool Merge(WbsItem cCurWbs, WbsManager cWbsMngr)
        {
            try
            {
                foreach(TarVoice cEDP in cWbsMngr.EDP)
                {
                    AddEDP(cEDP);
                }
                int nHandle = NewHandle;
                foreach(WbsItem cWbs in cWbsMngr.WbsItems)
                {
                    if(cWbs.ParentID == 0)
                    {
                        // link to current
                        cWbs.ParentID = cCurWbs.ID;
                        // Roots (ParentID 0) are placed under cCurWbs, whose own ID is not
                        // shifted.
                        cWbs.ID += nHandle;
                    }
                    else
                    {
                        cWbs.ParentID += nHandle;
                        cWbs.ID += nHandle;
                    }
                    this.WbsItems.Add(cWbs);
                    cWbs.Reframe(nHandle);
                    // Lines point at the stored price entry of their code, which AddEDP keeps.
                    foreach (MovItem cMov in cWbs.MovItems) cMov.EdpVoice = AddEDP(cMov.EdpVoice);
                }
                // Moves the counter past the merged IDs by adding the other manager's next handle
                // to the offset already taken. Example: handle 6 and an incoming last handle of 8
                // give 6 + 9 = 15, above the highest merged ID of 14.
                this.m_nHandle += cWbsMngr.NewHandle;

                return true;
            }
            catch (Exception ex) 
            {
                LastError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Moves every line of the other manager into cCurWbs and into the named module, pointing
        /// each line at this node and at the stored price entry; the incoming nodes are not added
        /// and end up with no lines.
        /// </summary>
        public bool MergeModule(String csModuleName, WbsItem cCurWbs, WbsManager cWbsMngr)
        {
            try
            {
                ModuleItem cModule = cCurWbs.GetModule(csModuleName);

                foreach (TarVoice cEDP in cWbsMngr.EDP)
                {
                    AddEDP(cEDP);
                }
                // The value is thrown away; the read only moves the counter forward by one, and
                // line IDs are kept as they are.
                _ = NewHandle;
                foreach (WbsItem cWbs in cWbsMngr.WbsItems)
                {
                    foreach(MovItem cMov in cWbs.MovItems)
                    {
                        cMov.Wbs = cCurWbs;
                        cMov.EdpVoice = AddEDP(cMov.EdpVoice);
                        cCurWbs.MovItems.Add(cMov);
                        cModule.MovItems.Add(cMov);
                    }
                    cWbs.MovItems.Clear();
                }
                this.m_nHandle += cWbsMngr.NewHandle;

                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Adds a measurement to this entry's line in the current node, creating the line if
        /// needed; a null entry gives null, and CurWbs must be set, for example by CreateNewWbsPrj.
        /// </summary>
        public MisItem AttachMis(TarVoice cEDP)
        {
            if(cEDP == null) return null;
            return CurWbs.GetMov(this, cEDP).AddMeasure();
        }
        /// <summary>
        /// Exact, case-sensitive match on Code; null when no entry has it.
        /// </summary>
        public TarVoice GetEDP(String csEDPName)
        {
            foreach(TarVoice c in EDP)
            {
                if(c.Code.Equals(csEDPName))
                {
                    return c;
                }
            }
            return null;
        }

        public void TechniquesProcess()
        {
            this.TechniqueItems.Clear();
            // find all tec and create technique
            foreach (WbsItem cWbsItem in WbsItems)
            {
                foreach (MovItem cEDPItem in cWbsItem.MovItems)
                {
                    if (cEDPItem.Name?.Contains("@TEC") == true &&
                    cEDPItem.Name == "@TEC001" )
                    {
                        TechniqueFacadeFE cTechniqueItem = new TechniqueFacadeFE() { Mov = cEDPItem };
                        TechniqueItems.Add(cTechniqueItem);
                    }
                }
            }
        }
        /// <summary>
        /// A root category needs nHandleParentCat 0. Find searches only the top-level list, so a
        /// child whose parent is nested or missing is logged and not added. Both handles at 0 are
        /// rejected into Log, and errors never reach the caller.
        /// </summary>
        public void AddCat(int nHandleParentCat, int nHandleCat, String csCatName, String csCatDescr)
        {
            CatItem cItemCat;
            try
            {
                if (nHandleParentCat == 0 && nHandleCat == 0) throw new Exception("Invalid Cat args");
                if (nHandleParentCat == 0)
                {
                    cItemCat = new CatItem(nHandleCat, csCatName, csCatDescr);
                    CatItems.Add(cItemCat);
                }
                else
                {
                    CatItem cParentCat = CatItems.Find(z => z.ID == nHandleParentCat);
                    if (cParentCat == null)
                    {
                        Log.Add("Failed to find Parent " + nHandleParentCat.ToString());
                    }
                    else
                    {
                        cItemCat = new CatItem(nHandleCat, csCatName, csCatDescr);
                        cParentCat.CatItems.Add(cItemCat);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add(ex.Message);
            }
        }
        /// <summary>
        /// Unlike AddCat, a variable whose parent is not found at the top level is added as a root;
        /// null comes back only when both IDs are 0 or another error is logged.
        /// </summary>
        public VarItem AddVar(int nIDP, int nID, String csVarName, String csVarDescr, int nClass)
        {
            VarItem cItemVar;
            try
            {
                if (nIDP == 0 && nID == 0) throw new Exception("Invalid Var args");
                if (nIDP == 0)
                {
                    cItemVar = new VarItem(nIDP, nID, csVarName, csVarDescr, nClass);
                    VarItems.Add(cItemVar);
                }
                else
                {
                    VarItem cParentVar = VarItems.Find(z => z.ID == nIDP);
                    if (cParentVar == null)
                    {
                        cItemVar = new VarItem(nIDP, nID, csVarName, csVarDescr, nClass);
                        VarItems.Add(cItemVar);
                    }
                    else
                    {
                        cItemVar = new VarItem(nIDP, nID, csVarName, csVarDescr, nClass);
                        cParentVar.VarItems.Add(cItemVar);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add(ex.Message);
                cItemVar = null;
            }
            return cItemVar;
        }

        /// <summary>
        /// Builds a new summary line for each price entry with totals over all nodes; every read
        /// uses up one handle per entry, so IDs change between reads.
        /// </summary>
        public IEnumerable<MovItem> EDPItems
        {
            get
            {
                List<MovItem> cEDPRes = new List<MovItem>();
                foreach (var cEDPItem in this.EDP)
                {
                    MovItem cItem = new MovItem(NewHandle);
                    cItem.EdpVoice = cEDPItem;

                    Calc(cEDPItem, out double dQta, out double dImporto);
                    cItem.Importo = dImporto;
                    cItem.Qta = dQta;
                    cEDPRes.Add(cItem);
                }
                return cEDPRes;
            }
        }
        public String Command { get; set; }
    }
}
