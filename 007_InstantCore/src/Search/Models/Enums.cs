/*
 * Enumerations for product typology, state and visibility in the search models.
 */
namespace InstantCore.Search.Models
{
    public enum eProductTypology
    {
        Service, Article, Cost
    }

    public enum eState
    {
        Active, Inactive
    }

    public enum eVisibility
    {
        Global, Local
    }
}
