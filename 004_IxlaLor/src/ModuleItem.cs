/*
 * Named group of lines inside a Wbs node, filled by WbsManager.MergeModule through
 * WbsItem.GetModule.
 */
using System;
using System.Collections.Generic;

namespace IxlaLor
{
    public class ModuleItem
    {
        public int ID { get; set; }
        public String Name { get; set; }
        public List<MovItem> MovItems = new List<MovItem>();
        public WbsItem Wbs { get; set; }
    }
}
