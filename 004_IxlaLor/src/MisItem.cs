/*
 * Holds one measurement row: four input factors and a product, each kept in a MisSmartItem, with
 * string properties that read and write each factor's text. Calc multiplies the factors, counting
 * zero as one, rounds to WDec.Pd and stores the result in the product. SetVars binds each factor
 * whose text starts with "@" to a variable with the same Desc, searched through nested variable
 * lists. The index methods number the factors 1 to 4 as PU, LU, AL, LA. The block methods tie PU
 * to a drawing object's reference and, after changing it, recalculate the row and then its owning
 * MovItem.
 */
using System;
using System.Linq;


namespace IxlaLor
{
  
    public class MisItem
    {
        public int ID { get; set; }

        public string Descr { get; set; }

        public MisSmartItem MisPU = new MisSmartItem();
        public MisSmartItem MisLU = new MisSmartItem();
        public MisSmartItem MisAL = new MisSmartItem();
        public MisSmartItem MisLA = new MisSmartItem();
        public MisSmartItem MisPD = new MisSmartItem();

        public string PU
        {
            get => MisPU.ValueSt;
            set => MisPU.ValueSt = value;
        }
        public string LU
        {
            get => MisLU.ValueSt;
            set => MisLU.ValueSt = value;
        }
        public string AL
        {
            get => MisAL.ValueSt;
            set => MisAL.ValueSt = value;
        }
        public string LA
        {
            get => MisLA.ValueSt;
            set => MisLA.ValueSt = value;
        }

        public string PD
        {
            get => MisPD.ValueSt;
            set => MisPD.ValueSt = value;
        }

        /// <summary>
        /// Write-only: these bind a variable to a factor, and nothing can read it back through
        /// them.
        /// </summary>
        public VarItem PUV { set => MisPU.Var = value; }
        public VarItem LUV { set => MisLU.Var = value; }
        public VarItem ALV { set => MisAL.Var = value; }
        public VarItem LAV { set => MisLA.Var = value; }
        public MovItem MovItem { get; set; }

        /// <summary>
        /// Descr starts as "" so HasVar can call StartsWith on it without a null check.
        /// </summary>
        public MisItem(MovItem cParent)
        {

            MovItem = cParent;
            Descr = "";

        }

        /// <summary>
        /// Returns the product text that it also stores in PD. For example, PU 2, LU 0, AL 3.5 and
        /// LA 0 give 2 × 1 × 3.5 × 1 = 7, stored as "7.00" once WDec.Create has set the thread
        /// culture.
        /// </summary>
        public string Calc()
        {

            // This check prevents a row with all factors empty from showing 1, which CalcProduct
            // would return.
            // Every factor is checked (no short-circuit): Check puts an "@" variable's value in place.
            if (MisPU.Check() == false & MisLU.Check() == false & MisAL.Check() == false & MisLA.Check() == false)
            {
                MisPD.Value = 0;
                MisPD.ValueSt = "";
                return "";
            }

            double pd = Math.Round(CalcProduct(MisPU.Value, MisLU.Value, MisAL.Value, MisLA.Value), WDec.Pd);
            MisPD.Value = pd;
            // SQta always formats with two decimals and the thread culture's separators, whatever
            // WDec.Pd holds.
            string strValue = string.Format(WDec.SQta, pd);
            MisPD.ValueSt = strValue;
            return strValue;
        }

        /// <summary>
        /// Flattens cVars and all their nested VarItems, then binds each "@" factor to the first
        /// variable whose Desc equals the factor's full text, "@" included; when nothing matches,
        /// null is bound. A Descr starting with "@" alone triggers the search but binds nothing.
        /// </summary>
        internal void SetVars(System.Collections.Generic.List<VarItem> cVars)
        {
            if (HasVar() == false)
                return;

            System.Collections.Generic.List<VarItem> cVarAll = new System.Collections.Generic.List<VarItem>();

            foreach (VarItem cVar in cVars)
            {
                //Add recoursive 
                var list = GetAllVars(cVar);
                if (list != null)
                {
                    cVarAll.AddRange(list);
                }
            }

            if (PU.StartsWith("@"))
            {
                //Set Pu
                PUV = cVarAll.FirstOrDefault((p) => p.Desc == PU);
            }
            if (LA.StartsWith("@"))
            {
                LAV = cVarAll.FirstOrDefault((p) => p.Desc == LA);
            }
            if (AL.StartsWith("@"))
            {
                ALV = cVarAll.FirstOrDefault((p) => p.Desc == AL);
            }
            if (LU.StartsWith("@"))
            {
                LUV = cVarAll.FirstOrDefault((p) => p.Desc == LU);
            }
        }

