/*
 * Caches the full set of history items for each entity type, as read from that type's persistence,
 * and answers lookups by record id from the cache. The constructor either loads every type at once
 * or leaves each type to load on its first GetItem. Once a type's dictionary is loaded it is kept
 * and never reread, so later database changes are not seen through this cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Tellerix.Util.Common;

namespace Tellerix.Server {
    internal class HistoryCache {
        public HistoryCache(IDictionary<TellerixEntityType, TellerixHistoryDatabasePersistence> persistences, bool lazy) {
            ErrorCheck.NotEmpty(persistences, "persistences");

            this.persistences = persistences;
            cachedHistories = new Dictionary<TellerixEntityType, IDictionary<TellerixRecordId, TellerixHistoryItem>>(persistences.Count);

            // When not lazy, each persistence's items are cached under the persistence's own
            // EntityType, not under the dictionary key it was registered with.
            if (!lazy) {

                foreach (TellerixHistoryDatabasePersistence persistence in persistences.Values) {
                    cachedHistories[persistence.EntityType] = persistence.GetAllItems();
                }
            }
        }

        public TellerixHistoryItem GetItem(TellerixEntityType entityType, TellerixRecordId recordId) {
            ErrorCheck.NotNull(entityType, "entityType");
            ErrorCheck.NotNull(recordId, "recordId");

            IDictionary<TellerixRecordId, TellerixHistoryItem> history = null;
            // On a cache miss the type's items are loaded once and stored. An entity type with no
            // registered persistence throws ArgumentException.
            if (!cachedHistories.TryGetValue(entityType, out history)) {
                TellerixHistoryDatabasePersistence persistence;
                if (!persistences.TryGetValue(entityType, out persistence)) {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "No persistence specified for the given TellerixEntityType: {0}", entityType));
                }

                history = persistence.GetAllItems();
                cachedHistories[entityType] = history;
            }

            TellerixHistoryItem item;
            // A record id that is not in the type's history yields null rather than throwing.
            if (!history.TryGetValue(recordId, out item)) {
                item = null;
            }

            return item;
        }

        private IDictionary<TellerixEntityType, IDictionary<TellerixRecordId, TellerixHistoryItem>> cachedHistories ;
        private IDictionary<TellerixEntityType, TellerixHistoryDatabasePersistence> persistences;
    }
}
