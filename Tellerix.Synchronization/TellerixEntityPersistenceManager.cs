namespace Tellerix.Synchronization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Transactions;
    using Tellerix.Common;
    using Tellerix.Common.Factories;
    using Tellerix.Server;
    using Tellerix.Util.Common;
    using log4net;
    
    /// <summary>
    /// Generic class to manage Tellerix records for a sync operation.
    /// </summary>
    public class TellerixEntityPersistenceManager : IDisposable
    {
        /// <summary>
        /// private logger
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixEntityPersistenceManager"/> class.
        /// </summary>
        /// <param name="tellerixEntityType">
        /// Type of entity to synchronize.
        /// </param>
        /// <param name="persistence">
        /// Replication persistence to use to store records.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If any of the values are null
        /// </exception>
        public TellerixEntityPersistenceManager(TellerixEntityType tellerixEntityType, TellerixReplicationPersistence persistence)
        {
            // tellerixEntityType is an enum, so the NotNull check on it cannot fail; only
            // persistence is really checked.
            ErrorCheck.NotNull(tellerixEntityType, "tellerixEntityType");
            ErrorCheck.NotNull(persistence, "persistence");

            this.logger = LoggerFactory.GetLogger(LoggerType.TellerixReplication);
            this.EntityType = tellerixEntityType;
            this.Persistence = persistence;
        }    
        
        /// <summary>
        /// Gets LatestChanges.
        /// </summary>
        public ChangedDataResult<ITellerixRecord> LatestChanges
        {
            get
            {
                // Null until Update, AckChanges or GetChangedData has run, and it holds only the
                // most recent fetch.
                return this.ReadChanges;
            }
        }

        /// <summary>
        /// Gets EntityType.
        /// </summary>
        public TellerixEntityType EntityType { get; private set; }

        /// <summary>
        /// Gets Persistence.
        /// </summary>
        protected TellerixReplicationPersistence Persistence { get; private set; }       

        /// <summary>
        /// Gets ReadChanges.
        /// </summary>
        protected ChangedDataResult<ITellerixRecord> ReadChanges { get; private set; }

        /// <summary>
        /// Updates the data in this sync manager to the latest snapshot from TELLERIX.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="ackChanges">
        /// When <c>true</c> the changes added will be acknowledged.
        /// </param>
        /// <param name="checkActualDeletes">
        /// Whether the actual deletes should be checked.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="session"/> is null
        /// </exception>
        public virtual void Update(ITellerixSession session, bool ackChanges, bool checkActualDeletes)
        {
            // Validate params
            ErrorCheck.NotNull(session, "session");

            // Controllable fields of replication object
            var fields = new List<string>();
            // Only the columns the persistence stores are requested, so fetched records fit the
            // local schema.
            foreach (ReplicationField column in this.Persistence.Columns)
            {
                fields.Add(column.Name);
            }

            // Actual call to update process
            this.UpdateInternal(session, fields, ackChanges, checkActualDeletes);
        }

        /// <summary>
        /// Acknowledges all of the changes.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="checkActualDeletes">
        /// Whether the actual deletes should be checked.
        /// </param>
        public void AckChanges(ITellerixSession session, bool checkActualDeletes)
        {
            // Validate params
            ErrorCheck.NotNull(session, "session");

            // Controllable fields of replication object
            var fields = new List<string>();
            foreach (ReplicationField column in this.Persistence.Columns)
            {
                fields.Add(column.Name);
            }

            // Actual call to update process
            using (var connector = this.GetTellerixSyncConnector(session, fields))
            {
                // The fetch is reused when one exists, so the acknowledgement covers the same
                // changes that were last read. It is fetched only if nothing has been read yet.
                if (this.ReadChanges == null)
                {
                    this.GetChangedData(connector, checkActualDeletes);
                }

                // Creates, updates and deletes are acknowledged together here, with no local
                // writes done.
                connector.AcknowledgeChangedData(
                    this.ReadChanges.CreatedItems,
                    this.ReadChanges.UpdatedItems,
                    this.ReadChanges.DeletedItems);
            }
        }

        /// <summary>
        /// Retrieves a single item if it is stored in the persistence.
        /// </summary>
        /// <param name="recordId">
        /// The record id.
        /// </param>
        /// <returns>
        /// The record that is stored in the persistence, or null if the item was not found.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="recordId"/> is null
        /// </exception>
        public ITellerixRecord GetItem(TellerixRecordId recordId)
        {
            // Validate params
            ErrorCheck.NotNull(recordId, "recordId");

            // Direct pass through call to persistence item
            return this.Persistence.GetItem(recordId);
        }

        /// <summary>
        /// Resets all persisted history
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="session"/> is null
        /// </exception>
        public void ResetHistory(ITellerixSession session)
        {
            // Validate params
            ErrorCheck.NotNull(session, "session");

            // Call to sync manager to reset tellerix history
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Get the fake connector to help delete web service history
                using (ITellerixSyncConnector connector = this.GetTellerixSyncConnector(session, new List<string> { "Id" }))
                {
                    // Reset the change history of the connector
                    connector.ResetHistory();
                }

                // Remove all locally persisted items
                this.Persistence.DeleteAllItems();
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Disposes of this object.
        /// </summary>            
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handles the disposing of the object.
        /// </summary>
        /// <param name="bothTypes">
        /// True if the called by Dispose, false if called by the Finaizer.
        /// </param>
        protected virtual void Dispose(bool bothTypes)
        {
            // Disposing the manager also disposes the persistence passed to the constructor, so
            // that persistence must not be used afterwards.
            this.Persistence.Dispose();
        }

        /// <summary>
        /// Gets a new TELLERIX sync connector.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="fields">
        /// A collection of fields to be retrieved.
        /// </param>
        /// <returns>
        /// The <see cref="ITellerixSyncConnector"/>.
        /// </returns>
        protected virtual ITellerixSyncConnector GetTellerixSyncConnector(ITellerixSession session, IList<string> fields)
        {
            // Virtual so a subclass can supply a different connector, for example in tests.
            return
                new TellerixSyncConnector(session, this.EntityType, fields);
        }

        /// <summary>
        /// Updates the data in this sync manager to the latest snapshot from TELLERIX.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="fields">
        /// A collection of fields to be controlled.
        /// </param>
        /// <param name="ackChanges">
        /// When <c>true</c> the changes added will be acknowledged.
        /// </param>
        /// <param name="checkActualDeletes">
        /// Whether the actual deletes should be checked.
        /// </param>
        protected void UpdateInternal(ITellerixSession session, IList<string> fields, bool ackChanges, bool checkActualDeletes)
        {
            // Call to Sync Connector layer to get latest data by syncmanager parameters (entity type and fields)
            using (ITellerixSyncConnector connector = this.GetTellerixSyncConnector(session, fields))
            {
                // The fetch has to come before the three scopes, because each of them reads
                // ReadChanges.
                this.GetChangedData(connector, checkActualDeletes);

                // Start transaction scope for local database updation
                using (var transactionScope = new TransactionScope(TransactionScopeOption.Required))
                {
                    // Update with created records
                    foreach (ITellerixRecord record in this.ReadChanges.CreatedItems)
                    {
                        this.Persistence.UpdateOrInsertItem(record);
                    }

                    // Acknowledge updates in current transaction scope
                    if (ackChanges)
                    {
                        // The acknowledgement runs inside the same scope as the local writes, so
                        // it can take part in the rollback only if the connector enlists in the
                        // ambient transaction.
                        connector.AcknowledgeChangedData(
                            this.ReadChanges.CreatedItems, new List<ITellerixRecord>(), new List<ITellerixRecord>());
                    }

                    // Complete transactionScope of created task acceptance
                    transactionScope.Complete();
                }

                // Start transaction scope for local database updation phase 1
                using (var transactionScope = new TransactionScope(TransactionScopeOption.Required))
                {
                    // Update with updated records
                    foreach (ITellerixRecord record in this.ReadChanges.UpdatedItems)
                    {
                        this.Persistence.UpdateOrInsertItem(record);
                    }

                    // Acknowledge updates in current transaction scope
                    if (ackChanges)
                    {
                        connector.AcknowledgeChangedData(
                            new List<ITellerixRecord>(), this.ReadChanges.UpdatedItems, new List<ITellerixRecord>());
                    }

                    // Complete transactionScope of update acceptance
                    transactionScope.Complete();
                }

                // Start transaction scope for local database updation phase 2
                using (var transactionScope = new TransactionScope(TransactionScopeOption.Required))
                {
                    // Delete deleted records.
                    foreach (ITellerixRecord record in this.ReadChanges.DeletedItems)
                    {
                        // Deletes go by id only; the deleted records' other fields are not read.
                        this.Persistence.RemoveItem(record.Id);
                    }

                    // Acknowledge Deletes in current transaction scope
                    if (ackChanges)
                    {
                        connector.AcknowledgeChangedData(
                            new List<ITellerixRecord>(), new List<ITellerixRecord>(), this.ReadChanges.DeletedItems);
                    }

                    // Complete transactionScope of deletion acceptance
                    transactionScope.Complete();
                }
            }
        }

        /// <summary>
        /// Gets the changed data from Tellerix.
        /// </summary>
        /// <param name="tellerixSyncConnector">
        /// The tellerix sync connector.
        /// </param>
        /// <param name="checkActualDeletes">
        /// The check actual deletes flag.
        /// </param>
        protected void GetChangedData(ITellerixSyncConnector tellerixSyncConnector, bool checkActualDeletes)
        {
            ErrorCheck.NotNull(tellerixSyncConnector, "tellerixSyncConnector");

            // The asserts below guarantee that all four collections are non-null, which the
            // callers' loops rely on.
            this.ReadChanges = tellerixSyncConnector.GetChangedData(checkActualDeletes);
            ErrorCheck.Assert(this.ReadChanges != null, "Tellerix Connector Returned Null");
            ErrorCheck.Assert(this.ReadChanges.CreatedItems != null, "Tellerix Connector Returned Null Created Items");
            ErrorCheck.Assert(this.ReadChanges.UpdatedItems != null, "Tellerix Connector Returned Null Updated Items"); 
            ErrorCheck.Assert(this.ReadChanges.DeletedItems != null, "Tellerix Connector Returned Null Deleted Items");
            ErrorCheck.Assert(this.ReadChanges.ErroredItems != null, "Tellerix Connector Returned Null Errored Items");

            // Errored items are counted here but not applied or acknowledged anywhere in this
            // class.
            this.logger.InfoFormat(
                CultureInfo.InvariantCulture,
                "[{0}]SyncEntityPersistenceManager Status: received {1} creates, {2} updates, {3} deletes, and {4} errors from Tellerix Sync Connector",
                this.EntityType,
                this.ReadChanges.CreatedItems.Count,
                this.ReadChanges.UpdatedItems.Count,
                this.ReadChanges.DeletedItems.Count,
                this.ReadChanges.ErroredItems.Count);
        }
    }
}
