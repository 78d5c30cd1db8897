/*
 * A named dialog input with a type, label and value. The value is an object, and a GET request
 * turns it into text with ToString.
 */
namespace InstantCore.Workflow
{
    public class InstantDialogField
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public FieldType Type { get; set; }
        public object Value { get; set; }

        public InstantDialogField()
        {

        }

        public InstantDialogField(string name, FieldType type, string label = "", object value = null)
        {
            Name = name;
            Type = type;
            Label = label;
            Value = value;
        }
    }
}
