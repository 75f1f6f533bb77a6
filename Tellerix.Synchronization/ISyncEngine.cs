using System;

using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Server;
using Tellerix.Util.Common;
using Tellerix.Configuration.Server;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Interface for representing an instance of the outlook to TELLERIX synchronization engine.
    /// </summary>
    public interface ISyncEngine : ICancelableOperation, IDisposable
    {
        /// <summary>
        /// Raised whenever Status changes.
        /// </summary>
        event EventHandler<SyncEngineStatusChangeEventArgs> SyncStatusChanged;

        /// <summary>
        /// Each phase reports before, skipped and after progress for changes coming from either
        /// side.
        /// </summary>
        event EventHandler<SyncEngineProgressEventArgs> ApplyingSalesforceChanges;
        event EventHandler<SyncEngineProgressEventArgs> IgnoredSalesforceChanges;
        event EventHandler<SyncEngineProgressEventArgs> AppliedSalesforceChanges;

        event EventHandler<SyncEngineProgressEventArgs> ApplyingOutlookChanges;
        event EventHandler<SyncEngineProgressEventArgs> IgnoredOutlookChanges;
        event EventHandler<SyncEngineProgressEventArgs> AppliedOutlookChanges;

        /// <summary>
        /// Retrieves the current status of the sync engine
        /// </summary>
        SyncEngineStatus Status { get; }

        /// <summary>
        /// Returns the type of entity that this sync engine instance synchronizes.
        /// Each instance of ISyncEngine synchronizes a different type of entity.  For
        /// instance, one sync engine instance may synchronize TellerixOlEntityType.Event, whereas
        /// another will synchronize TellerixOlEntityType.Contact.
        /// </summary>
        TellerixOlEntityType SyncEntityType { get; }

        /// <summary>
        /// Retrieves the direction in which this sync engine is synchronizing
        /// </summary>
        SyncDirection SyncDirection { get; }

        /// <summary>
        /// Errors collected during the current run.
        /// </summary>
        SyncErrors SynchronizationErrors { get; }

        /// <summary>
        /// Lets this engine react to changes already fetched by an engine of another entity type.
        /// </summary>
        void ProcessOtherEntityTellerixChanges(TellerixEntityType changesEntityType, ChangedDataResult<ITellerixRecord> changes);

        void Start();
        void ResetHistory();

        /// <summary>
        /// Deletes held back are either pushed to the CRM or discarded through these two calls.
        /// </summary>
        void ApplyDelayedDeletesToTellerix();
        void DoNotApplyDelayedDeletesToTellerix();
    }
}
