using System;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Progress of one entity type in a sync run: the engine's progress, the run's parameters and the
    /// exception that stopped the entity, if any. Without an engine (it failed before it could run)
    /// the status is Errored, the counts are zero and there is no error list.
    /// </summary>
    public sealed class SyncEntityProgress : ISyncEntityProgress
    {
        private readonly SyncEngineProgress engineProgress;

        public SyncEntityProgress(ISyncEngine engine, SyncParameters syncParameters)
        {
            this.engineProgress = new SyncEngineProgress(engine);
            this.SyncParameters = syncParameters;
        }

        public SyncEntityProgress(Exception topLevelException, SyncParameters syncParameters)
        {
            this.TopLevelException = topLevelException;
            this.SyncParameters = syncParameters;
        }

        public SyncParameters SyncParameters { get; private set; }

        public Exception TopLevelException { get; set; }

        public SyncEngineStatus SyncStatus
        {
            get { return engineProgress == null ? SyncEngineStatus.Errored : engineProgress.SyncStatus; }
        }

        public int PercentComplete
        {
            get { return engineProgress == null ? 0 : engineProgress.PercentComplete; }
        }

        public SyncErrors SyncErrors
        {
            get { return engineProgress == null ? null : engineProgress.SyncErrors; }
        }

        public CreateUpdateDeleteRecordCount OutlookRecordCount
        {
            get { return engineProgress == null ? new CreateUpdateDeleteRecordCount() : engineProgress.OutlookRecordCount; }
        }

        public CreateUpdateDeleteRecordCount TellerixRecordCount
        {
            get { return engineProgress == null ? new CreateUpdateDeleteRecordCount() : engineProgress.TellerixRecordCount; }
        }
    }
}
