/*
 * Records a search key with its creation time, plus a listing subtype and an empty form-field
 * marker interface.
 */
using System;

namespace InstantCore.Support
{
    public class SearchHistoryEntry
    {
        public string Key { get; set; }
        /// <summary>
        /// Set in local time at construction; the public setter can overwrite it.
        /// </summary>
        public DateTime Time { get; set; } = DateTime.Now;
        public SearchHistoryEntry()
        {
        }
        public SearchHistoryEntry(string key)
        {
            this.Key = key;
        }
    }

    public class InstantListingSearchHistoryEntry : SearchHistoryEntry
    {
    }

    /// <summary>
    /// A form field made by an InstantFieldPresenter.
    /// </summary>
    public interface IFormField
    {
    }
}
