using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

using log4net;

using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Configuration;
using Tellerix.Configuration.Server;
using Tellerix.Outlook;
using Tellerix.Util.Common;
using Tellerix.Util.DB;
using Tellerix.Util.DB.SqlLite;

namespace Tellerix.Synchronization.Upgrades
{
	/// <summary>
	/// Fixes up event history items stored by
	/// <see cref="Tellerix.Outlook.OutlookHistoryDatabasePersistence"/> on upgrade.
	/// </summary>
	public class OLHistoryItemFixOnUpgrade : CancelableOperation
	{
		private ILog logger;

		public OLHistoryItemFixOnUpgrade()
		{
			logger = LoggerFactory.GetLogger(LoggerType.SyncEngine);
		}

		/// <summary>
		/// Goes through the OutlookHistoryEvent table to find entries that use the entry id
		/// and moves them over to the event's global appointment id.
		/// </summary>
		/// <param name="records">Set of records from Outlook.</param>
		/// <param name="eventEntryIdToGlobalAppointmentIdMapping">
		/// A mapping from an event's entry id to the event's global appointment id (which is
		/// what is stored in <see cref="Tellerix.Outlook.OutlookHistoryDatabasePersistence"/>).
		/// </param>
		/// <param name="idsToRemove">
		/// Contains a set of event ids whose history items we should remove from the
		/// database.
		/// </param>
		/// <returns>True if the operation was successfull, false if not</returns>
		public bool UpdateEventRecordIds(
			IDictionary<OLRecordId, IOLRecord> records,
			IDictionary<OLRecordId, OLRecordId> eventEntryIdToGlobalAppointmentIdMapping,
			IEnumerable<OLRecordId> idsToRemove)
		{
			CheckCanceled();
			ErrorCheck.NotNull(eventEntryIdToGlobalAppointmentIdMapping, "eventEntryIdToGlobalAppointmentIdMapping");
			
			SQLiteDatabase database = DatabaseFactory.GetDatabase() as SQLiteDatabase;
			// A missing database or history table means there is nothing to migrate, which counts
			// as success rather than failure.
			if (database == null || !database.TableExists("OutlookHistoryEvent"))
			{
				logger.DebugFormat(
					CultureInfo.InvariantCulture,
					"Database does not contain the table {0}",
					"OutlookHistoryEvent");

				return true;
			}

			using (OutlookHistoryDatabasePersistence history = new OutlookHistoryDatabasePersistence(OLEntityType.Event))
			{
				CheckCanceled();

				// Removals run before migration so those ids are not carried over to global ids;
				// any failed removal aborts with false.
				if (idsToRemove != null)
				{
					foreach (OLRecordId id in idsToRemove)
					{
						if (!history.RemoveItem(id))
						{
							return false;
						}
					}
				}

				CheckCanceled();

				// NOTE - It does not appear that we could have synced events without having
				// a sync configuration object, but we handle it anyway
				IEnumerable<string> fieldsToHash = GetFieldsToHash();
				if (fieldsToHash == null)
				{
					return false;
				}

				// Only rows flagged as still keyed by entry id are read; an older schema without
				// that flag yields an empty set and nothing is moved.
				foreach (KeyValuePair<OLRecordId, OutlookHistoryItem> itemPair in GetAllOutlookHistoryEventItemsUsingEntryId())
				{
					CheckCanceled();

					OutlookHistoryItem item = itemPair.Value;
					// Rows with no mapping, or mapped to null, cannot be re-keyed and are dropped
					// instead of left under an entry id.
					if (!eventEntryIdToGlobalAppointmentIdMapping.ContainsKey(item.Id))
					{
						logger.DebugFormat(
							CultureInfo.InvariantCulture,
							"History item {0} exists but was not designated to be updated.  Removing.",
							item.Id);

						history.RemoveItem(item.Id);
						
						continue;
					}

					OLRecordId globalId = eventEntryIdToGlobalAppointmentIdMapping[item.Id];
					if (globalId == null)
					{
						logger.DebugFormat(
							CultureInfo.InvariantCulture,
							"History item {0} exists but was not designated to be updated.  Removing.",
							item.Id);

						history.RemoveItem(item.Id);
						
						continue;
					}

					OutlookHistoryItem newItem = new OutlookHistoryItem(
						globalId,
						item.OutlookDisplayName,
						item.FieldsHash,
						item.LastModifiedTime);

					// Assumes every mapped id is also present in records; a missing key throws,
					// and a non-event value makes eventRecord null.
					OLEvent eventRecord = records[item.Id] as OLEvent;
					
					UpdateHistoryItemHashIfNecessary(
						item,
						newItem,
						eventRecord,
						fieldsToHash);

					// The new row is written before the old one is removed, so a failure between
					// the two leaves a duplicate rather than lost history.
					history.UpdateOrInsertItem(newItem);
					
					history.RemoveItem(item.Id);
				}
			}

			return true;
		}

