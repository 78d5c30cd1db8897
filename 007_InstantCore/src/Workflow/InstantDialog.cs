/*
 * A dialog with a title, a description, input fields and actions. Both lists start empty, and
 * InstantNode.addDialog wraps a dialog in an OPEN_DIALOG command.
 */
using System.Collections.Generic;

namespace InstantCore.Workflow
{
    public class InstantDialog
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public List<InstantDialogField> Fields { get; set; } = new List<InstantDialogField>();
        public List<InstantDialogAction> Actions { get; set; } = new List<InstantDialogAction>();

        public InstantDialog()
        {

        }

        public InstantDialog(string title, string description)
        {
            Title = title;
            Description = description;
        }
    }
}
