namespace Tellerix.Synchronization
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Tellerix.Common.Configuration;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;

    /// <summary>
    /// Manages the syncronization errors for synchronization.
    /// </summary>
    public class SyncErrors
    {
        /// <summary>
        /// Represents the erros that have occured while uploading changes to Tellerix.
        /// </summary>
        private readonly List<Pair<IOLRecord, TellerixCudResult>> tellerixChangesUploadErrors;

        /// <summary>
        /// Represents the errors that have occurred when processing the Outlook records. 
        /// This included errors like no started date or end date defined for the task.
        /// </summary>
        private readonly List<Pair<IOLRecord, Exception>> generalOLRecordErrors;

        /// <summary>
        /// Represents the erros that have occured while uploading changes to Outlook.
        /// </summary>
        private readonly List<Pair<ITellerixRecord, OutlookCudResult>> outlookChangesUploadErrors;

        /// <summary>
        /// Represents the errors that have occurred when processing the Tellerix records.
        /// </summary>
        private readonly List<Pair<ITellerixRecord, Exception>> generalTellerixRecordErrors;

        /// <summary>
        /// Represents the erros that have occured while matching the Outlook records to Tellerix records.
        /// </summary>
        private readonly List<Pair<Pair<IOLRecord, ITellerixRecord>, Exception>> matchErrors;

        /// <summary>
        /// Represents the suspicious Outlook deletes. Such as when a user deletes all their recurring tasks 
        /// </summary>
        private readonly List<IOLRecord> suspiciousDeletes;

        /// <summary>
        /// Represents the enitity type.
        /// </summary>
        private readonly TellerixOlEntityType entityType;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncErrors"/> class.
        /// </summary>
        /// <param name="entityType"> The entity type.</param>
        public SyncErrors(TellerixOlEntityType entityType)
        {
            // The entity type is fixed at construction and only read afterwards, through
            // SyncEntityType.
            this.entityType = entityType;

            // initialize the error lists
            this.tellerixChangesUploadErrors = new List<Pair<IOLRecord, TellerixCudResult>>();
            this.generalOLRecordErrors = new List<Pair<IOLRecord, Exception>>();
            this.outlookChangesUploadErrors = new List<Pair<ITellerixRecord, OutlookCudResult>>();
            this.generalTellerixRecordErrors = new List<Pair<ITellerixRecord, Exception>>();
            this.matchErrors = new List<Pair<Pair<IOLRecord, ITellerixRecord>, Exception>>();
            this.suspiciousDeletes = new List<IOLRecord>();

            // One change notification is raised for each error category, in the same categories
            // the Add methods report.
            this.FireSyncErrorsChanged(SyncErrorsChangeType.TellerixRead);
            this.FireSyncErrorsChanged(SyncErrorsChangeType.OutlookRead);
            this.FireSyncErrorsChanged(SyncErrorsChangeType.OutlookCRUD);
            this.FireSyncErrorsChanged(SyncErrorsChangeType.TellerixCRUD);
            this.FireSyncErrorsChanged(SyncErrorsChangeType.Match);
            this.FireSyncErrorsChanged(SyncErrorsChangeType.SuspiciousDeletes);
        }
        
        /// <summary>
        /// This event is fired when the errors collection recieves an update.
        /// </summary>
        public event EventHandler<SyncErrorsChangedEventArgs> SyncErrorsChanged;

        #region properties
        /// <summary>
        /// Gets the entity type for the given sync errors object.
        /// </summary>
        public TellerixOlEntityType SyncEntityType
        {
            get
            {
                return this.entityType;
            }
        }

        /// <summary>
        /// Gets the Tellerix Upload Errors that occurred.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public IList<Pair<IOLRecord, TellerixCudResult>> TellerixUploadErrors
        {
            get
            {
                lock (this.tellerixChangesUploadErrors)
                {
                    // AsReadOnly returns a wrapper over the live list rather than a copy, so a
                    // caller sees errors added after the call, and the lock covers only creating
                    // the wrapper.
                    return this.tellerixChangesUploadErrors.AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Gets the errors that have occurred when reading records from Outlook
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public IList<Pair<IOLRecord, Exception>> OLRecordErrors
        {
            get
            {
                lock (this.generalOLRecordErrors)
                {
                    // A read-only wrapper over the live list; later additions show through it.
                    return this.generalOLRecordErrors.AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Gets the Outlook Upload Errors that occurred.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public IList<Pair<ITellerixRecord, OutlookCudResult>> OutlookUploadErrors
        {
            get
            {
                lock (this.generalTellerixRecordErrors)
                {
                    return this.outlookChangesUploadErrors.AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Gets the Tellerix errors that occurred.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public IList<Pair<ITellerixRecord, Exception>> TellerixRecordErrors
        {
            get
            {
                lock (this.generalTellerixRecordErrors)
                {
                    // A read-only wrapper over the live list; later additions show through it.
                    return this.generalTellerixRecordErrors.AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Gets the match errors that occurred.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public IList<Pair<Pair<IOLRecord, ITellerixRecord>, Exception>> MatchErrors
        {
            get
            {
                lock (this.generalOLRecordErrors)
                {
                    return this.matchErrors.AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Gets the suspicious Outlook deletes.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public IList<IOLRecord> SuspiciousDeletes
        {
            get
            {
                lock (this.suspiciousDeletes)
                {
                    // A read-only wrapper over the live list; later additions show through it.
                    return this.suspiciousDeletes.AsReadOnly();
                }
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Clears all the errors.
        /// </summary>
        public void Clear()
        {
            lock (this.generalTellerixRecordErrors)
            {
                this.generalTellerixRecordErrors.Clear();
            }

            // Match errors are cleared under the upload-error list's lock, the same lock
            // AddMatchError takes when adding to them.
            lock (this.tellerixChangesUploadErrors)
            {
                this.tellerixChangesUploadErrors.Clear();
                this.matchErrors.Clear();
            }

            lock (this.generalOLRecordErrors)
            {
                this.generalOLRecordErrors.Clear();
            }

            lock (this.outlookChangesUploadErrors)
            {
                this.outlookChangesUploadErrors.Clear();
            }

            // Each list is cleared under its own lock, one at a time, so a reader can briefly see
            // some categories cleared and others not.
            lock (this.suspiciousDeletes)
            {
                this.suspiciousDeletes.Clear();
            }
        }

        /// <summary>
        /// Adds a Tellerix upload error.
        /// </summary>
        /// <param name="item"> The item.</param>
        protected internal void AddTellerixUploadError(Pair<IOLRecord, TellerixCudResult> item)
        {
            // A null pair is rejected before any lock is taken, so the list never holds null
            // entries.
            ErrorCheck.NotNull(item, "item is null");
            lock (this.tellerixChangesUploadErrors)
            {
                this.tellerixChangesUploadErrors.Add(item);
            }

            // The event is raised after the lock is released, so a handler that reads the errors
            // back does not run while this list is locked.
            this.FireSyncErrorsChanged(SyncErrorsChangeType.TellerixCRUD);
        }

        /// <summary>
        /// Adds an OLException.
        /// </summary>
        /// <param name="item"> The item.</param>
        protected internal void AddOLRecordError(Pair<IOLRecord, Exception> item)
        {
            ErrorCheck.NotNull(item, "item is null");
            lock (this.generalOLRecordErrors)
            {
                this.generalOLRecordErrors.Add(item);
            }

            // A general Outlook record error is reported as an Outlook read change.
            this.FireSyncErrorsChanged(SyncErrorsChangeType.OutlookRead);
        }

        /// <summary>
        /// Adds an Outlook upload error.
        /// </summary>
        /// <param name="item"> The item.</param>
        protected internal void AddOutlookUploadError(Pair<ITellerixRecord, OutlookCudResult> item)
        {
            ErrorCheck.NotNull(item, "item is null");
            lock (this.outlookChangesUploadErrors)
            {
                this.outlookChangesUploadErrors.Add(item);
            }

            // A failed write to Outlook is reported as an Outlook CRUD change.
            this.FireSyncErrorsChanged(SyncErrorsChangeType.OutlookCRUD);
        }

        /// <summary>
        /// Adds a Tellerix exception.
        /// </summary>
        /// <param name="item"> The item.</param>
        protected internal void AddTellerixRecordError(Pair<ITellerixRecord, Exception> item)
        {
            ErrorCheck.NotNull(item, "item is null");
            lock (this.generalTellerixRecordErrors)
            {
                this.generalTellerixRecordErrors.Add(item);
            }

            // A general Tellerix record error is reported as a Tellerix read change.
            this.FireSyncErrorsChanged(SyncErrorsChangeType.TellerixRead);
        }

        /// <summary>
        /// Adds a match error.
        /// </summary>
        /// <param name="item"> The item.</param>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        protected internal void AddMatchError(Pair<Pair<IOLRecord, ITellerixRecord>, Exception> item)
        {
            ErrorCheck.NotNull(item, "item is null");
            lock (this.tellerixChangesUploadErrors)
            {
                // Match errors share the lock of the Tellerix upload-error list, matching Clear.
                this.matchErrors.Add(item);
            }

            this.FireSyncErrorsChanged(SyncErrorsChangeType.Match);
        }

        /// <summary>
        /// Adds the suspicious deletes.
        /// </summary>
        /// <param name="deletes"> The Deletes.</param>
        protected internal void AddSuspiciousDeletes(IList<IOLRecord> deletes)
        {
            ErrorCheck.NotNull(deletes, "deletes is null");
            lock (this.suspiciousDeletes)
            {
                // Every record in the list is appended as given; duplicates are not filtered, and
                // an empty list still raises the event.
                this.suspiciousDeletes.AddRange(deletes);
            }

            this.FireSyncErrorsChanged(SyncErrorsChangeType.SuspiciousDeletes);
        }
        #endregion
        
        /// <summary>
        /// Fires the Sync Errors changed event.
        /// </summary>
        /// <param name="changeType"> The change type.</param>
        private void FireSyncErrorsChanged(SyncErrorsChangeType changeType)
        {
            // The delegate is copied into a local under a lock. Invoking the local means a handler
            // removed between the null check and the call cannot cause a null reference.
            EventHandler<SyncErrorsChangedEventArgs> handlers = null;

            lock (this)
            {
                handlers = this.SyncErrorsChanged;
            }

            if (handlers != null)
            {
                // Handlers run on the thread that added the error, outside every lock of this
                // class.
                handlers(this, new SyncErrorsChangedEventArgs(changeType));
            }
        }
    }
}
