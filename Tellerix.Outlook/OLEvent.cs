/*
 * OLEvent presents an Outlook appointment as a record and maps its typed properties onto named
 * fields through the base class's nullable getters and setters. Flag getters fall back to false
 * when a field is unset, while StartDate, Duration and ReminderOffset throw
 * PropertyNotSetException instead of inventing a value. EventType combines the stored ISRECURRING
 * flag with a locally held value, and switching to a non-recurring type also strips recurrence
 * through the lazily created RecurrenceData helper. Two static field-name lists define a light and
 * a fuller set of fields, and the SetFieldValueCore override turns null writes to the reminder and
 * all-day flags into false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Tellerix.Common;

namespace Tellerix.Outlook
{
    /// <summary>
    /// Contains all necessary implementation for an Outlook Appointment. 
    /// An Outlook Appointment is stored in Outlook as an Item of type Appointment.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001", Justification = "Cannot implement IDisposable since this class is instantiated as a return object.")]
    public class OLEvent : OLRecord, IOLEvent
    {
        #region field definitions

        #region public member variables

        /// <summary>
        /// Outlook message class string that marks an item as an appointment.
        /// </summary>
        public const string MessageClass = "IPM.Appointment";

        public const int MaxOLBusyStatus = 3;
        /// <summary>
        /// The invalid busy status is one above the largest valid one, 3 + 1 = 4.
        /// </summary>
        public const int InvalidOLBusyStatus = 4;

        /// <summary>
        /// Field names are upper-case, but SetFieldValueCore compares them ignoring case, so
        /// "reminderset" still gets the null-to-false handling.
        /// </summary>
        public const string FieldSubject                     = "SUBJECT";
        public const string FieldStartDate                   = "START";
        public const string FieldEndDate                     = "END";
        public const string FieldClipEndDate                 = "CLIPEND";
        public const string FieldClipStartDate               = "CLIPSTART";
        public const string FieldAppointmentRecur            = "APPOINTMENTRECUR";
        public const string FieldDuration                    = "DURATION";
        public const string FieldIsAllDay                    = "ALLDAYEVENT";
        public const string FieldIsReminderSet               = "REMINDERSET";
        public const string FieldReminderOffset              = "REMINDERMINUTESBEFORESTART";
        public const string FieldBusyStatus                  = "BUSYSTATUS";
        public const string FieldIsRecurring                 = "ISRECURRING";
        public const string FieldGlobalAppointmentId         = "GLOBALAPPOINTMENTID";

        /// <summary>
        /// The getters and SetFieldValueCore use a literal false rather than these constants, so
        /// changing these values alone does not change what unset flags read or store.
        /// </summary>
        public const bool IsReminderSetDefaultValue = false;
        public const bool AllDayDefaultValue = false;
        /// <summary>
        /// The first entry is the enum's zero value, so a pattern left at its default counts as
        /// supported; the read-only wrapper stops callers from adding or removing entries.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA2104", 
            Justification = "ReadOnlyCollection is immutable.")]
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<OLPatternType> SupportedPatterns =
            new System.Collections.ObjectModel.ReadOnlyCollection<OLPatternType>(
                new[] { 
                    default(OLPatternType),
                    OLPatternType.RecursWeekly, 
                    OLPatternType.RecursWeekdays, 
                    OLPatternType.RecursMonthly, 
                    OLPatternType.RecursMonthlyNth, 
                    OLPatternType.RecursYearly, 
                    OLPatternType.RecursYearlyNth });

        /// <summary>
        /// Identity, timestamps, global id, sensitivity and categories only, with no dates,
        /// reminder or recurrence fields; GetMinFieldNames returns this set.
        /// </summary>
        private static readonly string[] OlEventBasicFieldNames = new string[] {
       	    FieldName,  FieldLastModified, FieldCreated, FieldGlobalAppointmentId, 
            FieldSensitivity, FieldCategories
        };

        /// <summary>
        /// Adds the all-day flag, start, end, duration, reminder and recurrence fields to the basic
        /// set; subject, body and the clip dates are not included.
        /// </summary>
        private static readonly string[] OlEventStandardFieldNames = new string[] {
            FieldName,  FieldLastModified, FieldCreated, FieldIsAllDay, FieldSensitivity, 
            FieldStartDate, FieldEndDate, FieldDuration, FieldIsReminderSet, FieldReminderOffset,
            FieldIsRecurring, FieldAppointmentRecur, FieldGlobalAppointmentId, FieldCategories
        };

        #endregion public member variables

        #region private/hidden member variables

        /// <summary>
        /// Read by the EventType getter only when the stored ISRECURRING flag is false or unset,
        /// and keeps the enum's default until the setter runs.
        /// </summary>
        private EventType eventType;
        /// <summary>
        /// Created on first access to RecurrenceData and reused after that.
        /// </summary>
        private OLEventRecurrenceData recurrenceData;
        
        #endregion private/hidden member variables

        #endregion field definitions

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public OLEvent() : base(OLEntityType.Event) { }

        /// <summary>
        /// Assigns an id to this record
        /// </summary>
        /// <param name="id">The ID to assign to this record</param>
        public OLEvent(OLRecordId id) : base(id, OLEntityType.Event) { }

        #endregion  Constructors

        #region OL REC accessors to complex OL event fields

        public bool IsAllDay
        {
            // An unset field reads as false, so callers cannot tell "not set" from "false" here.
            get { return GetBoolean(FieldIsAllDay) ?? false; }
            set { SetBoolean(FieldIsAllDay, value); }
        }

        public OLEventRecurrenceData RecurrenceData
        {
            get
            {
                // Passing this ties the helper to this record, so RemoveRecurrence in the
                // EventType setter acts on the same record.
                if (recurrenceData == null)
                    recurrenceData = new OLEventRecurrenceData(this);
                return recurrenceData;
            }
        }

        /// <summary>
        /// Overriding base accessor for the property value due to OL event idiosynchrasies
        /// </summary>
        public string Body
        {
            get { return GetString(FieldBody); }
            set { SetString(FieldBody, value); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065", 
            Justification = "Required as it can throw exceptions.")]
        public DateTime StartDate
        {
            get
            {
                DateTime? d = GetDateTime(FieldStartDate);
                // Unlike the flag properties, a missing start date throws rather than returning a
                // default DateTime.
                if (d == null)
                    throw new Tellerix.Common.PropertyNotSetException(
                        Tellerix.Outlook.Properties.Resources.PropertyNotSet, FieldStartDate);
                return d.Value;
            }
            set
            {
                SetDateTime(FieldStartDate, value);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions.")]
        public int Duration
        {
            get
            {
                int? x = GetInt32(FieldDuration);
                // Throws when the field is unset, so a zero is returned only when zero was
                // actually stored.
                if (x == null)
                    throw new PropertyNotSetException(
                        Tellerix.Outlook.Properties.Resources.PropertyNotSet, FieldDuration);
                return x.Value;
            }
            set
            {
                SetInt32(FieldDuration, value);
            }
        }

        public bool IsReminderSet
        {
            get { return GetBoolean(FieldIsReminderSet) ?? false; }
            set { SetBoolean(FieldIsReminderSet, value); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1065", Justification="recurring events: not implemented")]
        public int ReminderOffset
        {
            get
            {
                int? x = GetInt32(FieldReminderOffset);
                // Same rule as Duration: an unset offset throws instead of reading as zero.
                if (x == null)
                    throw new PropertyNotSetException(
                        Tellerix.Outlook.Properties.Resources.PropertyNotSet, FieldReminderOffset);
                return x.Value;
            }
            set { SetInt32(FieldReminderOffset, value); }
        }

        public string Subject
        {
            get { return GetString(FieldSubject); }
            set { SetString(FieldSubject, value); }
        }

        public EventType EventType
        {
            get
            {
                // The stored flag wins: a record loaded with ISRECURRING true reports
                // PatternMaster even while eventType still holds its default.
                if (GetBoolean(FieldIsRecurring) ?? false)
                    return EventType.PatternMaster;
                else
                    return eventType;
            }
            set
            {
                // Values other than the three listed cases leave both the field and eventType
                // unchanged.
                switch (value)
                {
                    case EventType.NonRecurring:
                    case EventType.PatternOccurrence:
                        // The flag is cleared before the recurrence is removed. Because the getter
                        // then falls through to eventType, a PatternOccurrence set here is
                        // reported back as PatternOccurrence.
                        SetBoolean(FieldIsRecurring, false);
                        RecurrenceData.RemoveRecurrence();
                        eventType = value;
                        break;
                    case EventType.PatternMaster:
                        // Only the flag is set here; no recurrence pattern is created, which is
                        // left to RecurrenceData.
                        SetBoolean(FieldIsRecurring, true);
                        eventType = value;
                        break;
                }
            }
        }

        #endregion OL REC accessors to complex OL event fields

        #region public methods fot getting two lists of event fiels.
        /// <summary>
        /// Returns the shared static array typed as IList, the same instance on every call.
        /// </summary>
        public static IList<string> GetMinFieldNames()
        {
            return OlEventBasicFieldNames;
        }

        public static IList<string> GetStandardFieldNames()
        {
            return OlEventStandardFieldNames;
        }
        #endregion // of methods for getting two lists of event fiels.

        #region override

        #region protected/overrides

        /// <summary>
        /// A null written to REMINDERSET or ALLDAYEVENT, matched ignoring case, is stored as false.
        /// For example, ("AllDayEvent", null) stores false. Every other field, and any non-null
        /// value, passes to the base unchanged.
        /// </summary>
        protected override void SetFieldValueCore(string fieldName, object value)
        {
            if (String.Compare(fieldName, FieldIsReminderSet, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (value == null)
                {
                    // The early return keeps the original null from reaching the base call at the
                    // end.
                    base.SetFieldValueCore(fieldName, false);
                    return;
                }
            }
            else if (String.Compare(fieldName, FieldIsAllDay, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (value == null)
                {
                    base.SetFieldValueCore(fieldName, false);
                    return;
                }
            }
            base.SetFieldValueCore(fieldName, value);
        }

        #endregion overrides

        #endregion
    } // of class OLEvent
}
