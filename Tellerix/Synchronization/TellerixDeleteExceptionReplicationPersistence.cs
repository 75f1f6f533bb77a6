using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Tellerix.Common;
using Tellerix.Common.Factories;
using Tellerix.Server;
using Tellerix.Util.DB;

namespace Tellerix.Synchronization {

    /// <summary>
    /// This class provides the persistencey for the delete exception table<br/>
    /// </summary>
    public class TellerixDeleteExceptionReplicationPersistence : TellerixReplicationPersistence {
        /// <summary>
        /// Kept apart from ColumnList so the query can name the master column; it must match the
        /// name used there.
        /// </summary>
        private static readonly ReplicationField RecurrenceEventIdField = new ReplicationField("RecurrenceEventId", typeof(TellerixRecordId), false, false, true);

        private static readonly ICollection<ReplicationField> ColumnList =
            new List<ReplicationField>() {
                    new ReplicationField("Id", typeof(TellerixRecordId), true, false, false),
                    new ReplicationField("EventId", typeof(TellerixRecordId), true, false, false),
                    new ReplicationField("ActivityDateTimeOriginal", typeof(DateTime)),
                    new ReplicationField("RecurrenceEventId", typeof(TellerixRecordId), false, false, true),
                };

        private DbCommand getRecordsByMasterIdCommand;
        private DbCommand deleteRecordsByMasterIdCommand;

        public TellerixDeleteExceptionReplicationPersistence()
            : base(TellerixEntityType.EventRecurrenceDeleteException, ColumnList) {
            CreateCommands();
        }

        /// <summary>
        /// Gets the delete exception records that match the master record id
        /// </summary>
        /// <param name="id">the master record dd</param>
        /// <returns>the collection of matching records</returns>
        public IList<ITellerixRecord> GetItemsByMasterId(TellerixRecordId id) {
            // The select command is set to null on dispose, so this check has to come before it is
            // used.
            CheckObjectDisposed();
            return GetItemsByIdAndCommand(id, getRecordsByMasterIdCommand);
        }


        /// <summary>
        /// Deletes all exception records that match the master record id
        /// </summary>
        /// <param name="recordId">The master record id</param>
        /// <returns>True if any were deleted</returns>
        public bool DeleteItemsByMasterId(TellerixRecordId recordId) {
            CheckObjectDisposed();

            // The guard tests Info while the message goes out at Debug, so with Info off nothing
            // is logged even when Debug is on.
            if (Logger.IsInfoEnabled) {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Deleting delete exceptions for recurrence id: {0}", recordId);
            }
            Database db = DatabaseFactory.GetDatabase();

            // The command object and its parameter are shared, so setting the value and running
            // the command must happen under one lock.
            lock (deleteRecordsByMasterIdCommand) {
                deleteRecordsByMasterIdCommand.Parameters[0].Value = recordId;
                // True when at least one row is removed; false when the master id has no
                // exceptions.
                return db.ExecuteNonQuery(deleteRecordsByMasterIdCommand) > 0;
            }
        }
        
        #region Overrides of TellerixPersistenceBase

        /// <summary>
        /// Performs clean up operations (not thread safe!)
        /// </summary>
        /// <param name="disposing">false if called from finalizer</param>
        protected override void Dispose(bool disposing) {
            // Each command is nulled after it is disposed, so a second Dispose skips it.
            if (getRecordsByMasterIdCommand != null) {
                getRecordsByMasterIdCommand.Dispose();
                getRecordsByMasterIdCommand = null;
            }
            if (deleteRecordsByMasterIdCommand != null) {
                deleteRecordsByMasterIdCommand.Dispose();
                deleteRecordsByMasterIdCommand = null;
            }
            
            base.Dispose(disposing);
        }

        #endregion Overrides of TellerixPersistenceBase

        /// <summary>
        /// Generates the custom commands specific to this persistence object
        /// </summary>
        private void CreateCommands() {
            CheckObjectDisposed();
            Database db = DatabaseFactory.GetDatabase();

            // generate column list for select command
            StringBuilder builder = new StringBuilder();
            // The select returns columns in ColumnList order, which the record reader depends on.
            foreach (ReplicationField field in Columns) {
                builder.Append(field.Name);
                builder.Append(",");
            }
            // Drops the trailing comma; ColumnList is never empty, so there is always one to
            // remove.
            builder.Remove(builder.Length - 1, 1);

            // the select statement
            getRecordsByMasterIdCommand = db.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1} WHERE {2} = @p1", builder.ToString(), TableName, RecurrenceEventIdField.Name));
            db.AddInParameter(getRecordsByMasterIdCommand, "@p1", DbType.String);

            //the delete statement
            deleteRecordsByMasterIdCommand = db.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0} WHERE {1} = @p1", TableName, "RecurrenceEventId"));
            db.AddInParameter(deleteRecordsByMasterIdCommand, "@p1", DbType.String);
        }
    }
}
