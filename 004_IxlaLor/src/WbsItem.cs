/*
 * Node of the breakdown tree, linked to its parent through ParentID and holding lines (MovItem)
 * and named modules. GetMov and GetModule find or create children, Calc adds up line amounts into
 * Value, and the block calls are passed on to every line. The constructor gives each node a new
 * Guid and a one-week schedule starting today.
 */
using System;
using System.Collections.Generic;

namespace IxlaLor
{
    public class WbsItem
    {

        public WbsItem()
        {
            this.CreateGUID();
            Name = "";
            StartTime = DateTime.Today;
            Duration = TimeSpan.FromDays(7);
            EndTime = StartTime + Duration;
            Resources = "";
        }
        public int ID { get; set; }
        public int ParentID { get; set; }
        public String Name { get; set; }
        public double Value { get; set; }

        public List<MovItem> MovItems = new List<MovItem>();
        public List<ModuleItem> ModuleItems = new List<ModuleItem>();
        public MovItem GetMov( WbsManager cMng, TarVoice cEDP )
        {
            foreach(MovItem cItem in MovItems)
            {
                if( cItem.EdpVoice.Equals(cEDP))
                {
                    return cItem;
                }
            }

            // A new line takes its ID from the manager's shared handle counter, so IDs keep
            // growing across all nodes.
            MovItem cMov = new MovItem(cMng.NewHandle);
            cMov.Wbs = this;
            cMov.EdpVoice = cEDP;
            MovItems.Add(cMov);

            return cMov;
        }
        
        /// <summary>
        /// Uses each line's Importo as already computed by MovItem.Calc; lines are not recalculated
        /// here.
        /// </summary>
        public double Calc()
        {
            double dSum = 0;
            foreach(MovItem cMov in MovItems)
            {
                dSum += cMov.Importo;
            }
            this.Value = dSum;
            return dSum;
        }

        /// <summary>
        /// Shifts each line ID by the given offset, as Merge does for incoming lines; example: IDs
        /// 1 and 2 with offset 10 become 11 and 12.
        /// </summary>
        public void Reframe( int nCurHandle )
        {
            foreach (MovItem cItem in this.MovItems)
            {
                cItem.ID += nCurHandle;
            }
        }
        /// <summary>
        /// This overload matches lines by reference to the given entry and adds up their Qta and
        /// Importo.
        /// </summary>
        public void Calc(TarVoice cTarVoice, out double dQta, out double dImporto)
        {
            dQta = 0;
            dImporto = 0;
            foreach (MovItem cItem in this.MovItems)
            {
                if (cItem.EdpVoice == cTarVoice)
                {
                    dImporto += cItem.Importo;
                    dQta += cItem.Qta;
                }
            }
        }

        public void UpdateBlocks(Int32 nCount, IntPtr oldIdPtr)
        {
            foreach (MovItem cMov in MovItems)
            {
                cMov.UpdateBlocks(nCount, oldIdPtr);
            }
        }
        public void EraseBlocks(IntPtr nPtr)
        {
            foreach (MovItem cMov in MovItems)
            {
                cMov.EraseBlocks(nPtr);
            }
        }

        /// <summary>
        /// Modules are found by exact name; a missing one is created, linked back to this node and
        /// stored.
        /// </summary>
        public ModuleItem GetModule(string csModuleName)
        {
            ModuleItem curModule = ModuleItems.Find(o => o.Name == csModuleName);
            if(curModule != null)
            {
                return curModule;
            }
            curModule = new ModuleItem();
            curModule.Name = csModuleName;
            this.ModuleItems.Add(curModule);
            curModule.Wbs = this;

            return curModule;
        }
        // customization 
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan Duration { get; set; }
        public double Progress { get; set; }
        public string Resources { get; set; }
        public IReadOnlyList<int> PredecessorIDs { get; private set; }
        public Boolean Selected { get; set; }

        public Guid Guid { get; set; }
        public Boolean Print { get; set; }

        public void CreateGUID()
        {
            this.Guid = System.Guid.NewGuid();
        }
    }
}
