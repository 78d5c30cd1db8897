/*
 * Enumerations for feature action kinds and for inclusive or exclusive matching.
 */
namespace InstantCore.Features
{
    public enum ActionType
    {
        ExecuteCommand, NotifyPresence
    }

    public enum InclusionType
    {
        Inclusive, Exclusive
    }
}
