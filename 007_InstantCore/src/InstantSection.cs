/*
 * Models one node in a tree of sections: each holds items, child sections, zones and an Options
 * JSON string whose "Commands" array is mirrored into the Commands list. Create fills a section
 * from a dynamic record and then derives Commands from Options. AddCommand edits the list and
 * writes it back into Options. Because Options and Commands are two views of the same data,
 * GetCommands must run before commands are read after Options changes. Static recursive helpers
 * walk Items and SubSections depth-first, parent before children. GetSubSections builds the tree
 * from a flat list by matching ParentSectionOid.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using InstantCore.Analytics;
using InstantCore.Features;
using InstantCore.Workflow;
using Newtonsoft.Json;

namespace InstantCore
{
    public class InstantSection : InstantObject
    {
        public string ForeignId { get; set; }
        public const string SUMMARY_TAG = "INSTANT_SUMMARY";
        /// <summary>
        /// Hides the inherited Name with `new`, so code holding the object as InstantObject reads
        /// the base member, not this one.
        /// </summary>
        public new string Name { get; set; }
        public List<InstantItem> Items { get; set; } = new List<InstantItem>();
        /// <summary>
        /// JSON text; its "Commands" array holds wrappers of the form {"Command": {...}}, which
        /// GetCommands unwraps and AddCommand writes back.
        /// </summary>
        public string Options { get; set; }
        public int ItemsTotal { get; set; }
        /// <summary>
        /// Zero until set; GetSubSections links children by comparing it with the parent's Oid, and
        /// AddSubSection assigns it.
        /// </summary>
        public int ParentSectionOid { get; set; }
        public List<InstantSection> SubSections { get; set; } = new List<InstantSection>();
        public VisibilityType TypeVisibility { get; set; }
        public string UnlockCode { get; set; }
        public bool IsUnlocked { get; set; }
        public List<InstantZone> Zones { get; set; } = new List<InstantZone>();
        public List<InstantCommand> Commands { get; set; } = new List<InstantCommand>();
        public InstantMedia Background { get; set; }
        public bool HasNewItems { get; set; }
        public bool Updated { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// Combined with Oid by GetColoredDirectory, so a section with Oid 12 maps to the folder
        /// "SEC_12".
        /// </summary>
        public const string DIRECTORY_PREFIX = "SEC_";
        public static object Icon = null;


        public InstantSection()
        {
        }
        /// <summary>
        /// The Items, Zones and Commands lists are new lists that share the same elements, while
        /// SubSections are copied recursively, so the copied tree can be restructured without
        /// touching the source tree.
        /// </summary>
        public InstantSection(InstantSection section)
        {
            this.Oid = section.Oid;
            this.ForeignId = section.ForeignId;
            this.Name = section.Name;
            this.Options = section.Options;
            this.OrderIndex = section.OrderIndex;
            this.Items = new List<InstantItem>(section.Items);
            this.ItemsTotal = section.ItemsTotal;
            this.ParentSectionOid = section.ParentSectionOid;
            this.SubSections = new List<InstantSection>();
            foreach (var subSection in section.SubSections)
            {
                this.SubSections.Add(new InstantSection(subSection));
            }
            this.TypeVisibility = section.TypeVisibility;
            this.UnlockCode = section.UnlockCode;
            this.IsUnlocked = section.IsUnlocked;
            this.Zones = new List<InstantZone>(section.Zones);
            this.Commands = new List<InstantCommand>(section.Commands);
            if (section.Background != null)
                this.Background = new InstantMedia(section.Background);
            this.HasNewItems = section.HasNewItems;
            this.Updated = section.Updated;
            this.Tag = section.Tag;
        }
        /// <summary>
        /// IconVisibility is a base-class member and is set alongside this class's own fields.
        /// </summary>
        public InstantSection(string name, string tag = null, IconVisibility iconVisibility = IconVisibility.Visible, VisibilityType visibility = VisibilityType.Public)
        {
            this.Name = name;
            this.Tag = tag;
            this.TypeVisibility = visibility;
            this.IconVisibility = iconVisibility;
        }
        /// <summary>
        /// For each pair of alternative keys the first non-null one wins, so SectionOid beats Oid,
        /// Label beats SectionName and Sort beats SectionSort. Any exception is caught and returned
        /// as FAILED. A null record reaches the Options line and fails there, and fields assigned
        /// before a failure keep their new values.
        /// </summary>
        public InstantResult Create(dynamic cDynamicSection)
        {
            var result = new InstantResult();
            try
            {
                if (cDynamicSection?.SectionOid != null)
                    Oid = cDynamicSection.SectionOid;
                else if (cDynamicSection?.Oid != null)
                    Oid = cDynamicSection.Oid;
                if (cDynamicSection?.Label != null)
                    Name = cDynamicSection.Label;
                else if (cDynamicSection?.SectionName != null)
                    Name = cDynamicSection.SectionName;
                Options = cDynamicSection.Options;
                if (cDynamicSection?.Sort != null)
                    OrderIndex = cDynamicSection.Sort;
                else if (cDynamicSection?.SectionSort != null)
                    OrderIndex = cDynamicSection.SectionSort;
                TypeVisibility = cDynamicSection.TypeVisibility;
                ForeignId = cDynamicSection.ForeignId ?? string.Empty;
                UnlockCode = cDynamicSection.UnlockCode;
                if (cDynamicSection?.ParentSectionOid != null)
                    ParentSectionOid = cDynamicSection.ParentSectionOid;
                // Zones is expected to be a JSON token that supports ToObject, such as a
                // Newtonsoft array.
                if (cDynamicSection?.Zones != null)
                    Zones = cDynamicSection.Zones.ToObject<List<InstantZone>>();

                // Runs after Options is assigned so that Commands reflects the new options. Its
                // result is ignored, and when Options has no Commands key the list keeps its
                // earlier contents.
                GetCommands();

                // Only the first attachment is used, and it becomes the background.
                if (cDynamicSection?.Attachments != null && cDynamicSection.Attachments.Count > 0)
                {
                    Background = new InstantMedia();
                    Background.Create(cDynamicSection.Attachments[0]);
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        /// <summary>
        /// Returns an empty string when the base directory is empty or does not exist. Otherwise it
        /// returns the combined path without checking that the section folder itself exists.
        /// </summary>
        public string GetColoredDirectory(string csDradarixDirectory)
        {
            if (string.IsNullOrEmpty(csDradarixDirectory))
                return string.Empty;
            if (!Directory.Exists(csDradarixDirectory))
                return string.Empty;

            return Path.Combine(csDradarixDirectory, DIRECTORY_PREFIX + this.Oid);
        }
        /// <summary>
        /// Pre-order depth-first search by Oid. Each visited section is appended to path and is
        /// never removed when the search backtracks. When the current node is the root (compared by
        /// Oid), a failed child branch clears the whole list, root included. Example: root R has
        /// children A and B and the target is in B. Path becomes [R], then [R,A]; A fails, so the
        /// list is cleared; then B is visited and the method returns with path [B].
        /// </summary>
        public static InstantSection Find(InstantSection parent, int oid, InstantSection root, ref List<InstantSection> path)
        {
            path.Add(parent);
            if (oid == parent.Oid)
                return parent;

            foreach (var subSection in parent.SubSections)
            {
                var res = Find(subSection, oid, root, ref path);
                if (res != null)
                    return res;
                else if (parent.Oid == root.Oid)
                    path.Clear();
            }
            return null;
        }
        /// <summary>
        /// Same walk and path handling as the Oid overload, but it matches Tag by string equality,
        /// so a null tag matches the first section whose Tag is null.
        /// </summary>
        public static InstantSection Find(InstantSection parent, string tag, InstantSection root, ref List<InstantSection> path)
        {
            path.Add(parent);
            if (tag == parent.Tag)
                return parent;

            foreach (var subSection in parent.SubSections)
            {
                var res = Find(subSection, tag, root, ref path);
                if (res != null)
                    return res;
                else if (parent.Oid == root.Oid)
                    path.Clear();
            }
            return null;
        }
        /// <summary>
        /// Checks this section's direct items before descending, so the nearest section in
        /// pre-order that directly holds the item is returned.
        /// </summary>
        public static InstantSection FindWithItem(InstantSection cParent, int itemId, List<InstantSection> cPath = null)
        {
            if (cParent.Items.Find((prop) =>
            {
                return prop.Oid == itemId;
            }) != null)
            {
                return cParent;
            }

            foreach (var sub in cParent.SubSections)
            {
                InstantSection ret = InstantSection.FindWithItem(sub, itemId, cPath);
                if (ret != null)
                    return ret;
            }
            return null;
        }
        /// <summary>
        /// Same search order as FindWithItem, but it returns the item itself, or null when no
        /// section in the tree holds it.
        /// </summary>
        internal static InstantItem FindItem(InstantSection section, int itemId)
        {
            var item = section.Items.Find((prop) => prop.Oid == itemId);
            if (item != null)
                return item;
            foreach (var cSection in section.SubSections)
            {
                var ret = FindItem(cSection, itemId);
                if (ret != null)
                    return ret;
            }

            return null;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. The section's own items come before
        /// those of its subsections, and an item counts when GetFeature for Binding reports
        /// SUCCESS.
        /// </summary>
        public static void FindItemsWithBinding(InstantSection parent, ref List<InstantItem> items)
        {
            foreach (var cItem in parent.Items)
            {
                if (cItem.GetFeature(typeof(Binding), out InstantFeature cFeature).Status == InstantStatus.SUCCESS)
                {
                    items.Add(cItem);
                }
            }

            foreach (var cSection in parent.SubSections)
            {
                FindItemsWithBinding(cSection, ref items);
            }
        }

        /// <summary>
        /// Appends to the caller's list in the same parent-first order, selecting items whose
        /// HasCommand returns true for the given name.
        /// </summary>
        public static void FindItemsWithCommand(InstantSection parent, string command, ref List<InstantItem> items)
        {
            foreach (var cItem in parent.Items)
            {
                if (cItem.HasCommand(command))
                {
                    items.Add(cItem);
                }
            }

            foreach (var cSection in parent.SubSections)
            {
                FindItemsWithCommand(cSection, command, ref items);
            }
        }

        /// <summary>
        /// Empty options and the literal "{}" both yield an empty ExpandoObject. Other text goes
        /// through untyped Newtonsoft deserialization, which yields a JSON token and throws on
        /// malformed text, so callers such as GetCommands wrap it.
        /// </summary>
        public dynamic ParseOptions()
        {
            if (string.IsNullOrEmpty(Options))
                return new ExpandoObject();

            if (Options == "{}")
                return new ExpandoObject();
            return JsonConvert.DeserializeObject(Options);
        }

        /// <summary>
        /// Reloads from Options only when the list is null or empty, then returns the first command
        /// with a matching name.
        /// </summary>
        public bool GetCommand(string command, out InstantCommand cLinkCommand)
        {
            cLinkCommand = null;

            if (Commands == null)
                GetCommands();

            if (Commands.Count < 1)
                GetCommands();

            if (Commands.Count < 1)
                return false;

            cLinkCommand = Commands.Find((prop) => prop.Command == command);

            if(cLinkCommand != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false without touching Commands when Options is empty, has no Commands key or
        /// fails to parse. Otherwise it clears the list and refills it from each wrapper's Command
        /// entry, so any commands added only in memory are replaced.
        /// </summary>
        public bool GetCommands()
        {
            if (string.IsNullOrEmpty(Options))
                return false;

            try
            {
                var cObj = ParseOptions();
                if (cObj?.Commands != null)
                {
                    if (Commands == null)
                        Commands = new List<InstantCommand>();
                    Commands.Clear();

                    foreach (var item in cObj.Commands)
                    {
                        Commands.Add(item.Command.ToObject<InstantCommand>());
                    }
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reloads Commands from Options first, so the edit starts from the persisted state.
        /// SHOW_ZONES is added at most once, DMX_RUN is replaced with the new params, and
        /// SHOW_ANALYTICS is appended on every call with params[0] parsed as InstantAnalytic. A
        /// missing params[0] throws and is returned as FAILED. Any other name leaves the list
        /// unchanged, but Options is still rewritten.
        /// </summary>
        public InstantResult AddCommand(string command, params string[] @params)
        {
            var result = new InstantResult();
            result.Status = InstantStatus.SUCCESS;

            try
            {
                GetCommands();

                switch (command)
                {
                    case "SHOW_ZONES":
                        {
                            var cCommand = getCommand("SHOW_ZONES");
                            // This early return leaves Options exactly as it was.
                            if (cCommand != null)
                                return result;
                            else
                                Commands.Add(new InstantCommand("SHOW_ZONES", null));
                            break;
                        }
                    case "DMX_RUN":
                        {
                            var cCommand = getCommand("DMX_RUN");
                            if (cCommand != null)
                                Commands.Remove(cCommand);
                            Commands.Add(new InstantCommand("DMX_RUN", new List<object>(@params)));
                            break;
                        }
                    case "SHOW_ANALYTICS":
                        {
                            Commands.Add(new InstantCommand("SHOW_ANALYTICS", new List<object> { Newtonsoft.Json.JsonConvert.DeserializeObject<InstantAnalytic>(@params[0]) }));
                            break;
                        }
                }

                // Existing option keys survive because Options is round-tripped through an
                // ExpandoObject and only the Commands key is replaced. For example, {"Color":1}
                // plus SHOW_ZONES becomes {"Color":1,"Commands":[{"Command":{...}}]}.
                dynamic cObj;
                if (string.IsNullOrEmpty(Options))
                    cObj = new ExpandoObject();
                else
                {
                    cObj = JsonConvert.DeserializeObject(Options);
                    cObj = cObj.ToObject<ExpandoObject>();
                }

                cObj.Commands = new List<ExpandoObject>();

                foreach (var item in this.Commands)
                {
                    dynamic itemCommand = new ExpandoObject();
                    itemCommand.Command = item;

                    cObj.Commands.Add(itemCommand);
                }

                Options = Newtonsoft.Json.JsonConvert.SerializeObject(cObj);
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        /// <summary>
        /// Reloads from Options only when the list is empty, and returns null when that reload
        /// finds nothing.
        /// </summary>
        InstantCommand getCommand(string command)
        {
            if (Commands.Count < 1)
                if (!GetCommands())
                    return null;
            return Commands.Find((prop) => prop.Command == command);
        }

        /// <summary>
        /// Appends matches without checking for duplicates, so calling it twice doubles the
        /// children. Parent links must not form a cycle; otherwise the recursion never ends.
        /// </summary>
        public void GetSubSections(List<InstantSection> globalSections)
        {
            //Get subsections that has ParentSectionOid Equals to it's Oid
            SubSections.AddRange(globalSections.FindAll((prop) => prop.ParentSectionOid == Oid));

            foreach (var subSection in SubSections)
            {
                subSection.GetSubSections(globalSections);
            }
        }
        /// <summary>
        /// Recursively deletes each item's folder, including subsection items, but not the section
        /// folders. Any failure to delete, such as a missing or empty path, is swallowed.
        /// </summary>
        public static void DeleteMedias(string dradarixDirectory, InstantSection section)
        {
            var itemDirectory = string.Empty;
            foreach (var item in section.Items)
            {
                itemDirectory = item.GetColoredDirectory(dradarixDirectory);
                try
                {
                    Directory.Delete(itemDirectory, true);
                }
                catch
                {
                }
            }
            foreach (var subSec in section.SubSections)
            {
                InstantSection.DeleteMedias(dradarixDirectory, subSec);
            }
        }
        /// <summary>
        /// Only a null orderIndex assigns OrderIndex here: it becomes Items.Count plus
        /// SubSections.Count, or plus 1 when SubSections is null. For example, 2 items and 1
        /// subsection give 3. A supplied index leaves the item's OrderIndex unchanged.
        /// </summary>
        public void AddItem(InstantItem item, int? orderIndex = null)
        {
            if (this.Items == null)
                this.Items = new List<InstantItem>();
            if (orderIndex == null)
                item.OrderIndex = orderIndex == null ? this.Items.Count + (this.SubSections != null ? this.SubSections.Count : 1) : (int)orderIndex;
            this.Items.Add(item);
        }
        /// <summary>
        /// Shifts every item at or after the index up by one before adding. For example, items at
        /// 1, 2 and 3 with an insert at 2 become 1, 3 and 4, and the new item takes 2. The list
        /// itself is appended to, so position lives only in OrderIndex.
        /// </summary>
        public void InsertItem(InstantItem item, int orderIndex)
        {
            // A null list has nothing to shift, so the item is added directly.
            if (this.Items == null) {
                this.Items = new List<InstantItem>();
                this.AddItem(item, orderIndex);
                return;
            }
            foreach (var cItemCompare in this.Items.FindAll((prop) => prop.OrderIndex >= orderIndex))
                cItemCompare.OrderIndex += 1;
            item.OrderIndex = orderIndex;
            this.AddItem(item, orderIndex);
        }

        public void AddLink(InstantLink link, int? orderIndex = null)
        {
            AddItem(link, orderIndex);
        }
        /// <summary>
        /// A non-positive OrderIndex is placed after all current children: 2 items and 1 subsection
        /// give 4. The parent link is always set to this section's Oid.
        /// </summary>
        public void AddSubSection(InstantSection section)
        {
            if (this.SubSections == null)
                this.SubSections = new List<InstantSection>();

            if (section.OrderIndex <= 0)
                section.OrderIndex = this.Items.Count + this.SubSections.Count + 1;
            section.ParentSectionOid = this.Oid;

            this.SubSections.Add(section);
        }
        /// <summary>
        /// Builds items from nodes and subsections from sub-branches recursively. A failed child
        /// stops the build and its result is returned; otherwise the status returned is SUCCESS
        /// unless an exception escapes.
        /// </summary>
        internal static InstantResult CreateFromWorkflowBranch(InstantBranch branch, out InstantSection section)
        {
            var result = new InstantResult();
            section = null;
            try
            {
                section = new InstantSection();

                section.Name = branch.Name;

                InstantItem itemAdded;
                InstantSection sectionAdded;

                foreach (var node in branch.Nodes)
                {
                    //Create Items
                    result = InstantItem.CreateFromWorkflowNode(node, out itemAdded);
                    // On failure the partly built section stays in the out parameter, holding only
                    // the children created so far.
                    if (result.Status != InstantStatus.SUCCESS)
                        return result;
                    section.Items.Add(itemAdded);
                }

                foreach (var subBranch in branch.SubBranches)
                {
                    //Create SubSections
                    result = InstantSection.CreateFromWorkflowBranch(subBranch, out sectionAdded);
                    if (result.Status != InstantStatus.SUCCESS)
                        return result;
                    section.SubSections.Add(sectionAdded);
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
        /// <summary>
        /// Builds an anonymous object whose Label, SectionOid and ParentSectionOid keys match the
        /// names Create reads first. It always reports SUCCESS.
        /// </summary>
        public InstantStatus GetModel(DradarixObj dradarix, out dynamic model)
        {
            model = new
            {
                Dradarix = new { Oid = dradarix.Oid },
                Label = Name,
                SectionOid = Oid,
                ParentSectionOid = ParentSectionOid
            };
            return InstantStatus.SUCCESS;
        }
    }
}
