/*
 * Holds one link target, made of a record id, an entity type and where to open it, fixed at
 * construction. Equality and hashing use all three values, so equal inputs give interchangeable
 * instances.
 */
using System.Globalization;
using Tellerix.Common.Configuration;
using Tellerix.Util.Common;

namespace Tellerix.Application
{
    public class LinkInfo
    {
        private readonly string recordId;
        private readonly RecordLocation openLinkIn;
        private readonly TellerixOlEntityType syncEntityType;

        public LinkInfo(string recordId, TellerixOlEntityType entityType, RecordLocation openLinkIn)
        {
            ErrorCheck.NotNull(recordId, "recordId");

            this.recordId = recordId;
            syncEntityType = entityType;
            this.openLinkIn = openLinkIn;
        }

        public string RecordId
        {
            get { return recordId; }
        }

        public TellerixOlEntityType EntityType
        {
            get { return syncEntityType; }
        }

        public RecordLocation OpenLinkIn
        {
            get { return openLinkIn; }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RecordId: {0} EntityType: {1} OpenLinkIn: {2}", RecordId,
                                 EntityType, OpenLinkIn);
        }

        public override bool Equals(object obj)
        {
            // A null argument goes to the base reference check, which yields false for this
            // existing instance.
            if (obj == null)
                return base.Equals(obj);

            var other = obj as LinkInfo;
            if (other == null)
                return false;

            // Record ids compare with string ==, which is ordinal and case-sensitive, so "A1" and
            // "a1" differ.
            return EntityType == other.EntityType && OpenLinkIn == other.OpenLinkIn && RecordId == other.RecordId;
        }

        public override int GetHashCode()
        {
            // Each hash is joined as text, e.g. 1, 23 and 4 give "1234", and that string's hash is
            // returned; equal fields give equal text, matching Equals.
            return string.Concat(EntityType.GetHashCode(), OpenLinkIn.GetHashCode(), RecordId.GetHashCode()).GetHashCode();
        }
    }
}
