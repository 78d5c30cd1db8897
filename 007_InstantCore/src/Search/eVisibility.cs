/*
 * Visibility enum with the same values as Search.Models.eVisibility, but a distinct type.
 */
namespace InstantCore.Search
{
    public enum eVisibility
    {
        Global, Local
    }
}
