using System;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common;
using Tellerix.Server.Properties;
using Tellerix.Util.Common;

namespace Tellerix.Server
{
  /// <summary>
  /// Represents a standard Salesforce Event record.
  /// </summary>
  /// <remarks>
  /// Consult the Salesforce documentation for the list of standard fields. The constants here
  /// are defined for the commonly used fields.
  /// </remarks>
  public class TellerixEvent : TellerixRecord, ITellerixEvent
  {
    public const bool IsReminderSetDefaultValue = false;
    public const bool IsAllDayDefaultValue = false;
    public const string FieldSubject = "SUBJECT";
    public const string FieldIsAllDay = "ISALLDAYEVENT";
    public const string FieldIsPrivate = "ISPRIVATE";
    public const string FieldActivityDateTime = "ACTIVITYDATETIME";
    public const string FieldActivityDate = "ACTIVITYDATE";
    public const string FieldIsChild = "ISCHILD";
    public const string FieldIsGroupEvent = "ISGROUPEVENT";
    public const string FieldDurationInMinutes = "DURATIONINMINUTES";
    public const string FieldIsReminderSet = "ISREMINDERSET";
    public const string FieldReminderDateTime = "REMINDERDATETIME";
    public const string FieldOriginalInstanceDateTime = "ORIGINALINSTANCEDATETIME";
    public const string FieldIsException = "ISEXCEPTION";

    /// <summary>
    /// Created on first access of RecurrenceData and then reused for the life of the event.
    /// </summary>
    private TellerixEventRecurrenceData recurrenceData;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="TellerixEvent"/> class
    /// </summary>
    public TellerixEvent() : base(TellerixEntityType.Event)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TellerixEvent"/> class
    /// </summary>
    /// <param name="id">
    /// The unique identifier for the event
    /// </param>
    public TellerixEvent(TellerixRecordId id) : base(id, TellerixEntityType.Event)
    {
    }

    /// <summary>
    /// Gets or sets IsAllDay. True if this is an all-day event.
    /// </summary>
    public bool IsAllDay
    {
      get
      {
        bool? b = GetBoolean(FieldIsAllDay);
        return b == null ? false : b.Value;
      }
      set
      {
        SetBoolean(FieldIsAllDay, value);
      }
    }

    /// <summary>
    /// Gets or sets Start Date of the event
    /// By default, StartDate is kind UNDEFINED.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
    public DateTime StartDate
    {
      get
      {
        // The field used depends on IsAllDay at the moment of the call, so IsAllDay should be set
        // before StartDate; flipping it afterwards makes StartDate read the other field.
        string targetField = IsAllDay ? FieldActivityDate : FieldActivityDateTime;
        DateTime? d = GetDateTime(targetField);
        if (d != null)
        {
          return d.Value;
        }

        throw new PropertyNotSetException(Resource.PropertyNotSet, targetField);
      }
      set
      {
        string targetField = IsAllDay ? FieldActivityDate : FieldActivityDateTime;
        SetDateTime(targetField, value);
      }
    }

