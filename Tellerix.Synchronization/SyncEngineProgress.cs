namespace Tellerix.Synchronization
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Tellerix.Util.Common;

    /// <summary>
    /// This class is a wrapper around the Sync Engine to stick an intelligent weight-based progress indicator.
    /// This class handles the events fired from Sync Engine. Intelligently calalculates progress indicator,
    /// and access error information produced by Synchronization Engine during a sync operation.
    /// </summary>
    public class SyncEngineProgress : ISyncEngineProgress
    {
        /// <summary>
        /// Represents Sync Engine. Synchronization is wrapped around Sync Engine.
        /// </summary>
        private readonly ISyncEngine syncEngine;

        /// <summary>
        /// Lock object which should be used to lock thread resources within this instance.
        /// </summary>
        private readonly object objectLock = new object();

        /// <summary>
        /// The % progress of each step in the sync operation. This never goes backwards.
        /// </summary>
        private readonly SortedList<SyncEngineStatus, int> stepPercentDone = new SortedList<SyncEngineStatus, int>();

        /// <summary>
        /// The weight of each step of the whole synchronization process.
        /// </summary>
        private readonly SortedList<SyncEngineStatus, float> stepWeights = new SortedList<SyncEngineStatus, float>();

        // Holds records Created, Updated and Deleted counts for sync operation on Outlook.
        private readonly CreateUpdateDeleteRecordCount outlookRecordCount = new CreateUpdateDeleteRecordCount();

        // Holds records Created, Updated and Deleted counts for sync operation on Salesforce.CRM.
        private readonly CreateUpdateDeleteRecordCount tellerixRecordCount = new CreateUpdateDeleteRecordCount();

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineProgress"/> class.
        /// </summary>
        /// <param name="syncEngine"> The sync engine.</param>
        public SyncEngineProgress(ISyncEngine syncEngine)
        {
            ErrorCheck.NotNull(syncEngine, "syncEngine");
            this.syncEngine = syncEngine;

            // Each direction tracks only the steps it runs. In every branch the weights add up to
            // 1.0, so a weighted sum of per-step percentages (each 0 to 100) stays between 0 and
            // 100.
            if (this.syncEngine.SyncDirection == Configuration.Server.SyncDirection.Export)
            {
                this.stepPercentDone.Add(SyncEngineStatus.GettingOutlookChanges, 0);
                this.stepPercentDone.Add(SyncEngineStatus.Matching, 0);
                this.stepPercentDone.Add(SyncEngineStatus.DoingConflictDetection, 0);
                this.stepPercentDone.Add(SyncEngineStatus.ApplyingSalesforceChanges, 0);

                this.stepWeights.Add(SyncEngineStatus.GettingOutlookChanges, 0.15f);
                this.stepWeights.Add(SyncEngineStatus.Matching, 0.15f);
                this.stepWeights.Add(SyncEngineStatus.DoingConflictDetection, 0.15f);
                this.stepWeights.Add(SyncEngineStatus.ApplyingSalesforceChanges, 0.55f);
            }
            else if (this.syncEngine.SyncDirection == Configuration.Server.SyncDirection.Import)
            {
                this.stepPercentDone.Add(SyncEngineStatus.GettingSalesforceChanges, 0);
                this.stepPercentDone.Add(SyncEngineStatus.Matching, 0);
                this.stepPercentDone.Add(SyncEngineStatus.DoingConflictDetection, 0);
                this.stepPercentDone.Add(SyncEngineStatus.ApplyingOutlookChanges, 0);

                this.stepWeights.Add(SyncEngineStatus.GettingSalesforceChanges, 0.15f);
                this.stepWeights.Add(SyncEngineStatus.Matching, 0.15f);
                this.stepWeights.Add(SyncEngineStatus.DoingConflictDetection, 0.15f);
                this.stepWeights.Add(SyncEngineStatus.ApplyingOutlookChanges, 0.55f);
            }
            else
            {
                // Any direction other than one-way sync tracks all six steps. The two apply steps
                // carry 0.40 each because they do the writes; the four read and match steps carry
                // 0.05 each.
                this.stepPercentDone.Add(SyncEngineStatus.GettingOutlookChanges, 0);
                this.stepPercentDone.Add(SyncEngineStatus.GettingSalesforceChanges, 0);
                this.stepPercentDone.Add(SyncEngineStatus.Matching, 0);
                this.stepPercentDone.Add(SyncEngineStatus.DoingConflictDetection, 0);
                this.stepPercentDone.Add(SyncEngineStatus.ApplyingSalesforceChanges, 0);
                this.stepPercentDone.Add(SyncEngineStatus.ApplyingOutlookChanges, 0);

                this.stepWeights.Add(SyncEngineStatus.GettingOutlookChanges, 0.05f);
                this.stepWeights.Add(SyncEngineStatus.GettingSalesforceChanges, 0.05f);
                this.stepWeights.Add(SyncEngineStatus.Matching, 0.05f);
                this.stepWeights.Add(SyncEngineStatus.DoingConflictDetection, 0.05f);
                this.stepWeights.Add(SyncEngineStatus.ApplyingSalesforceChanges, 0.40f);
                this.stepWeights.Add(SyncEngineStatus.ApplyingOutlookChanges, 0.40f);
            }

            // PercentComplete indexes stepPercentDone by every key in stepWeights, so the two
            // lists must hold the same keys.
            ErrorCheck.Assert(this.stepPercentDone.Count == this.stepWeights.Count, "stepWeights and stepPercentDone should have same count of elements");

            // Handlers are attached last, so no event can reach a half-built step table.
            this.syncEngine.SyncStatusChanged += this.SyncStatusChanged;
            this.syncEngine.IgnoredSalesforceChanges += this.IgnoredSalesforceChanges;
            this.syncEngine.AppliedSalesforceChanges += this.AppliedSalesforceChanges;
            this.syncEngine.ApplyingSalesforceChanges += this.ApplyingSalesforceChanges;
            this.syncEngine.IgnoredOutlookChanges += this.IgnoredOutlookChanges;
            this.syncEngine.AppliedOutlookChanges += this.AppliedOutlookChanges;
            this.syncEngine.ApplyingOutlookChanges += this.ApplyingOutlookChanges;
        }

        /// <summary>
        /// Gets the status, progress of which is being measured and analyzed.
        /// </summary>
        public SyncEngineStatus SyncStatus
        {
            get
            {
                return this.syncEngine.Status;
            }
        }

        /// <summary>
        /// Gets the % complete for the current tracked operation.
        /// </summary>
        public int PercentComplete
        {
            get
            {
                lock (this.objectLock)
                {
                    // intelligently calculate our progress indicator value
                    double tempPercentComplete = 0;
                    foreach (KeyValuePair<SyncEngineStatus, float> item in this.stepWeights)
                    {
                        ErrorCheck.Assert(this.stepPercentDone.ContainsKey(item.Key), "stepWeights and stepPercentDone should have same set of elements");

                        // increment the final % complete based on weight of these operations
                        tempPercentComplete += this.stepPercentDone[item.Key] * item.Value;
                    }

                    // Example, two-way sync: both reads finished (100 × 0.05 each) and Salesforce
                    // applying at 50% gives 5 + 5 + 20 = 30. Casting to int truncates; checked
                    // turns an out-of-range value into an exception instead of letting it wrap.
                    return checked((int)tempPercentComplete);
                }
            }
        }

        /// <summary>
        /// Gets the error associated with ongoing sync operation on this instance.
        /// </summary>
        public SyncErrors SyncErrors
        {
            get
            {
                return this.syncEngine.SynchronizationErrors;
            }
        }

        /// <summary>
        /// Gets the number of Outlook records, their state about how many were created, updated, deleted
        /// as a part of any ongoing sync operation.
        /// </summary>
        public CreateUpdateDeleteRecordCount OutlookRecordCount
        {
            get
            {
                lock (this.objectLock)
                {
                    // A clone is returned so callers get a consistent snapshot that later events
                    // cannot change.
                    return (CreateUpdateDeleteRecordCount)this.outlookRecordCount.Clone();
                }
            }
        }

        /// <summary>
        /// Gets the number of Salesforce records, their state about how many were created, updated, deleted
        /// as a part of any ongoing sync operation.
        /// </summary>
        public CreateUpdateDeleteRecordCount TellerixRecordCount
        {
            get
            {
                lock (this.objectLock)
                {
                    return (CreateUpdateDeleteRecordCount)this.tellerixRecordCount.Clone();
                }
            }
        }

        #region gets called by sync engine. Our service layer.
        /// <summary>
        /// Gets called by sync engine. IMPORTANT: Our service layer.
        /// Occurs whenever the status of the sync engine changes (actual sync process) 
        /// and the status of the sync engine is change reported here.
        /// </summary>
        /// <param name="sender"> The sync engine.</param>
        /// <param name="args"> The event arguments associated with the sync status changes.</param>
        private void SyncStatusChanged(object sender, SyncEngineStatusChangeEventArgs args)
        {
            lock (this.objectLock)
            {
                // A status is marked complete only when the engine moves past it. Statuses not
                // tracked for this direction are ignored, so there is no key-not-found error.
                if (this.stepPercentDone.ContainsKey(args.OldStatus))
                {
                    // This also forces an apply step to 100 even if its counts never added up to
                    // the total.
                    this.stepPercentDone[args.OldStatus] = 100;
                }
            }
        }

        /// <summary>
        /// Applying Outlook changes is synonymous with updating Salesforce.
        /// </summary>
        /// <param name="sender"> The sync engine.</param>
        /// <param name="e"> The event arguments, revolving around counts in progress.</param>
        private void ApplyingSalesforceChanges(object sender, SyncEngineProgressEventArgs e)
        {
            lock (this.objectLock)
            {
                // if this event is firing, clearly that that means we are receiving the info of the total creates, updates, deletes to the Tellerix.
                this.tellerixRecordCount.SetTotalCreateUpdateDelete(e.Created, e.Updated, e.Deleted);

                // Setting the totals again recomputes the percentage against the new denominator.
                this.CalculateApplyingSalesforcePercentage();
            }
        }

        /// <summary>
        /// Gets called from Sync Engine invoked event through Sync Engine Progreess class.
        /// All successfully applied changes to Salesforce.CRM are reported here.
        /// </summary>
        /// <param name="sender"> The sync engine.</param>
        /// <param name="e"> The event arguments, revolving around counts in progress.</param>
        private void AppliedSalesforceChanges(object sender, SyncEngineProgressEventArgs e)
        {
            lock (this.objectLock)
            {
                // only Record Counts for create, update and delete operations are reported to us by this event.
                this.tellerixRecordCount.SuccessfulCreates += e.Created;
                this.tellerixRecordCount.SuccessfulUpdates += e.Updated;
                this.tellerixRecordCount.SuccessfulDeletes += e.Deleted;
                this.tellerixRecordCount.Errored += e.Errored;
                // Errored records count as processed, so failures still move progress forward.
                this.CalculateApplyingSalesforcePercentage();
            }
        }

        /// <summary>
        /// Gets called from Sync Engine invoked event through Sync Engine Progreess class.
        /// All ignored changes to Salesforce.CRM are reported here.
        /// </summary>
        /// <param name="sender"> The sync engine.</param>
        /// <param name="e"> The event arguments, revolving around counts in progress.</param>
        private void IgnoredSalesforceChanges(object sender, SyncEngineProgressEventArgs e)
        {
            lock (this.objectLock)
            {
                // only Record Counts for create, update and delete operations are reported to us by this event.
                this.tellerixRecordCount.IgnoredCreates += e.Created;
                this.tellerixRecordCount.IgnoredUpdates += e.Updated;
                this.tellerixRecordCount.IgnoredDeletes += e.Deleted;
                // Ignored changes are added to the counts but do not touch the error count.
                this.CalculateApplyingSalesforcePercentage();
            }
        }

        /// <summary>
        /// Calculates progress indicator, considering only the creation, deletion and updation
        /// of Salesforce.CRM here. Actual Inner mechanics of sync engine are independant of this.
        /// </summary>
        private void CalculateApplyingSalesforcePercentage()
        {
            // calculate what we created, updated and deleted
            int totalChanges = this.tellerixRecordCount.TotalCreateUpdateDeletes;
            int totalAppliedChanges = this.tellerixRecordCount.TotalIgnoredCreateUpdateDeletes + this.tellerixRecordCount.TotalSuccessfulCreateUpdateDeletes + this.tellerixRecordCount.Errored;
            // With no planned changes the step stays at 0 until the status moves on. Min caps the
            // value when the processed counts exceed the announced total. Example: 3 of 8
            // processed gives 300 / 8 = 37 with integer division.
            this.stepPercentDone[SyncEngineStatus.ApplyingSalesforceChanges] = Math.Min(100, totalChanges == 0 ? 0 : ((100 * totalAppliedChanges) / totalChanges));
        }

        /// <summary>
        /// In process of applying sales force changes to Outlook.
        /// Handles the ApplyingOutlook event triggered by sync engine. 
        /// </summary>
        /// <param name="sender"> The sync engine.</param>
        /// <param name="e"> The event arguments, revolving around counts in progress.</param>
        private void ApplyingOutlookChanges(object sender, SyncEngineProgressEventArgs e)
        {
            lock (this.objectLock)
            {
                // if this event is firing, clearly that that means we are receiving the info of the total creates, updates, deletes to the Outlook.
                this.outlookRecordCount.SetTotalCreateUpdateDelete(e.Created, e.Updated, e.Deleted);

                // This runs under objectLock because it writes stepPercentDone, which
                // PercentComplete reads.
                this.CalculateApplyingOutlookPercentage();
            }
        }

        /// <summary>
        /// Gets called from Sync Engine invoked event through Sync Engine Progreess class.
        /// All successfully applied changes to Outlook are reported here.
        /// </summary>
        /// <param name="sender"> The sync engine.</param>
        /// <param name="e"> The event arguments, revolving around counts in progress.</param>
        private void AppliedOutlookChanges(object sender, SyncEngineProgressEventArgs e)
        {
            lock (this.objectLock)
            {
                // only Record Counts for create, update and delete operations are reported to us by this event.
                this.outlookRecordCount.SuccessfulCreates += e.Created;
                this.outlookRecordCount.SuccessfulUpdates += e.Updated;
                this.outlookRecordCount.SuccessfulDeletes += e.Deleted;
                this.outlookRecordCount.Errored += e.Errored;
                // Errored records count as processed, so failures still move progress forward.
                this.CalculateApplyingOutlookPercentage();
            }
        }

        /// <summary>
        /// Gets called from Sync Engine invoked event through Sync Engine Progreess class.
        /// All ignored changes to Outlook are reported here.
        /// </summary>
        /// <param name="sender"> The sync engine.</param>
        /// <param name="e"> The event arguments, revolving around counts in progress.</param>
        private void IgnoredOutlookChanges(object sender, SyncEngineProgressEventArgs e)
        {
            lock (this.objectLock)
            {
                // only Record Counts for create, update and delete operations are reported to us by this event.
                this.outlookRecordCount.IgnoredCreates += e.Created;
                this.outlookRecordCount.IgnoredUpdates += e.Updated;
                this.outlookRecordCount.IgnoredDeletes += e.Deleted;
                this.CalculateApplyingOutlookPercentage();
            }
        }

        /// <summary>
        /// Calculates progress indicator, considering only the creation, deletion and updation
        /// of Outlook here. Actual Inner mechanics of sync engine are independant of this.
        /// </summary>
        private void CalculateApplyingOutlookPercentage()
        {
            // calculate what we created, updated and deleted
            int totalChanges = this.outlookRecordCount.TotalCreateUpdateDeletes;
            int totalAppliedChanges = this.outlookRecordCount.TotalIgnoredCreateUpdateDeletes + this.outlookRecordCount.TotalSuccessfulCreateUpdateDeletes + this.outlookRecordCount.Errored;
            // The same rule as for Salesforce: 0 when there are no planned changes, otherwise (100
            // × processed) / total, capped at 100.
            this.stepPercentDone[SyncEngineStatus.ApplyingOutlookChanges] = Math.Min(100, totalChanges == 0 ? 0 : ((100 * totalAppliedChanges) / totalChanges));
        }
        #endregion
    }
}
