/*
 * Plain data holder pairing an id and an entry time with a listing, which stays null until
 * assigned.
 */
using System;

namespace InstantCore.Search
{
    /// <summary>
    /// Favorite listing entry
    /// </summary>
    public class InstantFavoriteListing
    {
        public int Oid { get; set; }
        public DateTime Entry { get; set; }

        public InstantListing Listing { get; set; }
    }
}
