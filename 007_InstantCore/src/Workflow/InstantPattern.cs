/*
 * Top of the workflow tree: a named pattern whose branches, starting empty, hold nodes and
 * sub-branches.
 */
using System.Collections.Generic;

namespace InstantCore.Workflow
{
    public class InstantPattern
    {
        public string Oid { get; set; }
        public string Name { get; set; }
        public List<InstantBranch> Branches { get; set; } = new List<InstantBranch>();

        public InstantPattern()
        {

        }

        public InstantPattern(string id, string name)
        {
            Oid = id;
            Name = name;
        }
    }
}
