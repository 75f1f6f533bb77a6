namespace Tellerix.Outlook
{
    /// <summary>
    /// Describes a recurring Calendar (Event) pattern
    /// </summary>
    public enum OLPatternType
    {
        /// <summary>
        /// Describes a pattern that fires daily
        /// </summary>
        RecursDaily = 0,

        /// <summary>
        /// Describes a pattern that fires daily on weekdays, not including weekends
        /// </summary>
        RecursWeekdays = 1,

        /// <summary>
        /// Describes a pattern that fires weekly
        /// </summary>
        RecursWeekly = 2,

        /// <summary>
        /// Describes a pattern that fires monthly on a numbered day
        /// </summary>
        RecursMonthly = 3,

        /// <summary>
        /// Describes a pattern that fires monthly on one or more numbered weeks
        /// </summary>
        RecursMonthlyNth = 4,

        /// <summary>
        /// Describes a pattern that fires yearly on a specific day and month
        /// </summary>
        RecursYearly = 5,

        /// <summary>
        /// Describes a pattern that fires yearly on a specific day and week and month
        /// </summary>
        RecursYearlyNth = 6
    }
}
