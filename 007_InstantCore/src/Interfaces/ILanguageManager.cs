/*
 * Contract for fetching a string by key, with an optional recursive flag.
 */
namespace InstantCore.Interfaces
{
    public interface ILanguageManager
    {
        string GetString(string key, bool recursive = false);
    }
}
