/*
 * Holds one recorded visit: who made it, from which device and position, the action path, rating
 * figures and a description. Entry is stamped when the object is created.
 */
using System;
using InstantCore.Analytics.Support;
using InstantCore.Managers;
using InstantCore.Search;
using Google.Cloud.Translation.V2;

namespace InstantCore.Analytics
{
    public class InstantVisit
    {
        public DateTime Entry { get; set; } = DateTime.Now;
        public InstantVisit()
        {
        }

        #region Properties

        public string VisitorId { get; set; }
        public string DeviceIdentifier { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public string ActionPath { get; set; }
        public int Rating { get; set; }
        public int VisitsCount { get; set; }
        public double AverageRating { get; set; }
        public string Description { get; set; }

        #endregion Properties

        /// <summary>
        /// This takes an InstantListing, so it overloads object.Equals rather than overriding it.
        /// It is true when ActionPath ends with the key InstantAnalyticsManager builds for that
        /// listing, and false for a null, empty or whitespace path.
        /// </summary>
        public bool Equals(InstantListing listing)
        {
            if (string.IsNullOrWhiteSpace(ActionPath))
                return false;
            return ActionPath.EndsWith(InstantAnalyticsManager.GetListingRatingKey(listing));
        }
    }
}
