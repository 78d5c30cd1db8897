/*
 * Named variable that can be nested under a parent through IDP and VarItems, holding a string,
 * double or int value whose kind is given by TypeVar.
 */
using System;
using System.Collections.Generic;

namespace IxlaLor
{
    public class VarItem
    {
        public const String PLACE_HOLDER = "@";
        public enum eType
        {
            None,
            String,
            Double,
            Int
        }

        public List<VarItem> VarItems { get; set; } = new List<VarItem>();

        public VarItem(int nIDP, int nID, String csName, string csDescr, int nClass)
        {
            IDP = nIDP;
            ID = nID;
            Name = csName;
            Desc = csDescr;
            Class = nClass;
            // A new variable has no type, so MisSmartItem.Check substitutes no value for it until
            // TypeVar is set to Double.
            TypeVar = eType.None;
        }
        public int ID { get; set; }
        public int IDP { get; set; }

        public int Class { get; set; }
        public String Name { get; set; }
        public String Desc { get; set; }

        public String ValueStr { get; set; }
        public double ValueDbl { get; set; }
        public int ValueInt { get; set; }
        public eType TypeVar { get; set; }
    }
}
