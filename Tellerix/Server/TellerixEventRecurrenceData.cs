using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common;
using Tellerix.Util.Common;

namespace Tellerix.Server
{
    /// <summary>
    /// Recurrence-related methods. Takes into account that some fields require special treatment.
    /// </summary>
    public class TellerixEventRecurrenceData
    {
        public const string FieldIsRecurrence = "ISRECURRENCE";
        public const string FieldIsAllDayEvent = "IsAllDayEvent";
        public const string FieldRecurrenceType = "RECURRENCETYPE";
        public const string FieldRecurrenceInterval = "RECURRENCEINTERVAL";
        public const string FieldRecurrenceDayOfWeekMask = "RECURRENCEDAYOFWEEKMASK";
        public const string FieldRecurrenceDayOfMonth = "RECURRENCEDAYOFMONTH";
        public const string FieldRecurrenceInstance = "RECURRENCEINSTANCE";
        public const string FieldRecurrenceMonthOfYear = "RECURRENCEMONTHOFYEAR";
        public const string FieldRecurrenceStartDateTime = "RECURRENCESTARTDATETIME";
        public const string FieldStartDateTime = "StartDateTime";
        public const string FieldRecurrenceEndDateOnly = "RECURRENCEENDDATEONLY";
        public const string FieldRecurrenceActivityId = "RECURRENCEACTIVITYID";

        public const int MaxDailyFutureOccurrences = 100;
        public const int MaxEveryWeekdayFutureOccurrences = 20;
        public const int MaxWeeklyFutureOccurrences = 53;
        public const int MaxMonthlyFutureOccurrences = 59;
        public const int MaxYearlyFutureOccurrences = 9;

        /// <summary>
        /// Every stored field that carries recurrence state. RemoveRecurrence clears all of them.
        /// </summary>
        private static readonly string[] recurrenceFields = new string[]
        {
            "ISRECURRENCE",
            "RECURRENCEACTIVITYID",
            "RECURRENCEDAYOFMONTH",
            "RECURRENCEDAYOFWEEKMASK",
            "RECURRENCEENDDATEONLY",
            "RECURRENCEINSTANCE",
            "RECURRENCEINTERVAL",
            "RECURRENCEMONTHOFYEAR",
            "RECURRENCESTARTDATETIME",
            "RECURRENCETYPE",
        };

        /// <summary>
        /// Fields whose change counts as critical. Unlike RecurrenceFields, this list leaves out
        /// RECURRENCEENDDATEONLY and RECURRENCEACTIVITYID, and it adds DURATIONINMINUTES and
        /// ISALLDAYEVENT.
        /// </summary>
        private static readonly string[] criticalChangeFields = new string[]
        {
            "ISRECURRENCE",            
            "RECURRENCEDAYOFMONTH",
            "RECURRENCEDAYOFWEEKMASK",            
            "RECURRENCEINSTANCE",
            "RECURRENCEINTERVAL",
            "RECURRENCEMONTHOFYEAR",
            "RECURRENCESTARTDATETIME",
            "RECURRENCETYPE",
            "DURATIONINMINUTES",
            "ISALLDAYEVENT"
        };

        /// <summary>
        /// Recurrence fields
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819",Justification="string[] is the correct type")]
        public static string[] RecurrenceFields
        {
            get { return recurrenceFields; }
        }

        /// <summary>
        /// Criticial recurrence fields
        /// </summary>
        public static string[] CriticalChangeFields
        {
            get { return criticalChangeFields; }
        }

        private readonly IFieldValueStore store;
        private IDictionary<DateTime, ITellerixEvent> modifiedOccurrences;
        private IDictionary<DateTime, ITellerixRecord> deletedOccurrences;
        
        /// <summary>
        /// Create a recurrence wrapper on top of an existing field store
        /// </summary>
        /// <param name="store"></param>
        public TellerixEventRecurrenceData(IFieldValueStore store)
        {
            // A store is required because every property reads from or writes to it.
            ErrorCheck.NotNull(store,"store");
            this.store = store;
        }

        /// <summary>
        /// Modified occurrences for this event. (valid only for a master record)
        /// </summary>
        public IDictionary<DateTime, ITellerixEvent> ModifiedOccurrences
        {
            get
            {
                // Created on first access. SortedList keeps the occurrences in ascending date
                // order, and Add throws ArgumentException on a duplicate date.
                if ( modifiedOccurrences == null )
                    modifiedOccurrences = new SortedList<DateTime, ITellerixEvent>();
                return modifiedOccurrences;
            }
        }

