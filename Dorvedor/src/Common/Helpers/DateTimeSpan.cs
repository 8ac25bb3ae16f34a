using System;

namespace Common.Helpers
{
    /// <summary>
    /// The whole months between two dates, then the days left over.
    /// </summary>
    public struct DateTimeSpan
    {
        public int Months;
        public int Days;

        /// <summary>
        /// Order does not matter. 15 Jan to 15 Mar gives 2 months 0 days, 15 Jan to 20 Mar 2
        /// months 5 days; a year counts as 12 months. Time of day counts.
        /// </summary>
        public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
        {
            if (date2 < date1)
            {
                DateTime swap = date1;
                date1 = date2;
                date2 = swap;
            }
            int months = (date2.Year - date1.Year) * 12 + date2.Month - date1.Month;
            if (date1.AddMonths(months) > date2)
            {
                months--;
            }
            return new DateTimeSpan { Months = months, Days = (date2 - date1.AddMonths(months)).Days };
        }
    }
}