        /// <summary>
        /// Depth-first: a variable is listed before its children, so when two share a Desc, SetVars
        /// picks the earlier one in this order.
        /// </summary>
        private System.Collections.Generic.List<VarItem> GetAllVars(VarItem cVar)
        {
            System.Collections.Generic.List<VarItem> cRet = new System.Collections.Generic.List<VarItem>
            {
                cVar
            };

            foreach (VarItem cVarSub in cVar.VarItems)
            {
                cRet.AddRange(GetAllVars(cVarSub));
            }

            return cRet;
        }

        private bool HasVar()
        {
           if (Descr.StartsWith("@")) return true;
           if (PU.StartsWith("@")) return true;
            if (LA.StartsWith("@")) return true;
            if (AL.StartsWith("@")) return true;
            if (LU.StartsWith("@")) return true;

            return false;
        }

       
        /// <summary>
        /// A zero factor counts as one, so an empty or zero factor does not zero the product; for
        /// example (0, 4, 0, 0) gives 4.
        /// </summary>
        private double CalcProduct(double dPU, double dLU, double dAL, double dLA)
        {
            if (dPU == 0) dPU = 1;
            if (dLU == 0) dLU = 1;
            if (dAL == 0) dAL = 1;
            if (dLA == 0) dLA = 1;

            return dPU * dLU * dAL * dLA;
        }

        /// <summary>
        /// Indexes 1 to 4 map to PU, LU, AL and LA. The variable's ValueStr text then becomes the
        /// factor text; a bad index throws before anything is changed.
        /// </summary>
        public void SetVar(int nIndex, VarItem varItem)
        {
            switch (nIndex)
            {
                case 1:
                    PUV = varItem;
                    break;
                case 2:
                    LUV = varItem;
                    break;
                case 3:
                    ALV = varItem;
                    break;
                case 4:
                    LAV = varItem;
                    break;
                default:
                    throw new Exception("Error in SetValue index");
            }

            SetValue(nIndex, varItem.ValueStr.ToString());
        }

        public void SetValue(int nIndex, string editingValue)
        {

            switch (nIndex)
            {
                case 1:
                    PU = editingValue;
                    break;
                case 2:
                    LU = editingValue;
                    break;
                case 3:
                    AL = editingValue;
                    break;
                case 4:
                    LA = editingValue;
                    break;
                default:
                    throw new Exception("Error in SetValue index");
            }
        }

        /// <summary>
        /// Uses the same index order as SetValue and returns the factor's numeric Value, not its
        /// text.
        /// </summary>
        public double GetValue(int nIndex)
        {
            switch (nIndex)
            {
                case 1:
                    return MisPU.Value;
                case 2:
                    return MisLU.Value;
                case 3:
                    return MisAL.Value;
                case 4:
                    return MisLA.Value;
                default:
                    throw new Exception("Error in GetValue index");
            }
        }

        public bool Check(int nIndex)
        {
            switch (nIndex)
            {
                case 1:
                    return MisPU.Check();
                case 2:
                    return MisLU.Check();
                case 3:
                    return MisAL.Check();
                case 4:
                    return MisLA.Check();
                default:
                    throw new Exception("Error in GetValue index");
            }
        }

