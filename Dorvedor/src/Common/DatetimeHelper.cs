using System;

namespace Common
{
    public static class DatetimeHelper
    {
        /// <summary>
        /// Milliseconds since 1970 (a MongoDB $numberLong) as a UTC date, so a midnight date keeps its day.
        /// </summary>
        public static DateTime NumberLongDateToDateTime(long value)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(value).UtcDateTime;
        }

        /// <summary>
        /// Whole years from birth to today.
        /// </summary>
        public static int GetAge(DateTime birth)
        {
            DateTime today = DateTime.Today;
            int age = today.Year - birth.Year;
            if (birth.Date > today.AddYears(-age))
            {
                age--;
            }
            return age;
        }
    }
}
