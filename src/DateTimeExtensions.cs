/*
 * Parses strings into DateTime values and formats DateTime values with one fixed pattern:
 * microsecond fraction plus UTC offset. The overload that takes a default value builds on the
 * nullable parser.
 */
using System;
using System.Globalization;

namespace Dravinor
{
    public static class DateTimeExtensions
    {
        private const string DEFAULT_DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.ffffffzzz";

        public static DateTime? ToDateTime(this string str)
        {
            // A string with no offset is taken as UTC because of AssumeUniversal. Empty or
            // unparsable input gives null.
            if (!string.IsNullOrEmpty(str) && DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var dateTime))
            {
                return dateTime;
            }

            return null;
        }

        public static DateTime ToDateTime(this string str, DateTime defaultValue)
        {
            DateTime? result = str.ToDateTime();

            return result == null ? defaultValue : (DateTime)result;
        }

        public static string ToFormattedUniversalTime(this DateTime dateTime)
        {
            // ToUniversalTime treats a value of Unspecified kind as local time before converting
            // it.
            return dateTime.ToUniversalTime().ToString(DEFAULT_DATE_TIME_FORMAT);
        }

        public static string ToFormattedLocalTime(this DateTime dateTime)
        {
            return dateTime.ToLocalTime().ToString(DEFAULT_DATE_TIME_FORMAT);
        }
    }
}
