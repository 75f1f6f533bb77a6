using log4net;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Synchronization.Properties;
using Tellerix.Util.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Abstract base class for our sync engines.  Provides the general structure for how a sync should occur.  Implementors
    /// must provide the specifics of certain operations that are unique to their circumstance
    /// </summary>
    public abstract partial class SyncEngine : CancelableOperation, ISyncEngine
    {
        internal const int TellerixOperationsBatchSize = 200;
        internal const int OutlookOperationsBatchSize = 200;

        readonly RecordMatcher recordMatcher; // Record matching algorithm

        readonly SyncedMappingItemPersistence mappingPersistence; // Persistence for record mappings

        readonly SyncErrors syncErrors; // Synchronization errors

        readonly ILog logger; // All logging calls from within sync engine should use this logger

        bool warnOnMassDeletes;             //Attribute for Mass Deletes Checker
        int warnOnMassDeletesBareMinimum;   //Attribute for Mass Deletes Checker
        int warnOnMassDeletesPercentage;    //Attribute for Mass Deletes Checker

        // List of Outlook Records that are to be deleted from TELLERIX in the next sync
        // Delayed deletes are required to give customers a chance to see and change
        // deletes initiated by the Sync Engine. This is especially useful when there are
        // a large number of deletes
        readonly IList<IOLRecord> delayedDeletes;

        /// <summary>
        /// The sync entity configuration for this engine instance
        /// </summary>
        private ITellerixSyncEntityConfiguration syncEntityConfig;

        /// <summary>
        /// The outlook session
        /// </summary>
        private IOLSession outlookSession;

        /// <summary>
        /// The tellerix session
        /// </summary>
        private ITellerixSession tellerixSession;

        /// <summary>
        /// The list of outlook synchronization folders
        /// </summary>
        private IList<IOLSyncFolderConfiguration> syncFolders;

        /// <summary>
        /// Handles record conversions
        /// </summary>
        private FieldMappingRecordConverter fieldMappingRecordConverter;

        //
        // All member variables below should only be accessed by a thread that holds the status lock.
        // Prevents two threads from attempting to invoke the sync engine at the same time.  Also guarantees
        // that another thread will be able to see modifications (aka no visibility problems).
        //
        private SyncEngineStatus status;

        //
        // These member variables do not need to be accessed with a status lock because they only
        // begin being used during the sync, and their values do not change after construction.
        // These variables are read-only in the sense that they are copies of variables that might
        // change after construction.  Changes to these variables will affect the running sync if
        // the sync is in progress.
        //
        readonly IOLSyncConnector outlookConnector;
        readonly ITellerixSyncConnector tellerixConnector;
        AssociationManager associationManager;

        bool disposed;

        //
        // Only 1 change to the status is permitted to go through at any time.  If two (or more) threads
        // want to change the status, then they will synchronize on this lock.
        // This scheme, as opposed to AtomicInteger, is used to ensure that subclasses can call
        // CheckCanceled() while holding the lock.  An atomic integer can't easily accomplish this.
        //
        readonly object statusLock = new object();

        /// <summary>
        /// Initializes a new instance of the SyncEngine class.
        /// </summary>
        /// <param name="outlookSession">The outlook session.</param>
        /// <param name="tellerixSession">The tellerix session.</param>
        /// <param name="syncEntityConfig">The sync entity configuration.</param>
        /// <param name="syncFolders">The outlook sync folders configuration list.</param>
        protected SyncEngine(IOLSession outlookSession, ITellerixSession tellerixSession, ITellerixSyncEntityConfiguration syncEntityConfig, IList<IOLSyncFolderConfiguration> syncFolders)
            : this(outlookSession, tellerixSession, syncEntityConfig, syncFolders, RecordConverterFactory.Create(syncEntityConfig.SyncEntityType, syncEntityConfig.GetFieldMappings())) { }

        /// <summary>
        /// Initializes a new instance of the SyncEngine class.
        /// </summary>
        /// <param name="outlookSession">The outlook session.</param>
        /// <param name="tellerixSession">The tellerix session.</param>
        /// <param name="syncEntityConfig">The sync entity configuration.</param>
        /// <param name="syncFolders">The outlook sync folders configuration list.</param>
        /// <param name="fieldMappingRecordConverter">The FieldMappingRecordConverter to use.</param>
        protected SyncEngine(IOLSession outlookSession, ITellerixSession tellerixSession, ITellerixSyncEntityConfiguration syncEntityConfig, IList<IOLSyncFolderConfiguration> syncFolders, FieldMappingRecordConverter fieldMappingRecordConverter)
        {
            ErrorCheck.NotNull(outlookSession, "outlookSession");
            ErrorCheck.NotNull(tellerixSession, "tellerixSession");
            ErrorCheck.NotNull(syncEntityConfig, "syncEntityConfig");
            ErrorCheck.NotEmpty(syncFolders, "syncFolders");
            ErrorCheck.ElementsNotNull(syncFolders, "syncFolders");
            ErrorCheck.NotNull(fieldMappingRecordConverter, "fieldMappingRecordConverter");

            logger = LoggerFactory.GetLogger(LoggerType.SyncEngine);
            this.outlookSession = outlookSession;
            this.tellerixSession = tellerixSession;
            this.syncEntityConfig = syncEntityConfig;
            this.syncFolders = syncFolders;
            delayedDeletes = new List<IOLRecord>();
            syncErrors = new SyncErrors(this.syncEntityConfig.SyncEntityType);

            // Mass-delete thresholds are read once at construction; later option changes do not
            // affect this engine.
            using (ILocalAdvancedOptionsConfigurationSetter localAdvancedOptions = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())
            {
                this.warnOnMassDeletes = localAdvancedOptions.WarnOnMassDeletes;
                this.warnOnMassDeletesBareMinimum = localAdvancedOptions.WarnOnMassDeletesBareMinimum;
                this.warnOnMassDeletesPercentage = localAdvancedOptions.WarnOnMassDeletesPercentage;
            }

            //
            // Initialize SyncEngine object state
            //
            CheckSupportedConfiguration();

            //
            // Setup and create subclass objects
            //
            TellerixOlEntityType entityType = this.syncEntityConfig.SyncEntityType;
            mappingPersistence = SyncedMappingItemPersistenceFactory.Create(SyncEntityType);
            OLEntityType outlookEntityType = OutlookEntityMapping.GetOutlookEntityType(entityType); // 1 to 1 name mapping
            TellerixEntityType tellerixEntityType = TellerixEntityMapping.GetTellerixEntityType(entityType); // 1 to 1 name mapping
            this.FieldMappingRecordConverter = fieldMappingRecordConverter;

            var outlookFields = new List<string>();
            var tellerixFields = new List<string>();

            foreach (var mapping in syncEntityConfig.GetFieldMappings())
            {
                outlookFields.Add(mapping.clientName);
                tellerixFields.Add(mapping.name);
            }

            outlookFields.TrimExcess();
            tellerixFields.TrimExcess();

            outlookConnector = new OLSyncConnector(this.outlookSession, outlookEntityType, outlookFields);
            tellerixConnector = new TellerixSyncConnector(this.tellerixSession, tellerixEntityType, tellerixFields);

            //
            // Setup the rest of the SyncEngine
            //


            recordMatcher = RecordMatcherFactory.Create(this.syncEntityConfig.SyncEntityType, this.syncEntityConfig.SyncDirection, this.tellerixSession, 
                this.outlookSession, this.syncFolders, mappingPersistence, logger, this.syncEntityConfig.SyncFilter, this.FieldMappingRecordConverter);            
            // The status event fires only after every field is set, since handlers may use the
            // instance.
            SetSyncStatus(SyncEngineStatus.NotStarted); // Do this last as callback will want to operate on the instance
        }

#region public members
        /// <summary>
        /// Gets the current status of the sync engine.
        /// </summary>
        /// <value>The current status of the sync engine.</value>
        public SyncEngineStatus Status
        {
            get
            {
                lock (statusLock)
                {
                    return status;
                }
            }
        }

        /// <summary>
        /// Gets the type of record synchronized by the sync engine
        /// </summary>
        /// <value>The type of record this engines sync's.</value>
        public TellerixOlEntityType SyncEntityType
        {
            get
            {
                return syncEntityConfig.SyncEntityType;
            }
        }

        /// <summary>
        /// Gets the data synchronization direction
        /// </summary>
        /// <value>The data synchronization direction.</value>
        public SyncDirection SyncDirection
        {
            get
            {
                 return syncEntityConfig.SyncDirection;
            }
        }

        /// <summary>
        /// Gets the sync errors instance.
        /// </summary>
        /// <value>The sync errors instance.</value>
        public SyncErrors SynchronizationErrors
        {
            get
            {
                lock (statusLock)
                {
                    return SyncErrors;
                }
            }
        }

        internal ITellerixSyncConnector TellerixSyncConnector
        {
            get
            {
                return TellerixConnector;
            }
        }
#endregion
#region protected members

        protected bool WarnOnMassDeletes
        {
            get
            {
                return warnOnMassDeletes;
            }
            set
            {
                warnOnMassDeletes = value;
            }
        }

        protected int WarnOnMassDeletesBareMinimum
        {
            get
            {
                return warnOnMassDeletesBareMinimum;
            }
            set
            {
                ErrorCheck.Assert(value > 0, "value must be greater than 0");
                warnOnMassDeletesBareMinimum = value;
            }
        }

        protected int WarnOnMassDeletesPercentage
        {
            get
            {
                return warnOnMassDeletesPercentage;
            }
            set
            {
                ErrorCheck.Assert(value >= 0 && value <= 100, "value must be a percentage greater than or equal to 0");
                warnOnMassDeletesPercentage = value;
            }
        }

        /// <summary>
        /// The delayed deletes list
        /// </summary>
        protected IList<IOLRecord> DelayedDeletes
        {
            get { return delayedDeletes; }
        }

        /// <summary>
        /// The change watermark value used for delayed deletes
        /// </summary>
        protected DateTime? DelayedDeletesChangeWatermark { get; set; }

        /// <summary>
        /// Holds conflict data for delayed deletes
        /// </summary>
        protected ConflictRecords DelayedDeleteConflicts { get; set; }

        /// <summary>
        /// Returns the TELLERIX session.
        /// </summary>
        protected ITellerixSession TellerixSession
        {
            get { return tellerixSession; }
        }

        /// <summary>
        /// Returns the mapping persistence handler.
        /// </summary>
        protected SyncedMappingItemPersistence MappingPersistence
        {
            get { return mappingPersistence; }
        }

        /// <summary>
        /// Returns the logger.
        /// </summary>
        protected ILog Logger
        {
            get { return logger; }
        }

        /// <summary>
        /// Property for handling Associations
        /// </summary>
        protected AssociationManager AssociationManager
        {
            get
            {
                return associationManager;
            }
            set
            {
                associationManager = value;
            }
        }
        
        protected ITellerixSyncEntityConfiguration SyncEntityConfig
        {
            get
            {
                return syncEntityConfig;
            }
        }

        protected FieldMappingRecordConverter FieldMappingRecordConverter
        {
            get
            {
                return fieldMappingRecordConverter;
            }
            set
            {
                fieldMappingRecordConverter = value;
            }       
        }

        /// <summary>
        /// Returns the sync error store.
        /// </summary>
        protected SyncErrors SyncErrors
        {
            get { return syncErrors; }
        }

        /// <summary>
        /// Returns true if configuration is bi-directional.
        /// </summary>
        protected bool BidirectionSync
        {
            get { return syncEntityConfig.SyncDirection == SyncDirection.Sync; }
        }

        /// <summary>
        /// Returns the Outlook sync connector.
        /// </summary>
        protected IOLSyncConnector OutlookConnector
        {
            get { return outlookConnector; }
        }

        /// <summary>
        /// Returns the TELLERIX sync connector.
        /// </summary>
        protected ITellerixSyncConnector TellerixConnector
        {
            get { return tellerixConnector; }
        }
#endregion

#region private members

        /// <summary>
        /// Returns true if we are updating TELLERIX
        /// </summary>
        bool UpdatingTellerix
        {
            get { return syncEntityConfig.SyncDirection == SyncDirection.Export || BidirectionSync; }
        }

        /// <summary>
        /// Returns true if we are updating Outlook
        /// </summary>
        bool UpdatingOutlook
        {
            get { return syncEntityConfig.SyncDirection == SyncDirection.Import || BidirectionSync; }
        }

        #region Misc

        // These events are what allow to trigger callbacks in all the right places
        public event EventHandler<SyncEngineStatusChangeEventArgs> SyncStatusChanged;

        /// <summary>
        /// The sync has moved into the ApplyingSalesforceChanges
        /// status. All changes to Salesforce are about to be applied. The changes to be applied are 
        /// the direct result of changes in Outlook (which are not subject to conflict resolution with Salesforce).
        /// This event gives a statistical estimate of how many records will be created, updated,
        /// or deleted (other changes may then be discovered when the TellerixConnector applies the changes).        
        /// After this event, a SyncEngineStatus.Finished, SyncEngineStatus.Exception,
        /// or a SyncEngineStatus.Canceled event will be fired.
        /// </summary>
        public event EventHandler<SyncEngineProgressEventArgs> ApplyingSalesforceChanges;

        /// <summary>
        /// This event indicates how many changes to Salesforce were ignored because of the current
        /// conflict resolution setting.  
        /// </summary>
        public event EventHandler<SyncEngineProgressEventArgs> IgnoredSalesforceChanges;

        /// <summary>
        /// The sync has completed the ApplyingSalesforceChanges status.
        /// </summary>
        public event EventHandler<SyncEngineProgressEventArgs> AppliedSalesforceChanges;

        /// <summary>
        /// The sync has moved into the ApplyingOutlookChanges
        /// status. All changes to Outlook are about to be applied. The changes to be applied are
        /// the direct result of changes in Tellerix after conflict resolution was completed.
        /// This event gives a statistical estimate of how many records will be created, updated,
        /// or deleted (other changes may then be discovered when the TellerixConnector applies the changes).        
        /// After this event, a SyncEngineStatus.Finished, SyncEngineStatus.Exception,
        /// or a SyncEngineStatus.Canceled event will be fired.
        /// </summary>
        public event EventHandler<SyncEngineProgressEventArgs> ApplyingOutlookChanges;

        /// <summary>
        /// This event indicates how many changes to Outlook were ignored because of the current
        /// conflict resolution setting.  
        /// </summary>
        public event EventHandler<SyncEngineProgressEventArgs> IgnoredOutlookChanges;

        /// <summary>
        /// The sync has completed the ApplyingOutlookChanges status.
        /// </summary>
        public event EventHandler<SyncEngineProgressEventArgs> AppliedOutlookChanges;


        /// <summary>
        /// A call-back to the client to indicate that at least one more record (exactly 'created', 'updated
        /// or 'deleted' more) has been applied (e.g. correctly sent )to Salesforce.  Errors are accounted
        /// for in a different structure.
        /// </summary>
        /// <param name="created">number of new records applied</param>
        /// <param name="updated">number of modified records applied</param>
        /// <param name="deleted">number of records deleted</param>
        /// <param name="errored">number of records that could not be applied</param>
        [SuppressMessage("Microsoft.Design", "CA1030", Justification = "by design")]
        protected void FireAppliedSalesforceChangesEvent(int created, int updated, int deleted, int errored)
        {
            EventHandler<SyncEngineProgressEventArgs> callback;

            // The handler is copied under a lock so it stays fixed while invoked outside it.
            lock (this)
            {
                callback = AppliedSalesforceChanges;
            }

            if (callback != null)
            {
                callback(this, new SyncEngineProgressEventArgs(created, updated, deleted, errored));
            }
        }

        /// <summary>
        /// A call-back to the client to indicate that at least one more record (exactly 'created', 'updated'
        /// or 'deleted' more) has been ignored and will not be applied (e.g. correctly sent )to Salesforce.
        /// Ignored records may have errors and errors are accounted for in a different structure.
        /// </summary>
        /// <param name="created">number of new records ignored</param>
        /// <param name="updated">number of modified records ignored</param>
        /// <param name="deleted">number of records deleted ignored</param>
        [SuppressMessage("Microsoft.Design", "CA1030", Justification = "by design")]
        protected void FireIgnoredSalesforceChangesEvent(int created, int updated, int deleted)
        {
            EventHandler<SyncEngineProgressEventArgs> callback;

            lock (this)
            {
                callback = IgnoredSalesforceChanges;
            }

            if (callback != null)
            {
                callback(this, new SyncEngineProgressEventArgs(created, updated, deleted, 0));
            }
        }

        private void FireStatusChangedEvent(SyncEngineStatus newStatus, SyncEngineStatus oldStatus)
        {
            EventHandler<SyncEngineStatusChangeEventArgs> callback;

            lock (this)
            {
                callback = SyncStatusChanged;
            }

            if (callback != null)
            {
                callback(this, new SyncEngineStatusChangeEventArgs(SyncEntityType, newStatus, oldStatus));
            }
        }

        private void FireApplyingSalesforceChangesEvent(int created, int updated, int deleted, int errored)
        {
            EventHandler<SyncEngineProgressEventArgs> callback;

            lock (this)
            {
                callback = ApplyingSalesforceChanges;
            }
            if (callback != null)
            {
                callback(this, new SyncEngineProgressEventArgs(created, updated, deleted, errored));
            }
        }

        private void FireIgnoredOutlookChangesEvent(int created, int updated, int deleted)
        {
            EventHandler<SyncEngineProgressEventArgs> callback;

            lock (this)
            {
                callback = IgnoredOutlookChanges;
            }

            if (callback != null)
            {
                callback(this, new SyncEngineProgressEventArgs(created, updated, deleted, 0));
            }
        }

        private void FireAppliedOutlookChangesEvent(int created, int updated, int deleted, int errored)
        {
            EventHandler<SyncEngineProgressEventArgs> callback;

            lock (this)
            {
                callback = AppliedOutlookChanges;
            }

            if (callback != null)
            {
                callback(this, new SyncEngineProgressEventArgs(created, updated, deleted, errored));
            }
        }

        private void FireApplyingOutlookChangesEvent(int created, int updated, int deleted, int errored)
        {
            EventHandler<SyncEngineProgressEventArgs> callback;
            lock (this)
            {
                callback = ApplyingOutlookChanges;
            }

            if (callback != null)
            {
                callback(this, new SyncEngineProgressEventArgs(created, updated, deleted, errored));
            }
        }


        /// <summary>
        /// Returns true if SyncEngineStatus is one of the running sync status types.
        /// </summary>
        public static bool IsRunningSyncStatus(SyncEngineStatus syncEngineStatus)
        {
            return syncEngineStatus == SyncEngineStatus.ApplyingSalesforceChanges ||
                   syncEngineStatus == SyncEngineStatus.ApplyingOutlookChanges ||
                   syncEngineStatus == SyncEngineStatus.DoingConflictDetection ||
                   syncEngineStatus == SyncEngineStatus.GettingOutlookChanges ||
                   syncEngineStatus == SyncEngineStatus.GettingSalesforceChanges ||
                   syncEngineStatus == SyncEngineStatus.Matching ||
                   syncEngineStatus == SyncEngineStatus.Canceling;
        }

        #endregion Misc

        #region Synchronization

        public void Start()
        {
            this.CheckObjectDisposed();

            ChangedDataResult<ITellerixRecord> tellerixChanges;
            ChangedDataResult<IOLRecord> outlookChanges;

            try
            {
                lock (this.statusLock)
                {
                    // A sync can only start from NotStarted, Errored or Finished; Canceled is not
                    // in that list.
                    if (this.status != SyncEngineStatus.NotStarted && this.status != SyncEngineStatus.Errored && this.status != SyncEngineStatus.Finished)
                    {
                        throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Sync Engine is already in {0} state.", this.status));
                    }
                }

                CheckIfReadyForSync();

                Logger.InfoFormat("[{0}] *********** Starting Sync *********** ", SyncEntityType);

                Logger.InfoFormat("[{0}] Direction:{1} Conflict Setting:{2}",
                    SyncEntityType, this.syncEntityConfig.SyncDirection, this.syncEntityConfig.ConflictResolutionType);

                this.SyncErrors.Clear();

                // Tellerix changes are only read when Outlook is written, and Outlook changes only
                // when Tellerix is written; the other side gets an empty result.
                if (UpdatingOutlook == true)
                {
                    SetSyncStatus(SyncEngineStatus.GettingSalesforceChanges);
                    tellerixChanges = this.GetChangesFromTellerix();
                    ErrorCheck.Assert(tellerixChanges.ChangeWatermark.HasValue, "TELLERIX Change Watermark should be set after GetChanges");
                }
                else
                {
                    // skip getting changes, as not needed
                    tellerixChanges = new ChangedDataResult<ITellerixRecord>();
                }

                if (UpdatingTellerix == true)
                {
                    SetSyncStatus(SyncEngineStatus.GettingOutlookChanges);
                    outlookChanges = this.GetChangesFromOutlook();
                    ErrorCheck.Assert(outlookChanges.ChangeWatermark.HasValue, "Outlook Change Watermark should be set after GetChanges");
                }
                else
                {
                    // skip getting changes, as not needed
                    outlookChanges = new ChangedDataResult<IOLRecord>();
                }

                // Populate transaction list with mapping item collection and update sync table in database
                SetSyncStatus(SyncEngineStatus.Matching);
                // Only creates go to the matcher, since updates already have mappings.
                var matchParameters = new RecordMatcher.MatchParameters(outlookChanges.CreatedItems, tellerixChanges.CreatedItems);
                
                // if a filter exists add it to the record matcher
                string outlookFilter = null;
                ISyncFilter syncFilter = this.syncEntityConfig.SyncFilter;
                if (syncFilter != null)
                {
                    outlookFilter = syncFilter.MatchFilter;
                }
                this.recordMatcher.OutlookFilter = outlookFilter;

                MatchResults matchResults = this.recordMatcher.Match(matchParameters);

                // Matching may be long, so cancellation is checked before any persisted state
                // changes.
                this.CheckCanceled();

                // Undeleted records are remapped before matching is applied, so a record deleted
                // and re-created in Outlook is not sent as both a delete and a create.
                this.ProcessUndeletedRecords(outlookChanges, matchResults);

                this.ProcessMatchedRecords(matchParameters,
                                            matchResults,
                                            outlookChanges.UpdatedItems,
                                            tellerixChanges.UpdatedItems);

                SetSyncStatus(SyncEngineStatus.DoingConflictDetection);


                // Conflicts are captured after matching has appended matched records to the update
                // lists.
                ConflictRecords conflicts = new ConflictRecords
                    (
                    this.SyncEntityType,
                    outlookChanges.UpdatedItems,
                    outlookChanges.DeletedItems,
                    tellerixChanges.UpdatedItems,
                    tellerixChanges.DeletedItems
                    );

                try
                {
                    // If we have a write Tellerix, send changes there
                    if (UpdatingTellerix == true)
                    {
                        SetSyncStatus(SyncEngineStatus.ApplyingSalesforceChanges);
                        FireApplyingSalesforceChangesEvent(outlookChanges.CreatedItems.Count, outlookChanges.UpdatedItems.Count, outlookChanges.DeletedItems.Count, 0);
                        this.ApplyChangesToTellerix(outlookChanges.CreatedItems, outlookChanges.UpdatedItems, outlookChanges.DeletedItems, conflicts, matchResults, tellerixChanges.ChangeWatermark);
                    }

                    // If we have a write folder, send changes there
                    if (UpdatingOutlook == true)
                    {
                        SetSyncStatus(SyncEngineStatus.ApplyingOutlookChanges);
                        FireApplyingOutlookChangesEvent(tellerixChanges.CreatedItems.Count, tellerixChanges.UpdatedItems.Count, tellerixChanges.DeletedItems.Count, 0);
                        ApplyChangesToOutlook(tellerixChanges.CreatedItems, tellerixChanges.UpdatedItems, tellerixChanges.DeletedItems, conflicts, outlookChanges.ChangeWatermark);
                    }
                }
                finally
                {
                    // Conflicts are disposed even on failure; a delayed delete keeps its own copy.
                    if (conflicts != null)
                    {
                        conflicts.Dispose();
                    }
                }

                SetSyncStatus(SyncEngineStatus.Finished);
                this.Logger.InfoFormat("[{0}] *********** Finished Sync *********** ", SyncEntityType);
            }
            catch (OperationCanceledException)
            {
                //
                // Sync should already be cancelled at this point.  Need to correct
                // the Sync status and pass the exception up the function chain.
                //
                this.SetSyncStatus(SyncEngineStatus.Canceled);
                throw;
            }
            catch (SyncEngineBaseException e)
            {
                SetSyncStatus(SyncEngineStatus.Errored);
                logger.ErrorFormat(Resources.SyncEngineError, SyncEntityType, e);
                throw;
            }
            catch (Exception e)
            {
                SetSyncStatus(SyncEngineStatus.Errored);
                logger.ErrorFormat(Resources.SyncEngineError, SyncEntityType, e);
                throw new SyncEngineException(Resources.SyncManagerUnexpectedError, e);
            }
        }

        public void ResetHistory()
        {
            this.CheckObjectDisposed();
            Logger.InfoFormat("[{0}] Resync Called", SyncEntityType);
            // History on both sides and all mappings are cleared in one transaction so they cannot
            // be partly reset.
            using (TransactionScope syncScope = new TransactionScope(TransactionScopeOption.Required))
            {
                OutlookConnector.ResetHistory();
                TellerixConnector.ResetHistory();
                mappingPersistence.DeleteAllItems();
                syncScope.Complete();
            }
        }

        public override void Cancel()
        {
            this.CheckObjectDisposed();
            SyncEngineStatus currentStatus = this.Status;

            //
            // Only cancel if operation is in progress and not in the process
            // of being cancelled.
            //
            if (IsRunningSyncStatus(currentStatus) == false || currentStatus == SyncEngineStatus.Canceling)
            {
                logger.DebugFormat("[{0}]Cancel call ignored as current status is [{1}].", this.SyncEntityType, currentStatus);
                return;
            }

            // Status change and base cancellation happen under the status lock so a concurrent
            // SetSyncStatus sees both together.
            lock (statusLock)
            {
                SetSyncStatus(SyncEngineStatus.Canceling);
                base.Cancel();
            }

            // The connectors are cancelled outside the lock so in-flight connector work can be
            // interrupted without holding it.
            OutlookConnector.Cancel();
            TellerixConnector.Cancel();
        }        
        
        #endregion Synchronization

        /// <summary>
        /// A placeholder method in support of UOW level functionality
        /// </summary>
        /// <param name="changesEntityType">The TELLERIX entity type of the other sync engine.</param>
        /// <param name="changes">The changed data.</param>
        public virtual void ProcessOtherEntityTellerixChanges(TellerixEntityType changesEntityType, ChangedDataResult<ITellerixRecord> changes)
        {}
                
        /// <summary>
        /// Deletes Outlook Records in delayed deletes list
        /// </summary>
        /// <remarks>
        /// Call this method to initiate Delete on Tellerix with delayed deletes.
        /// </remarks>
        public virtual void ApplyDelayedDeletesToTellerix()
        {
            this.CheckObjectDisposed();

            try
            {
                lock (statusLock)
                {
                    if (status != SyncEngineStatus.NotStarted && status != SyncEngineStatus.Errored && status != SyncEngineStatus.Finished)
                    {
                        throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Sync Engine is already in {0} state.", status));
                    }
                }

                // An empty delayed list does nothing, and leaves the status unchanged.
                if (delayedDeletes.Count > 0)
                {
                    IList<TellerixRecordId> deleteInTellerix = GetMappedTellerixIds(delayedDeletes, (item, mapping) =>
                        {
                            ErrorCheck.Assert((mapping != null), string.Format(CultureInfo.InvariantCulture, Resources.NoMappingRecordFoundForDelete, item.Id, this.SyncEntityType));
                            logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] {1:x8} {2} marked for Delete in TELLERIX based on user action",
                                SyncEntityType, item.OutlookDisplayName, mapping.SalesforceId);
                        });

                    if (deleteInTellerix.Count > 0)
                    {
                        SetSyncStatus(SyncEngineStatus.ApplyingSalesforceChanges);
                        this.FireApplyingSalesforceChangesEvent(0, 0, deleteInTellerix.Count, 0);

                        // Under TellerixWin the delete only applies to records not modified after
                        // the stored watermark, so later server edits win.
                        if (DelayedDeletesChangeWatermark.HasValue && syncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins)
                        {
                            // deletes need to be conditional on tellerix records have not been touched since last change we know about
                            TellerixSessionUpdateOptions optionsToApply = new TellerixSessionUpdateOptions();
                            optionsToApply.ModifiedBefore = DelayedDeletesChangeWatermark.Value;
                            tellerixSession.Delete(deleteInTellerix, optionsToApply);
                        }
                        else
                        {
                            tellerixSession.Delete(deleteInTellerix);
                        }

                        // Mappings, Outlook acknowledgement and history removal commit together
                        // after the remote delete has run.
                        using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue)) 
                        {
                            DeleteRecordMappings(delayedDeletes);

                            outlookConnector.AcknowledgeChangedData(new List<IOLRecord>(), new List<IOLRecord>(), delayedDeletes);
                            tellerixConnector.RemoveHistoryItems(deleteInTellerix);

                            transactionScope.Complete();
                        }

                        // The applied count is taken before the list is cleared.
                        FireAppliedSalesforceChangesEvent(0, 0, delayedDeletes.Count, 0);
                        ClearDelayedDeletes();
                        SetSyncStatus(SyncEngineStatus.Finished);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //
                // Sync should already be cancelled at this point.  Need to correct
                // the Sync status and pass the exception up the function chain.
                //
                this.SetSyncStatus(SyncEngineStatus.Canceled);
                throw;
            }
            catch (Exception e)
            {
                SetSyncStatus(SyncEngineStatus.Errored);
                logger.ErrorFormat(Resources.SyncEngineError, SyncEntityType, e);
                throw new SyncEngineException(Resources.SyncManagerUnexpectedError, e);
            }
        }

        /// <summary>
        /// Cleans up Delayed Deletes list
        /// </summary>
        /// <remarks>
        /// Call this method to reinitialize Outlook History and abort Delete on Tellerix with Delayed Deletes.
        /// </remarks>
        public virtual void DoNotApplyDelayedDeletesToTellerix()
        {
            this.CheckObjectDisposed();

            try
            {
                lock (statusLock)
                {
                    if (status != SyncEngineStatus.NotStarted && status != SyncEngineStatus.Errored && status != SyncEngineStatus.Finished)
                    {
                        throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Sync Engine is already in {0} state.", status));
                    }
                }

                // process only if there are items for delete
                if (delayedDeletes.Count > 0)
                {
                    // Declining the deletes changes only local history: Outlook deletions are
                    // acknowledged and mappings dropped, and nothing is deleted in Tellerix.
                    SetSyncStatus(SyncEngineStatus.ApplyingOutlookChanges); // NOTE: DelayeDelete happens in Tellerix but changes local history                

                    using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                    {
                        outlookConnector.AcknowledgeChangedData(new List<IOLRecord>(), new List<IOLRecord>(), delayedDeletes);
                        // The Tellerix ids must be read before DeleteRecordMappings removes the
                        // mappings they come from.
                        IList<TellerixRecordId> deleteInTellerix = GetMappedTellerixIds(delayedDeletes,
                                          (item, mapping) =>
                                          {
                                              ErrorCheck.Assert((mapping != null), string.Format(CultureInfo.InvariantCulture, Resources.NoMappingRecordFoundForDelete, item.Id, this.SyncEntityType));
                                              logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] {1:x8} {2} is being ignored for Delete in TELLERIX based on user action",
                                                  SyncEntityType, item.OutlookDisplayName, mapping.SalesforceId);
                                          }
                                          );
                        DeleteRecordMappings(delayedDeletes);
                        tellerixConnector.RemoveHistoryItems(deleteInTellerix);

                        ClearDelayedDeletes();

                        SetSyncStatus(SyncEngineStatus.Finished);

                        transactionScope.Complete();
                    }    
                }
            }
            catch (OperationCanceledException)
            {
                //
                // Sync should already be cancelled at this point.  Need to correct
                // the Sync status and pass the exception up the function chain.
                //
                this.SetSyncStatus(SyncEngineStatus.Canceled);
                throw;
            }
            catch (Exception e)
            {
                SetSyncStatus(SyncEngineStatus.Errored);
                logger.ErrorFormat(Resources.SyncEngineError, SyncEntityType, e);
                throw new SyncEngineException(Resources.SyncManagerUnexpectedError, e);
            }
        }

        /// <summary>
        /// Disposes the SyncEngine
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
#endregion private members

