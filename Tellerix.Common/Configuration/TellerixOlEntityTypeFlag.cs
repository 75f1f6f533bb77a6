using System;

namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// Flag enums for entity type
    /// </summary>
    [Flags]
    public enum TellerixOlEntityTypeFlag : int
    {
        /// <summary>
        /// default
        /// </summary>
        None = 0,

        /// <summary>
        /// Powers of two so several entity kinds can be combined in one value; SentItem has no
        /// flag.
        /// </summary>
        Contact = 1,

        Event = 2,

        Task = 4
    }
}
