using System;
using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// An interface for a sync entity configuration (Contact, Event or Task), has read-only sync filter and
    /// readable properties for sync settings & field mapping.
    /// </summary>
    public interface ITellerixSyncEntityConfiguration : ITellerixServerSyncEntityConfiguration, IDisposable
    {
        /// <summary>
        /// Gets the sync filter.
        /// </summary>
        /// <value>The sync filter.</value>
        ISyncFilter SyncFilter
        {
            // This is read-only here; the filter's own settings change through
            // ISyncFilter.SetSelectiveSyncSettings.
            get;
        }
    }
}
