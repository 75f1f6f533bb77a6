namespace Tellerix.Outlook
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Tellerix.Common;
    using Tellerix.Util.Common;

    /// <summary>
    /// This is a model class encapsulating recurrence data of an OLEvent.
    /// </summary>
    public class OLEventRecurrenceData
    {
        // List of fields that define the recurrence pattern. Making a copy of this object is done by copying over all these fields. 
        static readonly string[] recurrenceFields = 
        {
            FieldRecurrenceDayOfMonth, 
            FieldRecurrenceDayOfWeekMask, 
            FieldRecurrenceInstance, 
            FieldRecurrenceInterval, 
            FieldRecurrenceMonthOfYear, 
            FieldRecurrenceDayOfWeekIndex, 
            FieldRecurrenceStartDateTime, 
            FieldRecurrenceEndKind, 
            FieldRecurrenceOccurrences, 
            FieldRecurrenceEndDateOnly
        };

        // List of fields that define the critical changes that need to be logged in the occurrences table
        static readonly string[] recurrenceCriticalChangeFields = 
        { 
            FieldRecurrenceDayOfMonth, 
            FieldRecurrenceDayOfWeekMask, 
            FieldRecurrenceInstance, 
            FieldRecurrenceInterval, 
            FieldRecurrenceMonthOfYear, 
            FieldRecurrenceDayOfWeekIndex, 
            FieldRecurrenceStartDateTime, 
            FieldRecurrenceEndKind, 
            FieldRecurrenceOccurrences, 
            FieldRecurrenceEndDateOnly, 
            "DURATION",
            "ALLDAYEVENT",
        };

        #region FieldNames

        /// <summary>
        /// These names are the keys used in the shared field store. RecurrenceType is not in
        /// RecurrenceFields, so copying pattern fields never overwrites the type. The typed setters
        /// assign the type separately, after the copy.
        /// </summary>
        public const string FieldRecurrenceType = "RECURRENCETYPE";
        public const string FieldRecurrenceInterval = "RECURRENCEINTERVAL";
        public const string FieldRecurrenceDayOfWeekMask = "RECURRENCEDAYOFWEEKMASK";
        public const string FieldRecurrenceDayOfWeekIndex = "RECURRENCEDAYOFWEEKINDEX";
        public const string FieldRecurrenceDayOfMonth = "RECURRENCEDAYOFMONTH";
        public const string FieldRecurrenceInstance = "RECURRENCEINSTANCE";
        public const string FieldRecurrenceMonthOfYear = "RECURRENCEMONTHOFYEAR";
        public const string FieldRecurrenceStartDateTime = "RECURRENCESTARTDATETIME";
        public const string FieldRecurrenceEndKind = "RECURRENCEENDKIND";
        public const string FieldRecurrenceEndDateOnly = "RECURRENCEENDDATEONLY";
        public const string FieldRecurrenceOccurrences = "RECURRENCEOCCURRENCES";
        /// <summary>
        /// The three sync-progress keys below are in neither field list, so pattern copies do not
        /// carry them.
        /// </summary>
        public const string FieldNextSyncDateTime = "NEXTSYNCDATETIME";
        public const string FieldTotalOccurrencesSynced = "TOTALOCCURRENCESSYNCED";
        public const string FieldPatternTellerixEndDate = "TellerixEndDate";

        #endregion

        #region Constants

        // some ceilings need to be set on the recurrence pattern's interval, due to BML generation issues
        public const int DailyIntervalCeiling = 999;
        public const int WeeklyIntervalCeiling = 99;
        public const int MonthlyIntervalCeiling = 99;
        public const int MonthlyNthIntervalCeiling = 99;
        

        // in order to save OL from exceptions and heavy memory use, we need to set some bounds on recurrences
        public const int MaxDailyFutureOccurrences = 100;
        /// <summary>
        /// Caps on future occurrences per pattern kind, exposed through MaxOccurrences. Both
        /// monthly kinds use 59.
        /// </summary>
        public const int MaxWeeklyFutureOccurrences = 53;
        public const int MaxMonthlyFutureOccurrences = 59;
        public const int MaxYearlyFutureOccurrences = 9;

        // while generating BML for Event Recurrence we Will generate insert only till a number of occurrences are generated
        public const int DailyOccurrencesIncrement = 25;
        /// <summary>
        /// These step sizes are exposed through IncrementInOccurrences and pair with the caps
        /// above. Daily reaches 100 in 4 steps of 25. Weekly needs 5 steps of 13 to cover 53 (52
        /// after four, 1 left). Monthly covers 59 as 15+15+15+14. Yearly covers 9 as 2+2+2+2+1.
        /// </summary>
        public const int WeeklyOccurrencesIncrement = 13;
        public const int MonthlyOccurrencesIncrement = 15;
        public const int YearlyOccurrencesIncrement = 2;

        #endregion

        #region Member Variables

        /// <summary>
        /// Every typed pattern view returned by the getters wraps this same store. Reads through a
        /// view are always current, and writes through a view change this event directly.
        /// </summary>
        private readonly IFieldValueStore store;
        /// <summary>
        /// Both collections stay null until first read through their property. Null and empty both
        /// mean no exceptions are recorded.
        /// </summary>
        private IDictionary<DateTime, IOLEvent> modifiedOccurrences;
        private SortedSet<DateTime> deletedOccurrences;

        #endregion

        #region Constructors

        /// <summary>
        /// A null store fails here at once rather than on first field access.
        /// </summary>
        public OLEventRecurrenceData(IFieldValueStore store)
        {
            ErrorCheck.NotNull(store, "store");

            this.store = store;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns a static read-only list of fields that define the recurrence.
        /// This list is useful when we need to cache an original copy of this data
        /// and then detect the need to update (sync) it. 
        /// </summary>
        public static IList<string> RecurrenceFields
        {
            get
            {
                // The static array is handed out as IList. An array seen this way throws
                // NotSupportedException on Add or Remove, but an index assignment would change the
                // list for every caller.
                return recurrenceFields;
            }
        }

        /// <summary>
        /// Returns a static read-only list of fields that define the critical changes that need to be logged in the occurrences table
        /// </summary>
        public static IList<string> RecurrenceCriticalChangeFields
        {
            get
            {
                // Same as RecurrenceFields plus DURATION and ALLDAYEVENT. CopyRecurrenceDataFields
                // never copies these two.
                return recurrenceCriticalChangeFields;
            }
        }

        /// <summary>
        /// Returns an enum variable of type 'RecurrencePatternType'
        /// depending upon the instance of the object data.
        /// </summary>
        public OLPatternType RecurrenceType
        {
            // The type is stored as the enum member name (the private setter writes
            // value.ToString()). The pattern getters match that name case-insensitively.
            get 
            {
                // Throws PropertyNotSetException when the type is unset or empty. Enum.Parse
                // throws ArgumentException for a name that is not an OLPatternType member. Code
                // that must tolerate a missing type checks RecurrenceTypeString first.
                string rtype = store.GetString(FieldRecurrenceType);
                return GetRecurrenceTypeFromString(rtype);
            }

            // PRIVATE SETTER BECAUSE WE DON'T ALLOW ANYONE TO CHANGE RECURRENCE TYPE BY HERSELF
            private set { store.SetString(FieldRecurrenceType, value.ToString()); }
        }

        /// <summary>
        /// Contains script dates for all the exceptions and occurrences that have
        /// already been synced.
        /// </summary>
        public List<DateTime> EndDateList
        {
            // We don't really care what the type of the underlying container is
            // so we provide a simple public property for getting and setting the
            // list.
            get;
            // Not kept in the field store. The list is null until a caller assigns one, and
            // RemoveRecurrence does not touch it.
            set;
        }

        /// <summary>
        /// Gets or sets daily-recurrence-pattern data. This member can be used to
        /// get info and modify the previosu setting of RecurrencePatternType in
        /// the object. For example, if you get a RecurrencePattern that is 
        /// MonthlyNth-type and then you change it to set this member, it changes
        /// to become a Daily pattern.
        /// </summary>
        public OLPatternDailyData DailyData
        {
            get 
            {
                // Compares the raw stored string instead of RecurrenceType, so an unset type
                // yields null rather than an exception. Each call builds a new view over the
                // shared store.
                if (string.Compare(RecurrenceTypeString, OLPatternType.RecursDaily.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    OLPatternDailyData data = new OLPatternDailyData(store);
                    return data;
                }
                
                return null;
            }
            
            set
            {
                ErrorCheck.NotNull(value, "value");

                // Fields are copied before the type is switched, and FieldRecurrenceType is not
                // among them. Every field in RecurrenceFields comes across, not only those the new
                // kind uses.
                CopyRecurrenceDataFields(value);
                RecurrenceType = OLPatternType.RecursDaily;
            }
        }

        /// <summary>
        /// Gets or sets monthly-recurrence-pattern data in 'Absolute' form. This member can be used to
        /// get info and modify the previosu setting of RecurrencePatternType in
        /// the object. For example, if you get a RecurrencePattern that is 
        /// MonthlyNth-type and then you change it to set this member, it changes
        /// to become a Monthly-Absolute pattern.
        /// </summary>
        public OLPatternMonthlyAbsoluteData MonthlyAbsoluteData
        {
            get 
            {
                if (string.Compare(RecurrenceTypeString, OLPatternType.RecursMonthly.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    OLPatternMonthlyAbsoluteData data = new OLPatternMonthlyAbsoluteData(store);
                    return data;
                }

                return null;
            }
                
            set
            {
                ErrorCheck.NotNull(value, "value");

                CopyRecurrenceDataFields(value);
                RecurrenceType = OLPatternType.RecursMonthly;
            }
        }

        /// <summary>
        /// Gets or sets monthly-recurrence-pattern data in 'Relative' form. This member can be used to
        /// get info and modify the previosu setting of RecurrencePatternType in
        /// the object. For example, if you get a RecurrencePattern that is 
        /// MonthlyNth-type and then you change it to set this member, it changes
        /// to become a Monthly-Relative pattern.
        /// </summary>
        public OLPatternMonthlyRelativeData MonthlyRelativeData 
        {
            get 
            {
                if (string.Compare(RecurrenceTypeString, OLPatternType.RecursMonthlyNth.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    OLPatternMonthlyRelativeData data = new OLPatternMonthlyRelativeData(store);
                    return data;
                }

                return null;
            }
                
            set
            {
                ErrorCheck.NotNull(value, "value");

                CopyRecurrenceDataFields(value);
                RecurrenceType = OLPatternType.RecursMonthlyNth;
            }
        }

        /// <summary>
        /// Gets or sets weekdays-recurrence-pattern data in 'type Weekly' form. This member can be used to
        /// get info and modify the previosu setting of RecurrencePatternType in
        /// the object. For example, if you get a RecurrencePattern that is 
        /// MonthlyNth-type and then you change it to set this member, it changes
        /// to become a Weekly pattern.
        /// </summary>
        public OLPatternWeekdailyData WeekdaysData 
        {
            get 
            {
                // Only a Weekdays type matches here, so a Weekly event returns null from
                // WeekdaysData.
                if (string.Compare(RecurrenceTypeString, OLPatternType.RecursWeekdays.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    OLPatternWeekdailyData data = new OLPatternWeekdailyData(store);
                    return data;
                }

                return null;
            }
                
            set
            {
                ErrorCheck.NotNull(value, "value");

                CopyRecurrenceDataFields(value);
                RecurrenceType = OLPatternType.RecursWeekdays;
            }
        }

        /// <summary>
        /// Gets or sets weekly-recurrence-pattern data. This member can be used to
        /// get info and modify the previosu setting of RecurrencePatternType in
        /// the object. For example, if you get a RecurrencePattern that is 
        /// MonthlyNth-type and then you change it to set this member, it changes
        /// to become a Weekly pattern.
        /// </summary>
        public OLPatternWeeklyData WeeklyData
        {
            get 
            {
                // A Weekdays event also answers WeeklyData. Assigning WeeklyData, though, always
                // stores RecursWeekly.
                if (string.Compare(RecurrenceTypeString, OLPatternType.RecursWeekly.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(RecurrenceTypeString, OLPatternType.RecursWeekdays.ToString(), StringComparison.OrdinalIgnoreCase) == 0 )
                {
                    // WEEKLY and WEEKDAYS recurrence patterns are same internally
                    OLPatternWeeklyData data = new OLPatternWeeklyData(store);
                    return data;
                }

                return null;
            }
                
            set
            {
                ErrorCheck.NotNull(value, "value");

                CopyRecurrenceDataFields(value);
                RecurrenceType = OLPatternType.RecursWeekly;
            }
        }
        
        /// <summary>
        /// Gets or sets yearly-recurrence-pattern data in 'Absolute' form. This member can be used to
        /// get info and modify the previosu setting of RecurrencePatternType in
        /// the object. For example, if you get a RecurrencePattern that is 
        /// MonthlyNth-type and then you change it to set this member, it changes
        /// to become a Yearly-Absolute pattern.
        /// </summary>
        public OLPatternYearlyAbsoluteData YearlyAbsoluteData
        {
            get 
            {
                if (string.Compare(RecurrenceTypeString, OLPatternType.RecursYearly.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    OLPatternYearlyAbsoluteData data = new OLPatternYearlyAbsoluteData(store);
                    return data;
                }

                return null;
            }
                
            set
            {
                ErrorCheck.NotNull(value, "value");

                CopyRecurrenceDataFields(value);
                RecurrenceType = OLPatternType.RecursYearly;
            }
        }

        /// <summary>
        /// Gets or sets yearly-recurrence-pattern data in 'Relative' form. This member can be used to
        /// get info and modify the previosu setting of RecurrencePatternType in
        /// the object. For example, if you get a RecurrencePattern that is 
        /// MonthlyNth-type and then you change it to set this member, it changes
        /// to become a Yearly-Relative pattern.
        /// </summary>
        public OLPatternYearlyRelativeData YearlyRelativeData
        {
            get 
            {
                if (string.Compare(RecurrenceTypeString, OLPatternType.RecursYearlyNth.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    OLPatternYearlyRelativeData data = new OLPatternYearlyRelativeData(store);
                    return data;
                }

                return null;
            }
                        
            set
            {
                ErrorCheck.NotNull(value, "value");

                CopyRecurrenceDataFields(value);
                RecurrenceType = OLPatternType.RecursYearlyNth;
            }
        }
        
        /// <summary>
        /// Returns the object that contains the underlying recurrence pattern information.
        /// Use this property to obtain a single common interface that can be used to
        /// get and update all recurrence pattern information. The object returned from here 
        /// always contains real time data. 
        /// Which instance of object is returned depends on the setting of RecurrenceType property.
        /// </summary>
        public OLPatternBase RecurrenceBaseData
        {
            get
            {
                // The emptiness check gives null instead of the exception RecurrenceType throws
                // for an unset type. A stored type that parses but has no case below also yields
                // null.
                if (!string.IsNullOrEmpty(RecurrenceTypeString))
                {
                    switch (RecurrenceType)
                    {
                        case OLPatternType.RecursDaily:
                            return DailyData;
                        case OLPatternType.RecursMonthly:
                            return MonthlyAbsoluteData;
                        case OLPatternType.RecursMonthlyNth:
                            return MonthlyRelativeData;
                        case OLPatternType.RecursWeekdays:
                            return WeekdaysData;
                        case OLPatternType.RecursWeekly:
                            return WeeklyData;
                        case OLPatternType.RecursYearly:
                            return YearlyAbsoluteData;
                        case OLPatternType.RecursYearlyNth:
                            return YearlyRelativeData;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a collection of all the modified occurrences of this recurring event.  The collection is empty if there are
        /// no modified occurrences.  The key is the DateTime representing the start time and date of the occurrence.
        /// </summary>
        public IDictionary<DateTime, IOLEvent> ModifiedOccurrences
        {
            get 
            {
                if (modifiedOccurrences == null)
                {
                    // SortedList keeps occurrences ordered by start time. Add with a start time
                    // already present throws ArgumentException, while the indexer replaces the
                    // entry.
                    modifiedOccurrences = new SortedList<DateTime, IOLEvent>();
                }

                return modifiedOccurrences;
            }
        }

        /// <summary>
        /// Gets a sorted set of all the deleted occurrences of this recurring event.  
        /// The sorted set is empty if there are no deleted occurrences.  
        /// </summary>
        public SortedSet<DateTime> DeletedOccurrences
        {
            get 
            {
                if (deletedOccurrences == null)
                {
                    // SortedSet keeps dates ascending and ignores a duplicate date (Add returns
                    // false).
                    deletedOccurrences = new SortedSet<DateTime>();
                }

                return deletedOccurrences; 
            }
        }
        
        /// <summary>
        /// Gets or sets the Total Occurrences of this recurring event that have been synced to the server.
        /// Each new Occurrence synced will increase this count.
        /// </summary>
        public int? TotalOccurrencesSynced
        {
            get { return store.GetInt32(FieldTotalOccurrencesSynced); }
            set
            {
                // A null assignment leaves the stored count unchanged rather than clearing it.
                if (value.HasValue)
                {
                    store.SetInt32(FieldTotalOccurrencesSynced, (int)value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Time when the next sync should occur.
        /// </summary>
        public DateTime? NextSyncDate
        {
            get { return store.GetDateTime(FieldNextSyncDateTime); }
            set
            {
                // As with TotalOccurrencesSynced, null leaves the stored value unchanged.
                if (value.HasValue)
                {
                    store.SetDateTime(FieldNextSyncDateTime, (DateTime)value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the TELLERIX Pattern End Date,
        /// This is the date upto which the data has been sync'd to the server.
        /// </summary>
        public DateTime? TellerixPatternEndTime
        {
            get { return store.GetDateTime(FieldPatternTellerixEndDate); }
            set
            {
                // As with TotalOccurrencesSynced, null leaves the stored value unchanged.
                if (value.HasValue)
                {
                    store.SetDateTime(FieldPatternTellerixEndDate, (DateTime)value);
                }
            }
        }

        /// <summary>
        /// Returns true if this event has deleted or modified occurrences.
        /// </summary>
        public bool HasExceptions
        {
            // && binds tighter than ||, so this means (deleted non-empty) or (modified non-empty).
            // Reading the backing fields avoids allocating empty collections just to check.
            get { return (deletedOccurrences != null && deletedOccurrences.Count > 0 ||
                     modifiedOccurrences != null && modifiedOccurrences.Count > 0); }
        }

        #endregion

        #region Private properties

        // Gets the recurrence type property exactly as is stored in the store
        private string RecurrenceTypeString
        {
            // Maps a missing field to the empty string so callers can compare or test emptiness
            // without a null check.
            get { return store.GetString(FieldRecurrenceType) ?? String.Empty; }
        }

        #endregion

        #region Operators

        /// <summary>
        /// Compares only the pattern: the type first, then the typed pattern fields. Modified and
        /// deleted occurrences, sync progress, duration and all-day are ignored. Throws
        /// PropertyNotSetException if either side has no stored type.
        /// </summary>
        public static bool operator ==(OLEventRecurrenceData lhs, OLEventRecurrenceData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            
            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            if (lhs.RecurrenceType != rhs.RecurrenceType)
            {
                return false;
            }

            // Both sides have the same type here, so the typed getter on each side returns a
            // non-null view.
            switch (lhs.RecurrenceType)
            {
                case OLPatternType.RecursDaily:
                    return (lhs.DailyData == rhs.DailyData);
                case OLPatternType.RecursMonthly:
                    return (lhs.MonthlyAbsoluteData == rhs.MonthlyAbsoluteData);
                case OLPatternType.RecursMonthlyNth:
                    return (lhs.MonthlyRelativeData == rhs.MonthlyRelativeData);
                 case OLPatternType.RecursWeekly:
                    return (lhs.WeeklyData == rhs.WeeklyData);
                case OLPatternType.RecursWeekdays:
                    // The casts select the OLPatternWeeklyData overload of ==, since operator
                    // overloads bind to the static operand types.
                    return ((OLPatternWeeklyData)lhs.WeekdaysData == (OLPatternWeeklyData)rhs.WeekdaysData);
                case OLPatternType.RecursYearly:
                    return (lhs.YearlyAbsoluteData == rhs.YearlyAbsoluteData);
                case OLPatternType.RecursYearlyNth:
                    return (lhs.YearlyRelativeData == rhs.YearlyRelativeData);
                // Reached for any OLPatternType value not listed above. Such an event is unequal
                // even to a distinct identical copy.
                default:
                    return false;
            }        
        }

        public static bool operator !=(OLEventRecurrenceData lhs, OLEventRecurrenceData rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            // A non-OLEventRecurrenceData argument becomes null through 'as', so Equals returns
            // false for it.
            OLEventRecurrenceData eventRecurrence = obj as OLEventRecurrenceData;

            return (this == eventRecurrence);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Remove all recurrence related fields
        /// </summary>
        public void RemoveRecurrence()
        {
            // Remove all fields
            foreach (string field in recurrenceFields)
            {
                // Only the pattern fields and the type are marked. NextSyncDateTime,
                // TotalOccurrencesSynced and TellerixEndDate stay in the store.
                this.store.SetFieldToBeRemoved(field);
            }

            // Remove RecurrenceType
            this.store.SetFieldToBeRemoved(OLEventRecurrenceData.FieldRecurrenceType);

            // Ensure modified and deleted occurences are also null
            this.deletedOccurrences = null;
            // Nulling the backing fields lets the next property read create fresh empty
            // collections. A reference a caller already holds keeps its old contents.
            this.modifiedOccurrences = null;
        }

        #endregion

        #region Private Methods

        // Gets the recurrence pattern type enum value from the provided string
        private static OLPatternType GetRecurrenceTypeFromString(string recurrenceTypeString)
        {
            // Null and empty both throw PropertyNotSetException naming the type field.
            if (String.IsNullOrEmpty(recurrenceTypeString))
            {
                throw new PropertyNotSetException("Empty RecurrenceType", FieldRecurrenceType);
            }

            // Parsing ignores case. Enum.Parse also accepts a numeric string, which can give a
            // value with no named member.
            return (OLPatternType)Enum.Parse(typeof(OLPatternType), recurrenceTypeString, true);
        }

        // Copies recurrence-type-independent fields from the current store to another store
        // One example of this recurrence-type-independent fieldss is RECURRENCE_STARTTIME.
        void CopyRecurrenceDataFields(OLPatternBase source)
        {
            // Each field is pulled from the source pattern's store into this event's store. The
            // type field is not in the list.
            foreach (string field in RecurrenceFields)
            {
                source.CopyFieldTo(store, field);
            }
        }

        #endregion
    }
}
