/*
 * Stores contact mappings by adding account id, company name and person-account columns to the
 * base mapping columns. It also adds one query to the base persistence. The static constructor
 * fills the extra column list; the instance constructor hands it to the base, which appends it to
 * the common columns, and then prepares a parameterized command. GetStaleRecordsForAccount sets
 * that command's parameters under a lock. It returns the server ids of mappings that point at the
 * account but store a company name different from the account name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Tellerix.Common.Factories;
using Tellerix.Server;
using Tellerix.Util.Common;
using Tellerix.Util.DB;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class provides an interface for interacting with the synced contact mapping database table.
    /// </summary>
    public sealed class SyncedContactMappingPersistence : SyncedMappingItemPersistence
    {
        // database table fields
        static private Collection<DatabaseTableField> fields = new Collection<DatabaseTableField>();

        /// <summary>
        /// Built once per instance in CreateCommands and reused by every call; it is locked while
        /// its parameters are set and the query runs.
        /// </summary>
        private DbCommand getRecordsForAccountIdsCommand;

        /// <summary>
        /// Static constructor.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810",
         Justification = "easier to understand code")]
        static SyncedContactMappingPersistence()
        {
            // These three columns use the same flag pattern as the base class's display-name
            // columns, not the all-true pattern of its id columns.
            fields.Add(new DatabaseTableField(SyncedContactMappingItem.AccountIdField, typeof(TellerixRecordId), false, true, false));
            fields.Add(new DatabaseTableField(SyncedContactMappingItem.CompanyNameField, typeof(string), false, true, false));
            fields.Add(new DatabaseTableField(SyncedContactMappingItem.IsPersonAccountField, typeof(bool), false, true, false));
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SyncedContactMappingPersistence()
            : base(
                DatabaseRecordType.SyncedContactMapping,
                fields)
        {
            // Runs after the base constructor has finished, so the base's own commands and
            // TableName are available when this query text is built.
            CreateCommands();
        }

        public IList<TellerixRecordId> GetStaleRecordsForAccount(ITellerixAccount account)
        {
            // Fails on a disposed instance or a null account before the shared command is touched.
            CheckObjectDisposed();
            ErrorCheck.NotNull(account, "account");

            IDictionary<string, DatabaseRecord> recordIdMap;
            // The lock stops another thread from overwriting the two parameters between setting
            // them and running the query.
            lock (getRecordsForAccountIdsCommand)
            {
                getRecordsForAccountIdsCommand.Parameters["@accountId"].Value = account.Id;
                getRecordsForAccountIdsCommand.Parameters["@accountName"].Value = account.AccountName;
                recordIdMap = QueryRecords(TellerixIdField, getRecordsForAccountIdsCommand);
            }

            // Example: for account id X named Acme, stored rows (X, Acme) and (X, Acme Ltd) yield
            // only the second row's server id, and rows with another account id are not returned.
            // A row whose company name is NULL in the database does not match, because SQL treats
            // a comparison with NULL as unknown.
            IList<TellerixRecordId> result = new List<TellerixRecordId>(recordIdMap.Count);
            // Keys are the Salesforce ids as text, because QueryRecords is keyed on
            // TellerixIdField.
            foreach (string id in recordIdMap.Keys)
            {
                result.Add(new TellerixRecordId(id));
            }
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the disposing path releases the command; the base call follows so that the base
            // commands are released too.
            if (disposing)
            {
                if (getRecordsForAccountIdsCommand != null)
                {
                    getRecordsForAccountIdsCommand.Dispose();
                    getRecordsForAccountIdsCommand = null;
                }
            }
            
            base.Dispose(disposing);
        }

        private void CreateCommands()
        {
            CheckObjectDisposed();

            Database db = DatabaseFactory.GetDatabase();

            // Only the server id column is selected, and QueryRecords uses it as the result key.
            getRecordsForAccountIdsCommand = db.GetSqlStringCommand(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT {0} FROM {1} WHERE {2}=@accountId AND {3} <> @accountName",
                    TellerixIdField.ToString(),
                    TableName,
                    SyncedContactMappingItem.AccountIdField,
                    SyncedContactMappingItem.CompanyNameField));
            // The parameter names must match the ones GetStaleRecordsForAccount looks up by name.
            db.AddInParameter(getRecordsForAccountIdsCommand, "@accountId", DbType.String);
            db.AddInParameter(getRecordsForAccountIdsCommand, "@accountName", DbType.String);
        }
    }
}
