namespace Tellerix.Outlook
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Describes a specific occurrence of a day of the week
    /// in a monthly-repeating Calendar (Event) item
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1008", Justification = "There is no meaning of zero here")]
    public enum OLDayOfWeekIndex
    {
        /// <summary>
        /// The first numbered day of the week occurrence described by the recurrence pattern
        /// </summary>
        First = 1,

        /// <summary>
        /// The second numbered day of the week occurrence described by the recurrence pattern
        /// </summary>
        Second,

        /// <summary>
        /// The third numbered day of the week occurrence described by the recurrence pattern
        /// </summary>
        Third,

        /// <summary>
        /// The fourth numbered day of the week occurrence described by the recurrence pattern
        /// </summary>
        Fourth,

        /// <summary>
        /// The last numbered day of the week occurrence described by the recurrence pattern
        /// </summary>
        Last
    }
}
