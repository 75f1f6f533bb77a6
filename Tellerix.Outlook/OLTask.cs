using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common;
using System.Security;

namespace Tellerix.Outlook
{
    /// <summary>
    /// Wrapper class for "Task" type in Outlook
    /// </summary>
    public class OLTask : OLRecord, IOLTask
    {
        /// <summary>
        /// Message class constant.
        /// </summary>
        public const string MessageClass = "IPM.Task";

        /// <summary>
        /// Status not started.
        /// </summary>
        public const string StatusNotStarted = "Not Started";

        /// <summary>
        /// Status in progress.
        /// </summary>
        public const string StatusInProgress = "In Progress";

        /// <summary>
        /// Status completed.
        /// </summary>
        public const string StatusCompleted = "Completed";

        /// <summary>
        /// Status waiting for someone else.
        /// </summary>
        public const string StatusWaitingOnSomeoneElse = "Waiting on someone else";

        /// <summary>
        /// Status deferred.
        /// </summary>
        public const string StatusDeferred = "Deferred";

        /// <summary>
        /// Default status.
        /// </summary>
        public const string StatusDefault = StatusNotStarted;

        /// <summary>
        /// High priority.
        /// </summary>
        public const string PriorityHigh = "High";

        /// <summary>
        /// Normal priority.
        /// </summary>
        public const string PriorityNormal = "Normal";

        /// <summary>
        /// Low priority
        /// </summary>
        public const string PriorityLow = "Low";

        /// <summary>
        /// Default priority
        /// </summary>
        public const string PriorityDefault = PriorityNormal;

        /// <summary>
        /// Subject.
        /// </summary>
        public const string FieldSubject = "SUBJECT";

        /// <summary>
        /// Due date.
        /// </summary>
        public const string FieldDueDate = "DUEDATE";

        /// <summary>
        /// Is complete.
        /// </summary>
        public const string FieldIsComplete = "COMPLETE";

        /// <summary>
        /// Is Reminder Set.
        /// </summary>
        public const string FieldIsReminderSet = "REMINDERSET";

        /// <summary>
        /// Reminder.
        /// </summary>
        public const string FieldReminder = "REMINDERTIME";

        /// <summary>
        /// Is Recurring.
        /// </summary>
        public const string FieldIsRecurring = "ISRECURRING";

        /// <summary>
        /// Importance
        /// </summary>
        public const string FieldImportance = "IMPORTANCE";
        
        /// <summary>
        /// Status.
        /// </summary>
        public const string FieldStatus = "STATUS";

        /// <summary>
        /// Delegation state.
        /// </summary>
        public const string FieldDelegationState = "DELEGATIONSTATE";

        /// <summary>
        /// Default value for is reminder set.
        /// </summary>
        public const bool IsReminderSetDefaultValue = false;

        /// <summary>
        /// Default value for is complete.
        /// </summary>
        public const bool IsCompleteDefaultValue = false;

        /// <summary>
        /// Default value for is recurring.
        /// </summary>
        public const bool IsRecurringDefaultValue = false;

        /// <summary>
        /// Non delegated to me default value.
        /// </summary>
        public const long DelegationStateDefaultValue = 0;    

        /// <summary>
        /// Standard field names
        /// </summary>
        private static readonly string[] OLTaskStandardFieldNames =
           new[]
           {
               "Subject",
               "LastModificationTime",
               "CreationTime",
               FieldDueDate,
               FieldIsComplete,
               FieldStatus,
               FieldImportance,
               FieldIsReminderSet,
               FieldReminder,
               FieldIsRecurring,
               "SENSITIVITY",
               "Categories"
           };

        /// <summary>
        /// Basic field names.
        /// </summary>
        private static readonly string[] OLTaskBasicFieldNames =
            new[]
            {
                "Subject",
                FieldIsComplete,
                "LastModificationTime",
                "CreationTime",
                "SENSITIVITY",
                "Categories"
            };

        /// <summary>
        ///  Constructor.
        /// </summary>
        public OLTask() : base(OLEntityType.Task)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Record Id.</param>
        public OLTask(OLRecordId id) : base(id, OLEntityType.Task)
        {
        }

        /// <summary>
        /// Due date.
        /// </summary>
        public DateTime DueDate
        {
            get
            {
                // A missing due date reads as the Outlook "none" date rather than null, so callers
                // always get a DateTime and must use IsDueDateSet to tell the two apart.
                var dueDate = GetDateTime(FieldDueDate);
                return dueDate ?? RdoHelper.OutlookNoneDateFieldValue;
            }
            set
            {
                SetDateTime(FieldDueDate, value);
            }
        }

