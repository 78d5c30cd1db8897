/*
 * Models one node of a tree over InstantObject data, holding a parent link, an observable child
 * collection, and a kind and display name derived from the data's runtime type. Root climbs the
 * parent links to reach the top node's data.
 */
using InstantCore;
using System.Collections.ObjectModel;

namespace DraroVik.Instant
{
    public class InstantTreeItem
    {
        /// <summary>
        /// A node built without data keeps these defaults, so it shows as a loading placeholder
        /// unless the kind constructor overrides Kind.
        /// </summary>
        public InstantTreeItemKind Kind { get; set; } = InstantTreeItemKind.Loading;
        public int Id { get; set; }
        public string Name { get; set; } = "Loading items...";
        public ObservableCollection<InstantTreeItem> Children { get; set; }
        public InstantObject Data { get; set; }
        /// <summary>
        /// Walks up to the topmost ancestor and returns its data as an DradarixObj; with no
        /// parent, uses this item's own data. Returns null when that data is another type.
        /// </summary>
        public DradarixObj Root
        {
            get
            {
                InstantTreeItem parent = Parent;
                while (parent != null)
                {
                    // Stops on the node whose Parent is null. For an item under a section under a
                    // root, parent goes section, then root, then breaks.
                    if (parent.Parent == null)
                    {
                        break;
                    }
                    parent = parent.Parent;
                }
                if (parent != null)
                {
                    return parent.Data as DradarixObj;
                }
                return Data as DradarixObj;
            }
        }
        public InstantTreeItem Parent { get; private set; }

        public InstantTreeItem(InstantTreeItem parent)
        {
            // Every constructor chains here, so Children is never null.
            this.Children = new ObservableCollection<InstantTreeItem>();
            this.Parent = parent;
        }

        public InstantTreeItem(InstantTreeItem parent, InstantTreeItemKind kind)
            : this(parent)
        {
            this.Kind = kind;
        }

        public InstantTreeItem(InstantTreeItem parent, InstantObject o)
            : this(parent)
        {
            // o must not be null, since its Oid is read first.
            this.Id = o.Oid;
            this.Data = o;

            // Data of any other type still sets Id and Data but keeps the placeholder name and
            // Loading kind.
            if (o is DradarixObj)
            {
                this.Name = (o as DradarixObj).Name;
                this.Kind = InstantTreeItemKind.Root;
            }
            else if (o is InstantSection)
            {
                this.Name = (o as InstantSection).Name;
                this.Kind = InstantTreeItemKind.Section;
            }
            else if (o is InstantItem)
            {
                this.Name = (o as InstantItem).Label;
                this.Kind = InstantTreeItemKind.Item;
            }
        }
    }

    public enum InstantTreeItemKind
    {
        Root,
        Section,
        Item,
        Loading,
        None,
    }
}
