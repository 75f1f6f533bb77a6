/*
 * Recurrence patterns (daily, every weekday, weekly, monthly, monthly nth, yearly and yearly nth)
 * are kept as named fields in an IFieldValueStore, not in fields of their own. TellerixPatternBase
 * owns the store and reads and writes the start date-time and end date. It also gives subclasses
 * typed get and set helpers that throw PropertyNotSetException when a field is missing. Each
 * subclass adds its own properties over those helpers and defines value equality by comparing the
 * base dates first, then its own fields. Every getter reads the store, so equality and most hash
 * codes throw if a compared field is unset; set all properties before comparing or hashing.
 */
using System;
using System.Text;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Util.Common;
using Tellerix.Common;

namespace Tellerix.Server
{
    /// <summary>Base class for TELLERIX Recurrence</summary>
    public abstract class TellerixPatternBase
    {
        /// <summary>
        /// Backing store for every property of this object and its subclasses. There are no other
        /// instance fields, so the store alone holds the pattern's state.
        /// </summary>
        private readonly IFieldValueStore store;

        /// <summary>Constructor</summary>
        protected TellerixPatternBase()
            : this(new FieldValueStore()) { }

        /// <summary>Constructor</summary>
        protected TellerixPatternBase(IFieldValueStore store)
        {
            // Every property accessor dereferences the store, so a store must be supplied here
            // rather than found missing on first use.
            ErrorCheck.NotNull(store, "store");

            // Only the reference is kept, so two patterns built on the same store read and write
            // the same fields.
            this.store = store;
        }

        /// <summary>Recurrence Start Date Time</summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Need to throw exception when propery not found")]
        public DateTime RecurrenceStartDateTime
        {
            get
            {
                DateTime? value = store.GetDateTime("RECURRENCESTARTDATETIME");
                // A null result means the field was never written. It is reported as a
                // PropertyNotSetException that names the field, not as a default DateTime.
                if (value.HasValue == false)
                {
                    throw new PropertyNotSetException("Property Not Set", "RECURRENCESTARTDATETIME");
                }
                return value.Value;
            }
            set
            {
                // A non-null DateTime is always written, so this property offers no way to return
                // the field to the unset state.
                store.SetDateTime("RECURRENCESTARTDATETIME", value);
            }
        }

        /// <summary>Recurrence End Date</summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Need to throw exception when propery not found")]
        public DateTime RecurrenceEndDateOnly
        {
            get
            {
                DateTime? value = store.GetDateTime("RECURRENCEENDDATEONLY");
                if (value.HasValue == false)
                {
                    throw new PropertyNotSetException("Property Not Set", "RECURRENCEENDDATEONLY");
                }
                return value.Value;
            }
            set
            {
                store.SetDateTime("RECURRENCEENDDATEONLY", value);
            }
        }

        /// <summary>Equals</summary>
        public static bool operator ==(TellerixPatternBase lhs, TellerixPatternBase rhs)
        {
            // Covers both the same instance and two nulls, so two null references compare equal
            // without touching the store.
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            // At most one side is null here; returning early keeps the property reads below from
            // dereferencing null.
            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            // Value equality over the two base dates only. These getters throw
            // PropertyNotSetException if either side lacks a date, so comparing two distinct
            // unfilled patterns throws instead of returning false. Every subclass operator calls
            // this first and then compares its own fields.
            return lhs.RecurrenceStartDateTime == rhs.RecurrenceStartDateTime &&
                   lhs.RecurrenceEndDateOnly == rhs.RecurrenceEndDateOnly;
        }

        /// <summary>Not Equals</summary>
        public static bool operator !=(TellerixPatternBase lhs, TellerixPatternBase rhs)
        {
            // Defined through == so the two operators can never disagree, including on null and
            // same-instance cases.
            return !(lhs == rhs);
        }

        /// <summary>Overridden Method</summary>
        public override int GetHashCode()
        {
            // XOR of the two date hashes, the same fields that == compares, so patterns equal
            // under == hash alike. Like the getters, it throws when a date is unset.
            return RecurrenceStartDateTime.GetHashCode() ^
                   RecurrenceEndDateOnly.GetHashCode();
        }

