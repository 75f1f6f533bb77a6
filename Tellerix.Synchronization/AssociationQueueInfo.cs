/*
 * Each sealed subclass fixes one parent entity type through the base constructor and adds its link
 * endpoint. Both local counts go through one helper, which opens the replication persistence on
 * every call and disposes it afterwards. The server count filters its query results with the same
 * parent-type test.
 */
using System;
using System.Globalization;
using System.Linq;
using Tellerix.Server;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Counts the association queue items (records waiting to be associated on the server) whose
    /// parent is of one entity type: locally from the replicated queue, or by asking the server.
    /// </summary>
    public abstract class AssociationQueueInfo : IAssociationQueueInfo
    {
        private readonly TellerixEntityType parentType;

        protected AssociationQueueInfo(TellerixEntityType parentType)
        {
            this.parentType = parentType;
        }

        public int AssociationQueueLength
        {
            // A null cutoff turns off the time filter, so every local item with a parent of this
            // type is counted.
            get { return CountLocal(null); }
        }

        public int GetAssociationQueueChangesSince(DateTime dateTime)
        {
            // The value is converted to UTC before the helper compares it directly with each
            // item's AqUpdateStamp.
            return CountLocal(dateTime.ToUniversalTime());
        }

        public int GetAssociationQueueChangesFromServerSince(ITellerixSession session, DateTime dateTime)
        {
            string query = string.Format(CultureInfo.InvariantCulture,
                "select Id, ParentId from AssociationQueueItem where OwnerId='{0}' and SystemModstamp > {1}",
                session.UserId, Tellerix.Server.TellerixSession.FormatSalesforceDateTime(dateTime, true));
            // The query returns the session user's items of every parent type, so the type filter
            // runs here on the client. An item with no parent id is not counted.
            return session.Query(query).Count(r => IsOfType(r.GetFieldAsTellerixRecordId(TellerixAssociationQueueItem.FieldParent)));
        }

        private bool IsOfType(TellerixRecordId parentId)
        {
            // A null id counts as not of this type instead of throwing.
            return parentId != null && parentId.GetTellerixEntityType() == parentType;
        }

        private int CountLocal(DateTime? changedAfterUtc)
        {
            using (var persistence = new TellerixAssociationQueueReplicationPersistence())
            {
                // OfType skips entries of any other record type. When there is a cutoff, only an
                // item whose stamp is strictly later is counted.
                return persistence.GetAllItems().OfType<TellerixAssociationQueueItem>().Count(i => IsOfType(i.Parent)
                    && (changedAfterUtc == null || i.GetDateTime("AqUpdateStamp") > changedAfterUtc));
            }
        }
    }

    public sealed class ContactAssociationQueueInfo : AssociationQueueInfo
    {
        public const string AssociationQueueLinkEndpoint = "aq/contacts";

        public ContactAssociationQueueInfo() : base(TellerixEntityType.Contact) { }
    }

    public sealed class EventAssociationQueueInfo : AssociationQueueInfo
    {
        public const string AssociationQueueLinkEndpoint = "aq/events";

        public EventAssociationQueueInfo() : base(TellerixEntityType.Event) { }
    }

    public sealed class TaskAssociationQueueInfo : AssociationQueueInfo
    {
        public const string AssociationQueueLinkEndpoint = "aq/tasks";

        public TaskAssociationQueueInfo() : base(TellerixEntityType.Task) { }
    }
}
