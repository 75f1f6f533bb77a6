using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace Tellerix
{
    /// <summary>
    /// Null tests usable on any value; in the root namespace so that every part of the product
    /// sees them.
    /// </summary>
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }

        public static bool IsNotNull(this object value)
        {
            return value != null;
        }
    }
}

namespace Tellerix.Util.Common
{
    /// <summary>
    /// Tells the errors that no catch block may swallow: they are rethrown as they are.
    /// </summary>
    public static class ExceptionAnalyzer
    {
        public static bool IsNonContinuableError(this Exception ex)
        {
            return ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException
                || ex is ThreadInterruptedException || ex is AccessViolationException || ex is OperationCanceledException;
        }
    }

    public static class ExceptionMessageHelper
    {
        public static string MessageFormat(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// The formatted text, after the caller's message when there is one.
        /// </summary>
        public static string MessageFormat(string message, string format, params object[] args)
        {
            string formatted = MessageFormat(format, args);
            return string.IsNullOrEmpty(message) ? formatted : message + " " + formatted;
        }
    }

    /// <summary>
    /// Conversions that read the machine's time zone afresh instead of the copy cached at start.
    /// </summary>
    public static class DateTimeHelper
    {
        public static DateTime ToUniversalTimeNotCached(this DateTime value)
        {
            TimeZoneInfo.ClearCachedData();
            return value.ToUniversalTime();
        }

        public static DateTime ToLocalTimeNotCached(this DateTime value)
        {
            TimeZoneInfo.ClearCachedData();
            return value.ToLocalTime();
        }

        public static DateTime TruncateToMinutes(DateTime value)
        {
            return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerMinute, value.Kind);
        }
    }

    /// <summary>
    /// Releases runtime wrappers of COM objects; managed objects are left alone.
    /// </summary>
    public static class COMHelper
    {
        public static void ReleaseComObject<T>(ref T value) where T : class
        {
            if (value != null && Marshal.IsComObject(value))
                Marshal.ReleaseComObject(value);
            value = null;
        }

        public static void FinalReleaseComObject<T>(ref T value) where T : class
        {
            FinalReleaseComObject(value);
            value = null;
        }

        public static void FinalReleaseComObject<T>(T value) where T : class
        {
            if (value != null && Marshal.IsComObject(value))
                Marshal.FinalReleaseComObject(value);
        }
    }

    public static class CallHelper
    {
        private const int RetryDelayMilliseconds = 200;

        /// <summary>
        /// Runs the action, and again after a short pause while it fails with a retriable error,
        /// at most maxRetries times in all; the last error is thrown.
        /// </summary>
        public static void Retry(int maxRetries, Action action, Func<Exception, bool> isRetriable)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    if (attempt >= maxRetries || !isRetriable(ex))
                        throw;
                }
                Thread.Sleep(RetryDelayMilliseconds);
            }
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// True when the list, its entries split by the separator, holds the item (case and the
        /// blanks around entries ignored).
        /// </summary>
        public static bool Contains(this string list, string item, string separator)
        {
            return IndexOf(list, item, new[] { separator }, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool Contains(this string list, string item, string[] separators, StringComparison comparison = StringComparison.CurrentCulture)
        {
            return IndexOf(list, item, separators, comparison) >= 0;
        }

        /// <summary>
        /// Where the list's entry equal to the item begins (entries split by any of the
        /// separators, blanks around them ignored), or -1.
        /// </summary>
        public static int IndexOf(this string list, string item, string[] separators, StringComparison comparison)
        {
            for (int start = 0; ; )
            {
                int end = list.Length, next = list.Length;
                foreach (string separator in separators)
                {
                    int at = list.IndexOf(separator, start, StringComparison.Ordinal);
                    if (at >= 0 && at < end)
                    {
                        end = at;
                        next = at + separator.Length;
                    }
                }
                string entry = list.Substring(start, end - start);
                if (string.Equals(entry.Trim(), item.Trim(), comparison))
                    return start + entry.Length - entry.TrimStart().Length;
                if (end == list.Length)
                    return -1;
                start = next;
            }
        }
    }

    public static class LogHelper
    {
        /// <summary>
        /// The address without its query and fragment, which may carry session ids or tokens.
        /// </summary>
        public static string SanitizeUrl(Uri url)
        {
            return url == null ? string.Empty : url.GetLeftPart(UriPartial.Path);
        }
    }
}
