/*
 * Builds a labelled item that jumps to another item, a section or a share address, depending on
 * which constructor is called.
 */
namespace InstantCore
{
    public class InstantLink : InstantItem
    {
        public InstantLink(string label, InstantItem linkedItem) : base(label)
        {
            Label = label;
            AddCommand("GOTO_ITEM", linkedItem.Oid);
        }

        public InstantLink(string label, InstantSection linkedSection) : base(label)
        {
            Label = label;
            AddCommand("GOTO_SECTION", linkedSection.Oid);
        }

        public InstantLink(string label, DradarixObj linkedDradarix) : base(label)
        {
            Label = label;
            // This target is stored by its share address, while the other two constructors store
            // the target's Oid.
            var url = linkedDradarix.GetLegacyShareUrl();
            AddCommand("GOTO_DRADARIX", url);
        }
    }
}
