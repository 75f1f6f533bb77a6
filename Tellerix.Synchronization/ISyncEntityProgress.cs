using System;
using System.Transactions;
using Microsoft.Win32;
namespace Tellerix.Synchronization
{
    /// <summary>
    /// ISyncEntityProgress
    /// Used by the SyncManager client to get status about what entity types on the device
    /// are being synched.
    /// </summary>
    public interface ISyncEntityProgress : ISyncEngineProgress
    {
        /// <summary>
        /// The parameters governing the sync of this Entity Type.
        /// </summary>
        /// <value>The sync parameters.</value>
        SyncParameters SyncParameters { get; }
        /// <summary>
        /// The top level exception est if any that caused the sync of this entity to fail.
        /// </summary>
        /// <value>The top level exception.</value>
        Exception TopLevelException { get; }
    }
}
