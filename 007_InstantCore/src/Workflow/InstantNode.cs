/*
 * A workflow node with a state and a list of commands. addDialog and addAnalytic each append one
 * command whose only argument is the given dialog or analytic. Repeated calls therefore queue
 * several commands in call order.
 */
using InstantCore.Analytics;
using InstantCore.Features;
using System.Collections.Generic;

namespace InstantCore.Workflow
{
    public class InstantNode
    {
        public string Oid { get; set; }
        public string Name { get; set; }
        public NodeState State { get; set; }
        public List<InstantCommand> Commands { get; set; } = new List<InstantCommand>();

        public InstantNode()
        {

        }

        public InstantNode(string id, string name, NodeState state)
        {
            Oid = id;
            Name = name;
            State = state;
        }

        public void addDialog(InstantDialog dialog)
        {
            Commands.Add(new InstantCommand("OPEN_DIALOG", new List<object>() { dialog }));
        }

        public void addAnalytic(InstantAnalytic analytic)
        {
            Commands.Add(new InstantCommand("SHOW_ANALYTICS", new List<object>() { analytic }));
        }
    }
}