		private static bool UpdateHistoryItemHashIfNecessary(
			OutlookHistoryItem oldItem,
			OutlookHistoryItem newItem,
			OLEvent eventRecord,
			IEnumerable<string> fieldsToHash)
		{
			// NOTE - Use the entry id as the record id when getting the older crypto hash
			OLRecordId previousId = eventRecord.Id;
			// The old hash was computed with the entry id as record id, so the id is swapped
			// temporarily to reproduce it and then restored.
			eventRecord.Id = eventRecord.EntryId;
			byte[] cryptoHash = eventRecord.GetCryptoHash(fieldsToHash);
			eventRecord.Id = previousId;
			
			// The stored history is refreshed only when the event is unchanged since the last
			// sync, by timestamp or by matching the old hash; otherwise the old hash is kept so
			// the change is still detected.
			if (eventRecord.LastModified == oldItem.LastModifiedTime ||
				IterableDataHelper.ArrayEquals(oldItem.FieldsHash, cryptoHash))
			{
				// Recomputed under the global id so the next sync compares against a hash made the
				// same way it will compute it.
				byte[] newHash = eventRecord.GetCryptoHash(fieldsToHash);
				newItem.FieldsHash = newHash;
				newItem.LastModifiedTime = eventRecord.LastModified;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a mapping from record id to <see cref="OutlookHistoryItem"/> constructed from
		/// the values of the OutlookHistoryEvent table in which the UsingEntryID column is 1.
		/// </summary>
		/// <returns>Mapping as described above.</returns>
		private IDictionary<OLRecordId, OutlookHistoryItem> GetAllOutlookHistoryEventItemsUsingEntryId()
		{
			Dictionary<OLRecordId, OutlookHistoryItem> all = new Dictionary<OLRecordId, OutlookHistoryItem>();
			
			SQLiteDatabase database = DatabaseFactory.GetDatabase() as SQLiteDatabase;
			const string tableNameParameterName = "@tableName";
			if (database != null && database.TableExists("OutlookHistoryEvent"))
			{
				// NOTE - If the UsingEntryID is present then we need to update it
				// NOTE - We want to be backwards compatible just in case
				string sqlString = string.Format(
					CultureInfo.InvariantCulture,
					"SELECT sql FROM sqlite_master WHERE tbl_name = {0} AND type = 'table'",
					tableNameParameterName);

				string tableSql = null;
				using (DbCommand cmd = database.GetSqlStringCommand(sqlString))
				{
					database.AddInParameter(cmd, tableNameParameterName, DbType.String);
					cmd.Parameters[tableNameParameterName].Value = "OutlookHistoryEvent";
					tableSql = database.ExecuteScalar(cmd) as string;
				}

				// NOTE - Older clients may not have this column, therefore only try to select entries
				// that use the column if it actually exists
				if (tableSql != null && tableSql.Contains("UsingEntryID INTEGER"))
				{
					string query = string.Format(
						CultureInfo.InvariantCulture,
						"SELECT {0},{1},{2},{3} FROM {4} WHERE {5} = 1",
						"EntryId",
						"OutlookDisplayName",
						"FieldsHash",
						"LastModified",
						"OutlookHistoryEvent",
						"UsingEntryID");

					using (DbCommand cmd = database.GetSqlStringCommand(query))
					using (IDataReader reader = database.ExecuteReader(cmd))
					{
						while (reader.Read())
						{
							OLRecordId id = new OLRecordId(reader.GetString(0));
							OutlookHistoryItem item = new OutlookHistoryItem(id);
							
							if (!reader.IsDBNull(1))
							{
								item.OutlookDisplayName = reader.GetString(1);
							}

							if (!reader.IsDBNull(2))
							{
								// Passing a null buffer returns the blob length, so the array can
								// be sized exactly before the real read.
								long byteLength = reader.GetBytes(2, 0, null, 0, 0);
								byte[] data = new byte[byteLength];
								ErrorCheck.Assert(
									reader.GetBytes(2, 0, data, 0, data.Length) == byteLength,
									"Failed to read hash from DB");
								item.FieldsHash = data;
							}

							if (!reader.IsDBNull(3))
							{
								// Stored times are treated as UTC so they compare equal to the
								// event's LastModified.
								item.LastModifiedTime = DateTime.SpecifyKind(reader.GetDateTime(3), DateTimeKind.Utc);
							}
							
							// Add throws on a duplicate entry id.
							all.Add(id, item);
						}
					}
				}
				else
				{
					logger.DebugFormat(
						CultureInfo.InvariantCulture,
						"{0} table does not have the {1} column for querying against.",
						"OutlookHistoryEvent",
						"UsingEntryID");
				}
			}

			return all;
		}

		/// <summary>
		/// Returns null when events are not configured or sync is off, which the caller treats as
		/// failure; otherwise the de-duplicated client field names plus the recurrence fields.
		/// </summary>
		private IEnumerable<string> GetFieldsToHash()
		{
			// NOTE - Events may not be configured
			ConfigurationProvider provider = new ConfigurationProvider();
			if (!provider.ContainsEntityType(TellerixOlEntityType.Event))
			{
				logger.DebugFormat(
					CultureInfo.InvariantCulture,
					"Events are not configured for sync.");

				return null;
			}
			
			using (ITellerixSyncEntityConfiguration configuration = provider.GetTellerixSyncEntityConfiguration(TellerixOlEntityType.Event))
			{
				if (configuration.SyncDirection == SyncDirection.None)
				{
					logger.DebugFormat(
						CultureInfo.InvariantCulture,
						"Events are not configured for sync.");

					return null;
				}

				// NOTE - Be sure that we don't have any duplicate field names since we want to
				// be sure that if any of the OLEventRecurrenceData.RecurrenceFields are dups of client field
				// names we don't hash the client fields more than once
				KeySet<string> fieldsToHash = new KeySet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (FieldMapping field in configuration.GetFieldMappings())
				{
					fieldsToHash.Add(field.clientName);
				}

				fieldsToHash.Union(OLEventRecurrenceData.RecurrenceFields);
				return fieldsToHash;
			}
		}
	}
}