        /// <summary>Overridden Method</summary>
        public override bool Equals(object obj)
        {
            // Any object that is not a TellerixPatternBase becomes null here, so Equals returns
            // false for it rather than throwing.
            TellerixPatternBase value = obj as TellerixPatternBase;
            // Overload resolution picks TellerixPatternBase's == here, so only the dates are
            // compared. Each subclass overrides Equals so that its own operator and fields are
            // used.
            return this == value;
        }

        /// <summary>
        /// Copies one named field from this pattern's store into another store, so callers can move
        /// a single value without going through a typed property.
        /// </summary>
        internal void CopyFieldTo(IFieldValueStore destination, string fieldName)
        {
            ErrorCheck.NotNull(destination, "destination");
            ErrorCheck.NotEmpty(fieldName, "fieldName");

            // The destination performs the copy and receives this object's store as its source.
            destination.CopyFieldFrom(store, fieldName);
        }

        /// <summary>Returns the number of the month (1 to 12) for the given month name</summary>
        protected static int ConvertDayofMonthStringToIndex(string value)
        {
            ErrorCheck.NotEmpty(value, "value");

            // Searches the invariant-culture English month names with an ordinal, case-insensitive
            // match. For example, "march" or "MARCH" gives index 2.
            int index = Array.FindIndex(
                CultureInfo.InvariantCulture.DateTimeFormat.MonthNames,
                delegate(string x)
                {
                    return String.Compare(x, value, StringComparison.OrdinalIgnoreCase) == 0;
                });
            // MonthNames has 13 slots, and the 13th is not a Gregorian month, so index 12 is
            // rejected along with not-found (-1).
            if (index < 0 || index >= 12)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unknown Month: {0}", value), "value");
            }

            // Turns the zero-based index into a month number, so index 2 becomes 3 for March.
            return index + 1;
        }

        /// <summary>Returns the month name for the given month number</summary>
        protected static string ConvertDayofMonthToString(int month)
        {
            if (month < 0 || month > 12)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unknown Month: {0}", month), "month");
            }

