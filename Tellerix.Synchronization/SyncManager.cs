/*
 * Coordinates one synchronization run between an Outlook session and a Tellerix server session,
 * with one sync engine for each entity type that is both enabled and requested. Start takes the
 * start/cancel lock and resets history for entities marked for resync. It then initializes the
 * server connector and spawns a worker thread. The worker builds the engines, pushes pending
 * association and account changes into them, runs each engine in turn, and finalizes server data
 * while clearing resync flags inside one transaction scope. The delayed-delete methods reuse the
 * engines kept from the last run on a new worker thread. Status changes are guarded by statusLock
 * and raised as events, while the engine map also serves as the lock for parameters, the top
 * exception and per-entity progress.
 */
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
using System.Globalization;
using System.Threading;
using System.Transactions;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Cancellation comes from CancelableOperation: Cancel calls base.Cancel, and the worker loops
    /// call CheckCanceled before each engine step, rethrowing OperationCanceledException to a catch
    /// that sets Canceled. Only one run may be active at a time; starting while Running or
    /// Canceling throws SyncManagerException.
    /// </summary>
    public sealed class SyncManager : CancelableOperation, IDisposable
    {
        /// <summary>
        /// Upper bound for the Join in Cancel; multiplied by 1000 it gives 60000 milliseconds of
        /// waiting before the worker thread is aborted.
        /// </summary>
        private const int MaxSyncEngineCancelWaitSeconds = 60;
        private readonly IOLSession outlookSession;
        private readonly ITellerixSession tellerixSession;
        private readonly log4net.ILog logger;
        /// <summary>
        /// Guards only the status field; Cancel also holds it while switching to Canceling and
        /// raising the base cancel flag, so a Status read on another thread waits until both are
        /// done.
        /// </summary>
        private readonly object statusLock = new object();
        /// <summary>
        /// Serializes Start, Cancel and the delayed-delete starters so the running check and the
        /// switch to Running happen as one step; Monitor locks are reentrant, so Start can call
        /// Synchronize, which takes it again.
        /// </summary>
        private readonly object startCancelLock = new object();
        /// <summary>
        /// Source of entity configurations and local advanced-option setters; every setter taken
        /// from it here is disposed by a using block.
        /// </summary>
        private readonly ConfigurationProvider configProvider;
        /// <summary>
        /// Cached entry ID of Outlook's default Deleted Items folder, loaded on first need by
        /// InitDeletedItemsFolder and compared with each sync folder's parent.
        /// </summary>
        private OLRecordId delItemsFolderId;
        /// <summary>
        /// Server time read when a run starts; CheckForNewAssociationItems counts association queue
        /// changes made on the server since this moment.
        /// </summary>
        private DateTime syncStartedServerTime;
        /// <summary>
        /// Engines for the current run keyed by entity type. As a SortedList it iterates in
        /// ascending TellerixOlEntityType order, which fixes the order engines start in. The map
        /// object is also the lock for topException, syncParameters and syncEntityProgress.
        /// </summary>
        private IDictionary<TellerixOlEntityType, ISyncEngine> syncEngines;
        private bool disposed;
        private SyncManagerStatus status;
        /// <summary>
        /// Worker for the latest run or delayed-delete pass; Cancel joins it and may abort it.
        /// </summary>
        private Thread syncThread;
        private Exception topException;
        private SyncParameters syncParameters;
        /// <summary>
        /// Per-entity progress, created with each engine or by HandleSyncEngineException when an
        /// entity fails before it has one; entries stay after the run until the next
        /// ClearSyncEngines.
        /// </summary>
        private IDictionary<TellerixOlEntityType, SyncEntityProgress> syncEntityProgress;
        /// <summary>
        /// Configurations owned by this manager: ClearEnabledSyncEntityConfigs disposes every entry
        /// before emptying the list, and GetEnabledSyncEntityConfigs only refills an empty list.
        /// </summary>
        private IList<ITellerixSyncEntityConfiguration> enabledSyncEntityConfigs;

        /// <summary>
        /// Both sessions are required. The logger is set before SetSyncStatus because a status
        /// change is logged; no handler can be attached yet, so no status event reaches anyone
        /// here.
        /// </summary>
        public SyncManager(IOLSession outlookSession, ITellerixSession tellerixSession)
        {
            ErrorCheck.NotNull(outlookSession, "outlookSession");
            ErrorCheck.NotNull(tellerixSession, "tellerixSession");

            this.logger = LoggerFactory.GetLogger(LoggerType.SyncEngine);
            SetSyncStatus(SyncManagerStatus.NotStarted);

            this.outlookSession = outlookSession;
            this.tellerixSession = tellerixSession;

            this.syncEngines = new SortedList<TellerixOlEntityType, ISyncEngine>();
            this.syncEntityProgress = new SortedList<TellerixOlEntityType, SyncEntityProgress>();
            this.configProvider = new ConfigurationProvider();
            this.enabledSyncEntityConfigs = new List<ITellerixSyncEntityConfiguration>();

            // With both maps still empty this disposes nothing; it only leaves syncParameters and
            // topException null.
            ClearSyncEngines();
        }

        /// <summary>
        /// Occurs when the sync status of the synchronization manager changes.
        /// </summary>
        public event EventHandler<SyncManagerStatusChangeEventArgs> SyncStatusChanged;

        /// <summary>
        /// Occurs when the sync status of one of the sync engines changes.
        /// </summary>
        public event EventHandler<SyncEngineStatusChangeEventArgs> SyncEngineStatusChanged;

        /// <summary>
        /// Raised for each change to an engine's progress error list while that engine's call is
        /// running; the handler is attached before each engine call and detached in finally.
        /// </summary>
        public event EventHandler<SyncErrorsChangedEventArgs> SyncErrorsChanged;

        /// <summary>
        /// Gets the current sync status of the synchronization manager.
        /// </summary>
        public SyncManagerStatus Status
        {
            get
            {
                // Reading Status after Dispose throws ObjectDisposedException, so anything that
                // reads it, such as Cancel, also throws once disposed.
                CheckObjectDisposed();
                lock (statusLock)
                {
                    return status;
                }
            }
        }

        /// <summary>
        /// The latest failure of the manager itself rather than of a single engine, read and
        /// written under the engine lock; ClearSyncEngines resets it to null at the start of each
        /// run.
        /// </summary>
        public Exception TopException
        {
            get
            {
                lock (syncEngines)
                {
                    return topException;
                }
            }

            private set
            {
                lock (syncEngines)
                {
                    // SyncEngineBaseException instances and null are stored as they are; anything
                    // else is wrapped in a SyncManagerException with the same message and the
                    // original as inner exception. For example, an InvalidOperationException
                    // becomes a SyncManagerException whose InnerException is that
                    // InvalidOperationException.
                    if (value is SyncEngineBaseException || value == null)
                    {
                        this.topException = value;
                    }
                    else
                    {
                        this.topException = new SyncManagerException(value.Message, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the parameters with which the sync is running.
        /// </summary>
        public SyncParameters SyncParameters
        {
            get
            {
                lock (syncEngines)
                {
                    return syncParameters;
                }
            }

            private set
            {
                lock (syncEngines)
                {
                    this.syncParameters = value;
                }
            }
        }

        /// <summary>
        /// True only for Running and Canceling; every other status, such as Finished, Errored or
        /// SyncNotAllowed, counts as not running, so a new run may start.
        /// </summary>
        public static bool IsRunningSyncStatus(SyncManagerStatus syncManagerStatus)
        {
            return syncManagerStatus == SyncManagerStatus.Running ||
                   syncManagerStatus == SyncManagerStatus.Canceling;
        }

        /// <summary>
        /// Returns null when no progress entry exists for the entity, for example before its engine
        /// was built or after ClearSyncEngines emptied the map.
        /// </summary>
        public ISyncEntityProgress GetSyncEntityProgress(TellerixOlEntityType syncEntity)
        {
            lock (syncEngines)
            {
                SyncEntityProgress progress = null;
                syncEntityProgress.TryGetValue(syncEntity, out progress);
                return progress;
            }
        }

        /// <summary>
        /// Cancels the sync.
        /// </summary>
        public override void Cancel()
        {
            CheckObjectDisposed();
            lock (this.startCancelLock)
            {
                SyncManagerStatus status = this.Status;
                // Only a Running manager is canceled; any other status, including a Cancel already
                // in progress, is logged and ignored, so repeated calls do nothing.
                if (!IsRunningSyncStatus(status) || status == SyncManagerStatus.Canceling)
                {
                    this.logger.DebugFormat("Cancel call ignored in Sync Manager as current status is [{0}].", status);
                    return;
                }

                lock (this.statusLock)
                {
                    // SetSyncStatus takes statusLock again, which works because Monitor locks are
                    // reentrant on the same thread.
                    SetSyncStatus(SyncManagerStatus.Canceling);
                    base.Cancel();
                }

                // The base flag only stops the worker loops at their next CheckCanceled; each
                // engine is also told to cancel, including the one currently running.
                lock (syncEngines)
                {
                    // Cancel all of the sync engines.
                    foreach (KeyValuePair<TellerixOlEntityType, ISyncEngine> pair in this.syncEngines)
                    {
                        if (pair.Value != null)
                        {
                            pair.Value.Cancel();
                        }
                    }
                }

                // Now wait for the sync manager to cancel the sync threads.
                // If the thread doesn't finish quickly enough...
                if (this.syncThread != null &&
                    this.syncThread.IsAlive &&
                    !this.syncThread.Join(MaxSyncEngineCancelWaitSeconds * 1000))
                {
                    // Reached when the worker is still alive after 60 seconds, since Join returns
                    // false on timeout. The worker's catch for ThreadAbortException then sets
                    // status Canceled.
                    this.logger.Error("Abort being called for thread as it did not stop in specified time.");

                    // ...kill the runaway thread.
                    this.syncThread.Abort();
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes of the sync manager and its sync engines,
        /// forcing them to cancel if they are still running.
        /// </summary>
        public void Dispose()
        {
            // Cancel runs only on the first Dispose, because Status would throw
            // ObjectDisposedException afterwards. A SyncEngineBaseException from cancelling is
            // swallowed so cleanup still runs; other exceptions escape before disposed is set.
            if (!disposed)
            {
                try
                {
                    Cancel();
                }
                catch (SyncEngineBaseException)
                {
                }
            }

            //clean any resources
            ClearSyncEngines();
            // Disposes the owned entity configurations; a second Dispose is harmless because both
            // lists are already empty.
            ClearEnabledSyncEntityConfigs();
            disposed = true;

            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Starts synchronizing.
        /// </summary>
        public void Start()
        {
            // Runs with a SyncParameters built from two fixed arguments; every rule of a run is in
            // the overload.
            Start(new SyncParameters(true, false));
        }

        public void Start(SyncParameters syncParameters)
        {
            ErrorCheck.NotNull(syncParameters, "syncParameters");
            CheckObjectDisposed();

            lock (this.startCancelLock)
            {
                // The reset happens under startCancelLock together with Synchronize, so a Cancel
                // cannot slip in between the reset and the running check.
                base.CancelReset();
                this.Synchronize(syncParameters);
            }
        }

        /// <summary>
        /// Initializes server connector data for all entity flags with the three boolean options
        /// off, without building engines or setting Running. A cancel sets status Canceled; a
        /// continuable error is stored as TopException with status Errored, and non-continuable
        /// errors propagate to the caller.
        /// </summary>
        public void CheckDescribeMobileConfigurationDataForNonSynchronizationConfiguration()
        {
            try
            {
                lock (this.startCancelLock)
                {
                    base.CancelReset();
                    TellerixSyncConnector.InitializeData(this.tellerixSession, false, false, false, TellerixOlEntityTypeMetadata.AllEntityFlags);
                }
            }
            catch (OperationCanceledException)
            {
                this.logger.Info("Sync Manager Canceled");
                this.SetSyncStatus(SyncManagerStatus.Canceled);
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                this.logger.ErrorFormat("An error occurred in getting Outlook Configuration data from server: {0}", ex.ToString());
                this.TopException = ex;
                this.SetSyncStatus(SyncManagerStatus.Errored);
            }
        }

        /// <summary>
        /// Starts a pass that calls ApplyDelayedDeletesToTellerix on each engine kept from the last
        /// run. syncEngines is not rebuilt here, so the pass acts on whatever the previous
        /// Synchronize left. Throws SyncManagerException if a run is active.
        /// </summary>
        public void ProceedWithDelayedDeletes()
        {
            lock (startCancelLock)
            {
                if (IsRunningSyncStatus(this.Status))
                {
                    throw new SyncManagerException(Tellerix.Synchronization.Properties.Resources.SyncManagerAlreadyRunning);
                }

                this.SetSyncStatus(SyncManagerStatus.Running);
                this.syncThread = new Thread(this.RunDelayedDeletes);
                this.syncThread.Name = "SyncThread.DelayedDeletes";
                this.syncThread.SetApartmentState(ApartmentState.MTA);
                this.syncThread.Start();
            }
        }

        /// <summary>
        /// Same as ProceedWithDelayedDeletes, but each engine gets
        /// DoNotApplyDelayedDeletesToTellerix; both worker threads share one name.
        /// </summary>
        public void DoNotProceedWithDelayedDeletes()
        {
            lock (startCancelLock)
            {
                if (IsRunningSyncStatus(this.Status))
                {
                    throw new SyncManagerException(Tellerix.Synchronization.Properties.Resources.SyncManagerAlreadyRunning);
                }

                this.SetSyncStatus(SyncManagerStatus.Running);
                this.syncThread = new Thread(this.RunDoNotProceedWithDelayedDeletes);
                this.syncThread.Name = "SyncThread.DelayedDeletes";
                this.syncThread.SetApartmentState(ApartmentState.MTA);
                this.syncThread.Start();
            }
        }

        /// <summary>
        /// Stores the exception on the entity's progress, creating the entry when the entity has
        /// none yet, logs it, and raises an engine status change with this manager as sender.
        /// Because that sender is not a SyncEngine, FireSyncEngineSyncStatusChanged forwards it
        /// whatever its status.
        /// </summary>
        private void HandleSyncEngineException(Exception e, TellerixOlEntityType syncEntityType)
        {
            lock (this.syncEngines)
            {
                if (!this.syncEntityProgress.ContainsKey(syncEntityType) || this.syncEntityProgress[syncEntityType] == null)
                {
                    this.syncEntityProgress[syncEntityType] = new SyncEntityProgress(e, this.SyncParameters);
                }
                else
                {
                    this.syncEntityProgress[syncEntityType].TopLevelException = e;
                }
            }

            this.logger.Error(Tellerix.Synchronization.Properties.Resources.SyncEngineError, e);

            this.FireSyncEngineSyncStatusChanged(this, new SyncEngineStatusChangeEventArgs(syncEntityType, SyncEngineStatus.Errored, SyncEngineStatus.NotStarted));
        }

        /// <summary>
        /// Worker body for DoNotProceedWithDelayedDeletes; its flow matches RunDelayedDeletes step
        /// for step.
        /// </summary>
        private void RunDoNotProceedWithDelayedDeletes()
        {
            try
            {
                foreach (KeyValuePair<TellerixOlEntityType, ISyncEngine> pair in this.syncEngines)
                {

                    ISyncEngine engine = pair.Value;

                    try
                    {
                        // Checked before each engine so a Cancel stops the loop between engines;
                        // the rethrow below hands OperationCanceledException to the outer catch,
                        // which sets Canceled.
                        base.CheckCanceled();
                        engine.SyncStatusChanged += this.FireSyncEngineSyncStatusChanged;
                        // Every engine in syncEngines needs a progress entry, since the SortedList
                        // indexer throws KeyNotFoundException for a missing key.
                        this.syncEntityProgress[pair.Key].SyncErrors.SyncErrorsChanged += FireSyncEngineSyncErrorsChanged;
                        engine.DoNotApplyDelayedDeletesToTellerix();
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        // A continuable error is recorded against this entity only, and the loop
                        // moves on to the next engine; non-continuable errors escape the worker.
                        if (ExceptionAnalyzer.IsNonContinuableError(e))
                        {
                            throw;
                        }

                        HandleSyncEngineException(e, pair.Key);
                    }
                    finally
                    {
                        // Detaching in finally means an engine's events reach listeners only while
                        // its own call is running.
                        engine.SyncStatusChanged -= this.FireSyncEngineSyncStatusChanged;
                        this.syncEntityProgress[pair.Key].SyncErrors.SyncErrorsChanged -= FireSyncEngineSyncErrorsChanged;
                    }
                }

                // FinalizeData and the resync flag resets share one scope with the longest
                // possible timeout. If either throws, Complete is skipped, the scope rolls back
                // enlisted work and the outer catch sets Errored.
                using (var txnBlock = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                    TellerixSyncConnector.FinalizeData(this.tellerixSession);

                    foreach (KeyValuePair<TellerixOlEntityType, ISyncEngine> engine in this.syncEngines)
                    {
                        ISyncEngine syncEngine = engine.Value;
                        if (syncEngine != null)
                        {
                            // Clearing the resync flag after a completed pass keeps the next run's
                            // InitTellerixSyncConnector from resetting this entity's history
                            // again.
                            this.SetResyncSyncFlag(syncEngine, false);
                        }
                    }

                    txnBlock.Complete();
                }

                // Finished is set even when some engines failed continuably; those failures are
                // kept only in their progress entries.
                SetSyncStatus(SyncManagerStatus.Finished);
            }
            catch (OperationCanceledException)
            {
                logger.Info("Sync Canceled");
                SetSyncStatus(SyncManagerStatus.Canceled);
            }
            catch (ThreadAbortException)
            {
                // ThreadAbortException is raised again at the end of this catch block, so the
                // thread still ends after the status is set to Canceled.
                logger.Info("Sync Aborted");
                SetSyncStatus(SyncManagerStatus.Canceled);
            }
            catch (Exception e)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(e))
                {
                    throw;
                }

                // Only failures outside a single engine land here, such as a FinalizeData error or
                // a setter failure.
                TopException = e;
                logger.ErrorFormat("An error occurred in sync thread: {0}", e.ToString());
                SetSyncStatus(SyncManagerStatus.Errored);
            }
        }

        /// <summary>
        /// Worker for ProceedWithDelayedDeletes: each kept engine applies its delayed deletes, then
        /// server data is finalized and resync flags cleared, as at the end of a normal run.
        /// </summary>
        private void RunDelayedDeletes()
        {
            try
            {
                foreach (KeyValuePair<TellerixOlEntityType, ISyncEngine> pair in this.syncEngines)
                {

                    ISyncEngine engine = pair.Value;

                    try
                    {
                        base.CheckCanceled();
                        engine.SyncStatusChanged += this.FireSyncEngineSyncStatusChanged;
                        this.syncEntityProgress[pair.Key].SyncErrors.SyncErrorsChanged += FireSyncEngineSyncErrorsChanged;
                        engine.ApplyDelayedDeletesToTellerix();
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        if (ExceptionAnalyzer.IsNonContinuableError(e))
                        {
                            throw;
                        }

                        HandleSyncEngineException(e, pair.Key);
                    }
                    finally
                    {
                        engine.SyncStatusChanged -= this.FireSyncEngineSyncStatusChanged;
                        this.syncEntityProgress[pair.Key].SyncErrors.SyncErrorsChanged -= FireSyncEngineSyncErrorsChanged;
                    }
                }

                using (var txnBlock = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                    TellerixSyncConnector.FinalizeData(this.tellerixSession);

                    foreach (KeyValuePair<TellerixOlEntityType, ISyncEngine> pair in this.syncEngines)
                    {
                        ISyncEngine engine = pair.Value;
                        if (engine != null)
                        {
                            this.SetResyncSyncFlag(engine, false);
                        }
                    }

                    txnBlock.Complete();
                }

                SetSyncStatus(SyncManagerStatus.Finished);
            }
            catch (OperationCanceledException)
            {
                logger.Info("Sync Canceled");
                SetSyncStatus(SyncManagerStatus.Canceled);
            }
            catch (ThreadAbortException)
            {
                logger.Info("Sync Aborted");
                SetSyncStatus(SyncManagerStatus.Canceled);
            }
            catch (Exception e)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(e))
                {
                    throw;
                }

                TopException = e;
                logger.ErrorFormat("An error occurred in sync thread: {0}", e.ToString());
                SetSyncStatus(SyncManagerStatus.Errored);
            }
        }

        /// <summary>
        /// Worker body of a normal run, in four phases. It builds engines for enabled and requested
        /// entities, stops early when the configuration is incomplete or nothing is left to sync,
        /// and pushes pending association and account changes to the engines. Then it runs each
        /// engine and finalizes. The local options setter stays open for the whole build phase and
        /// is disposed before engines start.
        /// </summary>
        private void RunSyncEngines()
        {
            logger.Debug("Thread Started");
            // Counts enabled configs whose folder lookup succeeded, whether or not an engine was
            // made for them; it is compared with the enabled list after the build loop.
            int syncedTellerixEntityCount = 0;
            try
            {
                using (ILocalAdvancedOptionsConfigurationSetter localConfig = configProvider.GetLocalAdvancedOptionsConfigurationSetter())
                {
                    // Create the sync engines.
                    foreach (ITellerixSyncEntityConfiguration config in this.enabledSyncEntityConfigs)
                    {
                        try
                        {
                            // Check for canceled, because the initialization could take a long time.
                            base.CheckCanceled();

                            // Throws FolderConfigurationNotValidException for a missing,
                            // unreadable or deleted folder; the catch below records it, and the
                            // counter is not incremented for this config.
                            IList<IOLSyncFolderConfiguration> entityFolders = this.GetOutlookLocalSyncFolders(localConfig, config.SyncEntityType);

                            syncedTellerixEntityCount++;

                            TellerixOlEntityTypeFlag entityTypeFlag;
                            // The flag enum is parsed by name, case-insensitively, so every
                            // TellerixOlEntityType member must have a TellerixOlEntityTypeFlag
                            // member with the same name. Otherwise the entity fails as
                            // unsupported.
                            if (Enum.TryParse<TellerixOlEntityTypeFlag>(config.SyncEntityType.ToString(), true, out entityTypeFlag))
                            {
                                // The engine is created only when every bit of this entity's flag
                                // is set in EntitiesToSync. A configured but unrequested entity is
                                // logged and skipped, and it still counts toward
                                // syncedTellerixEntityCount.
                                if ((this.SyncParameters.EntitiesToSync & entityTypeFlag) == entityTypeFlag)
                                {
                                    SyncEngine engine = SyncEngineFactory.Create(this.outlookSession, this.tellerixSession, config, entityFolders);

                                    lock (this.syncEngines)
                                    {
                                        // Add the engine to the list for syncing.
                                        syncEngines[config.SyncEntityType] = engine;
                                        // Each stored engine gets its progress entry in the same
                                        // lock, and the start loop below relies on it when it
                                        // indexes syncEntityProgress by key.
                                        syncEntityProgress[config.SyncEntityType] = new SyncEntityProgress(engine, this.syncParameters);
                                    }
                                }
                                else
                                {
                                    logger.InfoFormat(
                                        CultureInfo.InvariantCulture,
                                        "Sync Engine for Sync Entity Type {0}, although configured, was not scheduled for synchronization; skipping",
                                        config.SyncEntityType);
                                }
                            }
                            else
                            {
                                // Thrown when the entity type's name has no matching flag; it is
                                // caught below like any other per-entity failure.
                                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Sync engine type {0} does not seem to be supported.", config.SyncEntityType));
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception e)
                        {
                            if (ExceptionAnalyzer.IsNonContinuableError(e))
                            {
                                throw;
                            }

                            // The entity is recorded as failed and dropped from syncEngines; the
                            // removal only matters if the engine was stored before the failure.
                            HandleSyncEngineException(e, config.SyncEntityType);
                            syncEngines.Remove(config.SyncEntityType);
                        }
                    }
                }

                // syncedTellerixEntityCount is incremented only after the folder lookup succeeds.
                // When any enabled entity has an invalid folder, the counts differ and the whole
                // sync stops as configuration invalid rather than running a partial set.
                if (this.enabledSyncEntityConfigs.Count != syncedTellerixEntityCount)
                {
                    this.SetSyncStatus(SyncManagerStatus.SyncConfigurationInvalid);
                    return;
                }

                // Example: two configs are enabled but EntitiesToSync holds neither flag. Both
                // count toward the total, so the check above passes, yet no engine exists and the
                // run ends as SyncNotAllowed.
                if (this.syncEngines.Count == 0)
                {
                    this.SetSyncStatus(SyncManagerStatus.SyncNotAllowed);
                    return;
                }

                // Runs after every engine exists and before any starts, because it hands pending
                // account changes to every engine.
                this.PersistNonSyncedSalesforceEntityData();

                foreach (KeyValuePair<TellerixOlEntityType, ISyncEngine> pair in this.syncEngines)
                {

                    ISyncEngine engine = pair.Value;

                    try
                    {
                        base.CheckCanceled();
                        engine.SyncStatusChanged += this.FireSyncEngineSyncStatusChanged;
                        this.syncEntityProgress[pair.Key].SyncErrors.SyncErrorsChanged += FireSyncEngineSyncErrorsChanged;
                        // Engines run one after another on this thread in key order; a continuable
                        // failure in one does not stop the rest.
                        engine.Start();
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        if (ExceptionAnalyzer.IsNonContinuableError(e))
                        {
                            throw;
                        }

                        this.HandleSyncEngineException(e, pair.Key);
                    }
                    finally
                    {
                        engine.SyncStatusChanged -= this.FireSyncEngineSyncStatusChanged;
                        this.syncEntityProgress[pair.Key].SyncErrors.SyncErrorsChanged -= FireSyncEngineSyncErrorsChanged;
                    }
                }

                // Reached once all engine calls returned or failed continuably; the finalize step
                // and the flag resets run once for the whole run.
                using (var txnBlock = new TransactionScope(TransactionScopeOption.Required, TimeSpan.MaxValue))
                {
                    TellerixSyncConnector.FinalizeData(this.tellerixSession);

                    foreach (KeyValuePair<TellerixOlEntityType, ISyncEngine> engine in this.syncEngines)
                    {
                        ISyncEngine syncEngine = engine.Value;
                        if (syncEngine != null)
                        {
                            this.SetResyncSyncFlag(syncEngine, false);
                        }
                    }

                    txnBlock.Complete();
                }

                SetSyncStatus(SyncManagerStatus.Finished);
            }
            catch (OperationCanceledException)
            {
                logger.Info("Sync Canceled");
                SetSyncStatus(SyncManagerStatus.Canceled);
            }
            catch (ThreadAbortException)
            {
                // Even with abort, the try-finally block gets executed.
                logger.Info("Sync Aborted");
                SetSyncStatus(SyncManagerStatus.Canceled);
            }
            catch (Exception e)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(e))
                {
                    throw;
                }

                TopException = e;
                logger.ErrorFormat("An error occurred in sync thread: {0}", e.ToString());
                SetSyncStatus(SyncManagerStatus.Errored);
            }

            logger.Debug("Thread Finished");
        }

        /// <summary>
        /// Updates the association queue persistence for this session, then loads account changes
        /// and hands them to every engine through SendAssociationEntityUpdates. Managers are
        /// gathered in a list so the finally block disposes each one even when sending fails.
        /// </summary>
        private void PersistNonSyncedSalesforceEntityData()
        {
            using (TellerixAssociationQueueItemPersistenceManager associationQueueItemManager = new TellerixAssociationQueueItemPersistenceManager())
            {
                associationQueueItemManager.Update(this.tellerixSession, true, false);
            }

            IList<TellerixEntityPersistenceManager> associationEntityManagers = new List<TellerixEntityPersistenceManager>();
            try
            {
                TellerixAccountPersistenceManager accountManager = new TellerixAccountPersistenceManager();
                accountManager.Update(this.tellerixSession, false, false);
                associationEntityManagers.Add(accountManager);

                SendAssociationEntityUpdates(associationEntityManagers);
            }
            finally
            {
                foreach (TellerixEntityPersistenceManager associationEntityManager in associationEntityManagers)
                {
                    associationEntityManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Called when a resync reset any engine's history, so association queue and account
        /// history are reset to match.
        /// </summary>
        private void ResetNonSyncedSalesforceEntityData()
        {
            using (TellerixAssociationQueueItemPersistenceManager associationQueueItemManager = new TellerixAssociationQueueItemPersistenceManager())
            {
                associationQueueItemManager.ResetHistory(this.tellerixSession);
            }

            using (TellerixAccountPersistenceManager accountManager = new TellerixAccountPersistenceManager())
            {
                accountManager.ResetHistory(this.tellerixSession);
            }
        }

        /// <summary>
        /// Each manager's changes are delivered in their own transaction scope: every engine
        /// processes them in key order, and only then are they acknowledged. If an engine throws,
        /// AckChanges and Complete are skipped, the scope rolls back and the exception leaves the
        /// method, so those changes stay unacknowledged.
        /// </summary>
        private void SendAssociationEntityUpdates(IList<TellerixEntityPersistenceManager> associationEntityManagers)
        {
            foreach (TellerixEntityPersistenceManager associationEntityManager in associationEntityManagers)
            {
                using (TransactionScope txnBlock = new TransactionScope(TransactionScopeOption.Required))
                {
                    // Send the tellerix entity updates to the other sync engines.
                    foreach (KeyValuePair<TellerixOlEntityType, ISyncEngine> engineKVP in this.syncEngines)
                    {
                        ISyncEngine engine = engineKVP.Value;
                        engine.ProcessOtherEntityTellerixChanges(associationEntityManager.EntityType, associationEntityManager.LatestChanges);
                    }

                    // Confirm the changes now, so these operations are not retried later.
                    associationEntityManager.AckChanges(this.tellerixSession, false);

                    txnBlock.Complete();
                }
            }
        }

        /// <summary>
        /// Returns null when the provider has no configuration for the type or its direction is
        /// None. A non-null result belongs to the caller, which disposes it.
        /// </summary>
        private ITellerixSyncEntityConfiguration GetSyncEntityConfigurationIfEnabled(TellerixOlEntityType syncEntityType)
        {
            if (!this.configProvider.ContainsEntityType(syncEntityType))
            {
                // No sync configuration exists for this entity type.
                return null;
            }

            ITellerixSyncEntityConfiguration syncEntityConfig = this.configProvider.GetTellerixSyncEntityConfiguration(syncEntityType);
            if (syncEntityConfig.SyncDirection == SyncDirection.None)
            {
                // Skip this one by not setting its SyncEngines entry.
                return null;
            }
            else
            {
                return syncEntityConfig;
            }
        }


        /// <summary>
        /// Initialize the folder id of the deleted items folder
        /// </summary>
        private void InitDeletedItemsFolder()
        {
            // Loads the folder only while the cache is empty, and the store ID output is
            // discarded. If the lookup leaves the ID null, the next call tries again.
            if (delItemsFolderId == null)
            {
                OLRecordId storeId;
                outlookSession.GetDefaultFolder(OLEntityType.Deleted, out delItemsFolderId, out storeId);
            }
        }

        /// <summary>
        /// Validates the configured sync folder for one entity and returns it as a one-item list.
        /// Every failure surfaces as FolderConfigurationNotValidException, which callers catch per
        /// entity.
        /// </summary>
        private IList<IOLSyncFolderConfiguration> GetOutlookLocalSyncFolders(ILocalAdvancedOptionsConfigurationSetter localConfig, TellerixOlEntityType syncEntityType)
        {
            IOLSyncFolderConfiguration syncFolder = localConfig.GetClientSyncFolder(syncEntityType);
            if (syncFolder == null)
            {
                throw new FolderConfigurationNotValidException(syncEntityType);
            }

            InitDeletedItemsFolder();

            SolmeVan.IRDOFolder folder = null;
            try
            {
                folder = this.outlookSession.GetRawFolder(syncFolder.FolderId, syncFolder.StoreId);
            }
            catch (OLSessionException se)
            {
                this.logger.Error("Error retrieving folder for " + syncEntityType, se);
                throw new FolderConfigurationNotValidException(syncEntityType);
            }
            // The Deleted Items test compares only the folder's direct parent, so a folder sitting
            // directly in Deleted Items fails the check. The test is skipped when the Deleted
            // Items ID could not be loaded.
            if (folder == null || folder.Parent == null ||
                (this.delItemsFolderId != null && ((SolmeVan.IRDOFolder)folder.Parent).EntryID == this.delItemsFolderId.ToString()))
            {
                // If there are problems reading the saved ids or the folder was moved to Deleted Items folder, throw errors.
                // This way, the error will stay until the Folder ID was configured correctly. 
                throw new FolderConfigurationNotValidException(syncEntityType);
            }

            IList<IOLSyncFolderConfiguration> folders = new List<IOLSyncFolderConfiguration>();
            folders.Add(syncFolder);
            return folders;
        }

        /// <summary>
        /// Writes only when the stored flag is true and differs from the argument, so it can clear
        /// a set flag but never set one. Example: stored true with argument false writes false;
        /// stored false with argument true writes nothing.
        /// </summary>
        private void SetResyncSyncFlag(ISyncEngine syncEngine, bool flag)
        {
            using (ILocalAdvancedOptionsConfigurationSetter localConfig =
                this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                if (localConfig.IsResync(syncEngine.SyncEntityType) &&
                    localConfig.IsResync(syncEngine.SyncEntityType) != flag)
                {
                    localConfig.SetResync(syncEngine.SyncEntityType, flag);
                }
            }
        }

        /// <summary>
        /// Runs the preparation steps on the caller's thread, then hands the rest to
        /// RunSyncEngines. A continuable failure before the thread starts is caught here and
        /// becomes Canceled or Errored instead of propagating.
        /// </summary>
        private void Synchronize(SyncParameters syncParameters)
        {
            try
            {
                lock (startCancelLock)
                {
                    #region Parameter Checks
                    // check not already running
                    if (IsRunningSyncStatus(Status))
                    {
                        throw new SyncManagerException(Tellerix.Synchronization.Properties.Resources.SyncManagerAlreadyRunning);
                    }

                    // Running is set first and stays until the worker or a catch sets an end
                    // status, so another Start after this lock is released fails the running
                    // check.
                    SetSyncStatus(SyncManagerStatus.Running);
                    // Taken from the server so that later comparisons with server-side association
                    // queue changes use the server's clock.
                    this.syncStartedServerTime = this.tellerixSession.GetServerTimestamp();
                    #endregion

                    #region Actual Sync
                    this.ClearAssociations();
                    // Disposes the previous run's engines and clears progress, parameters and
                    // TopException. SyncParameters must be assigned after this call, because it
                    // sets them to null.
                    this.ClearSyncEngines();
                    this.SyncParameters = syncParameters;
                    this.ClearEnabledSyncEntityConfigs();
                    // Fills the enabled list, which InitTellerixSyncConnector reads to find
                    // entities marked for resync.
                    this.GetEnabledSyncEntityConfigs();
                    this.InitTellerixSyncConnector();
                    // The enabled list is rebuilt after the connector is initialized.
                    // InitTellerixSyncConnector removes entries whose resync failed, and
                    // InitializeData may change the configuration. The second read is also why
                    // each config is disposed by ClearEnabledSyncEntityConfigs before it is
                    // reread.
                    this.ClearEnabledSyncEntityConfigs();

                    this.GetEnabledSyncEntityConfigs();
                    // Spawn the thread that will run the sync.
                    this.syncThread = new Thread(this.RunSyncEngines);
                    this.syncThread.Name = "SyncThread";
                    this.syncThread.SetApartmentState(ApartmentState.MTA);
                    this.syncThread.Start();
                    #endregion
                }
            }
            catch (OperationCanceledException)
            {
                logger.Info("Sync Canceled");
                SetSyncStatus(SyncManagerStatus.Canceled);
                return;
            }
            catch (Exception e)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(e))
                {
                    throw;
                }

                logger.ErrorFormat("An error occurred in sync: {0}", e.ToString());
                this.TopException = e;
                SetSyncStatus(SyncManagerStatus.Errored);
            }
        }

        /// <summary>
        /// Returns the cached list when it already has entries, so callers clear it first to force
        /// a reread. Types whose configuration throws a continuable error are left out without any
        /// log entry.
        /// </summary>
        private IList<ITellerixSyncEntityConfiguration> GetEnabledSyncEntityConfigs()
        {
            if (this.enabledSyncEntityConfigs.Count != 0)
            {
                return this.enabledSyncEntityConfigs;
            }

            ITellerixSyncEntityConfiguration enabledSyncEntityConfigItem;
            foreach (TellerixOlEntityType syncEntityType in TellerixOlEntityTypeMetadata.TellerixSyncableEntityTypes)
            {
                try
                {
                    enabledSyncEntityConfigItem = this.GetSyncEntityConfigurationIfEnabled(syncEntityType);

                    if (enabledSyncEntityConfigItem != null)
                    {
                        this.enabledSyncEntityConfigs.Add(enabledSyncEntityConfigItem);
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionAnalyzer.IsNonContinuableError(ex))
                    {
                        throw;
                    }
                }
            }

            return this.enabledSyncEntityConfigs;
        }

        private void ClearEnabledSyncEntityConfigs()
        {
            // Each config is disposed before the list is emptied, since the list owns them.
            if (this.enabledSyncEntityConfigs.IsNull() || this.enabledSyncEntityConfigs.Count == 0)
            {
                return;
            }

            foreach (ITellerixSyncEntityConfiguration syncEntityConfig in this.enabledSyncEntityConfigs)
            {
                syncEntityConfig.Dispose();
            }
            this.enabledSyncEntityConfigs.Clear();
        }

        /// <summary>
        /// Builds a temporary engine for each enabled entity marked for resync, only to reset its
        /// history. It then initializes server connector data and tells it whether any history was
        /// reset. Failed entities are collected and removed in finally, because a List cannot be
        /// changed while foreach enumerates it.
        /// </summary>
        private void InitTellerixSyncConnector()
        {
            // If sync engines get created but then one of them throws an exception, dispose
            // of all the sync engines.
            bool syncFolderChange = false;
            IList<IDisposable> resyncEngines = new List<IDisposable>();
            IList<ITellerixSyncEntityConfiguration> invalidSyncEntityConfigurations = new List<ITellerixSyncEntityConfiguration>();
            try
            {
                using (ILocalAdvancedOptionsConfigurationSetter localConfig =
                    this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
                {
                    foreach (ITellerixSyncEntityConfiguration config in this.enabledSyncEntityConfigs)
                    {
                        // Check for canceled, because the initialization could take a long time.
                        base.CheckCanceled();

                        if (localConfig.IsResync(config.SyncEntityType))
                        {
                            try
                            {
                                IList<IOLSyncFolderConfiguration> entityFolders = this.GetOutlookLocalSyncFolders(localConfig, config.SyncEntityType);

                                SyncEngine engine = SyncEngineFactory.Create(this.outlookSession, this.tellerixSession, config, entityFolders);
                                // Added before ResetHistory so the engine is disposed in finally
                                // even if the reset throws.
                                resyncEngines.Add(engine);

                                logger.InfoFormat(CultureInfo.InvariantCulture, "Calling ResetHistory for {0}", config.SyncEntityType);
                                engine.ResetHistory();
                                // Set only after a successful reset; one success among several
                                // entities is enough to reset association and account history
                                // below.
                                syncFolderChange = true;
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (Exception e)
                            {
                                if (ExceptionAnalyzer.IsNonContinuableError(e))
                                {
                                    throw;
                                }

                                this.HandleSyncEngineException(e, config.SyncEntityType);
                                invalidSyncEntityConfigurations.Add(config);
                            }
                        }
                    }
                }
            }
            finally
            {
                // These engines exist only for the reset and are disposed here on every path,
                // including cancel.
                foreach (IDisposable engine in resyncEngines)
                {
                    engine.Dispose();
                }

                foreach (ITellerixSyncEntityConfiguration config in invalidSyncEntityConfigurations)
                {
                    this.enabledSyncEntityConfigs.Remove(config);
                }
            }

            if (syncFolderChange)
            {
                this.ResetNonSyncedSalesforceEntityData();
            }

            // Do this after syncEngine creation, so the differential folder config is cached.
            TellerixSyncConnector.InitializeData(this.tellerixSession, syncFolderChange, this.syncParameters.UseFullIncrementSync, this.syncParameters.ManuallyInitiated, this.syncParameters.EntitiesToSync);
        }

        /// <summary>
        /// Swaps the status under statusLock, then logs and raises SyncStatusChanged outside the
        /// lock only when the value changed; setting the same status twice raises nothing.
        /// </summary>
        private void SetSyncStatus(SyncManagerStatus status)
        {
            SyncManagerStatus oldStatus;

            lock (statusLock)
            {
                oldStatus = this.status;
                this.status = status;
            }

            if (oldStatus != status)
            {
                logger.DebugFormat("SyncManager status changed to {0}", status);
                FireStatusChangedEvent(status, oldStatus);
            }
        }

        /// <summary>
        /// Disposes the engines of every syncable entity type found in the map, then clears
        /// engines, progress, parameters and the top exception under the engine lock.
        /// </summary>
        private void ClearSyncEngines()
        {
            ISyncEngine syncEngine;
            lock (syncEngines)
            {
                foreach (TellerixOlEntityType syncEntityType in TellerixOlEntityTypeMetadata.TellerixSyncableEntityTypes)
                {
                    if (syncEngines.TryGetValue(syncEntityType, out syncEngine) &&
                        syncEngine != null)
                    {
                        syncEngine.Dispose();
                    }
                }

                syncEngines.Clear();
                syncEntityProgress.Clear();
                syncParameters = null;
                topException = null;
            }
        }

        private void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("SyncManager");
            }
        }

        /// <summary>
        /// Fires the status changed event.
        /// </summary>
        /// <param name="newStatus">The new status.</param>
        /// <param name="oldStatus">The old status.</param>
        private void FireStatusChangedEvent(SyncManagerStatus newStatus, SyncManagerStatus oldStatus)
        {
            EventHandler<SyncManagerStatusChangeEventArgs> handler;
            // The delegate is copied into a local so the null check and the call use the same
            // subscriber list.
            lock (this)
            {
                handler = SyncStatusChanged;
            }
            if (handler != null)
            {
                handler(this, new SyncManagerStatusChangeEventArgs(newStatus, oldStatus));
            }
        }

        /// <summary>
        /// Runs association post-processing for Finished and Errored engine statuses, then forwards
        /// the event. Errored events whose sender is a SyncEngine are not forwarded, while those
        /// raised by HandleSyncEngineException with this manager as sender are. Post-processing
        /// runs only when a SyncEngineStatusChanged handler is attached.
        /// </summary>
        private void FireSyncEngineSyncStatusChanged(object sender, SyncEngineStatusChangeEventArgs e)
        {
            EventHandler<SyncEngineStatusChangeEventArgs> handler;
            lock (this)
            {
                handler = SyncEngineStatusChanged;
            }

            if (handler != null)
            {
                // Example, with Task enabled: a Task engine raising Finished triggers the
                // association count check and the event is forwarded. The same engine raising
                // Errored stores a zero count, and the event is dropped.
                if (e.NewStatus == SyncEngineStatus.Finished || e.NewStatus == SyncEngineStatus.Errored)
                {
                    this.SyncEngineFinishedPostProcessing(e.SyncEntityType, e.NewStatus);
                }

                if ((!(sender is SyncEngine)) // Not a sync engine meaning it is from the outside
                    || e.NewStatus != SyncEngineStatus.Errored)
                {
                    handler(sender, e);
                }
            }
        }

        private void FireSyncEngineSyncErrorsChanged(object sender, SyncErrorsChangedEventArgs e)
        {
            EventHandler<SyncErrorsChangedEventArgs> handler;
            lock (this)
            {
                handler = SyncErrorsChanged;
            }

            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void SyncEngineFinishedPostProcessing(TellerixOlEntityType syncEntityType, SyncEngineStatus syncEngineStatus)
        {
            // Only Task and Event engines have association item counts kept in local options;
            // other types are ignored.
            if (syncEntityType == TellerixOlEntityType.Task || syncEntityType == TellerixOlEntityType.Event)
            {
                this.CheckForNewAssociationItems(syncEngineStatus, syncEntityType);
            }
        }

        /// <summary>
        /// Rereads the entity's configuration and disposes it at the end. The server is queried
        /// only for Import or Sync direction, a Finished engine and at least one successful create
        /// in TellerixRecordCount; otherwise zero is stored. The count is written to the Event or
        /// Task local option.
        /// </summary>
        private void CheckForNewAssociationItems(SyncEngineStatus syncEngineStatus, TellerixOlEntityType syncEntityType)
        {
            using (ITellerixSyncEntityConfiguration syncEntityConfig = GetSyncEntityConfigurationIfEnabled(syncEntityType))
            {
                if (syncEntityConfig != null)
                {
                    int newItems = 0;
                    ISyncEntityProgress progress = GetSyncEntityProgress(syncEntityType);

                    // The && chain reads progress only after Finished is confirmed. Example: with
                    // direction Sync, an Event engine finished with 4 successful creates queries
                    // changes since syncStartedServerTime, while an Errored Event engine stores 0.
                    if ((syncEntityConfig.SyncDirection == SyncDirection.Import || syncEntityConfig.SyncDirection == SyncDirection.Sync) &&
                        syncEngineStatus == SyncEngineStatus.Finished && progress.TellerixRecordCount.SuccessfulCreates != 0)
                    {
                        IAssociationQueueInfo associationQueueInfo = null;
                        if (syncEntityType == TellerixOlEntityType.Event)
                        {
                            associationQueueInfo = new EventAssociationQueueInfo();
                        }
                        else if (syncEntityType == TellerixOlEntityType.Task)
                        {
                            associationQueueInfo = new TaskAssociationQueueInfo();
                        }
                        newItems = associationQueueInfo.GetAssociationQueueChangesFromServerSince(this.tellerixSession, this.syncStartedServerTime);
                    }
                    else
                    {
                        this.logger.DebugFormat("Not checking for AssociationItems for {0} since we didn't sync any records to Salesforce.", syncEntityType.ToString());
                        newItems = 0;
                    }

                    using (ILocalAdvancedOptionsConfigurationSetter localConfig =
                        this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
                    {
                        if (syncEntityType == TellerixOlEntityType.Event)
                        {
                            localConfig.NewEventAssociationItemsSinceLastSync = newItems;
                        }
                        else if (syncEntityType == TellerixOlEntityType.Task)
                        {
                            localConfig.NewTaskAssociationItemsSinceLastSync = newItems;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prevent any left over association from having an effect the next time partial
        /// sync is run.  This is important in cases where a previous "complete" sync is
        /// successful.  When this happens, clear the number stored, because it is not needed.
        /// </summary>
        private void ClearAssociations()
        {
            // Runs at the start of every Synchronize, so counts from an earlier run do not carry
            // into a new one even if its Task and Event engines never finish.
            using (ILocalAdvancedOptionsConfigurationSetter localConfig =
                this.configProvider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                localConfig.NewEventAssociationItemsSinceLastSync = 0;
                localConfig.NewTaskAssociationItemsSinceLastSync = 0;
            }
        }
    }
}
