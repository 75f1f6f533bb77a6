/*
 * Maps an entity type to the record class that stands for it, and returns a plain TellerixRecord
 * for any other type. The id-taking overloads build on the type-only one: one reads the type from
 * the id, the other creates the record and then assigns the id.
 */
using System.Diagnostics.CodeAnalysis;
using Tellerix.Server.Entities;
using Tellerix.Util.Common;

namespace Tellerix.Server
{
  /// <summary>
  /// Builds the typed record for an entity type; any type without its own class falls back to a
  /// plain TellerixRecord, so callers never get null for a non-null type.
  /// </summary>
  public static class TellerixRecordFactory
  {
    public static ITellerixRecord Create(TellerixRecordId id, TellerixEntityType type)
    {
      ErrorCheck.NotNull(id, "id");
      ErrorCheck.NotNull(type, "type");

      // Typed classes are built through their parameterless constructors, so the id is assigned
      // after creation.
      ITellerixRecord r = Create(type);
      ErrorCheck.Assert(r != null, "Record returned from create is null.");

      r.Id = id;
      return r;
    }

    public static ITellerixRecord Create(TellerixEntityType type)
    {
      ErrorCheck.NotNull(type, "type");

      if (type == TellerixEntityType.Event)
      {
        return new TellerixEvent();
      }

      if (type == TellerixEntityType.Contact)
      {
        return new TellerixContact();
      }

      if (type == TellerixEntityType.Task)
      {
        return new TellerixTask();
      }

      if (type == TellerixEntityType.Account)
      {
        return new TellerixAccount();
      }

      if (type == TellerixEntityType.MobileMarkedRecord)
      {
        return new TellerixMobileMarkedRecord();
      }

      if (type == TellerixEntityType.AssociationQueueItem)
      {
        return new TellerixAssociationQueueItem();
      }
      
      if (type == TellerixEntityType.EventRecurrenceDeleteException)
      {
        return new TellerixRecurrenceException();
      }

      // Unlisted types still get a record carrying their entity type, so a non-null type never
      // yields null.
      return new TellerixRecord(type);
    }

    public static ITellerixRecord Create(TellerixRecordId id)
    {
      ErrorCheck.NotNull(id, "id");
      return Create(id, id.GetTellerixEntityType());
    }
  }
}
