/*
 * Classifies a recurrence pattern mismatch; Unknown is the enum's default zero value.
 */
namespace Tellerix.Synchronization
{
    public enum O2SRecurrencePatternMismatchExceptionType
    {
        Unknown,
        RecurrenceIntervalNotSupported
    }
}