        /// <summary>
        /// Deleted occurrences for this event. (valid only for a master record)
        /// </summary>
        public IDictionary<DateTime, ITellerixRecord> DeletedOccurrences
        {
            get
            {
                // Created on first access and ordered by occurrence date, like
                // ModifiedOccurrences.
                if ( deletedOccurrences == null )
                    deletedOccurrences = new SortedList<DateTime, ITellerixRecord>();
                return deletedOccurrences;
            }
        }

        /// <summary>
        /// Had exceptions to the recurrences?
        /// </summary>
        public bool HasExceptions
        {
            get
            {
                // Reads the backing fields instead of the properties, so asking the question never
                // creates empty lists.
                return deletedOccurrences != null && deletedOccurrences.Count > 0
                       || modifiedOccurrences != null && modifiedOccurrences.Count > 0;
            }
        }

        /// <summary>
        /// Recurrence pattern type (daily, weekly, monthly)
        /// </summary>
        public TellerixPatternType PatternType
        {
            // if the string is not valid, an exception will be thrown.
            get
            {
                string recTypeString = store.GetString(FieldRecurrenceType);
                return GetRecurrenceTypeFromString(recTypeString);
            }
            // Stores the enum member name, which the getter parses back without regard to case.
            private set { store.SetString(FieldRecurrenceType, value.ToString()); }
        }

        /// <summary>
        /// Get or set the daily pattern. When setting from outside, this object will provide a wrapper
        /// that directly access the underlying store (not a copy)
        /// </summary>
        public TellerixPatternDailyData DailyData
        {
            get
            {
                // The match ignores case. A null type counts as empty and gives null rather than
                // an exception. The wrapper reads and writes this store directly, so changes made
                // through it change the event.
                if (string.Compare(RecurrenceTypeString, TellerixPatternType.RecursDaily.ToString(),StringComparison.OrdinalIgnoreCase)==0)
                    return new TellerixPatternDailyData(store); // No copy
                return null;
            }
            set
            {
                ErrorCheck.NotNull(value,"value");
                // The pattern fields are written before the type. Once the setter returns, the
                // DailyData getter sees the new type and wraps the same store.
                CopyRecurrenceDataFields(value);
                PatternType = TellerixPatternType.RecursDaily;
            }
        }

