namespace Tellerix.Outlook
{
    /// <summary>
    /// All possible entity types to be supported in outlook.
    /// </summary>
    public enum OLEntityType
    {
        /// <summary>
        /// Contact entity
        /// </summary>
        Contact,

        /// <summary>
        /// Task entity
        /// </summary>
        Task,

        /// <summary>
        /// Event entity
        /// </summary>
        Event,

        /// <summary>
        /// Deleted entity
        /// </summary>
        Deleted,

        /// <summary>
        /// SentItems entity
        /// </summary>
        SentItems,
    }
}