        /// <summary>
        /// Returns the factor text trimmed; the stored text keeps any surrounding spaces.
        /// </summary>
        public string GetValueSt(int nIndex)
        {
            switch (nIndex)
            {
                case 1:
                    return MisPU.ValueSt.Trim();
                case 2:
                    return MisLU.ValueSt.Trim();
                case 3:
                    return MisAL.ValueSt.Trim();
                case 4:
                    return MisLA.ValueSt.Trim();
                default:
                    throw new Exception("Error in GetValue index");
            }
        }

        //Updatabme client Entity item
       
        public void UpdateSubItem(string csValue, object entDBObject)
        {
            //Update
            MisPU.Update(csValue, entDBObject);
            MisLU.Update(csValue, entDBObject);
            MisAL.Update(csValue, entDBObject);
            MisLA.Update(csValue, entDBObject);
        }

        /// <summary>
        /// Unlike the other index methods, a bad index returns null instead of throwing.
        /// </summary>
        public object GetObject(int nIndex)
        {
            switch (nIndex)
            {
                case 1:
                    return MisPU.EntObject;
                case 2:
                    return MisLU.EntObject;
                case 3:
                    return MisAL.EntObject;
                case 4:
                    return MisLA.EntObject;
                default:
                    return null;
            }
        }

        /// <summary>
        /// ModeCalc is what UpdateBlocks and EraseBlocks test; only Block mode on PU lets them
        /// change it.
        /// </summary>
        public void SetObject(int nIndex, object entDBObject, EntModeCalc eMode)
        {
            switch (nIndex)
            {
                case 1:
                    MisPU.EntObject = entDBObject;
                    MisPU.ModeCalc = eMode;
                    break;
                case 2:
                    MisLU.EntObject = entDBObject;
                    MisLU.ModeCalc = eMode;
                    break;
                case 3:
                    MisAL.EntObject = entDBObject;
                    MisAL.ModeCalc = eMode;
                    break;
                case 4:
                    MisLA.EntObject = entDBObject;
                    MisLA.ModeCalc = eMode;
                    break;
                default:
                    throw new Exception("Error in SetObject index");
            }
        }
        

        /// <summary>
        /// Binds PU to the block reference in Block mode with count nPU, then recalculates this row
        /// before its MovItem, so the movement sees the new PD.
        /// </summary>
        public void UpdateBlockInsert(int nPU, object cBlockRefId)
        {
  
                SetObject(1, cBlockRefId, EntModeCalc.Block);
                SetValue(1, nPU.ToString());
                Calc();
                MovItem.Calc();
            
        }

        /// <summary>
        /// Acts only when PU is in Block mode and bound to oldIdPtr; EntObject must then hold a
        /// boxed nint, as the unboxing cast requires.
        /// </summary>
        public void UpdateBlocks(int nPU, nint oldIdPtr)
        {
            if (MisPU.ModeCalc == EntModeCalc.Block &&
            MisPU.EntObject != null &&
            (nint) MisPU.EntObject == oldIdPtr)
            {
                SetValue(1, nPU.ToString());
                Calc();
                MovItem.Calc();
            }
        }

        public void EraseBlocks(nint nPtr)
        {
            if (MisPU.ModeCalc == EntModeCalc.Block &&
                        MisPU.EntObject != null &&
                        (nint)MisPU.EntObject == nPtr)
            {
                //Remove one fom Pu
                var nVal = Convert.ToInt32(GetValue(1) - 1);
                // One block fewer: PU 3 becomes "2", while at PU 1 the count reaches 0, so the
                // block is unbound and PU cleared.
                if (nVal == 0)
                {
                    MisPU.EntObject = null;
                    SetValue(1, "");
                }
                else
                {
                    SetValue(1, nVal.ToString());
                }

                Calc();
                MovItem.Calc();
            }
        }

        /// <summary>
        /// False only when the description, all four factors and the product are all null or empty.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Descr) &&
                string.IsNullOrEmpty(PU) &&
                string.IsNullOrEmpty(LU) &&
                string.IsNullOrEmpty(LA) &&
                string.IsNullOrEmpty(AL) &&
                string.IsNullOrEmpty(PD))
            {
                return false;
            }

            return true;
        }


    }
}
