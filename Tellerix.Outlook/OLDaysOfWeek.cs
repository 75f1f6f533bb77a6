namespace Tellerix.Outlook
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Describes the days of the week on which something occurs
    /// </summary>
    [Flags, SuppressMessage("Microsoft.Naming", "CA1714", Justification = "Name is already plural")]
    public enum OLDaysOfWeek
    {
        /// <summary>
        /// No days are specified
        /// </summary>
        None = 0,

        /// <summary>
        /// The bit-flag indicating that a day is Sunday
        /// </summary>
        Sunday = 1 << 0,

        /// <summary>
        /// The bit-flag indicating that a day is Monday
        /// </summary>
        Monday = 1 << 1,

        /// <summary>
        /// The bit-flag indicating that a day is Tuesday
        /// </summary>
        Tuesday = 1 << 2,

        /// <summary>
        /// The bit-flag indicating that a day is Wednesday
        /// </summary>
        Wednesday = 1 << 3,

        /// <summary>
        /// The bit-flag indicating that a day is Thursday
        /// </summary>
        Thursday = 1 << 4,

        /// <summary>
        /// The bit-flag indicating that a day is Friday
        /// </summary>
        Friday = 1 << 5,

        /// <summary>
        /// The bit-flag indicating that a day is Saturday
        /// </summary>
        Saturday = 1 << 6,

        /// <summary>
        /// All days of the week are specified
        /// </summary>
        AllDays = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday,

        /// <summary>
        /// A bit-mask respresenting every weekday
        /// </summary>
        EveryWeekday = Monday | Tuesday | Wednesday | Thursday | Friday,

        /// <summary>
        /// A bit-mask respresenting every day that is not a weekday (Saturday and Sunday)
        /// </summary>
        EveryWeekendDay = Saturday | Sunday
    }
}
