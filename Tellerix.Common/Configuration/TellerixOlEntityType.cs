namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// Entity type
    /// </summary>
    public enum TellerixOlEntityType : int
    {
        /// <summary>
        /// Values start at zero and differ from the flag enum, so convert explicitly rather than
        /// cast.
        /// </summary>
        Contact=0,
        Event,
        Task,
        /// <summary>
        /// Send-n-Add items awaiting follow up (Sent & awaiting parent event being created in TELLERIX)
        /// </summary>
        SentItem,
        Account
    }
}
