using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Application
{
    /// <summary>
    /// Type of a sync error.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "CUD stands for Create / Update/ Delete.")]
    public enum ErrorType
    {
        /// <summary>
        /// No error.
        /// </summary>
        None = 0,

        /// <summary>
        /// Outlook read error.
        /// </summary>
        OutlookRead = 1,

        /// <summary>
        /// Outlook create error.
        /// </summary>
        OutlookCreate = 2,

        /// <summary>
        /// Outlook update error.
        /// </summary>
        OutlookUpdate = 3,

        /// <summary>
        /// Outlook delete error.
        /// </summary>
        OutlookDelete = 4,

        /// <summary>
        /// Server read error.
        /// </summary>
        TellerixRead = 5,

        /// <summary>
        /// Server create error.
        /// </summary>
        TellerixCreate = 6,

        /// <summary>
        /// Server update error.
        /// </summary>
        TellerixUpdate = 7,

        /// <summary>
        /// Server delete error.
        /// </summary>
        TellerixDelete = 8,

        /// <summary>
        /// Full sync failure.
        /// </summary>
        FullSyncFailure = 9,

        /// <summary>
        /// Match error.
        /// </summary>
        Match = 10,

        /// <summary>
        /// Suspicious delete.
        /// </summary>
        SuspiciousDelete = 11,
    }
}
