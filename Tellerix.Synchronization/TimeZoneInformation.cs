using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Tellerix.Common.Utilities
{
    /// <summary>
    /// Compares the server user's time zone (a Java/IANA id such as "America/Los_Angeles", or a text
    /// with its offset such as "(GMT-08:00) Pacific Standard Time") with this machine's time zone.
    /// </summary>
    public static class TimeZoneInformation
    {
        private static readonly Regex OffsetPattern = new Regex(@"(?:GMT|UTC)\s*([+-])(\d{1,2}):?(\d{2})?", RegexOptions.IgnoreCase);

        /// <summary>Returns the current UTC offset named by the identifier, or null if it names none.</summary>
        public static TimeSpan? GetTimezoneOffsetFromSalesforceIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            Match match = OffsetPattern.Match(identifier);
            if (match.Success)
            {
                TimeSpan offset = new TimeSpan(int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture),
                    match.Groups[3].Success ? int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture) : 0, 0);
                return match.Groups[1].Value == "-" ? offset.Negate() : offset;
            }

            TimeZoneInfo zone = Find(identifier);
            return zone == null ? (TimeSpan?)null : zone.GetUtcOffset(DateTime.UtcNow);
        }

        public static bool IsJavaTimezoneOffsetMatchingCurrentWindowsTimezoneOffset(TimeSpan? offset)
        {
            return offset.HasValue && offset.Value == TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
        }

        /// <summary>Returns this machine's id of the zone, or null if the machine does not know it.</summary>
        public static string GetWindowsTimeZoneIdentifierFromJavaTimeZoneIdentifier(string javaIdentifier)
        {
            TimeZoneInfo zone = Find(javaIdentifier);
            return zone == null ? null : zone.Id;
        }

        public static bool IsJavaTimezoneMatchingCurrentWindowsTimeZone(string javaIdentifier)
        {
            TimeZoneInfo zone = Find(javaIdentifier);
            return zone != null && (zone.Id == TimeZoneInfo.Local.Id || zone.HasSameRules(TimeZoneInfo.Local));
        }

        private static TimeZoneInfo Find(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(identifier.Trim());
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
            catch (InvalidTimeZoneException)
            {
                return null;
            }
        }
    }
}
