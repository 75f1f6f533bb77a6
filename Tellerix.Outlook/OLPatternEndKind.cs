namespace Tellerix.Outlook
{
    /// <summary>
    /// Describes the kind of ending that might be present for a recurrence definition as described by OLPatternType.
    /// </summary>
    public enum OLPatternEndKind
    {
        /// <summary>
        /// Indicates that there is no end day specified for a recurring event
        /// </summary>
        NoEndDate = 0,

        /// <summary>
        /// Indicates that there is a begin date but no end date specified for a recurring event
        /// </summary>
        EndAfterOccurrences = 1,

        /// <summary>
        /// Indicates that there is a begin date and an end date specified for a recurring event
        /// </summary>
        EndByDate = 2
    }
}