#region protected methods

        /// <summary>
        /// Returns a list of Tellerix records processed to the result list that contains the id of the record.
        /// </summary>
        /// <param name="changesToTellerix">The list of Tellerix changes that were sent to TellerixSession</param>
        /// <param name="changesToTellerixCudResults">The list of Tellerix results from Create/Update/Delete operation</param>
        /// <returns>The list containing changes that were successfully pushed to Tellerix</returns>
        protected static IList<ITellerixRecord> FilterSuccessfulTellerixCudRecords(IList<ITellerixRecord> changesToTellerix, IList<TellerixCudResult> changesToTellerixCudResults)
        {
            // Results correspond to the non-null entries only, so there can never be more results
            // than input records.
            ErrorCheck.Assert(changesToTellerix.Count >= changesToTellerixCudResults.Count, "Invalid salesforce records success filtering parameters.");
            IList<ITellerixRecord> successfulTellerixRecords = new List<ITellerixRecord>();
            int resultIndex = 0;
            for (int i = 0; i < changesToTellerix.Count; i++)
            {
                if (changesToTellerix[i] != null)
                {
                    // note the record may be modified with id during conversion
                    if (changesToTellerixCudResults[resultIndex].Success) 
                    {
                        // if this is a create, need to assign data to record
                        if (changesToTellerix[i].Id == null)
                        {
                            changesToTellerix[i].Id = changesToTellerixCudResults[resultIndex].Id;
                        }
                        successfulTellerixRecords.Add(changesToTellerix[i]);
                    }
                    ++resultIndex;
                }
            }

            return successfulTellerixRecords;
        }

        /// <summary>
        /// Disposes of the clients
        /// </summary>
        /// <param name="bothTypes">Disposes of the managed and unmanaged if set to <see langword="true"/>
        /// otherwise disposes only unmanaged.</param>
        protected virtual void Dispose(bool bothTypes)
        {
            if (bothTypes == true)
            {
                if (outlookConnector != null)
                {
                    outlookConnector.Dispose();
                }

                if (tellerixConnector != null)
                {
                    tellerixConnector.Dispose();
                }

                if (associationManager != null)
                {
                    associationManager.Dispose();
                }

                mappingPersistence.Dispose();

                if (this.DelayedDeleteConflicts != null)
                {
                    this.DelayedDeleteConflicts.Dispose();
                }
            }

            // Managed parts are disposed only when disposing; later calls then throw
            // ObjectDisposedException.
            this.disposed = true;
        }

        /// <summary>
        /// Checks whether the object has been disposed or not.
        /// </summary>
        protected void CheckObjectDisposed()
        {
            if (this.disposed == true)
            {
                throw new ObjectDisposedException("SyncEngine");
            }
        }

        /// <summary>
        /// Checks if the sync engine is ready to start the sync operation. Category checks should be performed
        /// here.
        /// </summary>
        protected virtual void CheckIfReadyForSync()
        {
            // Category checks run before every sync and may refresh the filter's selective sync
            // settings.
            CategoryManager.VerifyCategoryState(this.outlookSession, this.SyncEntityType, this.syncFolders);
            using (ILocalAdvancedOptionsConfigurationSetter localAdvancedOptionsSetter = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())
            {
                ISyncFilter filter = this.syncEntityConfig.SyncFilter;
                if (filter != null)
                {
                    filter.SetSelectiveSyncSettings(localAdvancedOptionsSetter.SyncMethod, localAdvancedOptionsSetter.GetSyncCategory(this.SyncEntityType));
                }
            }
        }

        /// <summary>
        /// Stores the sync mapping into the database
        /// </summary>
        /// <param name="mappedItems">A map of outlook records to Tellerix records that are a match</param>
        protected void StoreRecordMappings(IDictionary<OLRecordId, SyncedMappingItem> mappedItems)
        {
            foreach (var item in mappedItems)
            {
                mappingPersistence.UpdateOrInsertItem(item.Value);
            }
        }

        /// <summary>
        /// Applies changes from Outlook to Tellerix
        /// </summary>
        /// <param name="createsFromOutlook">The list of create records from Outlook </param>
        /// <param name="updatesFromOutlook">The list of updates from Outlook</param>
        /// <param name="deletesFromOutlook">The list of deletes from Outlook</param>
        /// <param name="conflicts">The conflicts determination object</param>
        /// <param name="matchResults">Specified the record matches</param>
        /// <param name="changeWatermark">The change watermark used to detect changes</param>
        protected virtual void ApplyChangesToTellerix
            (
            IList<IOLRecord> createsFromOutlook,
            IList<IOLRecord> updatesFromOutlook,
            IList<IOLRecord> deletesFromOutlook,
            ConflictRecords conflicts,
            MatchResults matchResults,
            DateTime? changeWatermark
            )
        {
            logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] Applying Outlook changes to Salesforce: {1} creates, {2} updates, {3} deletes",
                SyncEntityType, createsFromOutlook.Count, updatesFromOutlook.Count, deletesFromOutlook.Count);

            if (createsFromOutlook.Count > 0)
            {
                this.ApplyCreatesToTellerix(createsFromOutlook);
            }

            if (updatesFromOutlook.Count > 0)
            {
                this.ApplyUpdatesToTellerix(updatesFromOutlook, conflicts, changeWatermark);
            }
            if (deletesFromOutlook.Count > 0)
            {
                // handing mass deletes
                if (IsMassDelete(deletesFromOutlook) == false)
                {
                    ApplyDeletesToTellerix(deletesFromOutlook, conflicts, changeWatermark);
                }
                else
                {
                    // switch to delayed deletes processing
                    IList<IOLRecord> suspiciousItems = new List<IOLRecord>();
                    // Mass deletes still go through the conflict filter so only records that would
                    // have been deleted are held; nothing is sent to the service here. The held
                    // items wait for ApplyDelayedDeletesToTellerix or
                    // DoNotApplyDelayedDeletesToTellerix.
                    ApplyDeletesToTellerixPreprocess(deletesFromOutlook, conflicts, out suspiciousItems);

                    // Items accumulate with AddRange, so several syncs without a user decision
                    // keep adding to the same list.
                    delayedDeletes.AddRange(suspiciousItems);
                    // A later mass delete overwrites the watermark and conflict snapshot, so the
                    // stored values always belong to the most recent batch.
                    DelayedDeletesChangeWatermark = changeWatermark;
                    // The conflicts passed in are disposed at the end of Start, so a copy is kept
                    // for the delayed decision.
                    DelayedDeleteConflicts = new ConflictRecords(conflicts);

                    // setup warning in sync error
                    this.SyncErrors.AddSuspiciousDeletes(suspiciousItems);
                }
            }

        }

        /// <summary>
        /// This method is meant to be invoked before a set of outlook records are applied in the delete mode 
        /// into Tellerix. It prepares the required data structures and events that need to be logged.
        /// Part 1 of 3 handing.
        /// </summary>
        /// <param name="deletedItemsList">The list of Outlook records to be deleted in Tellerix</param>
        /// <param name="conflicts">The Conflict records</param>
        /// <param name="deletedItems">[OUT] The list of records that were actually successfully deleted</param>
        /// <returns>The mapping record Id in Tellerix for the outlook records passed in the deleteList</returns>
        protected IList<TellerixRecordId> ApplyDeletesToTellerixPreprocess(IList<IOLRecord> deletedItemsList, ConflictRecords conflicts, out IList<IOLRecord> deletedItems)
        {
            if (this.syncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins)
            {
                deletedItems = conflicts.GetDeletedOutlookRecordsNotInConflict(deletedItemsList);

                if (deletedItems.Count != deletedItemsList.Count)
                {
                    int ignoredCount = deletedItemsList.Count - deletedItems.Count;
                    logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] {1} Records ignored for Delete on TELLERIX because of Conflict Settings",
                        this.SyncEntityType, ignoredCount);

                    this.FireIgnoredSalesforceChangesEvent(0, 0, ignoredCount);
                }
            }
            else
            {
                deletedItems = new List<IOLRecord>(deletedItemsList);
            }

            // Convert to Tellerix Record Ids
            IList<TellerixRecordId> deleteInTellerix = GetMappedTellerixIds(deletedItems,
                (item, mapping) =>
                {
                    ErrorCheck.Assert((mapping != null), string.Format(CultureInfo.InvariantCulture, Resources.NoMappingRecordFoundForDelete, item.Id, this.SyncEntityType));
                    logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] {1:x8} {2} marked for Delete in TELLERIX",
                        SyncEntityType, item.OutlookDisplayName, mapping.SalesforceId);
                }
                );

            return deleteInTellerix;
        }


        /// <summary>
        /// This method is invoked after a set of outlook records are applied in the delete mode
        /// into Tellerix. It processes the returned results, persists the required status into the 
        /// database (within a transaction), deletes the content in Tellerix, and finally logs the events
        /// at the right moment at the end of the operation. 
        /// Part 3 of 3 handing.
        /// </summary>
        /// <param name="deleteInTellerix">The Tellerix records that need to be deleted in Tellerix</param>
        /// <param name="conflicts">Specified the conflict determination object</param>
        /// <param name="deletedItems">The outlook records that were deleted in Tellerix</param>
        /// <param name="deleteResult">The result of the Tellerix session apply changes Delete operation</param>
        /// <returns>The list of outlook records which were correctly updated in Tellerix, and need to be synced back</returns>
        protected IList<IOLRecord> ApplyDeletesToTellerixPostprocess(IList<TellerixRecordId> deleteInTellerix, ConflictRecords conflicts, 
            IList<IOLRecord> deletedItems, IList<TellerixCudResult> deleteResult) 
        {
            IList<IOLRecord> successfulOutlookRecords = null;
            if (deleteInTellerix.Count > 0)
            {
                // no mapping records available for deletes in the result from Tellerix
                // providing an empty collection of new mapping records.
                IDictionary<OLRecordId, SyncedMappingItem> tellerixSyncedMappingItems = null;
                IList<IOLRecord> tellerixRecreateItems = AnalyzeTellerixCudResults(null, deleteResult, new List<ITellerixRecord>(), deletedItems, 
                    out successfulOutlookRecords,
                    out tellerixSyncedMappingItems, OperationType.Delete);

                ErrorCheck.Assert(tellerixRecreateItems.Count == 0, "AnalyzeTellerixCudResults returned re-create list for deletes.");

                IList<ITellerixRecord> newConflictTellerixRecords = new List<ITellerixRecord>();
                IList<ITellerixRecord> deletedTellerixRecords = new List<ITellerixRecord>();

                // Find any new conflicts that arise from our sync attempt
                if (this.syncEntityConfig.ConflictResolutionType == ConflictResolutionType.ClientWins)
                {
                    // Put any items into the in conflict list that we couldn't sync
                    conflicts.FindTellerixRecordsInConflictInOutlookDeleteResults(successfulOutlookRecords, out newConflictTellerixRecords, out deletedTellerixRecords);
                }

                IList<TellerixRecordId> tellerixSuccessfulDeletes = GetTellerixSuccessfullDeletesList(deleteInTellerix, deleteResult);

                using (TransactionScope capsulatedActions = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                    // Only successful deletes lose their mappings and history, so failed ones are
                    // retried next sync.
                    DeleteRecordMappings(successfulOutlookRecords);
                    outlookConnector.AcknowledgeChangedData(new List<IOLRecord>(), new List<IOLRecord>(), successfulOutlookRecords);
                    tellerixConnector.RemoveHistoryItems(tellerixSuccessfulDeletes);

                    if (newConflictTellerixRecords.Count > 0 || deletedTellerixRecords.Count > 0)
                    {
                        if (BidirectionSync)
                        {
                            tellerixConnector.AcknowledgeChangedData(new List<ITellerixRecord>(), newConflictTellerixRecords, deletedTellerixRecords);
                        }
                    }
                    capsulatedActions.Complete();
                }

                // The error count is the difference between the attempted and successful deletes.
                FireAppliedSalesforceChangesEvent(0, 0, successfulOutlookRecords.Count, deletedItems.Count - successfulOutlookRecords.Count);
            }

            // An empty delete list yields an empty result and raises no applied event.
            return successfulOutlookRecords == null ? new List<IOLRecord>() : successfulOutlookRecords;
        }

        /// <summary>
        /// Applies the delete operations to Salesforce
        /// </summary>
        /// <param name="deletedItemsList">The items to be deleted</param>
        /// <param name="conflicts">Specifies the conflict records</param>
        /// <param name="changeWatermark">The change watermark to use while updating</param>
        /// <returns>Returns the list of outlook items that have been edited by the TELLERIX connector</returns>
        protected virtual IList<IOLRecord> ApplyDeletesToTellerix(IList<IOLRecord> deletedItemsList, ConflictRecords conflicts, DateTime? changeWatermark)
        {
            IList<IOLRecord> suspiciousItems;
            IList<TellerixRecordId> deleteInTellerix = ApplyDeletesToTellerixPreprocess(deletedItemsList, conflicts, out suspiciousItems);
            IList<TellerixCudResult> deleteResult = null;

            if (deleteInTellerix.Count > 0)
            {
                // Without a watermark or under other conflict settings, deletes are unconditional.
                if (changeWatermark.HasValue && syncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins)
                {
                    // deletes need to be conditional on tellerix records have not been touched since last change we know about
                    TellerixSessionUpdateOptions optionsToApply = new TellerixSessionUpdateOptions();
                    optionsToApply.ModifiedBefore = changeWatermark.Value;
                    deleteResult = tellerixSession.Delete(deleteInTellerix, optionsToApply);
                }
                else
                {
                    deleteResult = tellerixSession.Delete(deleteInTellerix);
                }
            }

            return ApplyDeletesToTellerixPostprocess(deleteInTellerix, conflicts, suspiciousItems, deleteResult) ;
        }

        /// <summary>
        /// This method is meant to be invoked before a set of outlook records are applied in the Updated mode 
        /// into Tellerix. It prepares the required data structures and events that need to be logged.
        /// Part 1 of 3 handing.
        /// </summary>
        /// <param name="updatesFromOutlook">The Outlook updated list obtained from get changes</param>
        /// <param name="conflicts">The ConflictRecords object</param>
        /// <param name="updatedItems">[OUT]The Outlook records updated after conflict resolution handling</param>
        /// <param name="recreateItems">[OUT]The Outlook records that need to be recreated</param>
        /// <returns>The records that need to be updated in Tellerix</returns>
        protected virtual IList<ITellerixRecord> ApplyUpdatesToTellerixPreprocess(IList<IOLRecord> updatesFromOutlook, ConflictRecords conflicts, out IList<IOLRecord> updatedItems, out IList<IOLRecord> recreateItems)
        {
            recreateItems = null;

            if (this.syncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins)
            {
                updatedItems = conflicts.GetUpdatedOutlookRecordsNotInConflict(updatesFromOutlook);
                if (updatedItems.Count != updatesFromOutlook.Count)
                {
                    int ignoredCount = updatesFromOutlook.Count - updatedItems.Count;
                    logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] {1} Records ignored for update on TELLERIX because of conflict settings",
                        this.SyncEntityType, ignoredCount);

                    this.FireIgnoredSalesforceChangesEvent(0, ignoredCount, 0);
                }
            }
            else
            {
                // delete conflicts out
                updatedItems = conflicts.GetUpdatedOutlookRecordsNotInDeleteConflict(updatesFromOutlook, out recreateItems);
            }

            // Convert the list of outlook records into the expected tellerix records
            List<ITellerixRecord> updatesToTellerix = new List<ITellerixRecord>();
            List<IOLRecord> updateOutlookToTellerixMap = new List<IOLRecord>();

            foreach (IOLRecord updatedItem in updatedItems)
            {
                try
                {
                    SyncedMappingItem mapping = mappingPersistence.GetItem(updatedItem.Id);
                    if (mapping == null)
                    {
                        // Should never happen
                        ErrorCheck.Assert(false, string.Format(CultureInfo.InvariantCulture, Resources.NoMappingRecordFoundForUpdate, updatedItem.Id.ToString()));
                    }

                    ITellerixRecord tellerixRecord = GetTellerixRecordFromOutlookRecordForUpdate(updatedItem, mapping);

                    // Copy Tellerix ID from Mapping
                    tellerixRecord.Id = mapping.SalesforceId;

                    // Convert Outlook Record to Tellerix format for Update
                    this.FieldMappingRecordConverter.UpdateSalesforceRecordFromRecordMapping(tellerixRecord, mapping);

                    // Add record to list
                    updatesToTellerix.Add(tellerixRecord);
                    updateOutlookToTellerixMap.Add(updatedItem);
                }
                catch (RecordMappingException e)
                {
                    // Record the error                    
                    this.SyncErrors.AddOLRecordError(new Pair<IOLRecord, Exception>(updatedItem, e));
                    this.logger.ErrorFormat(Resources.OLRecordConverterErrorFormatString,
                            this.SyncEntityType, updatedItem.DisplayName ?? updatedItem.Id.ToString(), OutlookConnector.EntityType,
                            this.logger.IsDebugEnabled ? e.ToString() : e.Message);
                }
            }

            updatedItems = updateOutlookToTellerixMap;

            // Nothing to send: the association step is skipped.
            if (updatesToTellerix.Count == 0)
            {
                return updatesToTellerix;
            }
            
            // Perform any side effects
            if (this.AssociationManager != null)
            {
                AssociationManager.ApplyUpdatesToTellerixCheckAccountId(updatesToTellerix, conflicts);
            }
            return updatesToTellerix;
        }

        /// <summary>
        /// Applies the update operations to Salesforce
        /// </summary>
        /// <param name="updatedItemsList">The items to be updated</param>
        /// <param name="conflicts">Specifies the conflicts determination object</param>
        /// <param name="changeWatermark">The change watermark to use while updating</param>
        protected void ApplyUpdatesToTellerix(IList<IOLRecord> updatedItemsList, ConflictRecords conflicts, DateTime? changeWatermark)
        {
            IList<IOLRecord> updatedItems;
            IList<IOLRecord> recreateItemsFromConflict;
            
            IList<ITellerixRecord> updatesToTellerix = ApplyUpdatesToTellerixPreprocess(updatedItemsList, conflicts, out updatedItems, out recreateItemsFromConflict);
            IList<TellerixCudResult> updatesToTellerixCudResults;

            if (updatesToTellerix.Count > 0)
            {
                // Under TellerixWin updates are conditional on the record being unmodified after
                // the watermark.
                if (changeWatermark.HasValue && syncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins)
                {
                    // updates need to be conditional on tellerix records have not been touched since last change we know about
                    TellerixSessionUpdateOptions optionsToApply = new TellerixSessionUpdateOptions();
                    optionsToApply.ModifiedBefore = changeWatermark.Value;
                    updatesToTellerixCudResults = tellerixSession.Update(updatesToTellerix, optionsToApply);
                }
                else
                {
                    updatesToTellerixCudResults = tellerixSession.Update(updatesToTellerix);
                }
            }
            else
            {
                // An empty result list keeps postprocessing uniform when nothing was convertible.
                updatesToTellerixCudResults = new List<TellerixCudResult>();
            }

            // Post processing, is done in a base class independant of the record types being handled
            ApplyUpdatesToTellerixPostprocess(conflicts, updatesToTellerixCudResults, updatesToTellerix, updatedItems, recreateItemsFromConflict);
        }

        /// <summary>
        /// This method is meant to be invoked before a set of outlook records are applied in the create mode
        /// into Tellerix. Sub-classes should override and invoke this method before applying changes to Tellerix, and 
        /// after the list of outlook records to be created is determined.
        /// Part 1 of 3 handing.
        /// </summary>
        /// <param name="createsFromOutlook">The Outlook records that are to be created in Tellerix</param>
        /// <returns>The Tellerix list of Tellerix records converted from the outlook records to be created</returns>
        protected IList<ITellerixRecord> ApplyCreatesToTellerixPreprocess(IList<IOLRecord> createsFromOutlook)
        {
            // Convert the passed list of Outlook records into the expected Salesforce object
            List<ITellerixRecord> tellerixRecords = new List<ITellerixRecord>();
            FieldMappingRecordConverter fieldConverter = this.FieldMappingRecordConverter;
            ITellerixRecord tellerixRecord;

            foreach (IOLRecord outlookRecord in createsFromOutlook)
            {
                try
                {
                    tellerixRecord = fieldConverter.ConvertToTellerixRecord(outlookRecord);
                    tellerixRecord.Serialize();
                    tellerixRecords.Add(tellerixRecord);
                }
                catch (ArgumentException e)
                {
                    // Record the error                    
                    this.SyncErrors.AddOLRecordError(new Pair<IOLRecord, Exception>(outlookRecord, e));
                    // A null placeholder keeps tellerixRecords index-aligned with
                    // createsFromOutlook so later result processing can map back to the source
                    // record.
                    tellerixRecords.Add(null);
                    this.logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.OLRecordConverterErrorFormatString,
                            this.SyncEntityType, outlookRecord.DisplayName ?? outlookRecord.Id.ToString(), OutlookConnector.EntityType,
                            this.logger.IsDebugEnabled ? e.ToString() : e.Message);
                }
                catch (RecordMappingException e)
                {
                    // Record the error                    
                    this.SyncErrors.AddOLRecordError(new Pair<IOLRecord, Exception>(outlookRecord, e));
                    tellerixRecords.Add(null);
                    this.logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.OLRecordConverterErrorFormatString,
                            this.SyncEntityType, outlookRecord.DisplayName ?? outlookRecord.Id.ToString(), OutlookConnector.EntityType,
                            this.logger.IsDebugEnabled ? e.ToString() : e.Message);
                }
            }

            return tellerixRecords;
        }

        /// <summary>
        /// Applies the creates in the input Outlook creates list to Tellerix
        /// </summary>
        /// <param name="createsFromOutlook">The list of Outlook records to be applied to Tellerix as create</param>
        /// <returns>Returns the list of input outlook records that were successfully applied to Tellerix</returns>
        protected virtual IList<IOLRecord> ApplyCreatesToTellerix(IList<IOLRecord> createsFromOutlook)
        {
            // Create the phase
            IList<ITellerixRecord> tellerixRecords = ApplyCreatesToTellerixPreprocess(createsFromOutlook);
            RemoveUnconvertedRecords(ref createsFromOutlook, ref tellerixRecords);
            // An empty input yields an empty list here; a list of only nulls still continues, and
            // creates nothing.
            if (tellerixRecords.Count == 0)
            {
                return new List<IOLRecord>();
            }

            // Remove all nulls from list (these are cases where the record was in error), but we want this function to remain
            // generic, and work for non tellerix based connector implementations
            IList<ITellerixRecord> actuallyTellerixRecords = tellerixRecords.OfType<ITellerixRecord>().ToList();

            IList<TellerixCudResult> createsToTellerixCudResults = actuallyTellerixRecords.Count > 0 ? tellerixSession.Create(actuallyTellerixRecords) : 
                new List<TellerixCudResult>();

            // Process the results
            return ApplyCreatesToTellerixPostprocess(createsFromOutlook, createsToTellerixCudResults, tellerixRecords);
        }

        /// <summary>
        /// Analyze the results of the CUD change being sent to Tellerix
        /// </summary>
        /// <param name="changesToTellerix">The list of outlook changes sent to Tellerix</param>
        /// <param name="changesToTellerixCudResults">The results for these changes obtained from the tellerix session</param>
        /// <param name="successfulTellerixRecords">The source Tellerix records that were successfully sent to Tellerix and returned success results</param>
        /// <param name="changesFromOutlook">The changes originated from Outlook</param>
        /// <param name="successfulOutlookRecords">[OUT]The changes that were successfully sent to Tellerix</param>
        /// <param name="mappedIdList">[OUT]The list of mapping records</param>
        /// <param name="operationType">Operation type for the method. Create/Update/Delete. This decides the validity of the first parameter</param>
        /// <returns>The list of records that need to be recreated in Tellerix</returns>
        protected IList<IOLRecord> AnalyzeTellerixCudResults(IList<ITellerixRecord> changesToTellerix, IList<TellerixCudResult> changesToTellerixCudResults, IList<ITellerixRecord> successfulTellerixRecords, IList<IOLRecord> changesFromOutlook, out IList<IOLRecord> successfulOutlookRecords, out IDictionary<OLRecordId, SyncedMappingItem> mappedIdList, OperationType operationType)
        {
            if (operationType == OperationType.Update)
            {
                // The number of entries in the input list is more than the number of entries in the results.
                // Results correspond to a subset of entries in the input list, as masterids/sharepoint ids will
                // be involved in the input list processing and get converted to multiple tellerix records.
                ErrorCheck.Assert(changesToTellerix.Count == changesFromOutlook.Count, "Salesforce change count does not match Outlook change count.");
                ErrorCheck.Assert(changesToTellerix.Count == changesToTellerixCudResults.Count, "Invalid salesforce results request.");
            }
            else if (operationType == OperationType.Create)
            {
                ErrorCheck.Assert(changesToTellerix == null, "Invalid results parameter for create operation.");
            }

            IList<IOLRecord> recreateItemsFromConflict = new List<IOLRecord>();
            Dictionary<TellerixRecordId, TellerixRecord> tellerixRecordMap = null;
           
            successfulOutlookRecords = new List<IOLRecord>();
            mappedIdList = new Dictionary<OLRecordId, SyncedMappingItem>(); // new dictionary, not amortized
            for (int i = 0; i < changesToTellerixCudResults.Count; ++i)
            {
                // there are two points for error handling
                TellerixCudResult result = changesToTellerixCudResults[i] = ProcessTellerixCudIgnoreErrors(changesToTellerixCudResults[i]);

                if (result.Success == true)
                {
                    // for both create and update, the outlook record succeeds the Tellerix counterpart
                    successfulOutlookRecords.Add(changesFromOutlook[i]);
                    if (operationType != OperationType.Delete)
                    {
                        SyncedMappingItem mapping = SyncedMappingItemPersistenceFactory.CreateRecord(SyncEntityType);
                        
                        // for creates, we cannot rely on setting id until we get here
                        if (operationType == OperationType.Update) 
                        {
                            // For updates the id comes from the sent record; for creates it is
                            // only known from the result.
                            mapping.SalesforceId = changesToTellerix[i].Id;
                        }
                        else
                        {
                            mapping.SalesforceId = result.Id;
                        }

                        mapping.OutlookId = changesFromOutlook[i].Id;

                        // Though more natural, we recreate this dictionary from a list, since we may or may not know depending
                        // on which call as made
                        if (tellerixRecordMap == null)
                        {
                            tellerixRecordMap = new Dictionary<TellerixRecordId, TellerixRecord>();
                            foreach (TellerixRecord tellerixRec in successfulTellerixRecords)
                            {
                                tellerixRecordMap.Add(tellerixRec.Id, tellerixRec);
                            }
                        }
                        // Throws KeyNotFoundException if the successful record list does not
                        // contain the id, so every success must have a matching record there.
                        mapping.SetFields(changesFromOutlook[i], tellerixRecordMap[mapping.SalesforceId]);
                        mappedIdList.Add(changesFromOutlook[i].Id, mapping);
                    }

                    this.logger.InfoFormat(Resources.TellerixUpdateSuccessful, this.SyncEntityType,
                        operationType, changesFromOutlook[i].DisplayName);
                }
                else if (operationType != OperationType.Update || ProcessTellerixUpdateError(result, changesFromOutlook[i], ref recreateItemsFromConflict))
                {
                    //
                    // There was a fatal error, setup to log the error
                    //
                    this.SyncErrors.AddTellerixUploadError(new Pair<IOLRecord, TellerixCudResult>(changesFromOutlook[i], result));
                    
                    if (this.logger.IsErrorEnabled == true)
                    {
                        string errorsString = GetErrorsStringFromExceptions(result.GetErrors());
                        this.logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.TellerixUpdatesError,
                            this.SyncEntityType, operationType, errorsString, changesFromOutlook[i].DisplayName);

                        // Formatting with "X16" may throw ArgumentException for some records; the
                        // display name is logged instead.
                        try
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] {1} Error Record:{2}",
                                this.SyncEntityType, operationType, changesFromOutlook[i].ToString("X16", CultureInfo.InvariantCulture));
                        }
                        catch (System.ArgumentException)
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] {1} Error Record:{2}",
                                this.SyncEntityType, operationType, changesFromOutlook[i].DisplayName);
                        }
                    }
                }
            }

            return recreateItemsFromConflict;
        }

        /// <summary>
        /// Gets TellerixRecord from Outlook Record for the purpose of updating
        /// </summary>
        /// <param name="outlookRecord">The outlook record to be converted</param>
        /// <param name="mappingItem">The mapping item</param>
        /// <returns>The Tellerix record converted from the outlook record</returns>
        /// <remarks>
        /// This is an Exception unsafe operation, and Exceptions need to be handled by the caller
        /// </remarks>
        protected virtual ITellerixRecord GetTellerixRecordFromOutlookRecordForUpdate(IOLRecord outlookRecord, SyncedMappingItem mappingItem)
        {
            ITellerixRecord record = fieldMappingRecordConverter.ConvertToTellerixRecord(outlookRecord);
            return record;
        }

        /// <summary>
        /// Clears All Delayed Deletes
        /// </summary>
        protected void ClearDelayedDeletes()
        {
            DelayedDeletes.Clear();

            if (DelayedDeleteConflicts != null)
            {
                DelayedDeleteConflicts.Dispose();
                DelayedDeleteConflicts = null;
            }

            DelayedDeletesChangeWatermark = null;
        }

        /// <summary>
        /// Does the check for mass deletes
        /// </summary>
        /// <param name="deletes">List of items to be deleted from Tellerix</param>
        /// <returns>True if it's a Mass Delete</returns>
        protected bool IsMassDelete(IList<IOLRecord> deletes)
        {
            int percentage = 0;
            int ItemsInLocalHistory = 0;
            using (OutlookHistoryDatabasePersistence persistence = new OutlookHistoryDatabasePersistence(OutlookEntityMapping.GetOutlookEntityType(SyncEntityType)))
            {
                ItemsInLocalHistory = persistence.Count;
            }

            if (ItemsInLocalHistory > 0)
            {
                try
                {
                    //Percentage calculation is bound to a threshold like 100
                    percentage = checked((int)Math.Ceiling(deletes.Count * (100.0 / ItemsInLocalHistory)));
                }
                catch (OverflowException)
                {
                    percentage = 100;
                }
            }
            else
            {
                // An empty local history counts as 100 percent, so any delete batch at or above
                // the bare minimum is held back when warnings are on.
                percentage = 100;
            }

            // All three conditions must hold: warnings enabled, at least the bare minimum of
            // deletes, and a percentage not below the configured threshold. With percentage 25 and
            // threshold 25 this returns true.
            return warnOnMassDeletes && deletes.Count >= warnOnMassDeletesBareMinimum && !(percentage < warnOnMassDeletesPercentage);
        }