        /// <summary>
        /// Whether due date is set or not.
        /// </summary>
        public bool IsDueDateSet
        {
            get
            {
                DateTime? dueDate = GetDateTime(FieldDueDate);
                // Both null and the "none" sentinel count as unset, since SetFieldValueCore stores
                // the sentinel when a null due date is written.
                return dueDate.IsNotNull() && dueDate.Value != RdoHelper.OutlookNoneDateFieldValue;
            }
        }

        /// <summary>
        /// Reminder.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065",
            Justification = "By design, need to throw exception when propery not found")]
        public DateTime Reminder
        {
            get
            {
                var dateTime = GetDateTime(FieldReminder);
                // Unlike DueDate there is no sentinel fallback here: reading an absent reminder
                // throws PropertyNotSetException, so check IsReminderSet or catch it first.
                if (dateTime.IsNull())
                {
                    throw new PropertyNotSetException(Properties.Resources.PropertyNotSet, FieldReminder);
                }

                return dateTime.Value;
            }
            set
            {
                SetDateTime(FieldReminder, value);
            }
        }

        /// <summary>
        /// Reminder is set.
        /// </summary>
        public bool IsReminderSet
        {
            get
            {
                // An absent flag reads as false rather than failing, matching the declared
                // default.
                return GetBoolean(FieldIsReminderSet) ?? IsReminderSetDefaultValue;
            }

            set
            {
                SetBoolean(FieldIsReminderSet, value);
            }
        }

        /// <summary>
        /// Subject.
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
        /// Is complete.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                // An absent completion flag reads as not complete.
                return GetBoolean(FieldIsComplete) ?? IsCompleteDefaultValue;
            }

            set
            {
                SetBoolean(FieldIsComplete, value);
            }
        }

        /// <summary>
        /// Is Recurring.
        /// </summary>
        public bool IsRecurring
        {
            get
            {
                // An absent recurrence flag reads as not recurring.
                return GetBoolean(FieldIsRecurring) ?? IsRecurringDefaultValue;
            }

            set
            {
                SetBoolean(FieldIsRecurring, value);
            }
        }

        /// <summary>
        /// Status.
        /// </summary>
        public string Status
        {
            get
            {
                // May return null when the field is absent; StatusDefault is not applied on read.
                return GetString(FieldStatus);
            }
            set
            {
                SetString(FieldStatus, value);
            }
        }

        /// <summary>
        /// Priority.
        /// </summary>
        public string Priority
        {
            get
            {
                // Priority is stored under the IMPORTANCE field; like Status, no default is
                // applied on read.
                return GetString(FieldImportance);
            }
            set
            {
                SetString(FieldImportance, value);
            }
        }

        /// <summary>
        /// Gets standard field names.
        /// </summary>
        /// <returns>List containing standard field names.</returns>
        public static IList<string> GetStandardFieldNames()
        {
            // Returns the shared static array itself, so a caller writing through the IList would
            // change it for every task.
            return OLTaskStandardFieldNames;
        }

        /// <summary>
        /// Gets basic field names.
        /// </summary>
        /// <returns>List containing basic field names.</returns>
        public static IList<string> GetMinFieldNames()
        {
            // The minimal set omits dates, status, priority and reminder fields; the returned
            // array is shared just as in GetStandardFieldNames.
            return OLTaskBasicFieldNames;
        }

        /// <summary>
        /// Sets a field value.
        /// </summary>
        /// <param name="fieldName">Field name.</param>
        /// <param name="value">Field value.</param>
        protected override void SetFieldValueCore(string fieldName, object value)
        {
            // Field names are matched case-insensitively, so "reminderset" and "REMINDERSET" both
            // take this path.
            if (string.Compare(fieldName, FieldIsReminderSet, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (value == null)
                {
                    // A null reminder flag is written as false instead of being passed through as
                    // null.
                    base.SetFieldValueCore(fieldName, false);
                    return;
                }
            }
            else if (string.Compare(fieldName, FieldDueDate, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if(value == null)
                {
                    // A null due date is stored as the "none" sentinel, which is what keeps
                    // IsDueDateSet false after clearing.
                    base.SetFieldValueCore(fieldName, RdoHelper.OutlookNoneDateFieldValue);
                    return;
                }
            }

            // All other fields, and non-null values for the two above, go to the base unchanged.
            base.SetFieldValueCore(fieldName, value);
        }
    }
}
