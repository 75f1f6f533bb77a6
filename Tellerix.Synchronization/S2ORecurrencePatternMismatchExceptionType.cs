/*
 * Classifies recurrence pattern mismatches as unknown, an interval too large, or an invalid day of
 * month.
 */
namespace Tellerix.Synchronization
{
    public enum S2ORecurrencePatternMismatchExceptionType
    {
        Unknown,
        IntervalTooLarge,
        DayofMonthInvalid
    }
}
