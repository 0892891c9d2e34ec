using System;
using System.Globalization;

namespace FoodJournal.Framework.Utils
{
    /// <summary>
    /// Culture independent date texts for storage, file names and server calls, and times for the UI.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Parsed back by DateTime.Parse and safe in an unencoded query string (no '+', '&amp;' or space).
        /// </summary>
        public static string ToServerTime(this DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string ToStorageStringDate(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string ToStorageStringMonth(this DateTime date)
        {
            return date.ToString("yyyy-MM", CultureInfo.InvariantCulture);
        }

        public static string ToStorageStringFull(this DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
        }

        public static string ToStorageStringFullExtended(this DateTime date)
        {
            return date.ToString("o", CultureInfo.InvariantCulture);
        }

        public static DateTime ToDateTime(this string storageDate)
        {
            return DateTime.ParseExact(storageDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string ToUIString(this TimeSpan time)
        {
            return DateTime.Today.Add(time).ToString("t", CultureInfo.CurrentCulture);
        }
    }
}
