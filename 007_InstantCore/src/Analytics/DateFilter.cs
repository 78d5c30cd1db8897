/*
 * Carries a chosen DateRange together with optional start and end dates, and holds data only.
 */
using InstantCore.Analytics.Support;
using System;

namespace InstantCore.Analytics
{
    public class DateFilter
    {
        //Properties
        #region Properties
        public DateRange DateRange { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        #endregion Properties
    }

}
