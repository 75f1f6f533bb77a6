/*
 * Gives a typed view of a recurring event's exception entry over a generic record, mapping each
 * property to a named field read and written through the base record's typed getters and setters.
 * Both constructors tag the record with the EventRecurrenceDeleteException entity type, which
 * TellerixRecordFactory also maps to this class. Boolean properties read an unset field as false,
 * while the date properties throw PropertyNotSetException when their field is unset, so a date
 * must be set or loaded before it is read.
 */
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common;
using Tellerix.Server.Properties;
using Tellerix.Util.Common;

namespace Tellerix.Server.Entities
{
  [SuppressMessage("Microsoft.Naming", "CA1711", Justification = "It is an exception type so it should be named as such")]
  public class TellerixRecurrenceException : TellerixRecord
  {
    /// <summary>
    /// Field names under which each property's value is stored; the accessors below look values up
    /// only by these strings.
    /// </summary>
    public const string IsDeletionField = "IsDeletion";
    public const string EventIdField = "EventId";
    public const string ActivityDateOriginalField = "ActivityDateOriginal";
    public const string ActivityDateTimeOriginalField = "ActivityDateTimeOriginal";
    public const string RecurrenceEventIdField = "RecurrenceEventId";
    public const string IsAllDayEventOriginalField = "IsAllDayEventOriginal";
    public const string SystemModStampField = "SystemModStamp";
    
    public TellerixRecurrenceException() : base(TellerixEntityType.EventRecurrenceDeleteException)
    {
    }

    public TellerixRecurrenceException(TellerixRecordId id) : base(id, TellerixEntityType.EventRecurrenceDeleteException)
    {
    }

    public bool IsDeletion
    {
      get
      {
        // An unset field comes back as null and reads as false, so a record never marked reads as
        // not a deletion.
        bool? b = GetBoolean(IsDeletionField);
        return b == null ? false : b.Value;
      }
      set
      {
        SetBoolean(IsDeletionField, value);
      }
    }

    public TellerixRecordId EventId
    {
      get
      {
        return GetFieldAsTellerixRecordId(EventIdField);
      }
      set
      {
        // The value goes through ErrorCheck.NotNull before it is stored, so null is not meant to
        // be written through this setter.
        ErrorCheck.NotNull(value, "value");
        SetFieldAsTellerixRecordId(EventIdField, value);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
    public System.DateTime ActivityDateOriginal
    {
      get
      {
        // Unlike the booleans, an unset date has no default value to fall back on.
        System.DateTime? d = GetDateTime(ActivityDateOriginalField);
        if (d != null)
        {
          return d.Value;
        }
        else
        {
          // The exception names the missing field, so the caller can tell which date was never
          // set.
          throw new PropertyNotSetException(Resource.PropertyNotSet, ActivityDateOriginalField);
        }
      }
      set
      {
        SetDateTime(ActivityDateOriginalField, value);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
    public System.DateTime ActivityDateTimeOriginal
    {
      get
      {
        System.DateTime? d = GetDateTime(ActivityDateTimeOriginalField);
        if (d != null)
        {
          return d.Value;
        }
        else
        {
          throw new PropertyNotSetException(Resource.PropertyNotSet, ActivityDateTimeOriginalField);
        }
      }
      set
      {
        SetDateTime(ActivityDateTimeOriginalField, value);
      }
    }

    public TellerixRecordId RecurrenceEventId
    {
      get
      {
        return GetFieldAsTellerixRecordId(RecurrenceEventIdField);
      }
      set
      {
        ErrorCheck.NotNull(value, "value");
        SetFieldAsTellerixRecordId(RecurrenceEventIdField, value);
      }
    }

    public bool IsAllDayEventOriginal
    {
      get
      {
        bool? b = GetBoolean(IsAllDayEventOriginalField);
        // As with IsDeletion, false here cannot be told apart from a field that was never set.
        return b == null ? false : b.Value;
      }
      set
      {
        SetBoolean(IsAllDayEventOriginalField, value);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
    public System.DateTime SystemModStamp
    {
      get
      {
        // Same rule as the other dates: reading before the stamp is set or loaded throws.
        System.DateTime? d = GetDateTime(SystemModStampField);
        if (d != null)
        {
          return d.Value;
        }
        else
        {
          throw new PropertyNotSetException(Resource.PropertyNotSet, SystemModStampField);
        }
      }
      set
      {
        SetDateTime(SystemModStampField, value);
      }
    }
  }
}
