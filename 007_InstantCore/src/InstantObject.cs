/*
 * Describes one ordered item with icon visibility and a thumbnail; Equals matches items by Oid
 * alone.
 */
using Newtonsoft.Json;

namespace InstantCore
{ 
    public class InstantObject
    {
        public int Oid { get; set; }
        public int OrderIndex { get; set; }
        public IconVisibility IconVisibility { get; set; }
        public InstantMedia Thumbnail { get; set; }

        public bool Equals(InstantObject @object)
        {
            return Oid == @object.Oid;
        }
    }
}