        /// <summary>
        /// Get or set the everyweekday data. When setting from outside, this object will provide a wrapper
        /// that directly access the underlying store (not a copy)
        /// </summary>
        public TellerixPatternEveryWeekdayData EveryWeekdayData
        {
            get
            {
                // Returns a live wrapper only when the type is RecursEveryWeekday, otherwise null.
                if (string.Compare(RecurrenceTypeString, TellerixPatternType.RecursEveryWeekday.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    return new TellerixPatternEveryWeekdayData(store); // No copy
                return null;
            }
            set
            {
                ErrorCheck.NotNull(value,"value");
                // As with DailyData, the type is written only after the pattern fields are copied.
                CopyRecurrenceDataFields(value);
                PatternType = TellerixPatternType.RecursEveryWeekday;
            }
        }

        /// <summary>
        /// Get or set the monthly pattern. When setting from outside, this object will provide a wrapper
        /// that directly access the underlying store (not a copy)
        /// </summary>
        public TellerixPatternMonthlyData MonthlyData
        {
            get
            {
                // Returns a live wrapper only when the type is RecursMonthly, otherwise null.
                if (string.Compare(RecurrenceTypeString, TellerixPatternType.RecursMonthly.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    return new TellerixPatternMonthlyData(store); // No copy
                return null;
            }
            set
            {
                ErrorCheck.NotNull(value,"value");
                CopyRecurrenceDataFields(value);
                PatternType = TellerixPatternType.RecursMonthly;
            }
        }

        /// <summary>
        /// Get or set the monthly pattern. When setting from outside, this object will provide a wrapper
        /// that directly access the underlying store (not a copy)
        /// </summary>
        public TellerixPatternMonthlyNthData MonthlyNthData
        {
            get
            {
                // Returns a live wrapper only when the type is RecursMonthlyNth, otherwise null.
                if (string.Compare(RecurrenceTypeString, TellerixPatternType.RecursMonthlyNth.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    return new TellerixPatternMonthlyNthData(store); // No copy
                return null;
            }
            set
            {                
                ErrorCheck.NotNull(value, "value");
                // As with DailyData, the type is written only after the pattern fields are copied.
                CopyRecurrenceDataFields( value );                
                PatternType = TellerixPatternType.RecursMonthlyNth;
            }
        }

        /// <summary>
        /// Get or set the weekly pattern. When setting from outside, this object will provide a wrapper
        /// that directly access the underlying store (not a copy)
        /// </summary>
        public TellerixPatternWeeklyData WeeklyData
        {
            get
            {
                // Returns a live wrapper only when the type is RecursWeekly, otherwise null.
                if (string.Compare(RecurrenceTypeString, TellerixPatternType.RecursWeekly.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    return new TellerixPatternWeeklyData(store); // No copy
                return null;
            }
            set
            {                
                ErrorCheck.NotNull(value, "value");
                CopyRecurrenceDataFields(value);
                PatternType = TellerixPatternType.RecursWeekly;
            }
        }

        /// <summary>
        /// Get or set the yearly pattern. When setting from outside, this object will provide a wrapper
        /// that directly access the underlying store (not a copy)
        /// </summary>
        public TellerixPatternYearlyData YearlyData
        {
            get
            {
                // Returns a live wrapper only when the type is RecursYearly, otherwise null.
                if (string.Compare(RecurrenceTypeString, TellerixPatternType.RecursYearly.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    return new TellerixPatternYearlyData(store); // No copy
                return null;
            }
            set
            {                
                ErrorCheck.NotNull(value, "value");
                CopyRecurrenceDataFields(value);
                PatternType = TellerixPatternType.RecursYearly;
            }
        }

        /// <summary>
        /// Get or set the yearly nth pattern. When setting from outside, this object will provide a wrapper
        /// that directly access the underlying store (not a copy)
        /// </summary>
        public TellerixPatternYearlyNthData YearlyNthData
        {
            get
            {                
                // Returns a live wrapper only when the type is RecursYearlyNth, otherwise null.
                if (String.Compare(RecurrenceTypeString, TellerixPatternType.RecursYearlyNth.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    return new TellerixPatternYearlyNthData(store); // No copy
                return null;
            }
            set
            {
                ErrorCheck.NotNull(value,"value");
                CopyRecurrenceDataFields(value);
                PatternType = TellerixPatternType.RecursYearlyNth;
            }
        }

        /// <summary>
        /// Access to underlying recurrence data. This has no value unlsss the event is a master
        /// recurring record.
        /// </summary>
        public TellerixPatternBase RecurrenceBaseData
        {
            get
            {
                // Checked first so that an event with no pattern type returns null instead of
                // throwing from PatternType. A non-empty but unknown type string still throws.
                if ( !string.IsNullOrEmpty(RecurrenceTypeString) )
                {
                    switch (PatternType)
                    {
                        case TellerixPatternType.RecursDaily:
                            return DailyData;
                        case TellerixPatternType.RecursEveryWeekday:
                            return EveryWeekdayData;
                        case TellerixPatternType.RecursMonthly:
                            return MonthlyData;
                        case TellerixPatternType.RecursMonthlyNth:
                            return MonthlyNthData;
                        case TellerixPatternType.RecursWeekly:
                            return WeeklyData;
                        case TellerixPatternType.RecursYearly:
                            return YearlyData;
                        case TellerixPatternType.RecursYearlyNth:
                            return YearlyNthData;                    
                    }
                }
                return null;
            }
        }

        private string RecurrenceTypeString
        {
            // Null is mapped to empty so the pattern getters and RecurrenceBaseData can compare
            // the value without their own null checks.
            get { return store.GetString(FieldRecurrenceType) ?? string.Empty; }
        }

        /// <summary>
        /// Operator equals
        /// </summary>
        /// <param name="lhs">Left hand side</param>
        /// <param name="rhs">Right hand side</param>
        /// <returns>True if equal</returns>
        public static bool operator ==( TellerixEventRecurrenceData lhs, TellerixEventRecurrenceData rhs )
        {
            if (ReferenceEquals(lhs, rhs))
                return true;

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs,null))
                return false;

            // A side with no pattern type is equal only to another side with none. Otherwise both
            // sides must hold a parseable pattern type, because reading PatternType throws
            // otherwise. Equal types are compared with the == operator of the matching pattern
            // class; different types are never equal.
            if (lhs.RecurrenceTypeString.Length == 0 || rhs.RecurrenceTypeString.Length == 0)
                return lhs.RecurrenceTypeString.Length == 0 && rhs.RecurrenceTypeString.Length == 0;
            if (lhs.PatternType == rhs.PatternType)
            {
                switch (lhs.PatternType)
                {
                    case TellerixPatternType.RecursDaily:
                        return lhs.DailyData == rhs.DailyData;
                    case TellerixPatternType.RecursEveryWeekday:
                        return lhs.EveryWeekdayData == rhs.EveryWeekdayData;
                    case TellerixPatternType.RecursMonthly:
                        return lhs.MonthlyData == rhs.MonthlyData;
                    case TellerixPatternType.RecursMonthlyNth:
                        return lhs.MonthlyNthData == rhs.MonthlyNthData;                        
                    case TellerixPatternType.RecursWeekly:
                        return lhs.WeeklyData == rhs.WeeklyData;
                    case TellerixPatternType.RecursYearly:
                        return lhs.YearlyData == rhs.YearlyData;
                    case TellerixPatternType.RecursYearlyNth:
                        return lhs.YearlyNthData == rhs.YearlyNthData;                       
                }
            }
            return false;
        }


        /// <summary>
        /// Operator not equals
        /// </summary>
        /// <param name="lhs">Left hand side</param>
        /// <param name="rhs">Right hand side</param>
        /// <returns>True if not equal</returns>
        public static bool operator !=( TellerixEventRecurrenceData lhs, TellerixEventRecurrenceData rhs )
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Standard equals
        /// </summary>
        /// <param name="obj">Object to compare against</param>
        /// <returns>
        /// True if equals
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a TellerixEventRecurrenceData becomes null here, and because
            // this instance is never null the result is false.
            TellerixEventRecurrenceData rhs = obj as TellerixEventRecurrenceData;
            return (this == rhs);
        }
        /// <summary>
        /// Standard hash code implementation
        /// </summary>
        /// <returns>
        /// Hash code
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Remove all recurrence fields. 
        /// </summary>
        public void RemoveRecurrence()
        {
            // This clears all ten recurrence fields, RECURRENCETYPE and RECURRENCESTARTDATETIME
            // included. The exception lists are dropped too, so HasExceptions becomes false and
            // the next access to either list creates a new empty one.
            foreach (string fieldName in recurrenceFields)
                store.SetFieldToBeRemoved(fieldName);
            store.SetFieldToBeRemoved( FieldRecurrenceType );
            store.SetFieldToBeRemoved( FieldRecurrenceStartDateTime );
            deletedOccurrences = null;
            modifiedOccurrences = null;
        }

        /// <summary>
        /// Throws PropertyNotSetException when the type field is null or empty. Any other text goes
        /// to Enum.Parse, which ignores case and throws ArgumentException for a name that is not a
        /// TellerixPatternType member.
        /// </summary>
        private static TellerixPatternType GetRecurrenceTypeFromString(string recurrenceTypeString)
        {
            if (string.IsNullOrEmpty(recurrenceTypeString))
                throw new PropertyNotSetException("Empty PatternType", FieldRecurrenceType);
            return (TellerixPatternType) Enum.Parse( typeof (TellerixPatternType), recurrenceTypeString, true );
        }

        /// <summary>
        /// Writes seven pattern fields. ISRECURRENCE, RECURRENCEACTIVITYID and RECURRENCETYPE are
        /// not copied, so each setter writes the type itself afterwards.
        /// </summary>
        private void CopyRecurrenceDataFields(TellerixPatternBase source)
        {
            // Copy all fields. Include null values 
            source.CopyFieldTo(store, FieldRecurrenceDayOfMonth);
            source.CopyFieldTo(store, FieldRecurrenceDayOfWeekMask);
            source.CopyFieldTo(store, FieldRecurrenceInstance);
            source.CopyFieldTo(store, FieldRecurrenceInterval);
            source.CopyFieldTo(store, FieldRecurrenceMonthOfYear);            
            source.CopyFieldTo( store, FieldRecurrenceStartDateTime );
            source.CopyFieldTo(store, FieldRecurrenceEndDateOnly);
        }
    }
}
