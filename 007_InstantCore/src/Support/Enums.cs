/*
 * Enumerations for form field kinds and for item typologies.
 */
namespace InstantCore.Support
{
    public enum FieldType
    {
        Text, TextArea, Dropdown, Checkbox, Radio
    }

    public enum eTypology
    {
        Product, Activity, Undefined, Interest, Group, TdF, Tag
    }
}
