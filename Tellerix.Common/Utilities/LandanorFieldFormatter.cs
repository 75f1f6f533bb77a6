/*
 * Normalizes a string for a Tellerix field by converting CRLF line breaks to LF and trimming outer
 * whitespace.
 */
using System;

namespace Tellerix.Common.Utilities {
    /// <summary>
    /// Tellerix specific formatting
    /// </summary>
    public static class LandanorFieldFormatter {
        public static string ConvertToTellerixField(string value) {
            if (value.IsNull())
                return null;

            // Example: " a\r\nb \r\n" becomes "a\nb", since Trim also strips the trailing newline.
            return value.Replace("\r\n", "\n").Trim();
        }
    }
}
