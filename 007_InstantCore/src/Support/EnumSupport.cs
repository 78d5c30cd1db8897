/*
 * Holds three nested enums: column sort order, comparison operators and the And/Or combination of
 * search conditions.
 */
namespace InstantCore.Support
{
    public class EnumSupport
    {
        
        public enum eColumnOrder
        {
            Asc,
            Desc
        }

        public enum eOperator
        {
            Like,
            Equal,
            GreaterOrEqual,
            LessOrEqual,
            Greater,
            Less,
            NotEqual,
            EqualOnlyDate
        }

        public enum eTypeSearch
        {
            And,
            Or
        }
    }
}
