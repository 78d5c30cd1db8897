/*
 * Links one TarVoice price entry to a list of MisItem measurements and variables. Calc adds up the
 * measurements whose formula passes Check into Qta and sets Importo to Qta times the entry price.
 * ReCalc hands Vars to each measurement before calling its Calc. Block update and erase calls are
 * passed on to every measurement.
 */
using System;
using System.Collections.Generic;

namespace IxlaLor
{
    public class MovItem
    {
        public int ID { get; set; }
        // descrittori
        public String Name { get; set; }
        
        public TarVoice EdpVoice;
        public List<MisItem> Measures;
        public List<VarItem> Vars;
        /// <summary>
        /// Both constructors start Measures and Vars as empty lists.
        /// </summary>
        public MovItem()
        {
            Measures = new List<MisItem>();
            Vars = new List<VarItem>();
        }
        public MovItem( int nID )
        {
            ID = nID;
            Measures = new List<MisItem>();
            Vars = new List<VarItem>();
        }
        /// <summary>
        /// Art, Descr, Um and Price read through EdpVoice and give empty text or 0 while it is
        /// null.
        /// </summary>
        public String Art { get { if (EdpVoice == null) return String.Empty; return EdpVoice.Code; } }
        public String Descr { get { if(EdpVoice == null) return String.Empty; return EdpVoice.Descr; } }
        public String Um { get { if (EdpVoice == null) return String.Empty; return EdpVoice.UM; } }
        public double Qta { get; set; }
        public double Price { get { if (EdpVoice == null) return 0;  return EdpVoice.Price; } }
        public double Importo { get; set; }
        public WbsItem Wbs { get; set; }
        public Boolean Selected { get; set; }
        public CatItem Cat { get; set; }
        public CatItem SubCat { get; set; }

        public MisItem AddMeasure()
        {
            MisItem cMisItem = new MisItem(this);
            Measures.Add(cMisItem);
            return cMisItem;
        }
        /// <summary>
        /// Example: measurements evaluating to 2, 3 and 0 give Qta 5, because the zero one fails
        /// Check; with Price 10 Importo is 50, rounded to WDec.Imp digits. The method always
        /// returns true.
        /// </summary>
        public bool Calc()
        {
            Qta = 0;
            
            foreach (var cMis in Measures)
            {
                if (cMis.MisPD.Check() == true)
                {
                    Qta += cMis.MisPD.m_dVal;
                }
            }
            Importo = Math.Round(Qta * Price, WDec.Imp);
            return true;
        }

        public void ReCalc()
        {
            foreach( var cMis in Measures)
            {
                cMis.SetVars(this.Vars);
                cMis.Calc();
            }    
        }
        /// <summary>
        /// Ownership is tested with Equals against each measurement in turn.
        /// </summary>
        public bool Own(MisItem cMisItem)
        {
            foreach (var item in Measures)
            {
                if (item.Equals(cMisItem) == true)
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdateBlocks( int nCount, IntPtr oldIdPtr )
        {
            foreach(MisItem cMis in Measures)
            {
                cMis.UpdateBlocks(nCount, oldIdPtr);
            }
        }
        public void EraseBlocks(IntPtr nPtr)
        {
            foreach (MisItem cMis in Measures)
            {
                cMis.EraseBlocks(nPtr);
            }
        }
    }
}
