/*
 * Reads the local machine's current UTC offset, either as a TimeSpan or as a signed hours:minutes
 * string.
 */
using System;

namespace ELDANOR.Data.Models.Helpers
{
    public class DateTimeHelper
    {
        public static string GetTimeZoneOffsetAsString()
        {
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            // Negative hours already print with a minus, so "-" is added only when hours are 0.
            // For example, -05:00 gives "-05:00" and -00:30 gives "-00:30".
            return string.Format("{0}{1:00}:{2:00}",
                offset.TotalMinutes >= 0 ? "+" : offset.Hours.ToString().Contains("-") ? "" : "-",
                offset.Hours,
                Math.Abs(offset.Minutes));
        }
        public static TimeSpan GetTimeZoneOffset()
        {
            return TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
        }
    }
}
