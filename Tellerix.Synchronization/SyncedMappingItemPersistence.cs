/*
 * Provides the table access shared by all three mapping kinds. The static constructor defines the
 * common columns: the Outlook id, the server id and two display names. AddFields puts these ahead
 * of a subclass's extra columns before they go to the base persistence, together with both id
 * columns and the server-id primary key. Lookups and removals by either id call the base methods
 * with the id as text. Two prepared commands list every mapped server id and every mapped Outlook
 * id, and each query locks its command while it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using log4net;
using Tellerix.Common.Factories;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Util.Common;
using Tellerix.Util.DB;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class provides an interface for interacting with the synced mapping database table.
    /// </summary>
    public class SyncedMappingItemPersistence : DatabasePersistence
    {
        /// <summary>
        /// Logger instance.
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// The static constructor replaces this value and the one for tellerixIdField with flagged
        /// versions before filling the lists, so only the flagged versions are ever stored there.
        /// </summary>
        static private DatabaseTableField outlookIdField = new DatabaseTableField(
            SyncedMappingItem.OutlookIdField,
            typeof(OLRecordId));

        static private DatabaseTableField tellerixIdField = new DatabaseTableField(
            SyncedMappingItem.TellerixIdField,
            typeof(TellerixRecordId));

        /// <summary>
        /// These lists are shared by every instance and filled once; AddFields copies fields so
        /// that subclass columns never change it.
        /// </summary>
        static private Collection<DatabaseTableField> fields =
            new Collection<DatabaseTableField>();

        static private Collection<DatabaseTableField> idColumns =
            new Collection<DatabaseTableField>();

        static private Collection<DatabaseTableField> primaryKeyColumns =
            new Collection<DatabaseTableField>();

        /// <summary>
        /// Both commands are created in CreateCommands and set to null on dispose, and the query
        /// methods return null when their command is null.
        /// </summary>
        private DbCommand getTellerixIdsCommand;
        private DbCommand getOutlookIdsCommand;

        /// <summary>
        /// Static constructor.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810", Justification = "easier to understand code")]
        static SyncedMappingItemPersistence()
        {
            outlookIdField = new DatabaseTableField(
                SyncedMappingItem.OutlookIdField,
                typeof(OLRecordId),
                true,
                true,
                true);

            tellerixIdField = new DatabaseTableField(
                SyncedMappingItem.TellerixIdField,
                typeof(TellerixRecordId),
                true,
                true,
                true);

            // This order decides the order of the common columns, which come before any subclass
            // columns in AddFields.
            fields.Add(outlookIdField);
            fields.Add(tellerixIdField);
            fields.Add(new DatabaseTableField(SyncedMappingItem.TellerixDisplayNameField, typeof(string), false, true, false));
            fields.Add(new DatabaseTableField(SyncedMappingItem.OutlookDisplayNameField, typeof(string), false, true, false));

            idColumns.Add(outlookIdField);
            idColumns.Add(tellerixIdField);
            // Only the server id forms the primary key, while both ids count as id columns.
            primaryKeyColumns.Add(tellerixIdField);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SyncedMappingItemPersistence(
            DatabaseRecordType recordType,
            ICollection<DatabaseTableField> derivedFields)
            : base(
                recordType,
                AddFields(derivedFields),
                idColumns,
                primaryKeyColumns)
        {
            // Runs after the base constructor, so the command text can use TableName.
            logger = LoggerFactory.GetLogger(LoggerType.DatabasePersistence);
            CreateCommands();
        }

        protected static DatabaseTableField TellerixIdField
        {
            get { return tellerixIdField; }
        }

        public bool RemoveItem(OLRecordId outlookId)
        {
            ErrorCheck.NotNull(outlookId, "outlookId");
            // A null id fails the check, and the Outlook id is matched in invariant upper case;
            // the server id below is passed unchanged.
            return base.RemoveItem(outlookIdField, outlookId.ToString().ToUpperInvariant());
        }

        public bool RemoveItem(TellerixRecordId tellerixId)
        {
            ErrorCheck.NotNull(tellerixId, "tellerixId");
            return base.RemoveItem(tellerixIdField, tellerixId.ToString());
        }

        public SyncedMappingItem GetItem(OLRecordId entryId)
        {
            // Returns the base lookup, cast to SyncedMappingItem and matched on the Outlook id
            // text as given.
            return (SyncedMappingItem)base.GetItem(outlookIdField, entryId.ToString());
        }

        public SyncedMappingItem GetItem(TellerixRecordId tellerixId)
        {
            return (SyncedMappingItem)base.GetItem(tellerixIdField, tellerixId.ToString());
        }

        /// <summary>
        /// Each server id maps to itself, so the dictionary works as a set for fast membership
        /// tests. A null command gives null instead of an empty dictionary.
        /// </summary>
        public Dictionary<TellerixRecordId, TellerixRecordId> GetAllMappedTellerixIds()
        {
            CheckObjectDisposed();

            if (getTellerixIdsCommand == null)
            {
                return null;
            }

            if (logger.IsInfoEnabled)
            {
                logger.Debug(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Querying all mapped Salesforce record ids."));
            }

            Dictionary<TellerixRecordId, TellerixRecordId> result = new Dictionary<TellerixRecordId, TellerixRecordId>();
            Database database = DatabaseFactory.GetDatabase();
            // The lock serializes use of this instance's command across threads, and the using
            // block closes the reader before the lock is released.
            lock (getTellerixIdsCommand)
            {
                using (IDataReader reader = database.ExecuteReader(getTellerixIdsCommand))
                {
                    while (reader.Read())
                    {
                        // Column 0 is the only column the SELECT returns.
                        TellerixRecordId tellerixId = new TellerixRecordId(reader.GetString(0));
                        // Uses the indexer rather than Add, so a repeated id overwrites its entry
                        // instead of throwing.
                        result[tellerixId] = tellerixId;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the server-id method, this returns a list, so duplicate ids are kept in the order
        /// they are read.
        /// </summary>
        public IList<OLRecordId> GetAllMappedOutlookIds()
        {
            CheckObjectDisposed();

            if (getOutlookIdsCommand == null)
            {
                return null;
            }

            if (logger.IsInfoEnabled)
            {
                logger.Debug(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Querying all mapped Outlook record ids."));
            }

            IList<OLRecordId> result = new List<OLRecordId>();
            Database database = DatabaseFactory.GetDatabase();
            lock (getOutlookIdsCommand)
            {
                using (IDataReader reader = database.ExecuteReader(getOutlookIdsCommand))
                {
                    while (reader.Read())
                    {
                        result.Add(new OLRecordId(reader.GetString(0)));
                    }
                }
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // The commands are released only on the disposing path, before the base disposes its
            // own state.
            if (disposing)
            {
                if (getTellerixIdsCommand != null)
                {
                    getTellerixIdsCommand.Dispose();
                    getTellerixIdsCommand = null;
                }
                if (getOutlookIdsCommand != null)
                {
                    getOutlookIdsCommand.Dispose();
                    getOutlookIdsCommand = null;
                }
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Example: for the contact table the result is Outlook id, server id, both display names,
        /// then account id, company name and person account. A new collection is built on each
        /// call, and derivedList must not be null.
        /// </summary>
        private static ICollection<DatabaseTableField> AddFields(ICollection<DatabaseTableField> derivedList)
        {
            Collection<DatabaseTableField> fieldList = new Collection<DatabaseTableField>();

            foreach (DatabaseTableField field in fields)
            {
                fieldList.Add(field);
            }

            foreach (DatabaseTableField field in derivedList)
            {
                fieldList.Add(field);
            }

            return fieldList;
        }

        private void CreateCommands()
        {
            CheckObjectDisposed();

            Database db = DatabaseFactory.GetDatabase();

            // Both queries read every row of this instance's table without a filter, and each
            // returns one column that is read at index 0.
            getTellerixIdsCommand = db.GetSqlStringCommand(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT {0} FROM {1}",
                    SyncedMappingItem.TellerixIdField.ToString(),
                    this.TableName));
            getOutlookIdsCommand = db.GetSqlStringCommand(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT {0} FROM {1}",
                    SyncedMappingItem.OutlookIdField.ToString(),
                    this.TableName));
        }
    }
}