    /// <summary>
    /// Gets or sets OriginalInstanceDateTime. The date and time that the instance occurs.
    /// </summary>
    /// <exception cref="PropertyNotSetException"/>
    /// <value>
    /// The original instance date time.
    /// </value>
    [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
    public DateTime OriginalInstanceDateTime
    {
      get
      {
        DateTime? d = GetDateTime(FieldOriginalInstanceDateTime);
        if (d == null)
        {
          throw new PropertyNotSetException(Resource.PropertyNotSet, FieldOriginalInstanceDateTime);
        }

        return d.Value;
      }
      set
      {
        SetDateTime(FieldOriginalInstanceDateTime, value);
      }
    }

    /// <summary>
    /// Gets or sets a value that indicates whether it is an exception. True if this instance of a recurring event is an exception.
    /// </summary>
    public bool IsException
    {
      get
      {
        bool? b = GetBoolean(FieldIsException);
        return b == null ? false : b.Value;
      }
      set
      {
        SetBoolean(FieldIsException, value);

        // Setting true also marks the event as an occurrence; setting false leaves the pattern
        // flags as they are.
        if (value)
        {
          this.EventType = EventType.PatternOccurrence;
        }
      }
    }
    
    /// <summary>
    /// Gets or sets Subject. A brief description about this event
    /// </summary>
    public string Subject
    {
      get
      {
        return GetString(FieldSubject);
      }
      set
      {
        SetString(FieldSubject, value);
      }
    }
    
    /// <summary>
    /// Gets or sets IsPrivate. True if the event is marked private
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
    public bool IsPrivate
    {
      // Unlike IsAllDay and IsReminderSet, an unset IsPrivate throws instead of reading as false.
      get
      {
        bool? b = GetBoolean(FieldIsPrivate);
        if (b == null)
        {
          throw new PropertyNotSetException(Resource.PropertyNotSet, FieldIsPrivate);
        }

        return b.Value;
      }
      set
      {
        SetBoolean(FieldIsPrivate, value);
      }
    }

    /// <summary>
    /// Gets or sets DurationInMinutes. The duration of the object, measured in minutes
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
    public int Duration
    {
      get
      {
        int? i = GetInt32(FieldDurationInMinutes);
        if (i == null)
        {
          throw new PropertyNotSetException(Resource.PropertyNotSet, FieldDurationInMinutes);
        }

        return i.Value;
      }
      set
      {
        SetInt32(FieldDurationInMinutes, value);
      }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether IsReminderSet. True if reminders were set for the object.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
    public bool IsReminderSet
    {
      get
      {
        bool? b = GetBoolean(FieldIsReminderSet);
        return b == null ? false : b.Value;
      }
      set
      {
        SetBoolean(FieldIsReminderSet, value);
      }
    }


    /// <summary>
    /// Gets or sets ReminderOffset. Reminder offset.
    /// </summary>
    /// <exception cref="PropertyNotSetException"/>
    [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
    public int ReminderOffset
    {
      get
      {
        // The offset is derived, not stored: it is start minus reminder time in minutes, e.g.
        // start 10:00 and reminder 09:45 give 15.
        DateTime? d = GetDateTime(FieldReminderDateTime);
        if (d == null)
        {
          throw new PropertyNotSetException(Resource.PropertyNotSet, FieldReminderDateTime);
        }

        // For a recurrence master, compare the reminder date with the recurrence start date.

        switch (EventType)
        {
          // A master uses the series start rather than ActivityDateTime; an occurrence falls
          // through to StartDate here, unlike in ApplyReminderOffset.
          case EventType.PatternMaster:
            DateTime? recurrenceStart = GetDateTime("RECURRENCESTARTDATETIME");

            if (recurrenceStart == null)
            {
              throw new PropertyNotSetException(Resource.PropertyNotSet, "RECURRENCESTARTDATETIME");
            }

            return this.AdjustReminderOffset(recurrenceStart.Value, d.Value);
          default:
            // Otherwise, use the same calculation as a normal event.
            return this.AdjustReminderOffset(this.StartDate, d.Value);
        }
      }
    }

    /// <summary>
    /// Gets the Subject of this event
    /// </summary>
    public override string DisplayName
    {
      get
      {
        // Falls back to the base display name when the subject is null.
        return GetString(FieldSubject) ?? base.DisplayName;
      }
    }

    /// <summary>
    /// Gets RecurrenceData. Gets object containing recurrence data.
    /// </summary>
    public TellerixEventRecurrenceData RecurrenceData
    {
      get
      {
        if (recurrenceData == null)
        {
          recurrenceData = new TellerixEventRecurrenceData(this);
        }

        return recurrenceData;
      }
    }

    /// <summary>
    /// Gets or sets EventType. Whether pattern type is master, exception or regular.
    /// </summary>
    public EventType EventType
    {
      // Master wins over occurrence: an event with ISRECURRENCE true reports RecurrenceMaster even
      // if IsException is also true.
      get
      {
        if (this.IsPatternMaster)
        {
          return EventType.PatternMaster;
        }

        if (this.IsPatternOccurrence || this.IsException)
        {
          return EventType.PatternOccurrence;
        }

        return EventType.NonRecurring;
      }

      set
      {
        switch (value)
        {
          case EventType.PatternMaster:
            IsPatternMaster = true;
            
            // IsException set in one place - EventType setter
            // This line of code is done to prevent the case where SetEventType(RecurrenceMaster) is called on an event where 'IsException' is previously
            // true.  We want to make sure to call EventType setter instead of IsException setter directly so IsPatternMaster is not reset.
            this.IsException = false;

            break;
          case EventType.PatternOccurrence:
            // Setting IsPatternMaster false also clears the recurrence data through
            // RecurrenceData.RemoveRecurrence.
            IsPatternMaster = false;
            
            IsPatternOccurrence = true;

            break;

          case EventType.NonRecurring:
            IsPatternMaster = false;
            
            // Setting IsPatternOccurrence = false does not set IsException=false, both must be set to normal.
            IsPatternOccurrence = false;
            
            // remove the following fields from the event so they are not sent to the server and cause validation error
            base.SetFieldToBeRemoved("RECURRENCEACTIVITYID");
            // IsException is cleared as well, so the event reads back as Regular.
            this.IsException = false;
            break;

          default:
            throw new ArgumentOutOfRangeException("value");
        }
      }
    }

    /// <summary>
    /// Gets or sets whether the event is a Pattern Master
    /// </summary>
    public bool IsPatternMaster
    {
      get
      {
        bool? isRecurrence = GetBoolean("ISRECURRENCE");
        return isRecurrence == null ? false : isRecurrence.Value;
      }

      set
      {
        // Written before recurrence data is removed, so the flag is stored even if removal throws.
        SetBoolean("ISRECURRENCE", value);

        // This would be automatically handled by TellerixEventRecurrence object but user may never instantiate one.
        if (!value)
        {
          RecurrenceData.RemoveRecurrence();
        }
      }
    }
  
    /// <summary>
    /// Gets or sets RecurrenceActivityId. For recurring events, the Id of the master event
    /// </summary>
    public TellerixRecordId RecurrenceActivityId
    {
      get
      {
        return GetFieldAsTellerixRecordId("RECURRENCEACTIVITYID");
      }
      set
      {
        SetFieldAsTellerixRecordId("RECURRENCEACTIVITYID", value);
      }
    }
    
    /// <summary>
    /// Kept only in memory, not as a record field, so it is not sent to the server and is false on
    /// any freshly loaded event.
    /// </summary>
    private bool IsPatternOccurrence { get; set; }

    /// <summary>
    /// Applies reminder offset to the event.
    /// </summary>
    /// <param name="reminder">The reminder value.</param>
    /// <param name="isAllDayEvent">If true, is all day event.</param>
    /// <returns>
    /// True if the value is applied otherwise false.
    /// </returns>
    /// <exception cref="PropertyNotSetException"/>
    public bool ApplyReminderOffset(int reminder, bool isAllDayEvent)
    {
      // Returns false only when the reminder time falls outside the DateTime range;
      // PropertyNotSetException still escapes to the caller.
      try
      {
        switch (EventType)
        {
          // Occurrences use the series start here as well, unlike the ReminderOffset getter.
          case EventType.PatternMaster:
          case EventType.PatternOccurrence:
            DateTime? recurrenceStart = GetDateTime("RECURRENCESTARTDATETIME");

            if (recurrenceStart == null)
            {
              throw new PropertyNotSetException(Resource.PropertyNotSet, "RECURRENCESTARTDATETIME");
            }

            this.SetReminderDateTime(recurrenceStart.Value, reminder, isAllDayEvent);
            break;
          default:
            // If not a reccurring event, just use the same calculation as a normal event.
            this.SetReminderDateTime(this.StartDate, reminder, isAllDayEvent);
            break;
        }
        
        return true;
      }
      catch (ArgumentOutOfRangeException)
      {
        // the reminder date time could not be represented
        return false;
      }
    }

    /// <summary>
    /// Overrides the SetFieldValueCore for Activity Date and Datetime set
    /// </summary>
    /// <param name="fieldName">
    /// Field Name
    /// </param>
    /// <param name="value">
    /// Field value
    /// </param>
    protected override void SetFieldValueCore(string fieldName, object value)
    {
      // Field names are matched case-insensitively against the upper-case constants.
      string fieldNameToUpper = fieldName.ToUpperInvariant();
      switch (fieldNameToUpper)
      {
        // Writing either activity field also fills the other one if it is still empty, so
        // StartDate can be read whatever IsAllDay is set to later.
        case FieldActivityDateTime:
          DateTime? d = GetDateTime(FieldActivityDate);
          if (d == null)
          {
            base.SetFieldValueCore(FieldActivityDate, value);
          }

          break;
        case FieldActivityDate:
          DateTime? act = GetDateTime(FieldActivityDateTime);
          if (act == null)
          {
            base.SetFieldValueCore(FieldActivityDateTime, value);
          }

          break;

        case FieldIsReminderSet:
          if (value == null)
          {
            // A null for either flag is stored as false, so these fields never hold null after
            // being set through here.
            base.SetFieldValueCore(fieldName, false);
            return;
          }

          break;

        case FieldIsAllDay:
          if (value == null)
          {
            base.SetFieldValueCore(fieldName, false);
            return;
          }

          break;
      }

      base.SetFieldValueCore(fieldName, value);
    }

    /// <summary>
    /// Sets the reminder date and time.
    /// </summary>
    /// <param name="startDate">start date.</param>
    /// <param name="reminder">reminder in minutes.</param>
    /// <param name="isAllDay">if true allDay event</param>
    private void SetReminderDateTime(DateTime startDate, int reminder, bool isAllDay)
    {
      if (isAllDay)
      {
        // If an all day event then we have to do the following:
        //
        // 1. take the EventDate from the database (this will be in a DateTimeKind local time)
        // 2. convert it to a universal time
        // 3. do the date time math
        // 4. re convert it as an universal time so it can go back to the server and be saved correctly
        DateTime date = DateTime.SpecifyKind(startDate, DateTimeKind.Local).ToUniversalTime();

        // we are going to do the substraction here to get the proper date and time combination
        // this will end up with the right reminder date time which can be put back to the server
        SetDateTime(FieldReminderDateTime, date - new TimeSpan(0, reminder, 0));
      }
      else
      {
        // this will end up with the right reminder date time which can be put back to the server
        // this is handled within the date time class correctly - we dont need to do any conversions here
        SetDateTime(FieldReminderDateTime, startDate - new TimeSpan(0, reminder, 0));
      }
    }


    /// <summary>
    /// Reverses SetReminderDateTime: for all-day events the stored reminder is turned back to local
    /// time before taking the difference, and the minutes are truncated toward zero.
    /// </summary>
    private int AdjustReminderOffset(DateTime start, DateTime reminder)
    {
      if (IsAllDay)
      {
        DateTime reminderLocal = DateTimeHelper.ToLocalTimeNotCached(reminder);
        
        // Calculates the offset by subtracting the reminder date from the start date. The
        // resultant time span structure is then used to get the offset.
        TimeSpan ts = start - reminderLocal;
        return (int)ts.TotalMinutes;
      }

      return (int)(start - reminder).TotalMinutes;
    }
  }
}
