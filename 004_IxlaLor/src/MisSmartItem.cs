/*
 * Turns the formula text in ValueSt into a number with NCalc, keeping the last number in m_dVal
 * and the last exception message in LastError. Value evaluates on every read and never throws.
 * Check evaluates, stores the number and tells whether it is a usable non-zero value, which
 * MovItem.Calc then reads from m_dVal. Update replaces the formula only for the object it is bound
 * to.
 */
using NCalc;
using System;
using System.Linq;

namespace IxlaLor
{
    public class MisSmartItem
    {
        /// <summary>
        /// Last number, written by Check, by the Value getter and by the setter; MovItem.Calc reads
        /// it right after Check.
        /// </summary>
        public Double m_dVal;
        public object EntObject;
        public MisSmartItem()
        {
            ValueSt = "";
        }


        public VarItem Var { get; set; }

        /// <summary>
        /// Empty text, a "{" command block or a "!" give 0; a result that does not parse as a
        /// number gives 1, and a failing formula gives 1 and keeps ValueSt.
        /// </summary>
        public Double Value
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty( ValueSt) == true)
                    {
                        return 0;
                    }
                    else
                    {
                        // command block
                        if (ValueSt.Contains("{") == true)
                        {
                            return 0;
                        }
                        else
                        {
                            if (ValueSt.Contains("!") == true)
                                return 0;

                            Expression cExpress = new Expression(ValueSt);
                            var curObj = cExpress.Evaluate();
                            String csVal = curObj.ToString();
                            // The result text is parsed with the current culture; a result that
                            // does not parse, such as True from a comparison, gives 1.
                            if (Double.TryParse(csVal, out m_dVal) == false)
                            {
                                m_dVal = 1;
                            }
                            return m_dVal;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    return 1;
                }
            }
            set
            {
                // Only m_dVal is stored; a later read still recomputes from ValueSt.
                m_dVal = value;
            }
        }
        public String ValueSt { get; set; }

        /// <summary>
        /// True only for a non-zero result or for text containing "!" (then m_dVal is 0); empty
        /// text, a "{" block, a zero result or an error give false.
        /// </summary>
        public bool Check()
        {
            try
            {
                if (String.IsNullOrEmpty(ValueSt) == true)
                {
                    return false;
                }
                else
                {
                    // command block
                    if (ValueSt.Contains("{") == true)
                    {
                        return false;
                    }
                    else
                    {
                        if (ValueSt.Contains("!") == true)
                        {
                            m_dVal = 0;
                            return true;
                        }
                        if(ValueSt.StartsWith("@"))
                        {
                            // case of variable only
                            m_dVal = 0;
                            // A double variable overwrites the "@" formula with its value, so
                            // later checks no longer read the variable.
                            if(this.Var != null && this.Var.TypeVar == VarItem.eType.Double)
                            {
                                this.ValueSt = this.Var.ValueDbl.ToString();
                            }
                        }
                        Expression cExpress = new Expression(ValueSt);
                        var curObj = cExpress.Evaluate();
                        String csVal = curObj.ToString();
                        // Example: "2*3.5" gives 7 in m_dVal and true; "2-2" gives 0 and false.
                        m_dVal = Double.Parse(csVal, System.Globalization.CultureInfo.InvariantCulture);

                        if (m_dVal == 0)
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            catch( Exception ex) 
            {
                // On failure the formula is kept, to be evaluated again, and the error kept in LastError.
                LastError = ex.Message;
                return false;
            }
        }
        public String LastError { get; set; }
        public EntModeCalc ModeCalc { get; internal set; }

        public void Update(String csValue, object entDBObject)
        {
            if (EntObject == null) return;
            // The formula changes only when the given object equals EntObject; with no EntObject
            // nothing changes.
            if (EntObject.Equals(entDBObject))
            {
                this.ValueSt = csValue;
            }
        }
    }
}
