/*
 * Manages recurrence modify-exception records, backed by a
 * TellerixModifyExceptionReplicationPersistence that it creates in its constructor. Update widens
 * the set of fields to every field that the Event sync configuration maps, so changes are compared
 * across all properties. GetItemsByMasterId hands master-id lookups to the persistence object.
 */
using System.Collections.Generic;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Configuration;
using Tellerix.Configuration.Server;
using Tellerix.Server;
using Tellerix.Util.Common;
using Tellerix.Util.DB;

namespace Tellerix.Synchronization.TellerixPersistence
{
    public class TellerixModifyExceptionPersistenceManager : TellerixEntityPersistenceManager
    {
        #region Ctor
        public TellerixModifyExceptionPersistenceManager()
            : base(TellerixEntityType.EventRecurrenceModifyException, new TellerixModifyExceptionReplicationPersistence())
        {
        }
        #endregion

        public override void Update(ITellerixSession session, bool ackChanges, bool checkActualDeletes)
        {
            ErrorCheck.NotNull(session, "session");
            // We need all the the properties to pick the correct changes, hence calling update with all properties
            IList<string> fields = new List<string>();
            // The configuration object is disposable, and the using block releases it once the
            // mapping names are copied, before UpdateInternal runs.
            using (
                ITellerixSyncEntityConfiguration config =
                    new ConfigurationProvider().GetTellerixSyncEntityConfiguration(TellerixOlEntityType.Event))
            {
                // The cast to the server configuration interface throws InvalidCastException if
                // the provider returns another kind, and with no mappings an empty list reaches
                // UpdateInternal.
                IEnumerable<FieldMapping> fieldMappings = ((ITellerixServerSyncEntityConfiguration) config).GetFieldMappings();
                foreach (FieldMapping mapping in fieldMappings)
                {
                    fields.Add(mapping.name);
                }
            }

            UpdateInternal(session, fields, ackChanges, checkActualDeletes);
        }

        public IList<ITellerixRecord> GetItemsByMasterId(TellerixRecordId id)
        {
            ErrorCheck.NotNull(id, "id");
            // The master-id query exists only on the modify-exception persistence, so Persistence
            // is downcast to reach it.
            TellerixModifyExceptionReplicationPersistence smbp = Persistence as TellerixModifyExceptionReplicationPersistence;
            return smbp.GetItemsByMasterId(id);
        }
    }
}
