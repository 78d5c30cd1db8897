/*
 * Category node with an ID, name and description set by the constructor, and a list of
 * subcategories that the import searches by ID.
 */
using System.Collections.Generic;

namespace IxlaLor
{
    public class CatItem
    {
        public CatItem(int nID, string csName, string csDescr)
        {
            ID = nID;
            Name = csName;
            Descr = csDescr;
        }


        public int ID { get; set; }
        public string Name { get; set; }
        public string Descr { get; set; }

        //Subitem
        public List<CatItem> CatItems = new List<CatItem>();

 
    }
}
