/*
 * Enumerations for item kind, comparison operators and a visitor type that is separate from the
 * root eVisitorType.
 */
namespace InstantCore.Models
{
    public enum Kind
    {
        Section, Item
    }

    public enum eOperator
    {
        Like, Equal, GreaterOrEqual, LessOrEqual, Greater, Less, NotEqual, EqualOnlyDate
    }

    public enum eVisitorType
    {
        User, Person, Guest
    }
}