            // Gives the invariant-culture English name, e.g. 3 becomes "March". The yearly
            // patterns store this name and read it back through ConvertDayofMonthStringToIndex, so
            // 3 round-trips to 3.
            return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
        }

        /// <summary>Return a Int32 for the specfied field. Throws a PropertyNotSetException exception if the property has not previously been set.</summary>
        protected int GetFromStoreInt32(string fieldName)
        {
            // The store returns null for a field that was never written. That case becomes an
            // exception rather than 0, so an unset interval or mask cannot pass for a real value.
            int? value = store.GetInt32(fieldName);
            if (value.HasValue == false)
            {
                throw new PropertyNotSetException("Property Not Set", fieldName);
            }

            return value.Value;
        }

        /// <summary>Sets a Int32 for the specfied field.</summary>
        protected void SetFromStoreInt32(string fieldName, int value)
        {
            store.SetInt32(fieldName, value);
        }

        /// <summary>Return a string for the specfied field. Throws a PropertyNotSetException exception if the property has not previously been set.</summary>
        protected string GetFromStoreString(string fieldName)
        {
            string value = store.GetString(fieldName);
            // A null stored string and an empty one are both treated as not set.
            if (String.IsNullOrEmpty(value))
            {
                throw new PropertyNotSetException("Property Not Set", fieldName);
            }

            return value;
        }

        /// <summary>Sets a string for the specfied field.</summary>
        protected void SetFromStoreString(string fieldName, string value)
        {
            // GetFromStoreString reports an empty stored string as not set, so an empty value
            // written here could never be read back.
            ErrorCheck.NotEmpty(value, "value");

            store.SetString(fieldName, value);
        }
    }

    /// <summary>Tellerix Pattern for daily information</summary>
    public class TellerixPatternDailyData : TellerixPatternBase
    {
        /// <summary>Constructor</summary>
        public TellerixPatternDailyData()
            : base() { }

        /// <summary>Constructor</summary>
        public TellerixPatternDailyData(IFieldValueStore store)
            : base(store) { }

        /// <summary>Recurrence Interval</summary>
        public int RecurrenceInterval
        {
            // RECURRENCEINTERVAL is the same store key used by the weekly, monthly and monthly-nth
            // patterns, so pattern objects of different types over one store share this value.
            get { return GetFromStoreInt32("RECURRENCEINTERVAL"); }
            set { SetFromStoreInt32("RECURRENCEINTERVAL", value); }
        }

        /// <summary>Equals</summary>
        public static bool operator ==(TellerixPatternDailyData lhs, TellerixPatternDailyData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            // The casts select TellerixPatternBase's operator, which compares the dates. Without
            // them, this call would bind to this same operator and recurse.
            if ((TellerixPatternBase)lhs != (TellerixPatternBase)rhs)
            {
                return false;
            }

            // The interval is read only once the dates match. If the dates differ, the result is
            // false and an unset interval is never touched.
            return lhs.RecurrenceInterval == rhs.RecurrenceInterval;
        }

        /// <summary>Not Equals</summary>
        public static bool operator !=(TellerixPatternDailyData lhs, TellerixPatternDailyData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>Overridden Method</summary>
        public override bool Equals(object obj)
        {
            // A pattern of another type fails this cast and compares unequal even when its dates
            // and interval match.
            TellerixPatternDailyData value = obj as TellerixPatternDailyData;
            return this == value;
        }

        /// <summary>Overridden Method</summary>
        public override int GetHashCode()
        {
            // Combines the interval with the base date hash, covering the same fields that ==
            // compares.
            return RecurrenceInterval.GetHashCode() ^ base.GetHashCode();
        }
    }

    /// <summary>Tellerix Pattern for Everyday of week information</summary>
    public class TellerixPatternEveryWeekdayData : TellerixPatternBase
    {
        /// <summary>Constructor</summary>
        public TellerixPatternEveryWeekdayData()
            : base() { }

        /// <summary>Constructor</summary>
        public TellerixPatternEveryWeekdayData(IFieldValueStore store)
            : base(store) { }

        /// <summary>Day of the Week</summary>
        public TellerixDayofWeekMask RecurrenceDayOfWeekMask
        {
            // The stored integer is cast straight to the mask type. A cast does no validation, so
            // any stored number comes back as a mask value, combined flags included.
            get { return (TellerixDayofWeekMask)GetFromStoreInt32("RECURRENCEDAYOFWEEKMASK"); }
            set { SetFromStoreInt32("RECURRENCEDAYOFWEEKMASK", (int)value); }
        }

        /// <summary>Equals</summary>
        public static bool operator ==(TellerixPatternEveryWeekdayData lhs, TellerixPatternEveryWeekdayData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            // Same base-date check as in TellerixPatternDailyData; the casts are what stop
            // recursion into this operator.
            if ((TellerixPatternBase)lhs != (TellerixPatternBase)rhs)
            {
                return false;
            }

            return lhs.RecurrenceDayOfWeekMask == rhs.RecurrenceDayOfWeekMask;
        }

        /// <summary>Not Equals</summary>
        public static bool operator !=(TellerixPatternEveryWeekdayData lhs, TellerixPatternEveryWeekdayData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>Overridden Method</summary>
        public override bool Equals(object obj)
        {
            TellerixPatternEveryWeekdayData value = obj as TellerixPatternEveryWeekdayData;
            return this == value;
        }

        /// <summary>Overridden Method</summary>
        public override int GetHashCode()
        {
            // Hashes only the mask, not the base dates. Patterns equal under == still hash alike,
            // patterns that differ only in dates share a hash, and this hash does not throw on
            // unset dates.
            return RecurrenceDayOfWeekMask.GetHashCode();
        }
    }

    /// <summary>Tellerix Pattern for a full month (recurring on the same day of every month) information</summary>
    public class TellerixPatternMonthlyData : TellerixPatternBase
    {
        /// <summary>Constructor</summary>
        public TellerixPatternMonthlyData()
            : base() { }

        /// <summary>Constructor</summary>
        public TellerixPatternMonthlyData(IFieldValueStore store)
            : base(store) { }

        /// <summary>Day of the month</summary>
        public int RecurrenceDayOfMonth
        {
            // Stored as a plain integer with no range check here, so whatever number is set comes
            // back unchanged.
            get { return GetFromStoreInt32("RECURRENCEDAYOFMONTH"); }
            set { SetFromStoreInt32("RECURRENCEDAYOFMONTH", value); }
        }

        /// <summary>Recurrence Interval</summary>
        public int RecurrenceInterval
        {
            get { return GetFromStoreInt32("RECURRENCEINTERVAL"); }
            set { SetFromStoreInt32("RECURRENCEINTERVAL", value); }
        }

        /// <summary>Equals</summary>
        public static bool operator ==(TellerixPatternMonthlyData lhs, TellerixPatternMonthlyData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            if ((TellerixPatternBase)lhs != (TellerixPatternBase)rhs)
            {
                return false;
            }

            // Both fields must match after the base dates; the day is read before the interval.
            return lhs.RecurrenceDayOfMonth == rhs.RecurrenceDayOfMonth &&
                   lhs.RecurrenceInterval == rhs.RecurrenceInterval;
        }

        /// <summary>Not Equals</summary>
        public static bool operator !=(TellerixPatternMonthlyData lhs, TellerixPatternMonthlyData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>Overridden Method</summary>
        public override bool Equals(object obj)
        {
            TellerixPatternMonthlyData value = obj as TellerixPatternMonthlyData;
            return this == value;
        }

        /// <summary>Overridden Method</summary>
        public override int GetHashCode()
        {
            // XOR of both monthly fields and the base date hash, matching what == compares.
            return RecurrenceDayOfMonth.GetHashCode() ^
                   RecurrenceInterval.GetHashCode() ^ 
                   base.GetHashCode();
        }
    }

    /// <summary>Tellerix Pattern for a nth week defined month information</summary>
    public class TellerixPatternMonthlyNthData : TellerixPatternBase
    {
        /// <summary>Constructor</summary>
        public TellerixPatternMonthlyNthData()
            : base() { }

        /// <summary>Constructor</summary>
        public TellerixPatternMonthlyNthData(IFieldValueStore store)
            : base(store) { }

        /// <summary>Recurrence Interval</summary>
        public int RecurrenceInterval
        {
            get { return GetFromStoreInt32("RECURRENCEINTERVAL"); }
            set { SetFromStoreInt32("RECURRENCEINTERVAL", value); }
        }

        /// <summary>Instance of the Occurance</summary>
        public TellerixInstanceIndex RecurrenceInstance
        {
            // The value is stored as the enum member name. Enum.Parse here is case-sensitive and
            // throws ArgumentException for a name that is not in TellerixInstanceIndex.
            get { return (TellerixInstanceIndex)Enum.Parse(typeof(TellerixInstanceIndex), GetFromStoreString("RECURRENCEINSTANCE")); }
            set { SetFromStoreString("RECURRENCEINSTANCE", value.ToString()); }
        }

        /// <summary>Day of the Week</summary>
        public TellerixDayofWeekMask RecurrenceDayOfWeekMask
        {
            get { return (TellerixDayofWeekMask)GetFromStoreInt32("RECURRENCEDAYOFWEEKMASK"); }
            set { SetFromStoreInt32("RECURRENCEDAYOFWEEKMASK", (int)value); }
        }

        /// <summary>Equals</summary>
        public static bool operator ==(TellerixPatternMonthlyNthData lhs, TellerixPatternMonthlyNthData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            if ((TellerixPatternBase)lhs != (TellerixPatternBase)rhs)
            {
                return false;
            }

            // The fields are compared in this order, so RecurrenceInstance is parsed only when the
            // intervals match. A stored name that fails to parse throws only in that case.
            return lhs.RecurrenceInterval == rhs.RecurrenceInterval &&
                   lhs.RecurrenceInstance == rhs.RecurrenceInstance &&
                   lhs.RecurrenceDayOfWeekMask == rhs.RecurrenceDayOfWeekMask;
        }

        /// <summary>Not Equals</summary>
        public static bool operator !=(TellerixPatternMonthlyNthData lhs, TellerixPatternMonthlyNthData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>Overridden Method</summary>
        public override bool Equals(object obj)
        {
            TellerixPatternMonthlyNthData value = obj as TellerixPatternMonthlyNthData;
            return this == value;
        }

        /// <summary>Overridden Method</summary>
        public override int GetHashCode()
        {
            // Includes all three nth-pattern fields and the base dates, matching ==; reading
            // RecurrenceInstance parses the stored name each time.
            return RecurrenceInterval.GetHashCode() ^
                   RecurrenceInstance.GetHashCode() ^
                   RecurrenceDayOfWeekMask.GetHashCode() ^
                   base.GetHashCode();
        }
    }

    /// <summary>Tellerix Pattern for weekly information</summary>
    public class TellerixPatternWeeklyData : TellerixPatternBase
    {
        /// <summary>Constructor</summary>
        public TellerixPatternWeeklyData()
            : base() { }

        /// <summary>Constructor</summary>
        public TellerixPatternWeeklyData(IFieldValueStore store)
            : base(store) { }

        /// <summary>Recurrence Interval</summary>
        public int RecurrenceInterval
        {
            get { return GetFromStoreInt32("RECURRENCEINTERVAL"); }
            set { SetFromStoreInt32("RECURRENCEINTERVAL", value); }
        }

        /// <summary>Day of the week</summary>
        public TellerixDayofWeekMask RecurrenceDayOfWeekMask
        {
            // Same integer-backed mask and store key as the every-weekday and nth patterns, so
            // over a shared store they see one value.
            get { return (TellerixDayofWeekMask)GetFromStoreInt32("RECURRENCEDAYOFWEEKMASK"); }
            set { SetFromStoreInt32("RECURRENCEDAYOFWEEKMASK", (int)value); }
        }

        /// <summary>Equals</summary>
        public static bool operator ==(TellerixPatternWeeklyData lhs, TellerixPatternWeeklyData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            if ((TellerixPatternBase)lhs != (TellerixPatternBase)rhs)
            {
                return false;
            }

            // The mask is compared before the interval, both after the base dates.
            return lhs.RecurrenceDayOfWeekMask == rhs.RecurrenceDayOfWeekMask &&
                    lhs.RecurrenceInterval == rhs.RecurrenceInterval;
        }

        /// <summary>Not Equals</summary>
        public static bool operator !=(TellerixPatternWeeklyData lhs, TellerixPatternWeeklyData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>Overridden Method</summary>
        public override bool Equals(object obj)
        {
            TellerixPatternWeeklyData value = obj as TellerixPatternWeeklyData;
            return this == value;
        }

        /// <summary>Overridden Method</summary>
        public override int GetHashCode()
        {
            // XOR of the mask, the interval and the base date hash, the same fields that ==
            // compares.
            return RecurrenceDayOfWeekMask.GetHashCode() ^
                   RecurrenceInterval.GetHashCode() ^
                   base.GetHashCode();
        }
    }

    /// <summary>Tellerix Pattern for a full year (recurring on the same day of the same month of every year) information</summary>
    public class TellerixPatternYearlyData : TellerixPatternBase
    {
        /// <summary>Constructor</summary>
        public TellerixPatternYearlyData()
            : base() { }

        /// <summary>Constructor</summary>
        public TellerixPatternYearlyData(IFieldValueStore store)
            : base(store) { }

        /// <summary>Day of the month</summary>
        public int RecurrenceDayOfMonth
        {
            get { return GetFromStoreInt32("RECURRENCEDAYOFMONTH"); }
            set { SetFromStoreInt32("RECURRENCEDAYOFMONTH", value); }
        }

        /// <summary>Month of the year</summary>
        public int RecurrenceMonthOfYear
        {
            // Reads the stored month name and converts it back to 1 to 12, e.g. a stored "July"
            // yields 7. A stored name that matches no month throws ArgumentException.
            get { return ConvertDayofMonthStringToIndex(GetFromStoreString("RECURRENCEMONTHOFYEAR")); }
            // Stores the name, not the number: setting 7 writes "July".
            set { SetFromStoreString("RECURRENCEMONTHOFYEAR", ConvertDayofMonthToString(value)); }
        }

        /// <summary>Equals</summary>
        public static bool operator ==(TellerixPatternYearlyData lhs, TellerixPatternYearlyData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            if ((TellerixPatternBase)lhs != (TellerixPatternBase)rhs)
            {
                return false;
            }

            // The month getter converts the stored names, so two patterns holding "july" and
            // "July" compare equal, since the name match ignores case.
            return lhs.RecurrenceDayOfMonth == rhs.RecurrenceDayOfMonth &&
                   lhs.RecurrenceMonthOfYear == rhs.RecurrenceMonthOfYear;
        }

        /// <summary>Not Equals</summary>
        public static bool operator !=(TellerixPatternYearlyData lhs, TellerixPatternYearlyData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>Overridden Method</summary>
        public override bool Equals(object obj)
        {
            TellerixPatternYearlyData value = obj as TellerixPatternYearlyData;
            return this == value;
        }

        /// <summary>Overridden Method</summary>
        public override int GetHashCode()
        {
            // Hashes the converted month number, not the stored name, so the case of the stored
            // name does not change the hash.
            return RecurrenceDayOfMonth.GetHashCode() ^
                   RecurrenceMonthOfYear.GetHashCode() ^
                   base.GetHashCode();
        }
    }

    /// <summary>Tellerix Pattern for a nth week defined month information</summary>
    public class TellerixPatternYearlyNthData : TellerixPatternBase
    {
        /// <summary>Constructor</summary>
        public TellerixPatternYearlyNthData()
            : base() { }

        /// <summary>Constructor</summary>
        public TellerixPatternYearlyNthData(IFieldValueStore store)
            : base(store) { }

        /// <summary>Day of the Week</summary>
        public TellerixDayofWeekMask RecurrenceDayOfWeekMask
        {
            get { return (TellerixDayofWeekMask)GetFromStoreInt32("RECURRENCEDAYOFWEEKMASK"); }
            set { SetFromStoreInt32("RECURRENCEDAYOFWEEKMASK", (int)value); }
        }

        /// <summary>Instance of the Occurance</summary>
        public TellerixInstanceIndex RecurrenceInstance
        {
            // Parsed from the stored member name, the same way as
            // TellerixPatternMonthlyNthData.RecurrenceInstance.
            get { return (TellerixInstanceIndex)Enum.Parse(typeof(TellerixInstanceIndex), GetFromStoreString("RECURRENCEINSTANCE")); }
            set {SetFromStoreString("RECURRENCEINSTANCE", value.ToString()); }
        }

        /// <summary>Month of the Year</summary>
        public int RecurrenceMonthOfYear
        {
            // Same storage form as in TellerixPatternYearlyData: the month name is written, and the
            // month number is read back.
            get { return ConvertDayofMonthStringToIndex(GetFromStoreString("RECURRENCEMONTHOFYEAR")); }
            set { SetFromStoreString("RECURRENCEMONTHOFYEAR", ConvertDayofMonthToString(value)); }
        }

        /// <summary>Equals</summary>
        public static bool operator ==(TellerixPatternYearlyNthData lhs, TellerixPatternYearlyNthData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            if ((TellerixPatternBase)lhs != (TellerixPatternBase)rhs)
            {
                return false;
            }

            // The mask, instance and month must all match after the base dates; the month is
            // converted from its stored name while comparing.
            return lhs.RecurrenceDayOfWeekMask == rhs.RecurrenceDayOfWeekMask &&
                    lhs.RecurrenceInstance == rhs.RecurrenceInstance &&
                    lhs.RecurrenceMonthOfYear == rhs.RecurrenceMonthOfYear;
        }

        /// <summary>Not Equals</summary>
        public static bool operator !=(TellerixPatternYearlyNthData lhs, TellerixPatternYearlyNthData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>Overridden Method</summary>
        public override bool Equals(object obj)
        {
            TellerixPatternYearlyNthData value = obj as TellerixPatternYearlyNthData;
            return this == value;
        }

        /// <summary>Overridden Method</summary>
        public override int GetHashCode()
        {
            // Covers the same three fields and the base dates that == compares, each read and
            // converted from the store on every call.
            return RecurrenceDayOfWeekMask.GetHashCode() ^
                    RecurrenceInstance.GetHashCode() ^
                    RecurrenceMonthOfYear.GetHashCode() ^
                    base.GetHashCode();
        }
    }
}
