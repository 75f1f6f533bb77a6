/*
 * Keeps candidate records keyed by record id, each a TellerixMobileMarkedRecord whose
 * TargetObjectId is that id. Adding an id that is already present, or removing one that is absent,
 * does nothing, so the record first added for an id is kept. Candidates returns a new list each
 * time, so changing that list does not change the container.
 */
using System.Collections.Generic;

namespace Tellerix.Server {
    internal class MarkForSyncCandidateContainer {

        public IList<ITellerixRecord> Candidates {
            get { return new List<ITellerixRecord>(indexedCreateCandidates.Values); }
        }

        public void AddCandidate(TellerixRecordId id) {

            if (CandidateExists(id)) {
                return;
            }

            TellerixMobileMarkedRecord item = new TellerixMobileMarkedRecord { TargetObjectId = id };
            indexedCreateCandidates[id] = item;
        }

        public void RemoveCandidate(TellerixRecordId id) {

            if (!CandidateExists(id)) {
                return;
            }

            indexedCreateCandidates.Remove(id);
        }

        public bool CandidateExists(TellerixRecordId id) {
            return indexedCreateCandidates.ContainsKey(id);
        }

        private readonly IDictionary<TellerixRecordId, ITellerixRecord> indexedCreateCandidates = new Dictionary<TellerixRecordId, ITellerixRecord>();
    }
}
