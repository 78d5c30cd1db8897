/*
 * Turns a list of visitors into summary figures, and turns a DateRange choice into a concrete
 * start and end time. GetAverageVisitDuration and GetUniqueVisitsCount read only the Visitors list
 * and cope with a null list. GetDateRange is static and needs no instance. For every preset
 * choice, the end it returns is the midnight just after the period, so the end is the first moment
 * outside it.
 */
using InstantCore.Analytics.Support;
using InstantCore.Managers;
using InstantCore.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using InstantCore.Search;

namespace InstantCore.Analytics
{
    /// <summary>
    /// Only CustomRange makes GetDateRange read the caller's start and end strings.
    /// </summary>
    public enum DateRange
    {
        Today, LastWeek, LastMonth, LastYear, CustomRange
    }

    public enum StatType
    {
        Frequency
    }

    public class InstantAnalytic
    {

        //Constructor
        #region Constructor
        public InstantAnalytic()
        {
        }
        #endregion Constructor

        //Properties
        #region Properties
        public string Name { get; set; }
        public List<InstantVisitor> Visitors { get; set; }
        public StatType Type { get; set; }
        #endregion Properties

        //Methods
        #region Method
        public string GetAverageVisitDuration()
        {
            // Null and empty lists both give "NA" before Average is reached, because Average
            // throws on an empty sequence.
            if (Visitors == null || Visitors.Count == 0)
                return "NA";
            // The mean of each visitor's VisitsCount is rounded to a whole number and taken as
            // seconds. For counts 30 and 100, the mean of 65 becomes a TimeSpan of 65 seconds.
            TimeSpan cSpan = TimeSpan.FromSeconds(Math.Round(Visitors.Select(prop => prop.VisitsCount).ToList().Average(), 0));
            // Under a minute, only seconds are printed, so 20 gives "20 sec". Otherwise whole
            // minutes plus the remaining seconds are printed, so 65 gives "1 min 5 sec".
            if (cSpan.TotalMinutes < 1)
                return Math.Round(cSpan.TotalSeconds, 0).ToString() + " sec";
            return Math.Floor(cSpan.TotalMinutes).ToString() + " min " + cSpan.Seconds.ToString() + " sec";
        }

        public int GetUniqueVisitsCount()
        {
            if (Visitors == null)
                return 0;
            // Visitors sharing a VisitorId count once, and all null VisitorId values fall into a
            // single group. Ids a, a, b, null give 3, and an empty list gives 0.
            return Visitors.GroupBy(prop => prop.VisitorId).Select(group => group.First()).ToList().Count();
        }

        /// <summary>
        /// Both outs start as null so every return leaves them defined. A custom range missing
        /// either string returns OBJ_REQUIRED with both outs still null.
        /// </summary>
        public static InstantStatus GetDateRange(DateRange dateRange, string customDateStart, string customDateEnd, out DateTime? startDate, out DateTime? endDate)
        {

            startDate = null;
            endDate = null;

            if(dateRange == DateRange.CustomRange)
            {
                if (string.IsNullOrWhiteSpace(customDateStart) || string.IsNullOrWhiteSpace(customDateEnd))
                    return InstantStatus.OBJ_REQUIRED;
            }

            // All presets count from today's local midnight, so the time of day of the call does
            // not change the result.
            DateTime cSeedDate = DateTime.Today;

            switch (dateRange)
            {
                case DateRange.Today:

                    startDate = cSeedDate;
                    // Today runs from midnight to the next midnight, a 24-hour span.
                    endDate = cSeedDate.AddDays(1);

                    break;
                case DateRange.LastWeek:

                    // LastWeek covers the seven days before today plus today itself: eight
                    // calendar days, up to tomorrow's midnight.
                    startDate = cSeedDate.AddDays(-7);
                    endDate = cSeedDate.AddDays(1);

                    break;
                case DateRange.LastMonth:

                    // Stepping back a month before taking day 1 lets January roll back to December
                    // of the previous year.
                    DateTime cPrevious = cSeedDate.AddMonths(-1);
                    startDate = new DateTime(cPrevious.Year, cPrevious.Month, 1);
                    // Runs from the first day of the previous calendar month to the first day of
                    // the current month, both at midnight, so the end is exclusive.
                    endDate = startDate.Value.AddMonths(1);

                    break;
                case DateRange.LastYear:

                    // Run on any day of year N, this gives January 1 of N-1 up to January 1 of N.
                    startDate = new DateTime(cSeedDate.Year - 1, 1, 1);
                    endDate = new DateTime(cSeedDate.Year, 1, 1);

                    break;
                case DateRange.CustomRange:

                    // DateTime.Parse reads the strings with the current culture and throws on text
                    // it cannot read, so that case does not come back as a status. The end date is
                    // used exactly as given.
                    startDate = DateTime.Parse(customDateStart);
                    endDate = DateTime.Parse(customDateEnd);

                    break;
            }

            return InstantStatus.SUCCESS;

        }


        #endregion Method

    }

}
