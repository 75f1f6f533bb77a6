/*
 * Reads and writes modify-exception rows for recurring events. Each row keeps the master
 * recurrence activity id in its own column and the rest of the record serialized into one XmlBlob
 * text column. The constructor passes this two-column list to the base class and then prepares one
 * parameterized SELECT, which GetItemsByMasterId runs. GetFieldValue and SetFieldValue send the
 * XmlBlob column through IFieldValueStore and pass every other column to the base handling.
 * Dispose releases the prepared command before the base class cleans up.
 */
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

namespace Tellerix.Synchronization
{
    public class TellerixModifyExceptionReplicationPersistence : TellerixReplicationPersistence
    {
        #region Fields

        private const string XmlBlobColumn = "XmlBlob";
        /// <summary>
        /// Kept as a single static instance so the same field is both listed in the columns and
        /// named in the WHERE clause of the master-id query.
        /// </summary>
        private static readonly ReplicationField FieldRecurrenceActivityId =
            new ReplicationField("RECURRENCEACTIVITYID", typeof(TellerixRecordId), false, false, true);
        private DbCommand getRecordsByMasterIdCommand;
        #endregion

        #region Ctor
        public TellerixModifyExceptionReplicationPersistence()
            : base(TellerixEntityType.Event, GetColumns())
        {
            // Runs only after the base constructor has received the column list, because the query
            // text is built from Columns and TableName.
            CreateCommands();
        }
        #endregion

        public IList<ITellerixRecord> GetItemsByMasterId(TellerixRecordId id)
        {
            CheckObjectDisposed();
            // The disposed check comes first because Dispose disposes this command and sets it to
            // null.
            return GetItemsByIdAndCommand(id, getRecordsByMasterIdCommand);
        }

        protected override void Dispose(bool disposing)
        {
            if (getRecordsByMasterIdCommand != null)
            {
                getRecordsByMasterIdCommand.Dispose();
                // Setting the field to null makes a second Dispose call skip this block instead of
                // disposing the command again.
                getRecordsByMasterIdCommand = null;
            }
            base.Dispose(disposing);
        }

        protected override ITellerixRecord GetBlankRecord()
        {
            return TellerixRecordFactory.Create(TellerixEntityType.Event);
        }

        protected override object GetFieldValue(ITellerixRecord record, ReplicationField field)
        {
            if (field.Name == XmlBlobColumn)
            {
                // The whole record is stored as one serialized string, and the record must
                // implement IFieldValueStore or the cast throws InvalidCastException.
                return ((IFieldValueStore) record).Serialize();
            }
            return base.GetFieldValue(record, field);
        }

        protected override void SetFieldValue(ITellerixRecord record, ReplicationField field, object value)
        {
            // Reading the XmlBlob column rebuilds all of the record's values from the stored
            // string, and a null value would throw when ToString is called.
            if (field.Name == XmlBlobColumn)
            {
                ((IFieldValueStore) record).Deserialize(value.ToString());
            }
            else
            {
                base.SetFieldValue(record, field, value);
            }
        }

        private static ICollection<ReplicationField> GetColumns()
        {
            List<ReplicationField> retVal = new List<ReplicationField>
                                                  {
                                                      FieldRecurrenceActivityId, 
                                                      new ReplicationField(XmlBlobColumn, typeof (string), false, false, false),
                                                  };
            return retVal;
        }

        private void CreateCommands()
        {
            CheckObjectDisposed();
            // Gets the database
            Database database = DatabaseFactory.GetDatabase();

            StringBuilder fieldNames = new StringBuilder();

            foreach (ReplicationField field in Columns)
            {
                fieldNames.Append(field.Name);
                fieldNames.Append(",");
            }

            // Remove last comma
            fieldNames.Remove(fieldNames.Length - 1, 1);

            // If Columns holds just the two fields from GetColumns, the text becomes SELECT
            // RECURRENCEACTIVITYID,XmlBlob FROM <table> WHERE RECURRENCEACTIVITYID = @p1, and
            // removing the trailing comma above needs at least one column.
            getRecordsByMasterIdCommand = database.GetSqlStringCommand(
                String.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1} WHERE {2} = @p1", fieldNames.ToString(), TableName,
                              FieldRecurrenceActivityId.Name));
            // @p1 is declared here without a value, and on each call only this command and the id
            // are passed on to GetItemsByIdAndCommand.
            database.AddInParameter(getRecordsByMasterIdCommand, "@p1", DbType.String);
        }
    }
}