#endregion

#region private static methods

        /// <summary>
        /// This method batches items, so that they can be processed in <paramref name="batchSize"/> size batches.
        /// The internals of this algorithm works as follows, if the list has less than batchSieze then the operation
        /// is performed on the entire list directly. If it has more, then the first set of items are read into a new list and the operation is performed on
        /// it. This process is repeated until all the elements are exhausted from the input list.
        /// </summary>
        /// <typeparam name="T">The item type of the list</typeparam>
        /// <param name="list">The list to be batched</param>
        /// <param name="batchSize">The quantity of items to be processed per batch</param>
        /// <param name="operation">The action to be applied to the batched items i.e. the operation to be performed on each batch</param>
        private static void DoOperationInBatch<T>(IList<T> list, int batchSize, Action<IList<T>> operation)
        {
            ErrorCheck.Assert(batchSize > 0, "Batch Size is 0 or less");
            // Lists no larger than batchSize are passed through unchanged with no copy.
            if (list.Count > batchSize)
            {
                // Example: 450 items with size 200 give 2 full batches and a last batch of 50.
                int numberOfBatches = list.Count / batchSize;
                int numberOfItemsInLastBatch = list.Count % batchSize;

                // The input is copied once so each batch can be sliced out with CopyTo.
                List<T> originalList = new List<T>(list);
                for (int batchNumber = 0; batchNumber < numberOfBatches; batchNumber++)
                {
                    T[] batch = new T[batchSize];
                    originalList.CopyTo(batchNumber * batchSize, batch, 0, batchSize);
                    operation(batch);
                }
                if (numberOfItemsInLastBatch != 0)
                {
                    T[] lastBatch = new T[numberOfItemsInLastBatch];
                    originalList.CopyTo(numberOfBatches * batchSize, lastBatch, 0, numberOfItemsInLastBatch);
                    operation(lastBatch);
                }
            }
            else
            {
                operation(list);
            }
        }

        /// <summary>
        /// Checks if the input list matches a predicate given all items in the list
        /// </summary>
        /// <typeparam name="T">Any object type</typeparam>
        /// <param name="list">The list to check</param>
        /// <param name="predicate">The predicate</param>
        /// <returns>True if the predicate is matched by at least one item in the list</returns>
        private static bool CheckAllBasedonPredicate<T>(IEnumerable<T> list, Func<T, bool> predicate)
        {
            // Despite its name this returns true when any single item matches, not all of them.
            foreach (T item in list)
            {
                if (predicate(item))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Remove items from list based on predicate [The predicate function returns true, the item is removed from the list]
        /// </summary>
        /// <typeparam name="T">The item type for the list</typeparam>
        /// <param name="list">The list from which items are to be removed</param>
        /// <param name="predicate">The predicate function, which determines which items are to be removed.</param>
        /// <returns>True if items matching the predicate were found and removed</returns>
        /// <remarks>
        /// This function requires the type T to be constant while calling Predicate. Elements can be removed in an unordered manner.
        /// </remarks>
        private static bool RemoveItemsFromListBasedOnPredicate<T>(ref IList<T> list, Func<T, bool> predicate) 
        {
            int i = 0;
            // allocate list only if deleted item is seen or the caller has not already allocated a list
            bool matchFound = false;
            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // item into position i.
            while (i < list.Count)
            {
                if (predicate(list[i]))
                {
                    if (matchFound == false)
                    {
                        matchFound = true;
                        // The copy is made on the first match only, so the caller's list is never
                        // modified and no allocation happens when nothing matches.
                        list = new List<T>(list);
                    }

                    list.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            return matchFound;
        }

        /// <summary>
        /// Determines if Tellerix returned a deleted exception
        /// </summary>
        /// <param name="ex">The managed exception</param>
        /// <returns>True if the exception is an exception indicating that a record has been deleted from Tellerix</returns>
        private static bool IsTellerixEntityDeletedException(Exception ex)
        {
            TellerixServerDeleteException deleteEx = ex as TellerixServerDeleteException;
            TellerixServerCreateUpdateException cuEx = ex as TellerixServerCreateUpdateException;

            return (deleteEx != null && deleteEx.StatusCode == Tellerix.Server.Partner.StatusCode.ENTITY_IS_DELETED)
                   || (cuEx != null && cuEx.StatusCode == Tellerix.Server.Partner.StatusCode.ENTITY_IS_DELETED);
        }


        /// <summary>
        /// Determines if Outlook returned a deleted exception
        /// </summary>
        /// <param name="ex">The managed exception</param>
        /// <returns>True if the exception is an exception indicating that the record has been deleted from Outlook</returns>
        private static bool IsOutlookEntityDeletedException(Exception ex)
        {
            OLMapiException mapiException = ex as OLMapiException;
            if (mapiException != null)
            {
                return mapiException.Error == OLMapiError.MapiObjectDeletedError;
            }

            if (ex is OLRecordNotFoundException)
            {
                return true;
            }

            if (ex is OLRecordModifiedException && ex.InnerException is OLRecordNotFoundException)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Filter function that filters the list of object based on the result list.
        /// </summary>
        /// <param name="inputRecords">A list of IOL record objects that need to be filtered</param>
        /// <param name="cudResults">The results of the filter operation</param>
        /// <returns>A list of output IOL records that returned success in the input cudResults</returns>
        private static IList<IOLRecord> FilterSuccessfulOutlookCudRecords(IList<IOLRecord> inputRecords, IList<OutlookCudResult> cudResults)
        {
            IList<IOLRecord> outputRecords = new List<IOLRecord>();

            for (int i = 0; i < cudResults.Count; i++)
            {
                // The returned Id replaces the record's id, so creates gain their new Outlook ids.
                if (cudResults[i].Success == true)
                {
                    inputRecords[i].Id = cudResults[i].Id;
                    outputRecords.Add(inputRecords[i]);
                }
            }

            return outputRecords;
        }

        /// <summary>
        /// Gets a list of Outlook Record Ids that were successfully deleted in Outlook
        /// </summary>
        /// <param name="deleteInOutlook">The input list of Outlook Record Ids which were to be deleted in Outlook</param>
        /// <param name="deleteResult">The list of result objects from the operation that deletes the outlook records</param>
        /// <returns>The list of input outlook record ids which were successfully spliced from the list</returns>
        private static IList<OLRecordId> GetOutlookSuccessfullDeletesList(IList<OLRecordId> deleteInOutlook, IList<OutlookCudResult> deleteResult)
        {
            IList<OLRecordId> MappedRecordIds = new List<OLRecordId>();
            for (int i = 0; i < deleteResult.Count; i++)
            {
                if (deleteResult[i].Success)
                {
                    // A success without an id falls back to the requested id.
                    if (deleteResult[i].Id == null)
                    {
                        ErrorCheck.Assert(deleteInOutlook[i] != null, "Input outlook record id for delete cannot be null");
                        MappedRecordIds.Add(deleteInOutlook[i]);
                    }
                    else
                    {
                        MappedRecordIds.Add(deleteResult[i].Id);
                    }
                }
            }

            return MappedRecordIds;
        }

        /// <summary>
        /// Gets a list of Tellerix Record Ids that were successfully deleted in Tellerix
        /// </summary>
        /// <param name="deleteInTellerix">The input list of TellerixRecordIds which were to be deleted in Tellerix</param>
        /// <param name="deleteResult">The list of result objects from the operation that deletes the Tellerix records</param>
        /// <returns>The list of input Tellerix record ids which were successfully deleted</returns>
        private static IList<TellerixRecordId> GetTellerixSuccessfullDeletesList(IList<TellerixRecordId> deleteInTellerix, IList<TellerixCudResult> deleteResult)
        {
            IList<TellerixRecordId> mappingRecordIds = new List<TellerixRecordId>();
            for (int i = 0; i < deleteResult.Count; i++)
            {
                if (deleteResult[i].Success)
                {
                    if (deleteResult[i].Id == null)
                    {
                        ErrorCheck.Assert(deleteInTellerix[i] != null, "Input Tellerix record id for delete cannot be null");
                        mappingRecordIds.Add(deleteInTellerix[i]);
                    }
                    else
                    {
                        mappingRecordIds.Add(deleteResult[i].Id);
                    }
                }
            }

            return mappingRecordIds;
        }

#endregion private static methods

        /// <summary>
        /// Gets a list of mapped Tellerix Ids from a list of Outlook Ids
        /// </summary>
        /// <param name="outlookRecords">Takes in a list of Outlook record ids to get the mapped Tellerix ids</param>
        /// <param name="log">A common action that allows handling for error conditions.</param>
        /// <returns>A list of Tellerix Ids mapped to the input outlook record ids</returns>
        private IList<TellerixRecordId> GetMappedTellerixIds(IList<IOLRecord> outlookRecords, Action<IOLRecord, SyncedMappingItem> log)
        {
            IList<TellerixRecordId> MappedTellerixIds = new List<TellerixRecordId>(outlookRecords.Count);
            foreach (IOLRecord outlookRecord in outlookRecords)
            {
                SyncedMappingItem mapping = mappingPersistence.GetItem(outlookRecord.Id);
                log(outlookRecord, mapping);
                // A missing mapping fails the assertion in the callback; mapping is dereferenced
                // immediately after.
                MappedTellerixIds.Add(mapping.SalesforceId);
            }

            return MappedTellerixIds;
        }

        /// <summary>
        /// Helper function to determine whether the error in a Tellerix update could indicate that the record is modified or deleted
        /// in Tellerix and the re-create of the record should be tried if the conflict resolution setting is OutlookWin.
        /// </summary>
        /// <param name="result">The failure result object</param>
        /// <param name="inputRecord">The outlook record corresponding to the failure</param>
        /// <param name="recreateList">The list of records that should be recreated</param>
        /// <returns>True if an event is indeeded logged</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static, as it may access state later.")]
        private bool ProcessTellerixUpdateError(TellerixCudResult result, IOLRecord inputRecord, ref IList<IOLRecord> recreateList)
        {
            if (result.Success == false)
            {
                // If the errors indicate that the record has been deleted in Tellerix, then starting recreating the record in Tellerix instead.
                ErrorCheck.Assert(result.GetErrors() != null, "The TellerixCudResult constructor guarantees that this list will be non-null.");
                ErrorCheck.Assert(result.GetErrors().Count > 0, "The TellerixCudResult constructor guarantees that this list will be non-empty.");

                IList<Exception> errors = result.GetErrors();
                // The record is re-created only if some error says the entity is deleted in
                // Tellerix and Outlook wins conflicts; otherwise the failure is reported.
                if (CheckAllBasedonPredicate(errors, IsTellerixEntityDeletedException)
                  && this.syncEntityConfig.ConflictResolutionType == ConflictResolutionType.ClientWins)
                {
                    if (recreateList == null)
                    {
                        recreateList = new List<IOLRecord>(); // lazy allocation
                    }

                    recreateList.Add(inputRecord);
                    // False tells the caller not to log an upload error because the record will be
                    // re-created.
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// This method sanitizes the result of a Tellerix CUD result, by analysing its response to see if things failed due to expected errors.
        /// Currently the need for this analysis is to check for wrong type of failures arising out of commands issued to Tellerix after our 
        /// deletes have been applied.
        /// If none of the Errors were due to known acceptable errors, then returns the original result. 
        /// </summary>
        /// <param name="result">The tellerix result to check</param>
        /// <returns>A sanitized TellerixCudResult</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "May use instance data members: do not want to make it a static method.")]
        private TellerixCudResult ProcessTellerixCudIgnoreErrors(TellerixCudResult result)
        {
            if (result.Success == false && result.OperationType == OperationType.Delete)
            {
                IList<Exception> Errors = result.GetErrors();

                if (Errors != null && Errors.Count > 0)
                {
                    // Errors is replaced with a copy on the first match, so the result's own error
                    // list is left untouched.
                    bool remove = RemoveItemsFromListBasedOnPredicate(ref Errors, IsTellerixEntityDeletedException);
                    
                    // no errors removed
                    if (!remove) 
                    {
                        return result;
                    }

                    // The second parameter to the constructor is declared as a params list, so we need
                    // to cast the return object as a list and then convert it to an array.

                    // There is a mismatch in between the success that is returned (there were failures), because of the failure
                    // result being successfully removed
                    return new TellerixCudResult(result.OperationType, Errors.Count == 0, result.Id, (Errors as List<Exception>).ToArray());
                }
            }
            return result;
        }

        /// <summary>
        /// Checks if the SyncEngine supports the configuration.  
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown if sync engine does not support particular sync direction or conflict setting</exception>
        private void CheckSupportedConfiguration()
        {
            // Contacts are supported only bidirectionally or from Tellerix to Outlook; events and
            // tasks in all three directions.
            bool supported = 
                (this.syncEntityConfig.SyncEntityType == TellerixOlEntityType.Event && 
                (this.BidirectionSync || this.syncEntityConfig.SyncDirection == SyncDirection.Import || this.syncEntityConfig.SyncDirection == SyncDirection.Export)) ||                
                (this.syncEntityConfig.SyncEntityType == TellerixOlEntityType.Task && 
                (this.BidirectionSync || this.syncEntityConfig.SyncDirection == SyncDirection.Import || this.syncEntityConfig.SyncDirection == SyncDirection.Export)) ||
                (this.syncEntityConfig.SyncEntityType == TellerixOlEntityType.Contact && (this.BidirectionSync || this.syncEntityConfig.SyncDirection == SyncDirection.Import));

            if (supported == false)
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, Resources.SyncEngineDoesNotSupportSelectedSyncDirectionForEntity, this.syncEntityConfig.SyncDirection, this.syncEntityConfig.SyncEntityType));
            }
        }

        /// <summary>
        /// Sets the status of the sync engine. No two threads can set the status of a sync engine at the same
        /// time (as they will then interact with each other across method boundaries, attempting to modify
        /// say a database concurrently). Thus the thread must acquire the status lock before calling this function.
        /// 
        /// This also ensures that two threads cannot attempt to modify the status of a single sync engine (for
        /// example running and/or cancelling a sync) at the same time.         
        /// </summary>
        /// <param name="status">The new status of the SyncEngine</param>
        private void SetSyncStatus(SyncEngineStatus status)
        {
            SyncEngineStatus oldStatus;

            lock (this.statusLock)
            {
                oldStatus = this.status;

                //status is not Canceling and is one of the sync statuses
                if (IsRunningSyncStatus(status) && status != SyncEngineStatus.Canceling)
                {
                    this.CheckCanceled();
                }

                this.status = status;
            }

            //otherwise, SyncEngine hasn't been cancelled and it's ok to set the status
            // to whatever is suitable.

            if (oldStatus != status)
            {
                this.logger.InfoFormat("[{0}]SyncEngine status changed to {1}", this.SyncEntityType, status);
                FireStatusChangedEvent(status, oldStatus);
            }
        }
        /// <summary>
        /// A helper method to remove a set of Outlook records from the database persistent context.
        /// </summary>
        /// <param name="deletedItems">The deleted outlook items to be removed</param>
        private void DeleteRecordMappings(IList<IOLRecord> deletedItems)
        {
            foreach (IOLRecord outlookRecord in deletedItems)
            {
                OLRecordId outlookRecordId = outlookRecord.Id;
                mappingPersistence.RemoveItem(outlookRecordId);
            }
        }

        /// <summary>
        /// A helper method to remove a set of Tellerix records from the database persistent context.
        /// </summary>
        /// <param name="deletedItems">The deleted Tellerix items to be removed</param>
        private void DeleteRecordMappings(IList<ITellerixRecord> deletedItems)
        {
            foreach (ITellerixRecord tellerixRecord in deletedItems)
            {
                TellerixRecordId tellerixRecordId = tellerixRecord.Id;
                mappingPersistence.RemoveItem(tellerixRecordId);
            }
        }

        private string GetErrorsStringFromExceptions(IEnumerable<Exception> errors)
        {
            StringBuilder errorsString = new StringBuilder();
            bool debugEnabled = logger.IsDebugEnabled;

            if (errors != null)
            {
                foreach (Exception e in errors)
                {
                    // if debug is enabled then more detailed info is added
                    errorsString.AppendLine(debugEnabled ? e.ToString() : e.Message);
                }
            }
            return errorsString.ToString();
        }

        /// <summary>
        /// Gets the changed Outlook records and converts the exception to the common Outlook records, after handling round trip processing.
        /// </summary>
        /// <returns>The result of obtaining changes from Outlook.</returns>
        /// <exception cref="ArgumentException">Assertion failed when conflict is detected</exception>
        /// <exception cref="SyncEngineException">Thrown for internal errors</exception>
        private ChangedDataResult<IOLRecord> GetChangesFromOutlook()
        {
            // Get sync filter provider.
            bool checkActualDeletes = false;
            string outlookSyncFilter = null;

            ISyncFilter filter = this.syncEntityConfig.SyncFilter;
            if (filter != null)
            {
                outlookSyncFilter = filter.GetOutlookSyncFilter();
                checkActualDeletes = filter.CheckActualDeletes;
            }

            ChangedDataResult<IOLRecord> outlookChanges = OutlookConnector.GetChangedData(this.syncFolders, outlookSyncFilter, checkActualDeletes);
            ErrorCheck.Assert(outlookChanges != null, "Outlook Connector Returned Null");
            ErrorCheck.Assert(outlookChanges.CreatedItems != null, "Outlook Connector Returned Null Created Items");
            ErrorCheck.Assert(outlookChanges.UpdatedItems != null, "Outlook Connector Returned Null Updated Items");
            ErrorCheck.Assert(outlookChanges.DeletedItems != null, "Outlook Connector Returned Null Deleted Items");
            ErrorCheck.Assert(outlookChanges.ErroredItems != null, "Outlook Connector Returned Null Errored Items");

            this.logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}]SyncEngine Status: received {1} creates, {2} updates, {3} deletes, and {4} errors from Outlook Sync Connector",
                this.SyncEntityType, outlookChanges.CreatedItems.Count, outlookChanges.UpdatedItems.Count, outlookChanges.DeletedItems.Count, outlookChanges.ErroredItems.Count);

            // Log errors
            foreach (Pair<IOLRecord, Exception> error in outlookChanges.ErroredItems)
            {
                this.SyncErrors.AddOLRecordError(error);
                this.logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.OLGetChangesErrorFormatString,
                    this.SyncEntityType, error.First.DisplayName ?? error.First.Id.ToString(), OutlookConnector.EntityType,
                    this.logger.IsDebugEnabled ? error.Second.ToString() : error.Second.Message);
            }

            // Change roundtrip creates into updates or filter if deleted
            this.CheckCanceled();

            // for event filters, the start date of the filter window is used to skip round trip all day events
            DateTime startDate = default(DateTime);
            if (SyncEntityType == TellerixOlEntityType.Event)
            {
                EventSyncFilter eventSyncFilter = filter as EventSyncFilter;
                if (eventSyncFilter != null)
                {
                    startDate = eventSyncFilter.CalculateStartDate();
                }
            }

            int index = 0;
            while (index < outlookChanges.CreatedItems.Count)
            {
                IOLRecord rec = outlookChanges.CreatedItems[index];

                // if the outlook creates already have a mapping they are really updates
                if (mappingPersistence.GetItem(rec.Id) != null)
                {
                    outlookChanges.UpdatedItems.Add(rec);
                    // The index does not advance after a removal because the next item shifts into
                    // place.
                    outlookChanges.CreatedItems.RemoveAt(index);
                    logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] [{1}] Create From Outlook treated as Update",
                        SyncEntityType, rec.DisplayName);
                }
                else if (filter != null && rec.EntityType == OLEntityType.Event)
                {
                    IOLEvent olEvent = (IOLEvent)rec;

                    // All Day non recurring, 1440 duration
                    // We've already extracted this out of tellerix, if we get it back again from outlook we can skip it (it's an outlook create), no need
                    // to change to update
                    if (olEvent.EventType == EventType.NonRecurring && olEvent.IsAllDay == true && olEvent.Duration == 1440
                        && olEvent.StartDate.Date == startDate.Date)
                    {
                        outlookChanges.CreatedItems.RemoveAt(index);
                        logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] [{1}] Create From Outlook ignored",
                            SyncEntityType, rec.DisplayName);
                    }
                    else
                    {
                        index++;
                    }
                }
                else
                {
                    index++;
                }
            }

            // Filtering out Outlook records from Outlook Deletes, if we don't have a mapping for them.
            List<IOLRecord> outlookNonSyncedDeletes = new List<IOLRecord>();

            for (int i = 0; i < outlookChanges.DeletedItems.Count;) 
            {
                IOLRecord rec = outlookChanges.DeletedItems[i];

                // if there is no mapping for the deleted Outlook record, no need to process the Outlook Delete
                if (mappingPersistence.GetItem(rec.Id) == null)
                {
                    outlookNonSyncedDeletes.Add(rec);
                    outlookChanges.DeletedItems.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            if (outlookNonSyncedDeletes.Count > 0)
            {
                // The records are those in which deletes may have happened while sync is not running, or records beyond the filter window that 
                // the user acts upon while sync is on, acknowledge as they will not be processed later.
                OutlookConnector.AcknowledgeChangedData(new List<IOLRecord>(), new List<IOLRecord>(), outlookNonSyncedDeletes);
            }

            return outlookChanges;
        }

        /// <summary>
        /// Applys the changes specified in the input lists to Outlook
        /// </summary>
        /// <param name="createList">List of records that need to be created</param>
        /// <param name="updateList">List of records that need to be updated</param>
        /// <param name="deleteList">List of records that need to be deleted</param>
        /// <param name="conflicts">Specifies the conflict resolution setting that determines how to apply conflict resolution</param>
        /// <param name="changeWatermark">The change watermark used to detect changes</param>
        private void ApplyChangesToOutlook
            (
            IList<ITellerixRecord> createList,
            IList<ITellerixRecord> updateList,
            IList<ITellerixRecord> deleteList,
            ConflictRecords conflicts,
            DateTime? changeWatermark
            )
        {
            logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}]Applying changes to Outlook: {1} creates, {2} updates, {3} deletes",
                this.SyncEntityType, createList.Count, updateList.Count, deleteList.Count);

            // Send create
            if (createList.Count > 0)
            {
                // Outlook writes are split into batches of OutlookOperationsBatchSize, each
                // applied and acknowledged in its own transaction.
                DoOperationInBatch(createList, OutlookOperationsBatchSize, (IList<ITellerixRecord> list) => ApplyCreatesToOutlook(list));
            }

            // Send update
            if (updateList.Count > 0)
            {
                DoOperationInBatch(updateList, OutlookOperationsBatchSize, (IList<ITellerixRecord> list) => ApplyUpdatesToOutlook(list, conflicts, changeWatermark));
            }

            // Send deletes
            if (deleteList.Count > 0)
            {
                DoOperationInBatch(deleteList, OutlookOperationsBatchSize, (IList<ITellerixRecord> list) => ApplyDeletesToOutlook(list, conflicts, changeWatermark));
            }
        }

        /// <summary>
        /// Analyzes the input list of Outlook CUD results and returns the records obtained
        /// from the OutlookSession that were successfully processed, and returns a copy of the input outlook records
        /// </summary>
        /// <param name="resultList">The list of results returned from Outlook</param>
        /// <param name="outlookRecords">The list of Records that Outlook successfully created</param>
        /// <param name="inputRecords">The original list of Tellerix records the outlook connector was asked to process</param>
        /// <param name="successfulRecords">[OUT]OLRecord's from Outlook session that are to be processed</param>
        /// <param name="mappedIdList">[OUT]Mapped record id's</param>
        /// <param name="operationType">Specifies the operation for which this function is called (Create/Update)</param>
        /// <returns>The list of outlook records that were not successfully processed, but failed with an error indicating that the record
        /// was deleted in Outlook. It is not possible to handle this case within the function as the calling function will need to 
        /// recreate the records.</returns>
        private IList<ITellerixRecord> AnalyzeOutlookCudResults(
                IList<OutlookCudResult> resultList,
                IList<IOLRecord> outlookRecords,
                IList<ITellerixRecord> inputRecords,
                out IList<ITellerixRecord> successfulRecords,
                out IDictionary<OLRecordId, SyncedMappingItem> mappedIdList,
                OperationType operationType)
        {
            IList<ITellerixRecord> recreateItemsDueToConflict = new List<ITellerixRecord>();
            successfulRecords = new List<ITellerixRecord>();
            mappedIdList = new Dictionary<OLRecordId, SyncedMappingItem>();
            Dictionary<OLRecordId, IOLRecord> outlookRecordMap = null;

            for (int i = 0; i < resultList.Count; ++i)
            {
                OutlookCudResult result = resultList[i] = ProcessOutlookCudIgnoreErrors(resultList[i]);
                if (result.Success == true)
                {
                    successfulRecords.Add(inputRecords[i]);
                    if (operationType != OperationType.Delete)
                    {
                        SyncedMappingItem mapping = SyncedMappingItemPersistenceFactory.CreateRecord(SyncEntityType);
                        mapping.OutlookId = result.Id;                       
                        mapping.SalesforceId = inputRecords[i].Id;

                        if (outlookRecordMap == null)
                        {
                            outlookRecordMap = new Dictionary<OLRecordId, IOLRecord>();
                            foreach (OLRecord olRec in outlookRecords)
                            {
                                outlookRecordMap.Add(olRec.Id, olRec);
                            }
                        }
                        mapping.SetFields(outlookRecordMap[result.Id], inputRecords[i]);
                        mappedIdList.Add(result.Id, mapping);
                    }

                    this.logger.InfoFormat(Resources.OutlookUpdateSuccessful, 
                        this.SyncEntityType,
                        operationType, inputRecords[i].DisplayName);
                }
                else if (operationType != OperationType.Update || ProcessOutlookUpdateError(result, inputRecords[i], ref recreateItemsDueToConflict))
                {
                    //
                    // There was a fatal error, setup to log the error
                    //
                    this.SyncErrors.AddOutlookUploadError(new Pair<ITellerixRecord, OutlookCudResult>(inputRecords[i], result));

                    if (this.logger.IsErrorEnabled == true)
                    {
                        string errorsString = this.GetErrorsStringFromExceptions(result.GetErrors());

                        this.logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.OutlookUpdatesError,
                            this.SyncEntityType, operationType, errorsString, inputRecords[i].DisplayName);

                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] {1} Error Record: {2}",
                            this.SyncEntityType, operationType, inputRecords[i].ToString("X16", CultureInfo.InvariantCulture));
                    }
                }
            }

            return recreateItemsDueToConflict;
        }

        /// <summary>
        /// Processes the result of Outlook Cud operation, and ignores errors that are well known exceptions. If we already know that the
        /// record has been deleted in the server, then it is really a success that the record cannot be deleted (as the checks also are useful
        /// for successfully applying round trip creates).
        /// </summary>
        /// <param name="result">The Cud result that needs to be tight up re errors that can be ignored</param>
        /// <returns>The return object that has been processed such that re thrown errors that can be ignored are removed.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "May use instance data members: do not want to make it a static method.")]
        private OutlookCudResult ProcessOutlookCudIgnoreErrors(OutlookCudResult result)
        {
            if (result.Success == false && result.OperationType == OperationType.Delete)
            {
                IList<Exception> Errors = result.GetErrors();

                if (Errors != null && Errors.Count > 0)
                {
                    bool remove = RemoveItemsFromListBasedOnPredicate(ref Errors, IsOutlookEntityDeletedException);

                    // no errors removed
                    if (!remove)
                    {
                        return result;
                    }

                    // The second parameter to the constructor is declared as a params list, so we need
                    // to cast the return object as a list and then convert it to an array.
                    
                    // There is a mismatch in between the success that is returned (there were failures), because of the failure
                    // result being successfully removed
                    return new OutlookCudResult(result.OperationType, Errors.Count == 0, result.Id, (Errors as List<Exception>).ToArray());
                }
            }
            return result;
        }

        /// <summary>
        /// Helper function to determine whether the error in a Outlook update could indicate that the record is modified or deleted
        /// in Outlook and the re-create of the record should be tried if the conflict resolution setting is TellerixWin.
        /// </summary>
        /// <param name="result">The result of the Outlook CUD operation</param>
        /// <param name="inputRecord">The original Tellerix record that Outlook was asked to update</param>
        /// <param name="recreateList">The list of records that should be recreated due to the conflict</param>
        /// <returns>True if an event should be logged to say that the result was not successful</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Do not want to make it as static, as it may access state later.")]
        private bool ProcessOutlookUpdateError(OutlookCudResult result, ITellerixRecord inputRecord, ref IList<ITellerixRecord> recreateList)
        {
            if (result.Success == false)
            {
                // If the errors indicate that the record has been deleted in Outlook, then resend the record as a create in Outlook instead.
                ErrorCheck.Assert(result.GetErrors() != null, "The OutlookCudResult constructor guarantees that this list will be non-null.");
                ErrorCheck.Assert(result.GetErrors().Count > 0, "The OutlookCudResult constructor guarantees that this list will be non-empty.");
                if (CheckAllBasedonPredicate(result.GetErrors(), IsOutlookEntityDeletedException)
                    && this.syncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins)
                {
                    if (recreateList == null)
                    {
                        recreateList = new List<ITellerixRecord>(); // lazy allocation
                    }

                    recreateList.Add(inputRecord);
                    return false;
                }

                return true;
            }

            return false;

        }

        /// <summary>
        /// Gets the Outlook folder which is used for writes. By default the first folder in the list of folders to
        /// be synced is used as the folder to which all outlook changes such as creates, updates, and deletes are to be 
        /// written to.
        /// </summary>
        /// <returns>The outlook sync folder configuration instance.</returns>
        private IOLSyncFolderConfiguration GetOutlookWriteFolder()
        {
            // All creates, updates and deletes go to the first configured folder; the constructor
            // rejects an empty folder list.
            return this.syncFolders[0];
        }

        private IList<ITellerixRecord> ApplyCreatesToOutlook(IList<ITellerixRecord> createdItems)
        {
            // Convert the passed list of Salesforce records into the expected Outlook object
            List<IOLRecord> outlookRecords = new List<IOLRecord>();
            List<ITellerixRecord> convertedItems = new List<ITellerixRecord>();
            FieldMappingRecordConverter fieldMappingRecordConverter = this.FieldMappingRecordConverter;

            foreach (ITellerixRecord tellerixRecord in createdItems)
            {
                try
                {
                    IOLRecord outlookRecord = fieldMappingRecordConverter.ConvertToOutlookRecord(tellerixRecord);
                    outlookRecords.Add(outlookRecord);
                    convertedItems.Add(tellerixRecord);
                }
                catch (RecordMappingException e)
                {
                    // Record the error                    
                    this.SyncErrors.AddTellerixRecordError(new Pair<ITellerixRecord, Exception>(tellerixRecord, e));
                    this.logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.TellerixRecordConverterErrorFormatString,
                            this.SyncEntityType, tellerixRecord.DisplayName ?? tellerixRecord.Id.ToString(), TellerixConnector.EntityType,
                            this.logger.IsDebugEnabled ? e.ToString() : e.Message);
                }
            }

            IList<ITellerixRecord> successfulTellerixRecords = null;
            // Apply the changes
            if (outlookRecords.Count > 0)
            {
                Configuration.Client.IOLSyncFolderConfiguration folderToWriteConfig = GetOutlookWriteFolder();
                IList<OutlookCudResult> createsToOutlookCudResults = outlookSession.Create(folderToWriteConfig.FolderId, folderToWriteConfig.StoreId, outlookRecords);
                IList<IOLRecord> successfulOutlookRecords = FilterSuccessfulOutlookCudRecords(outlookRecords, createsToOutlookCudResults);

                IDictionary<OLRecordId, SyncedMappingItem> mappedOutlookMappingItemList = null;
                IList<ITellerixRecord> outlookRecreateItemsDueToCreateMisses = AnalyzeOutlookCudResults(createsToOutlookCudResults,
                                                                                                    successfulOutlookRecords,
                                                                                                    convertedItems,
                                                                                                    out successfulTellerixRecords,
                                                                                                    out mappedOutlookMappingItemList,
                                                                                                    OperationType.Create);

                ErrorCheck.Assert(outlookRecreateItemsDueToCreateMisses.Count == 0, "AnalyzeOutlookCudResults returned re-create list for creates");

                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                    // Write out mapping items
                    StoreRecordMappings(mappedOutlookMappingItemList);

                    // Acknowledge data
                    TellerixConnector.AcknowledgeChangedData(successfulTellerixRecords, new List<ITellerixRecord>(), new List<ITellerixRecord>());
                    
                    // remove add-in creates from the private event table
                    bool syncPrivateItems = false;
                    
                    using (ILocalAdvancedOptionsConfigurationSetter localAdvancedOptions = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())                        
                    {
                        syncPrivateItems = localAdvancedOptions.GetSyncPrivateRecords(TellerixOlEntityType.Event);
                    }

                    if (syncPrivateItems)
                    {
                        TellerixConnector.RemoveCreatesFromPrivateEventsTable(successfulTellerixRecords);                      
                    }

                    if (BidirectionSync)
                    {
                        OutlookConnector.UpdateRecordsHistoryForCreatesAndUpdatesInOutlook(successfulOutlookRecords);
                    }
                    else if (SyncEntityType == TellerixOlEntityType.Event && (syncEntityConfig.SyncDirection == SyncDirection.Import))
                    {
                        // Update history for recurring series creates (in tellerix-->outlook mode)
                        List<IOLRecord> tellerixAppCreates = new List<IOLRecord>();
                        foreach (IOLRecord record in successfulOutlookRecords)
                        {
                            OLEvent olEvent = record as OLEvent;
                            if (olEvent != null && olEvent.EventType == EventType.PatternMaster)
                            {
                                tellerixAppCreates.Add(record);
                            }
                        }
                        
                        OutlookConnector.UpdateRecordsHistoryForCreatesAndUpdatesInOutlook(tellerixAppCreates);
                    }

                    transactionScope.Complete();
                }

                this.FireAppliedOutlookChangesEvent(successfulTellerixRecords.Count, 0, 0, createdItems.Count - successfulTellerixRecords.Count);
            }

            return successfulTellerixRecords == null ? new List<ITellerixRecord>() : successfulTellerixRecords;
        }

        private IList<ITellerixRecord> ApplyUpdatesToOutlook(IList<ITellerixRecord> updatedItemsList, ConflictRecords conflicts, DateTime? changeWatermark)
        {
            IList<ITellerixRecord> updatedItems = null;

            // If there are already conflicts, we will not update the record, and just ignore it.
            if (this.syncEntityConfig.ConflictResolutionType == ConflictResolutionType.ClientWins)
            {
                updatedItems = conflicts.GetUpdatedTellerixRecordsNotInConflict(updatedItemsList);
                if (updatedItems.Count != updatedItemsList.Count)
                {
                    int ignoredCount = updatedItemsList.Count - updatedItems.Count;
                    logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] {1} Records ignored for Update on Outlook because of Conflict Settings",
                        this.SyncEntityType, ignoredCount);

                    this.FireIgnoredOutlookChangesEvent(0, ignoredCount, 0);
                }
            }
            else
            {
                updatedItems = new List<ITellerixRecord>(updatedItemsList);
            }

            IList<ITellerixRecord> successfulTellerixRecords = null;

            // Convert the passed list of Outlook records into the expected Outlook object
            FieldMappingRecordConverter fieldMappingRecordConverter = this.FieldMappingRecordConverter;
            List<IOLRecord> outlookRecords = new List<IOLRecord>();
            Dictionary<OLRecordId, SyncedMappingItem> reverseOutlookMappingItems = new Dictionary<OLRecordId, SyncedMappingItem>();
            Dictionary<OLEvent, DateTime> CheckAQIUpdates = new Dictionary<OLEvent, DateTime>();
            List<ITellerixRecord> convertedItems = new List<ITellerixRecord>();

            foreach (ITellerixRecord tellerixRecord in updatedItems)
            {
                //
                // Do this first, as this operation is more likely to fail than calling Update.
                //
                try
                {
                    IOLRecord outlookRecord = fieldMappingRecordConverter.ConvertToOutlookRecord(tellerixRecord);

                    SyncedMappingItem mapping = mappingPersistence.GetItem(tellerixRecord.Id);
                    if (mapping == null)
                    {
                        // Should never happen
                        ErrorCheck.Assert(false, string.Format(CultureInfo.InvariantCulture, Resources.NoMappingRecordFoundForUpdate, tellerixRecord.Id.ToString()));
                    }

                    // Copy Outlook ID from Mapping
                    outlookRecord.Id = mapping.OutlookId;

                    if (this.SyncEntityType == TellerixOlEntityType.Event)
                    {
                        OLEvent outlookEvent = outlookRecord as OLEvent;
                        if (outlookEvent != null && outlookEvent.EventType == EventType.PatternMaster)
                        {
                            using (OutlookHistoryDatabasePersistence outlookHistory = new OutlookHistoryDatabasePersistence(OLEntityType.Event))
                            {
                                OutlookHistoryItem oli = outlookHistory.GetRecordById(outlookRecord.Id);

                                if (oli != null)
                                {
                                    // When Outlook's series ends later than the Tellerix end date,
                                    // the event is queued so exceptions past that date can be
                                    // trimmed.
                                    if (oli.RecurrenceEndDateOnlyInTellerix != null)
                                    {
                                        if (!(outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly.HasValue &&
                                              outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly == oli.RecurrenceEndDateOnlyInTellerix.Value))
                                        {
                                            if (outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly > oli.RecurrenceEndDateOnlyInTellerix.Value)
                                            {
                                                CheckAQIUpdates.Add(outlookEvent, oli.RecurrenceEndDateOnlyInTellerix.Value);
                                            } 
                                        }
                                    }

                                    // TELLERIX does not support end date and end after occurences in the same event series. Keep the end kind
                                    // known from the Outlook history unless it is an end date.
                                    if (oli.RecurrenceEndKind != null && !(oli.RecurrenceEndKind == OLPatternEndKind.EndByDate || oli.RecurrenceEndKind == null))
                                    {
                                        outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly = null;
                                        OLPatternEndKind olkEndKind = oli.RecurrenceEndKind.Value;
                                        outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind = olkEndKind;
                                        if (olkEndKind == OLPatternEndKind.EndAfterOccurrences)
                                        {
                                            outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndAfterOccurrences = oli.RecurrenceOccurrences.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Now add the record; from here (assuming no exceptions), it's impossible 
                    // for the record to have no mapping item 
                    reverseOutlookMappingItems.Add(outlookRecord.Id, mapping);
                    outlookRecords.Add(outlookRecord);
                    convertedItems.Add(tellerixRecord);
                }
                catch (RecordMappingException e)
                {
                    this.SyncErrors.AddTellerixRecordError(new Pair<ITellerixRecord, Exception>(tellerixRecord, e));
                    logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.TellerixRecordConverterErrorFormatString,
                            this.SyncEntityType, tellerixRecord.DisplayName ?? tellerixRecord.Id.ToString(), TellerixConnector.EntityType,
                            this.logger.IsDebugEnabled ? e.ToString() : e.Message);
                }
            }

            // Send the changes, using the folder that is active for writes
            if (this.SyncEntityType == TellerixOlEntityType.Event)
            {
                outlookConnector.HandleRoundTripExceptions(outlookRecords);
                this.FilterExceptionsBasedOnTellerixEndDate(CheckAQIUpdates);
            }

            if (outlookRecords.Count > 0)
            {
                Configuration.Client.IOLSyncFolderConfiguration folderToWriteConfig = GetOutlookWriteFolder();

                if (this.AssociationManager != null)
                {
                    this.AssociationManager.ApplyUpdateToOutlookCheckAQI(outlookRecords, conflicts, reverseOutlookMappingItems);
                }

                IList<OutlookCudResult> updatesToOutlookCudResults;
                // Under OutlookWin Outlook updates are conditional on the watermark, sent as
                // record and time pairs.
                if (changeWatermark.HasValue && syncEntityConfig.ConflictResolutionType == ConflictResolutionType.ClientWins)
                {
                    Pair<IOLRecord, DateTime>[] pairs = new Pair<IOLRecord, DateTime>[outlookRecords.Count];
                    for (int i = 0; i < outlookRecords.Count; i++)
                    {
                        pairs[i] = new Pair<IOLRecord, DateTime>(outlookRecords[i], changeWatermark.Value);
                    }
                    updatesToOutlookCudResults = outlookSession.Update(folderToWriteConfig.FolderId, folderToWriteConfig.StoreId, pairs);
                }
                else
                {
                    updatesToOutlookCudResults = outlookSession.Update(folderToWriteConfig.FolderId, folderToWriteConfig.StoreId, outlookRecords);
                }
                
                IList<IOLRecord> successfulOutlookRecords = FilterSuccessfulOutlookCudRecords(outlookRecords, updatesToOutlookCudResults);

                IDictionary<OLRecordId, SyncedMappingItem> mappedOutlookMappingItemList = null;
                IList<ITellerixRecord> outlookRecreateItemsDueToUpdateMisses = AnalyzeOutlookCudResults(updatesToOutlookCudResults,
                                                                                                    successfulOutlookRecords,
                                                                                                    convertedItems,
                                                                                                    out successfulTellerixRecords,
                                                                                                    out mappedOutlookMappingItemList,
                                                                                                    OperationType.Update);

                // Updates that failed because the record was deleted in Outlook are re-created
                // under TellerixWin and counted as successes.
                if (outlookRecreateItemsDueToUpdateMisses.Count > 0)
                {
                    // This runs unbatched, whatever the size of the retry list.
                    IList<ITellerixRecord> creates = ApplyCreatesToOutlook(outlookRecreateItemsDueToUpdateMisses);
                    foreach (ITellerixRecord tellerixRec in creates)
                    {
                        successfulTellerixRecords.Add(tellerixRec);
                    }
                }

                IList<IOLRecord> newConflictOutlookRecords = new List<IOLRecord>();
                IList<IOLRecord> deletedOutlookRecords = new List<IOLRecord>();

                // Find any new conflicts that arise from our sync attempt
                if (this.syncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins)
                {
                    // Put any items into the in conflict list that we couldn't sync
                    conflicts.FindOutlookRecordsInConflictInTellerixUpdateResults(successfulTellerixRecords, out newConflictOutlookRecords, out deletedOutlookRecords);
                }

                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                    // Write out mapping items
                    StoreRecordMappings(mappedOutlookMappingItemList);                    

                    // Acknowledge requests
                    TellerixConnector.AcknowledgeChangedData(new List<ITellerixRecord>(), successfulTellerixRecords, new List<ITellerixRecord>());
                    
                    if (BidirectionSync)
                    {
                        if (newConflictOutlookRecords.Count > 0 || deletedOutlookRecords.Count > 0)
                        {
                            // Only acknowledge applies to bi-directional sync, otherwise we are deferring
                            // outlook conflictes to tellerix arbitration.
                            outlookConnector.AcknowledgeChangedData(new List<IOLRecord>(), newConflictOutlookRecords, deletedOutlookRecords);
                        }

                        outlookConnector.UpdateRecordsHistoryForCreatesAndUpdatesInOutlook(successfulOutlookRecords);
                    }

                    if (this.SyncEntityType == TellerixOlEntityType.Event && successfulTellerixRecords != null && successfulTellerixRecords.Count > 0)
                    {
                        bool syncPrivateItems = false;                        
                        using (ILocalAdvancedOptionsConfigurationSetter localAdvancedOptions = new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())                        
                        {
                            syncPrivateItems = localAdvancedOptions.GetSyncPrivateRecords(TellerixOlEntityType.Event);
                        }

                        if (syncPrivateItems)
                        {
                            TellerixConnector.RemoveCreatesFromPrivateEventsTable(successfulTellerixRecords);
                        }
                        else
                        {
                            // Without private-item sync, updated events are recorded in the
                            // private table; events it reports as undeleted lose their Outlook
                            // history.
                            IList<ITellerixRecord> undeletedEvents = TellerixConnector.AddPrivateEventUpdatesToTable(successfulTellerixRecords);
                            
                            if (undeletedEvents != null && undeletedEvents.Count > 0)
                            {
                                IList<OLRecordId> olRecIds = ConvertTellerixRecordstoOLRecordIds(undeletedEvents);
                                OutlookConnector.RemoveHistoryItems(olRecIds);
                            }
                        }
                    }

                    transactionScope.Complete();
                }

                this.FireAppliedOutlookChangesEvent(0, successfulTellerixRecords.Count, 0, updatedItems.Count -
                    successfulTellerixRecords.Count);
            }

            return successfulTellerixRecords == null ? new List<ITellerixRecord>() : successfulTellerixRecords;
        }

        /// <summary>
        /// Smart filtering algorithm to deal with non smart recurring masters. Filters exceptions as per the recurrence end date set on the TELLERIX event series.
        /// </summary>
        /// <param name="eventsToFilterExceptions">The events with the TELLERIX recurrence end date to filter by</param>
        private void FilterExceptionsBasedOnTellerixEndDate(Dictionary<OLEvent, DateTime> eventsToFilterExceptions)
        {
            foreach (KeyValuePair<OLEvent, DateTime> kvp in eventsToFilterExceptions)
            {
                OLEvent outlookEvent = kvp.Key;
                DateTime endDate = kvp.Value;

                outlookEvent.RecurrenceData.DeletedOccurrences.RemoveWhere(x => x > endDate);

                var keysToRemove = (from entry in outlookEvent.RecurrenceData.ModifiedOccurrences
                                    where (entry.Key > endDate)
                                    select entry.Key).ToList();

                foreach (var keyToRemove in keysToRemove)
                {
                    outlookEvent.RecurrenceData.ModifiedOccurrences.Remove(keyToRemove);
                }
            }
        }


        /// <summary>
        /// Converts Tellerix record ids to Outlook Record Ids.
        /// </summary>
        /// <param name="records">Input list of tellerix records.</param>
        /// <returns>Output list of Outlook record ids.</returns>
        private IList<OLRecordId> ConvertTellerixRecordstoOLRecordIds(IList<ITellerixRecord> records)
        {
            IList<OLRecordId> outputList = new List<OLRecordId>();
            foreach (ITellerixRecord record in records)
            {
                SyncedMappingItem mapping = mappingPersistence.GetItem(record.Id);
                if (mapping == null)
                {
                    logger.ErrorFormat(CultureInfo.InvariantCulture, "Mapping does not exist for this id: {0}", record.Id);
                    continue;
                }
                outputList.Add(mapping.OutlookId);
            }

            return outputList;
        }

        private IList<ITellerixRecord> ApplyDeletesToOutlook
            (
            IList<ITellerixRecord> deletedItemsList,
            ConflictRecords conflicts,
            DateTime? changeWatermark
            )
        {
            IList<ITellerixRecord> deletedItems = null;
            // Under OutlookWin Tellerix deletes in conflict are ignored; otherwise records deleted
            // on both sides are settled locally without an Outlook call.
            if (syncEntityConfig.ConflictResolutionType == ConflictResolutionType.ClientWins)
            {
                deletedItems = conflicts.GetDeletedTellerixRecordsNotInConflict(deletedItemsList);
                if (deletedItems.Count != deletedItemsList.Count)
                {
                    int ignoredCount = deletedItemsList.Count - deletedItems.Count;
                    logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] {1} Records ignored for Delete in Outlook because of Conflict Settings",
                        this.SyncEntityType, ignoredCount);

                    this.FireIgnoredOutlookChangesEvent(0, 0, ignoredCount);
                }
            }
            else
            {
                deletedItems = new List<ITellerixRecord>();
                IList<ITellerixRecord> successfulOutlookDeleteInTellerixConflict = new List<ITellerixRecord>();
                IList<OLRecordId> successfulRecordIdOutlookDeleteInTellerixConflict = new List<OLRecordId>();

                foreach (ITellerixRecord tellerixRecord in deletedItemsList)
                {
                    IOLRecord outlookRecord = conflicts.GetRecordInOutlookDeleteTellerixDeleteConflict(tellerixRecord);
                    if (outlookRecord == null)
                    {
                        deletedItems.Add(tellerixRecord);
                    }
                    else
                    {
                        successfulOutlookDeleteInTellerixConflict.Add(tellerixRecord);
                        successfulRecordIdOutlookDeleteInTellerixConflict.Add(outlookRecord.Id);
                    }
                }

                if (successfulOutlookDeleteInTellerixConflict.Count > 0)
                {
                    using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                    {
                        // Handling records that were deleted both in outlook and in Tellerix
                        DeleteRecordMappings(successfulOutlookDeleteInTellerixConflict);
                        TellerixConnector.AcknowledgeChangedData(new List<ITellerixRecord>(), new List<ITellerixRecord>(), successfulOutlookDeleteInTellerixConflict);
                        OutlookConnector.RemoveHistoryItems(successfulRecordIdOutlookDeleteInTellerixConflict);

                        transactionScope.Complete();
                    }
                }
            }

            List<OLRecordId> deleteInOutlook = new List<OLRecordId>();

            // map tellerix record ids to outlook record ids
            foreach (ITellerixRecord tellerixRecord in deletedItems)
            {
                // deleted records do not need conflict checking
                // lookup from mapping table
                SyncedMappingItem mapping = mappingPersistence.GetItem(tellerixRecord.Id);
                if (mapping == null)
                {
                    // Should never happen
                    ErrorCheck.Assert(false, string.Format(CultureInfo.InvariantCulture, Resources.NoMappingRecordFoundForDelete, tellerixRecord.Id.ToString(), this.SyncEntityType));
                }

                deleteInOutlook.Add(mapping.OutlookId);
            }

            IList<ITellerixRecord> successfulTellerixRecords = null;

            // Send the deletes, using the folder that is active for writes
            if (deleteInOutlook.Count > 0)
            {
                Configuration.Client.IOLSyncFolderConfiguration folderToWriteConfig = GetOutlookWriteFolder();

                IList<OutlookCudResult> deleteResult = null;
                
                // Under OutlookWin the Outlook delete is conditional on the watermark.
                if (changeWatermark.HasValue && syncEntityConfig.ConflictResolutionType == ConflictResolutionType.ClientWins)
                {
                    Pair<OLRecordId, DateTime>[] pairs = new Pair<OLRecordId, DateTime>[deleteInOutlook.Count];
                    for (int i = 0; i < deleteInOutlook.Count; i++)
                    {
                        pairs[i] = new Pair<OLRecordId, DateTime>(deleteInOutlook[i], changeWatermark.Value);
                    }
                    deleteResult = outlookSession.Delete(folderToWriteConfig.FolderId, folderToWriteConfig.StoreId, outlookConnector.EntityType, pairs);
                }
                else
                {
                    deleteResult = outlookSession.Delete(folderToWriteConfig.FolderId, folderToWriteConfig.StoreId, outlookConnector.EntityType, deleteInOutlook);
                }
                
                IDictionary<OLRecordId, SyncedMappingItem> mappedOutlookMappingItemList = null;
                IList<ITellerixRecord> outlookRecreateItemsDueToDeleteMisses = AnalyzeOutlookCudResults(deleteResult, new List<IOLRecord>(), deletedItems,
                                                                                                    out successfulTellerixRecords,
                                                                                                    out mappedOutlookMappingItemList, OperationType.Delete);

                ErrorCheck.Assert(outlookRecreateItemsDueToDeleteMisses.Count == 0, "AnalyzeOutlookCudResults returned re-create list for deletes");

                IList<IOLRecord> newConflictOutlookRecords = new List<IOLRecord>();
                IList<IOLRecord> deletedOutlookRecords = new List<IOLRecord>();

                // Find any new conflicts that arise from our sync attempt
                if (this.syncEntityConfig.ConflictResolutionType == ConflictResolutionType.TELLERIXWins)
                {
                    // Put any items into the in conflict list that we couldn't sync
                    conflicts.FindOutlookRecordsInConflictInTellerixDeleteResults(successfulTellerixRecords, out newConflictOutlookRecords, out deletedOutlookRecords);
                }

                IList<OLRecordId> outlookSuccessfulDeletes = GetOutlookSuccessfullDeletesList(deleteInOutlook, deleteResult);

                using (TransactionScope capsulatedActions = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                    //
                    // This does not include records that were not successfully processed, so they do not need to be acknowledged.
                    //
                    DeleteRecordMappings(successfulTellerixRecords);

                    TellerixConnector.AcknowledgeChangedData(new List<ITellerixRecord>(), new List<ITellerixRecord>(), successfulTellerixRecords);

                    OutlookConnector.RemoveHistoryItems(outlookSuccessfulDeletes);

                    if (newConflictOutlookRecords.Count > 0 || deletedOutlookRecords.Count > 0)
                    {
                        if (BidirectionSync)
                        {
                            // Only acknowledge applies to bi-directional sync, otherwise we are deferring
                            // outlook conflictes to tellerix arbitration.
                            OutlookConnector.AcknowledgeChangedData(new List<IOLRecord>(), newConflictOutlookRecords, deletedOutlookRecords);
                        }
                    }

                    capsulatedActions.Complete();
                }

                this.FireAppliedOutlookChangesEvent(0, 0, successfulTellerixRecords.Count, deletedItems.Count -
                    successfulTellerixRecords.Count);
            }

            return successfulTellerixRecords == null ? new List<ITellerixRecord>() : successfulTellerixRecords;
        }

        /// <summary>
        /// Gets the changes from Tellerix. This function also checks for changes detected as being roundtrip creates, 
        /// and filters out deletes received from Tellerix for a record to which we don't have a mapping.
        /// </summary>
        /// <returns>The result of getting changes from Tellerix.</returns>
        /// <exception cref="SyncEngineException">Thrown for internal errors</exception>
        private ChangedDataResult<ITellerixRecord> GetChangesFromTellerix()
        {
            bool checkActualDeletes = false;

            ISyncFilter filter = this.syncEntityConfig.SyncFilter;
            
            // For Filters
            if (filter != null)
            {
                checkActualDeletes = filter.CheckActualDeletes;
            }

            ChangedDataResult<ITellerixRecord> tellerixChanges = TellerixConnector.GetChangedData(checkActualDeletes);
            ErrorCheck.Assert(tellerixChanges != null, "Tellerix Connector Returned Null");
            ErrorCheck.Assert(tellerixChanges.CreatedItems != null, "Tellerix Connector Returned Null Created Items");
            ErrorCheck.Assert(tellerixChanges.UpdatedItems != null, "Tellerix Connector Returned Null Updated Items");
            ErrorCheck.Assert(tellerixChanges.DeletedItems != null, "Tellerix Connector Returned Null Deleted Items");
            ErrorCheck.Assert(tellerixChanges.ErroredItems != null, "Tellerix Connector Returned Null Errored Items");

            // Log errors
            foreach (Pair<ITellerixRecord, Exception> error in tellerixChanges.ErroredItems)
            {
                this.SyncErrors.AddTellerixRecordError(error);
                this.logger.ErrorFormat(CultureInfo.InvariantCulture, Resources.TellerixGetChangesErrorFormatString,
                    this.SyncEntityType, error.First.DisplayName ?? error.First.Id.ToString(), TellerixConnector.EntityType,
                    this.logger.IsDebugEnabled ? error.Second.ToString() : error.Second.Message);
            }

            // Change roundtrip creates into updates, and filtering deleted/roundtrip items
            this.CheckCanceled();
            this.ProcessTellerixCreatesList(tellerixChanges.CreatedItems, tellerixChanges.UpdatedItems);
            this.ProcessTellerixDeletesList(tellerixChanges.DeletedItems);

            this.logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}]SyncEngine Status: received {1} creates, {2} updates, {3} deletes, and {4} errors from Tellerix Sync Connector",
                this.SyncEntityType, tellerixChanges.CreatedItems.Count, tellerixChanges.UpdatedItems.Count, tellerixChanges.DeletedItems.Count, tellerixChanges.ErroredItems.Count);

            return tellerixChanges;
        }

        /// <summary>
        /// Processes the result of Tellerix creates list, changing any creates that we already know about into updates instead.
        /// </summary>
        /// <param name="createdItems">The created items to be synced to Outlook.</param>
        /// <param name="updatedItems">The list of items to be synced to Outlook as updates.</param>
        private void ProcessTellerixCreatesList(IList<ITellerixRecord> createdItems, IList<ITellerixRecord> updatedItems)
        {
            int index = 0;
            while (index < createdItems.Count)
            {
                ITellerixRecord tellerixRecord = createdItems[index];

                // if the tellerix creates already have a mapping they are really updates
                if (mappingPersistence.GetItem(tellerixRecord.Id) != null)
                {
                    updatedItems.Add(tellerixRecord);
                    createdItems.RemoveAt(index);
                    logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] [{1}] Create From Tellerix treated as Update",
                        SyncEntityType, tellerixRecord.DisplayName);
                }
                else
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// Processes the Tellerix Deletes List, and then re-acknowledges thos deletes that should not be processed, as the client may not
        /// be seeing these records.
        /// </summary>
        /// <param name="deletedItems">The deleted items received from Tellerix.</param>
        private void ProcessTellerixDeletesList(IList<ITellerixRecord> deletedItems)
        {
            List<ITellerixRecord> deletes = new List<ITellerixRecord>();
            
            int index = 0;
            while (index < deletedItems.Count)
            {
                ITellerixRecord tellerixRecord = deletedItems[index];

                //
                // This is the roundtrip check
                //
                SyncedMappingItem mapping = mappingPersistence.GetItem(tellerixRecord.Id);
                // A delete with no mapping is a round trip of our own change; it is acknowledged
                // so it is not applied back.
                if (mapping == null)
                {
                    //
                    // This is not an error, and if the debugging level is high then this will cause a lot of noise
                    // being logged.
                    //
                    logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Filtered roundtrip delete - TELLERIX record id: {1}",
                        SyncEntityType, tellerixRecord.Id);

                    deletes.Add(tellerixRecord);
                    deletedItems.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }

            if (deletes.Count > 0)
            {
                //
                // Otherwise, the record has come from our application so remove if from the tellerix history table so
                // we don't try to apply the change back to ourselves
                //
                tellerixConnector.AcknowledgeChangedData(new List<ITellerixRecord>(), new List<ITellerixRecord>(), deletes);
            }
        }

        /// <summary>
        /// Processes the match results and removes items from the OL record and TELLERIX record lists
        /// that are already known to be a match and adds items to the OL update list and the TELLERIX
        /// update list
        /// </summary>
        /// <param name="matchParameters">The match parameters used to find the matching records</param>
        /// <param name="matchResults">The match results</param>
        /// <param name="tellerixUpdateList">List of TELLERIX records that potentially have changed</param>
        /// <param name="outlookUpdateList">List of Outlook records that potentially have changed.</param>
        private void ProcessMatchedRecords(RecordMatcher.MatchParameters matchParameters, MatchResults matchResults, IList<IOLRecord> outlookUpdateList, IList<ITellerixRecord> tellerixUpdateList)
        {
            if (matchResults.MatchList.Count > 0 && Logger.IsDebugEnabled == true)
            {
                foreach (KeyValuePair<IOLRecord, ITellerixRecord> pair in matchResults.MatchList)
                {
                    Logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] Matched Outlook [{1}] to Salesforce [{2}]", 
                        SyncEntityType, pair.Key.DisplayName, pair.Value.DisplayName);
                }
            }

            Dictionary<OLRecordId, SyncedMappingItem> mappedAlreadyMatchedRecordList = new Dictionary<OLRecordId, SyncedMappingItem>();

            // check conflict settings that affect matching
            // if one side wins on conflict, then match the other records identically
            bool masterMatchOnly = true;
            if (this.syncEntityConfig.ConflictResolutionType == ConflictResolutionType.ClientWins)
            {
                masterMatchOnly = false;
            }

            List<ITellerixRecord> tellerixOutlookAcknowledgeList = new List<ITellerixRecord>();
            List<IOLRecord> outlookTellerixAcknowledgeList = new List<IOLRecord>();

            // Process multiple Outlook matches
            foreach (KeyValuePair<IOLRecord, ITellerixRecord> pair in matchResults.MultipleOutlookMatchList)
            {
                // A record with several matches is logged as an error and removed from both create
                // lists, so it is neither created nor mapped.
                MultipleMatchesException ex = new MultipleMatchesException(pair.Value.Id);
                SyncErrors.AddMatchError(new Pair<Pair<IOLRecord, ITellerixRecord>, Exception>(
                    new Pair<IOLRecord, ITellerixRecord>(pair.Key, pair.Value), ex));

                IList<IOLRecord> olRecord = matchParameters.OutlookRecords;
                IOLRecord outlookObj = olRecord.FirstOrDefault(frec => pair.Key.Id.Equals(frec.Id));
                if (outlookObj != null)
                {
                    matchParameters.OutlookRecords.Remove(outlookObj);
                }

                IList<ITellerixRecord> tellerixRecord = matchParameters.TellerixRecords;
                ITellerixRecord tellerixObj = tellerixRecord.FirstOrDefault(frec => pair.Value.Id.Equals(frec.Id));
                if (tellerixObj != null)
                {
                    matchParameters.TellerixRecords.Remove(tellerixObj);
                }

                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(CultureInfo.InvariantCulture, ex.Message);

                    logger.DebugFormat(CultureInfo.InvariantCulture, "Multiple Outlook match - {0} - Outlook record: {1} Salesforce record: {2}",
                        pair.Key.DisplayName, pair.Key.Id.ToString(), pair.Value.Id.ToString());
                }
            }

            // Process multiple TELLERIX matches
            foreach (KeyValuePair<TellerixRecordId, IOLRecord> pair in matchResults.MultipleTellerixMatchList)
            {
                MultipleMatchesException ex = new MultipleMatchesException(pair.Key);
                SyncErrors.AddMatchError(new Pair<Pair<IOLRecord, ITellerixRecord>, Exception>(
                    new Pair<IOLRecord, ITellerixRecord>(pair.Value, (ITellerixRecord)new TellerixRecord(pair.Key)), ex));

                IList<IOLRecord> olRecord = matchParameters.OutlookRecords;
                IOLRecord outlookObj = olRecord.FirstOrDefault(frec => pair.Value.Id.Equals(frec.Id));
                if (outlookObj != null)
                {
                    matchParameters.OutlookRecords.Remove(outlookObj);
                }

                IList<ITellerixRecord> tellerixRecord = matchParameters.TellerixRecords;
                ITellerixRecord tellerixObj = tellerixRecord.FirstOrDefault(frec => pair.Key.Equals(frec.Id));
                if (tellerixObj != null)
                {
                    matchParameters.TellerixRecords.Remove(tellerixObj);
                }
                
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat(CultureInfo.InvariantCulture, ex.Message);

                    logger.DebugFormat(CultureInfo.InvariantCulture, "Multiple Salesforce match - {0} - Outlook record: {1} Salesforce record: {2}",
                        pair.Key.ToString(), pair.Value.Id.ToString(), pair.Key.ToString());
                }
            }

            // process general matches
            foreach (KeyValuePair<IOLRecord, ITellerixRecord> pair in matchResults.MatchList)
            {
                ITellerixRecord tellerixRecord = pair.Value;
                IOLRecord outlookRecord = pair.Key;
               
                // Do not handle any further matching for this record if this is a mobile update
                // just to detect updates only
                bool ismobileIDmatch = matchResults.MobileMarkedRecordList.Contains(tellerixRecord.Id);

                // if this is a master match we need to remove the master match from the 
                // record lists
                if (ismobileIDmatch == false)
                {
                    IList<ITellerixRecord> tellerixRecord1 = matchParameters.TellerixRecords;
                    ITellerixRecord tellerixObj = tellerixRecord1.FirstOrDefault(frec => tellerixRecord.Id.Equals(frec.Id));
                    if (tellerixObj != null)
                    {
                        matchParameters.TellerixRecords.Remove(tellerixObj);
                    }
                }

                IOLRecord outlookObj1 = matchParameters.OutlookRecords.FirstOrDefault(frec => outlookRecord.Id.Equals(frec.Id));
                if (outlookObj1 != null)
                {
                    matchParameters.OutlookRecords.Remove(outlookObj1);
                }

                if (masterMatchOnly)
                {
                    // Handle updates first
                    if (ismobileIDmatch == false)
                    {
                        tellerixUpdateList.Add(tellerixRecord);
                    }

                    if (this.UpdatingTellerix == true)
                    {
                        outlookTellerixAcknowledgeList.Add(outlookRecord);
                    }
                }
                else
                {
                    outlookUpdateList.Add(outlookRecord);

                    // no acknowledge for ONLY mobile records that has not changed
                    if (ismobileIDmatch == false && this.UpdatingOutlook == true)
                    {
                        tellerixOutlookAcknowledgeList.Add(tellerixRecord);
                    }
                }

                if (ismobileIDmatch == true && this.SyncEntityType == TellerixOlEntityType.Contact)
                {
                    if (ContactSyncEngine.IsB2IOrg(TellerixSession, TellerixOlEntityType.Contact))
                    {
                        // there is a need to match the B2I contact's setting of IsPersonAccount to the one that is obtained from the Account
                        ((TellerixContact)tellerixRecord).IsPersonAccount = matchResults.MobileMarkedRecordIsPersonAccountList[tellerixRecord.Id];
                    }
                }

                // add to list of already synced records
                SyncedMappingItem mappingRecord = SyncedMappingItemPersistenceFactory.CreateRecord(SyncEntityType);
                mappingRecord.SalesforceId = tellerixRecord.Id;
                mappingRecord.OutlookId = outlookRecord.Id;
                mappingRecord.SetFields(outlookRecord, tellerixRecord);

                // Add throws if the same Outlook record appears twice in the match list.
                mappedAlreadyMatchedRecordList.Add(outlookRecord.Id, mappingRecord);
            }

            // Update table with matched records (i.e. skip them next time)
            if (mappedAlreadyMatchedRecordList.Count > 0)
            {
                // Acknowledgements and new mappings commit together so matched records are skipped
                // next time.
                using (TransactionScope capsulatedActions = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                    if (BidirectionSync)
                    {
                        // Ack and enqueue all updated records from our alternate feed            
                        if (masterMatchOnly)
                        {
                            outlookConnector.AcknowledgeChangedData(outlookTellerixAcknowledgeList, new List<IOLRecord>(),
                                                                new List<IOLRecord>());
                        }
                        else
                        {
                            tellerixConnector.AcknowledgeChangedData(tellerixOutlookAcknowledgeList, new List<ITellerixRecord>(),
                                                                 new List<ITellerixRecord>());
                        }
                    }

                    StoreRecordMappings(mappedAlreadyMatchedRecordList);

                    capsulatedActions.Complete();
                }
            }

            ProcessMatchedRecordsMobileMarkedRecords(matchResults.MobileMarkedRecordList);
        }

        private void ProcessMatchedRecordsMobileMarkedRecords(ICollection<TellerixRecordId> markRecordIdList)
        {
            // if no mobile records were marked as updated don't need to process anything
            if (markRecordIdList.Count == 0)
            {
                return;
            }

            // otherwise, convert each of the markRecord ids into Tellerix records
            // and add them to a list that's to be passed into the TellerixConnector
            // for an update to the Tellerix database.
            IList<ITellerixRecord> updateRecordList = new List<ITellerixRecord>();

            foreach (TellerixRecordId recordId in markRecordIdList)
            {
                updateRecordList.Add(new TellerixRecord(recordId));
            }

            // mark the specified IDs as updated in the TELLERIX history table.
            TellerixConnector.UpdateRecordsHistory(updateRecordList, Source.Outlook);
        }

        ///<summary>
        /// Processes Outlook undeleted records
        ///</summary>
        ///<param name="outlookChanges">The changed data obtained from Outlook about its items that need to be synced</param>
        ///<param name="matchResults">The match results between Outlook and Tellerix</param>
        private void ProcessUndeletedRecords(ChangedDataResult<IOLRecord> outlookChanges, MatchResults matchResults)
        {
            // Remapping and list removal share one transaction for the mapping store.
            using (TransactionScope capsulatedScope = new TransactionScope())
            {
                // delete ignored item from outlook changed data
                foreach (KeyValuePair<IOLRecord, TellerixRecordId> pair in matchResults.IgnoreOutlookRecordsList)
                {
                    if (pair.Value != null)
                    {
                        SyncedMappingItem ignoredItem = this.MappingPersistence.GetItem(pair.Value);
                        if (ignoredItem != null)
                        {
                            Logger.InfoFormat(CultureInfo.InvariantCulture, "Checking if the following record has been undeleted: Outlook ID: {0}; Outlook DisplayName: {1}; TELLERIX ID: {2}",
                                pair.Key.Id, pair.Key.DisplayName, pair.Value.ToString());
                            int index = -1;
                            for (int i = 0; i < outlookChanges.DeletedItems.Count; i++)
                            {
                                // Only the first deleted item whose id equals the old mapped
                                // Outlook id is remapped.
                                if (outlookChanges.DeletedItems[i].Id == ignoredItem.OutlookId)
                                {
                                    Logger.InfoFormat(CultureInfo.InvariantCulture, "Remapping deleted Outlook record {0},{1} to new Outlook record {2},{3}",
                                        ignoredItem.OutlookId, ignoredItem.OutlookDisplayName, pair.Key.DisplayName, pair.Key.Id);
                                    ignoredItem.OutlookId = pair.Key.Id;
                                    this.MappingPersistence.UpdateOrInsertItem(ignoredItem);
                                    index = i;
                                    break;
                                }
                            }

                            if (index >= 0)
                            {
                                Logger.InfoFormat(CultureInfo.InvariantCulture, "Removing the following Outlook record from deletes list: {0},{1}", outlookChanges.DeletedItems[index].DisplayName, outlookChanges.DeletedItems[index].Id);
                                // A remapped record leaves the deletes and its new copy leaves the
                                // creates, so neither reaches Tellerix.
                                outlookChanges.DeletedItems.RemoveAt(index);
                                index = -1;
                                for (int i = 0; i < outlookChanges.CreatedItems.Count; i++)
                                {
                                    if (outlookChanges.CreatedItems[i].Id == pair.Key.Id)
                                    {
                                        index = i;
                                        break;
                                    }
                                }

                                if (index >= 0)
                                {
                                    Logger.InfoFormat(CultureInfo.InvariantCulture, "Removing the following Outlook record from creates list: {0},{1}", outlookChanges.CreatedItems[index].DisplayName, outlookChanges.CreatedItems[index].Id);
                                    outlookChanges.CreatedItems.RemoveAt(index);
                                }
                            }
                        }
                    }
                }

                capsulatedScope.Complete();
            }
        }
    }
}
