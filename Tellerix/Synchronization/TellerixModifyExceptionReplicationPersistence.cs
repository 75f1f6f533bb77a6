using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Tellerix.Common.Factories;
using Tellerix.Server;
using Tellerix.Util.DB;

namespace Tellerix.Synchronization {

    /// <summary>
    /// This class handles the persistence of the modify exception table<br/>
    /// </summary>
    public class TellerixModifyExceptionReplicationPersistence : TellerixReplicationPersistence {
        /// <summary>
        /// In this table the master id is in RECURRENCEACTIVITYID, and both the select and the
        /// delete filter on that column.
        /// </summary>
        private static readonly ReplicationField FieldId = new ReplicationField("Id", typeof(TellerixRecordId), true, false, false);
        private static readonly ReplicationField FieldRecurrenceActivityId = new ReplicationField("RECURRENCEACTIVITYID", typeof(TellerixRecordId), false, false, false);
        private static readonly ReplicationField FieldActivityDateTimeOriginal = new ReplicationField("ORIGINALINSTANCEDATETIME", typeof(DateTime), false, false, false);
        private static readonly ReplicationField FieldSubject = new ReplicationField("Subject", typeof(string), false, false, false);

        private DbCommand getRecordsByMasterIdCommand;
        private DbCommand deleteRecordsByMasterIdCommand;

        public TellerixModifyExceptionReplicationPersistence()
            : base(TellerixEntityType.EventRecurrenceModifyException, GetColumns()) {
            CreateCommands();
        }

        /// <summary>
        /// Gets the modified exception records that match the master record id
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
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Deleting modify exceptions for recurrence id: {0}", recordId);
            }
            Database db = DatabaseFactory.GetDatabase();

            // The command and its parameter are shared, so setting the value and running the
            // command must happen under one lock.
            lock (deleteRecordsByMasterIdCommand) {
                deleteRecordsByMasterIdCommand.Parameters[0].Value = recordId;
                return db.ExecuteNonQuery(deleteRecordsByMasterIdCommand) > 0;
            }
        }

        #region Overrides of TellerixPersistenceBase

        /// <summary>
        /// Performs clean up operations (not thread safe!)
        /// </summary>
        /// <param name="disposing">false if called from finalizer</param>
        protected override void Dispose(bool disposing) {
            // Each command is nulled after it is disposed, so calling Dispose twice is harmless.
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

        /// <summary>
        /// Rows read back are turned into records of the modify-exception entity type.
        /// </summary>
        protected override ITellerixRecord GetBlankRecord() {
            return TellerixRecordFactory.Create(TellerixEntityType.EventRecurrenceModifyException);
        }

        #endregion

        /// <summary>
        /// The list order sets the order of the select columns: Id, RECURRENCEACTIVITYID,
        /// ORIGINALINSTANCEDATETIME, Subject.
        /// </summary>
        private static ICollection<ReplicationField> GetColumns() {
            return new List<ReplicationField>() { FieldId, FieldRecurrenceActivityId, FieldActivityDateTimeOriginal, FieldSubject };
        }

        /// <summary>
        /// Generates the custom commands specific to this persistence object
        /// </summary>
        private void CreateCommands() {
            CheckObjectDisposed();
            Database db = DatabaseFactory.GetDatabase();

            // generate column list for select command
            StringBuilder builder = new StringBuilder();
            foreach (ReplicationField field in Columns) {
                builder.Append(field.Name);
                builder.Append(",");
            }
            // Drops the trailing comma; with four columns the text ends up as
            // "Id,RECURRENCEACTIVITYID,ORIGINALINSTANCEDATETIME,Subject".
            builder.Remove(builder.Length - 1, 1);

            // the select statement
            getRecordsByMasterIdCommand = db.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1} WHERE {2} = @p1", builder.ToString(), TableName, FieldRecurrenceActivityId.Name));
            db.AddInParameter(getRecordsByMasterIdCommand, "@p1", DbType.String);

            //the delete statement
            deleteRecordsByMasterIdCommand = db.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0} WHERE {1} = @p1", TableName, FieldRecurrenceActivityId.Name));
            db.AddInParameter(deleteRecordsByMasterIdCommand, "@p1", DbType.String);
        }
    }
}
