/*
 * Exposes recurrence delete-exception records. It pairs the base entity manager with a
 * TellerixDeleteExceptionReplicationPersistence that it creates itself and later reaches through
 * Persistence.
 */
using System.Collections.Generic;
using Tellerix.Common.Factories;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Server;
using Tellerix.Server.Entities;
using Tellerix.Util.Common;
using Tellerix.Util.DB;

namespace Tellerix.Synchronization.TellerixPersistence
{
    public class TellerixDeleteExceptionPersistenceManager : TellerixEntityPersistenceManager
    {
        public TellerixDeleteExceptionPersistenceManager()
            : base(TellerixEntityType.EventRecurrenceDeleteException, new TellerixDeleteExceptionReplicationPersistence())
        {
        }

        public TellerixRecurrenceException GetItem(TellerixRecordId recordId)
        {
            ErrorCheck.NotNull(recordId, "recordId");
            // Null ids are rejected before the lookup, and the base result is cast, so a record of
            // another type throws InvalidCastException while a null result passes through.
            return (TellerixRecurrenceException) base.GetItem(recordId);
        }

        public IList<ITellerixRecord> GetItemsByMasterId(TellerixRecordId id)
        {
            ErrorCheck.NotNull(id, "id");
            TellerixDeleteExceptionReplicationPersistence sdebp = Persistence as TellerixDeleteExceptionReplicationPersistence;
            // Only the persistence type itself has the master-id query, so Persistence is downcast
            // to reach it.
            return sdebp.GetItemsByMasterId(id);
        }
    }
}
