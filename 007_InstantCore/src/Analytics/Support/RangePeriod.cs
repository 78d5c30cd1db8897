/*
 * Names the period kinds: day, week, month, year and a free range.
 */
namespace InstantCore.Analytics.Support
{
    public enum RangePeriod
    {
        DAY, WEEK, MONTH, YEAR, RANGE
    }
}
