/*
 * A named workflow branch that holds its nodes and nested sub-branches. Both lists start empty, so
 * either constructor leaves them ready to fill.
 */
using System.Collections.Generic;

namespace InstantCore.Workflow
{
    public class InstantBranch
    {
        public string Oid { get; set; }
        public string Name { get; set; }
        public List<InstantNode> Nodes { get; set; } = new List<InstantNode>();
        public List<InstantBranch> SubBranches { get; set; } = new List<InstantBranch>();

        public InstantBranch()
        {

        }

        public InstantBranch(string id, string name)
        {
            Oid = id;
            Name = name;
        }
    }
}
