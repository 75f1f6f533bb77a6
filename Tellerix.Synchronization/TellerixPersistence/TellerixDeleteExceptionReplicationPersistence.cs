/*
 * Maps recurrence delete-exception rows to records through a fixed list of seven columns, among
 * them the original activity date and time, the all-day flag and the id of the recurring event
 * each row belongs to. The constructor passes that list to the base class and then builds one
 * SELECT keyed on RecurrenceEventId, which GetItemsByMasterId runs through the base helper. This
 * class overrides no field mapping, so the base class reads and writes each column directly and
 * there is no serialized blob. Dispose releases the prepared command before base cleanup.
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

namespace Tellerix.Synchronization.TellerixPersistence
{
    public class TellerixDeleteExceptionReplicationPersistence : TellerixReplicationPersistence
    {
        /// <summary>
        /// Must stay above ColumnList because C# runs static field initializers in textual order,
        /// and moving it below would put null into the list.
        /// </summary>
        private static readonly ReplicationField RecurrenceEventIdField =
            new ReplicationField("RecurrenceEventId", typeof (TellerixRecordId), false, false, true);

        /// <summary>
        /// Shared by every instance and passed to the base constructor, and the same
        /// RecurrenceEventIdField object serves both as a column here and as the filter in
        /// CreateCommands.
        /// </summary>
        private static readonly ICollection<ReplicationField> ColumnList = new List<ReplicationField>
                                                                               {
                                                                                   new ReplicationField("IsDeletion",
                                                                                                        typeof (bool)),
                                                                                   new ReplicationField("EventId",
                                                                                                        typeof (
                                                                                                            TellerixRecordId),
                                                                                                        true, false,
                                                                                                        false),
                                                                                   new ReplicationField(
                                                                                       "ActivityDateOriginal",
                                                                                       typeof (DateTime)),
                                                                                   new ReplicationField(
                                                                                       "ActivityDateTimeOriginal",
                                                                                       typeof (DateTime)),
                                                                                   RecurrenceEventIdField,
                                                                                   new ReplicationField(
                                                                                       "IsAllDayEventOriginal",
                                                                                       typeof (bool)),
                                                                                   new ReplicationField(
                                                                                       "SystemModStamp",
                                                                                       typeof (DateTime)),
                                                                               };

        private DbCommand getRecordsByMasterIdCommand;

        public TellerixDeleteExceptionReplicationPersistence()
            : base(TellerixEntityType.RecurrenceException, ColumnList)
        {
            // Built once per instance after the base constructor has taken the column list, so
            // every master-id lookup reuses the prepared command.
            CreateCommands();
        }

        public IList<ITellerixRecord> GetItemsByMasterId(TellerixRecordId id)
        {
            CheckObjectDisposed();
            // The disposed check is needed because Dispose disposes the command and sets it to
            // null.
            return GetItemsByIdAndCommand(id, getRecordsByMasterIdCommand);
        }

        protected override void Dispose(bool disposing)
        {
            if (getRecordsByMasterIdCommand != null)
            {
                getRecordsByMasterIdCommand.Dispose();
                // A repeated Dispose finds the field null and goes straight on to the base class.
                getRecordsByMasterIdCommand = null;
            }
            base.Dispose(disposing);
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

            // If Columns holds just the listed fields, the text reads SELECT
            // IsDeletion,EventId,ActivityDateOriginal,ActivityDateTimeOriginal,RecurrenceEventId,IsAllDayEventOriginal,SystemModStamp
            // FROM <table> WHERE RecurrenceEventId = @p1, and removing the last comma needs at
            // least one column.
            getRecordsByMasterIdCommand = database.GetSqlStringCommand(
                String.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM {1} WHERE {2} = @p1",
                              fieldNames.ToString(), TableName, RecurrenceEventIdField.Name));
            // InvariantCulture keeps the formatting of the query text independent of the current
            // culture, and @p1 is declared here as a string input with no value set.
            database.AddInParameter(getRecordsByMasterIdCommand, "@p1", DbType.String);
        }
    }
}
