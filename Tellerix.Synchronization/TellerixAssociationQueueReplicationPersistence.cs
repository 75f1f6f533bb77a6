using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Tellerix.Common;
using Tellerix.Common.Factories;
using Tellerix.Server;
using Tellerix.Util.Common;
using Tellerix.Util.DB;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This is a persistence layer designed specifically for the association queue item object. It
    /// uses a special update and requires a few special parameters.
    /// </summary>
    public sealed class TellerixAssociationQueueReplicationPersistence : TellerixReplicationPersistence
    {     
        // column holding the last time the association queue item actually changed
        private const string FieldAqUpdateTimeStamp = "AqUpdateStamp";
        
        // list of all the columns used the database, only need to create this list once
        private static ICollection<ReplicationField> columns;
        
        // prepared commands
        private DbCommand getByParentIdCommand;
        /// <summary>
        /// Not released in Dispose; only getByParentIdCommand is disposed here, so this command
        /// stays with the instance until collected.
        /// </summary>
        private DbCommand getChangedRecordCountSinceDateTime;

        /// <summary>
        /// Constructor
        /// </summary>
        public TellerixAssociationQueueReplicationPersistence()
            : base(TellerixEntityType.AssociationQueueItem, TellerixAssociationQueueReplicationPersistence.GetColumns())
        {
            // Runs after the base constructor, so TableName and the base commands already exist
            // when these statements are built.
            CreateCommands();
        }

        /// <summary>
        /// Gets an item by the parent id
        /// </summary>
        /// <param name="parentId">parent id</param>
        /// <returns>item or null</returns>
        public TellerixAssociationQueueItem GetItemByParentId(TellerixRecordId parentId)
        {
            CheckObjectDisposed();

            // ParentId is declared unique in GetColumns, so at most one row is expected; only the
            // first match is returned.
            IList<ITellerixRecord> recordsMatching = GetItemsByIdAndCommand(parentId, getByParentIdCommand);
            if (recordsMatching.Count > 0)
            {
                return (TellerixAssociationQueueItem)recordsMatching[0];
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Update the database at this item. This version of the UpdateOrInsert 1) updates or inserts,
        /// 2) updates the Association Queue stamp properly, and 3) makes sure the AqUpdateStamp column
        /// remains the same if the item hasn't changed
        /// </summary>
        /// <param name="item">Database Record</param>
        public override void UpdateOrInsertItem(ITellerixRecord item)
        {
            // Every column of the item is written, so a null item or an empty id has to be
            // rejected before the lock is taken.
            ErrorCheck.NotNull(item, "item");
            ErrorCheck.NotEmpty(item.Id.ToString(), "item.Id");
            CheckObjectDisposed();

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "[{0}] Inserting into Salesforce Replication: {1}", EntityType, item.ToString());                    
            }

            Database database = DatabaseFactory.GetDatabase();
            // The lock guards the shared parameter values: two callers filling them at once would
            // write a mix of both items.
            lock (InsertOrUpdateCommand)
            {
                // Update or insert
                foreach (ReplicationField column in this.Columns)
                {
                    // The change check runs inside the lock and reads the stored row by parent id
                    // before this row is replaced.
                    if (column.Name == TellerixAssociationQueueReplicationPersistence.FieldAqUpdateTimeStamp)
                    {
                        DateTime? lastActualUpdateTime;
                        // An item with no stored row counts as changed, so the first insert always
                        // gets the current UTC time.
                        if (AssociationQueItemChanged(item as TellerixAssociationQueueItem, out lastActualUpdateTime))
                        {
                            // the item has changed, so update all values
                            this.InsertOrUpdateCommand.Parameters[column.ParameterName].Value = DateTime.UtcNow;
                        }
                        else
                        {
                            // set lastactualupdatetime to maintain lastmodified datetime for items that didn't change
                            // so no changes are sent
                            ErrorCheck.Assert(lastActualUpdateTime.HasValue,
                                "lastActualUpdateTime is NULL");
                            // Reusing the stored stamp for an unchanged item keeps
                            // GetChangedRecordCountSinceDateTime from counting it again.
                            this.InsertOrUpdateCommand.Parameters[column.ParameterName].Value = lastActualUpdateTime;
                        }
                    }
                    else if (column.Name == "AssociationData")
                    {
                        // missing association data is stored as an empty string instead of null
                        this.InsertOrUpdateCommand.Parameters[column.ParameterName].Value = GetFieldValue(item, column) ?? string.Empty;
                    }
                    else
                    {
                        // A null field value is sent as DBNull, so the column is stored as NULL
                        // instead of being left out of the replace.
                        this.InsertOrUpdateCommand.Parameters[column.ParameterName].Value = GetFieldValue(item, column) ?? DBNull.Value;
                    }
                }
                // The statement replaces the whole row, so every column parameter must have been
                // set in the loop above.
                database.ExecuteNonQuery(this.InsertOrUpdateCommand);
            }
        }

        /// <summary>
        /// Counts the number of records changed since the given date, used to determine if a sync should be performed or not
        /// </summary>
        /// <param name="dateTime">Compare to date</param>
        /// <returns>Count </returns>
        public int GetChangedRecordCountSinceDateTime(DateTime dateTime)
        {
            CheckObjectDisposed();
            
            // The lock keeps one caller's date from being overwritten before the reader runs,
            // since the command is shared.
            lock (getChangedRecordCountSinceDateTime)
            {
                // The comparison is strictly greater-than, so a row stamped exactly at dateTime is
                // not counted.
                getChangedRecordCountSinceDateTime.Parameters[0].Value = dateTime;
                Database database = DatabaseFactory.GetDatabase();
                
                using (IDataReader row = database.ExecuteReader(this.getChangedRecordCountSinceDateTime))
                {
                    // COUNT(*) always returns a single row, so Read is not checked; an empty table
                    // gives 0.
                    row.Read();
                    return row.GetInt32(0);
                }
            }
        }           

        /// <summary>
        /// called from Dispose()
        /// resources in here must be disposed
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The subclass command is released before the base, which marks the object disposed
            // after freeing its own commands.
            if (this.getByParentIdCommand != null)
            {
                this.getByParentIdCommand.Dispose();
                this.getByParentIdCommand = null;
            }

            // allow base to free resources
            base.Dispose(disposing);
        }
                
        /// <summary>
        /// Gets the columns we need to store in the database
        /// </summary>
        /// <returns>collection of columns</returns>
        private static ICollection<ReplicationField> GetColumns()
        {
            // Builds the list once and shares it across instances; two threads running this at the
            // same time could both build it.
            if (columns == null)
            {
                columns = new List<ReplicationField>();
                columns.Add(new ReplicationField("OwnerId", typeof(TellerixRecordId)));
                // ParentId is created UNIQUE and NOT NULL, which lets GetItemByParentId treat the
                // first match as the only one.
                columns.Add(new ReplicationField("ParentId", typeof(TellerixRecordId), true, false, false));
                columns.Add(new ReplicationField("AssociationData", typeof(string)));
                columns.Add(new ReplicationField("SystemModstamp", typeof(DateTime)));
                columns.Add(new ReplicationField(FieldAqUpdateTimeStamp, typeof(DateTime)));
            }
            return columns;
        }


        /// <summary>
        /// Creates the sql commands for later use
        /// </summary>
        private void CreateCommands()
        {
            // Called from the constructor, so the disposed flag is always false here; the call
            // only guards later reuse.
            CheckObjectDisposed();
            
            Database database = DatabaseFactory.GetDatabase();
            StringBuilder columns = new StringBuilder();
            foreach (ReplicationField column in GetColumns())
            {
                columns.Append(column.Name);
                columns.Append(",");
            }

            // removing trailing comma
            columns.Remove(columns.Length - 1, 1);
            
            // when dealing with association items we need to get the one by parent id
            this.getByParentIdCommand = database.GetSqlStringCommand(
                string.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0} WHERE {1} = @p1", 
                this.TableName,
                "ParentId"));
            // Bound as a string because parent ids are stored in TEXT columns as their string
            // form.
            database.AddInParameter(this.getByParentIdCommand, "@p1", DbType.String);
            
            // used to determine if a modification cycle (sync) should be performed
            this.getChangedRecordCountSinceDateTime = database.GetSqlStringCommand(
                string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(*) FROM {0} WHERE {1} > @p1", 
                this.TableName,
                TellerixAssociationQueueReplicationPersistence.FieldAqUpdateTimeStamp));
            // Bound as DateTime to match the DATE column that holds AqUpdateStamp.
            database.AddInParameter(this.getChangedRecordCountSinceDateTime, "@p1", DbType.DateTime);
        }

        /// <summary>
        /// Checks if the given record is different from the existing database record, otherwise
        /// returns whatever the last true update time was
        /// </summary>
        /// <param name="item">The item you are trying to insert into the database</param>
        /// <param name="lastAssociationQueueItemUpdateTime">if the item is the same as the previous version then this is the previous version's AqUpdateStamp</param>
        /// <returns>true if any of the fields changed</returns>
        private bool AssociationQueItemChanged(TellerixAssociationQueueItem item, out DateTime? lastAssociationQueueItemUpdateTime)
        {
            bool itemChanged = false;
            lastAssociationQueueItemUpdateTime = null;            
            // This is a public entry point, so it checks the disposed state again while the insert
            // lock is held.
            TellerixAssociationQueueItem previousItem = GetItemByParentId(item.Parent);

            if (previousItem != null)
            {
                foreach (ReplicationField column in Columns)
                {
                    if (column.Name == TellerixAssociationQueueReplicationPersistence.FieldAqUpdateTimeStamp)
                    {
                        object data = GetFieldValue(previousItem, column);
                        // A stored row with no stamp gives DateTime.MinValue, so an unchanged item
                        // then counts as changed before any real date.
                        lastAssociationQueueItemUpdateTime = (DateTime)(data ?? DateTime.MinValue);
                    }

                    // SystemModstamp and the stamp itself are skipped, so a newer server stamp
                    // with equal data counts as unchanged.
                    if (column.Name != "SystemModstamp" && column.Name != TellerixAssociationQueueReplicationPersistence.FieldAqUpdateTimeStamp)
                    {
                        object data = GetFieldValue(item, column);
                        object existingData = GetFieldValue(previousItem, column);
                        // Values are compared as strings; a null value on only one side counts as
                        // a change.
                        if ((data == null ? null : data.ToString()) != (existingData == null ? null : existingData.ToString()))
                        {
                            itemChanged = true;
                        }
                    }
                }
            }
            else
            {
                itemChanged = true;
            }

            return itemChanged;
        }        
    }
}
