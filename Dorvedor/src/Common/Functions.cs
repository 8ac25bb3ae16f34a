using System;
using System.Globalization;

namespace Common
{
    public static class Functions
    {
        /// <summary>
        /// Adds thousands separators ("1500" gives "1,500"); text that is no number comes back as it is.
        /// </summary>
        public static string NumberFormat(string number)
        {
            double value;
            if (!double.TryParse(number, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
            {
                return number;
            }
            return value.ToString("#,##0.##", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Null when the text does not match the format.
        /// </summary>
        public static DateTime? GetDatetimeFromString(string value, string format)
        {
            DateTime date;
            if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return null;
        }
    }
}
