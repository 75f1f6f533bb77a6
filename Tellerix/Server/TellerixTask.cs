#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common;
using Tellerix.Util.Common;

#endregion

namespace Tellerix.Server
{
    #region Tellerix Task

    /// <summary>
    /// Salesforce task.
    /// </summary>
    /// <example>
    /// <code>
    /// TellerixTask task = new TellerixTask();
    /// task.Subject = "Follow up with customer.";
    /// task.DueDate = (DateTime) DateTime.Now;
    /// task.Status = "Not Started";
    /// task.Priority = "Low";
    /// task.IsReminderSet = true;
    /// task.IsComplete = false;
    /// task.IsRecurring = true;
    /// sessionInfo.session.Insert( task );
    /// </code></example>
    public class TellerixTask : TellerixRecord, ITellerixTask
    {
        #region Tellerix Task Fields

        /// <summary>
        /// Field Name
        /// </summary>
        public const string FieldSubject = "SUBJECT";

        /// <summary>
        /// Field Name
        /// </summary>
        public const string FieldDueDate = "ACTIVITYDATE";

        /// <summary>
        /// status
        /// </summary>
        public const string FieldStatus = "STATUS";

        /// <summary>
        /// Priority
        /// </summary>
        public const string FieldPriority = "PRIORITY";

        /// <summary>
        /// Is reminder set field.
        /// </summary>
        public const string FieldIsReminderSet = "ISREMINDERSET";

        /// <summary>
        /// Is closed
        /// </summary>
        public const string FieldIsClosed = "ISCLOSED";

        /// <summary>
        /// reminder date time
        /// </summary>
        public const string FieldReminderTime = "REMINDERDATETIME";

        /// <summary>
        /// Default value of IsReminderSet when the field is not set.
        /// </summary>
        public const bool IsReminderSetDefaultValue = false;

        /// <summary>
        /// Default value of IsComplete when the field is not set.
        /// </summary>
        public const bool IsCompletedDefaultValue = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TellerixTask()
            : base( TellerixEntityType.Task )
        {
        }

        /// <summary>
        /// This constructor is used to create an Tellerix ID. This is used inconjunction with Tellerix Retrieve.
        /// </summary>
        /// <param name="id">The id of the record to retrieve.</param>
        public TellerixTask( TellerixRecordId id )
            : base( id, TellerixEntityType.Task )
        {
        }

        #endregion

        #region ITellerixTask Members

        /// <summary>
        /// Subject of the task.
        /// </summary>
        /// <value>The subject of the task.</value>
        public string Subject
        {
            // The field is stored under the key "SUBJECT", the same key DisplayName reads, so
            // changing either constant or key changes the name shown for the task.
            get { return GetString( FieldSubject ); }
            set { SetString( FieldSubject, value ); }
        }

        /// <summary>
        /// Due Date of the task.
        /// </summary>
        /// <value>Due Date of the task.</value>
        [SuppressMessage( "Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions." )]
        public DateTime DueDate
        {
            get
            {
                // GetDateTime returns a nullable value, and null means the field was never set on
                // this record, so a missing date is told apart from a real one.
                DateTime? dueDate = GetDateTime( FieldDueDate );
                // An unset due date throws PropertyNotSetException naming FieldDueDate instead of
                // returning a default such as DateTime.MinValue; callers that may meet an unset
                // date should check IsDueDateSet first.
                if( null == dueDate )
                    throw new PropertyNotSetException( Properties.Resource.PropertyNotSet, FieldDueDate );
                return (DateTime) dueDate; ;
            }
            set { SetDateTime( FieldDueDate, value ); }
        }

        /// <summary>
        /// Reminder date/time.
        /// </summary>
        /// <value>Reminder information about the task.</value>
        [SuppressMessage( "Microsoft.Design", "CA1065", Justification = "Required as it can throw exceptions." )]
        public DateTime Reminder
        {
            get
            {
                // The reminder is read from REMINDERDATETIME, a different key from the due date,
                // and it can be unset even when IsReminderSet is true, because the two fields are
                // stored separately.
                DateTime? dueDate = GetDateTime( FieldReminderTime );
                // As with DueDate, an unset reminder throws rather than returning a default, and
                // this property has no IsSet companion to check first.
                if( null == dueDate )
                    throw new PropertyNotSetException( Properties.Resource.PropertyNotSet, FieldReminderTime );
                return (DateTime) dueDate;
            }
            set { SetDateTime( FieldReminderTime, value ); }
        }

        /// <summary>
        /// Is reminder set.
        /// </summary>
        /// <value>Is of the status of the reminder.</value>
        public bool IsReminderSet
        {
            // A null from GetBoolean means the field was never set, and it reads as
            // IsReminderSetDefaultValue (false), so an unset field and an explicit false look the
            // same to callers.
            get { return GetBoolean( FieldIsReminderSet ) ?? IsReminderSetDefaultValue; }
            set { SetBoolean( FieldIsReminderSet, value ); }
        }

        /// <summary>
        /// Is complete.
        /// </summary>
        /// <value>Completion.</value>
        public bool IsComplete
        {
            // IsComplete is backed by the ISCLOSED field, not by a field named for completion; an
            // unset value reads as IsCompletedDefaultValue (false).
            get { return GetBoolean( FieldIsClosed ) ?? IsCompletedDefaultValue; }
            set { SetBoolean( FieldIsClosed, value ); }
        }

        /// <summary>
        /// Status
        /// </summary>
        /// <value>status</value>
        public string Status
        {
            get { return GetString( FieldStatus ); }
            set { SetString( FieldStatus, value ); }
        }

        /// <summary>
        /// priority
        /// </summary>
        /// <value>priority</value>
        public string Priority
        {
            get { return GetString( FieldPriority ); }
            set { SetString( FieldPriority, value ); }
        }

        /// <summary>
        /// is duedate set
        /// </summary>
        /// <value>if due date is set</value>
        public bool IsDueDateSet
        {
            get
            {
                // This makes the same null check as the DueDate getter, so it returns false
                // exactly when DueDate would throw.
                DateTime? dueDate = GetDateTime( FieldDueDate );
                if( null == dueDate )
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Determines whether the task is set to recur.
        /// </summary>
        /// <value>
        /// If the task is to be a recurring task. Default is false for a new instance.
        /// </value>
        public bool IsRecurring
        {
            // The key "ISRECURRENCE" is written inline rather than as a Field constant, so the
            // getter and the setter must be kept matching by hand. An unset value reads as false.
            get { return GetBoolean( "ISRECURRENCE" ) ?? false; }
            set { SetBoolean( "ISRECURRENCE", value ); }
        }
        #endregion

        #region TellerixRecord Members

        /// <summary>
        /// Returns Subject.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // When there is no subject, the name falls back to the base record's DisplayName,
                // so a task without a subject still has a name.
                return GetString( FieldSubject ) ?? base.DisplayName;
            }
        }

        #endregion
    }
    #endregion
}
