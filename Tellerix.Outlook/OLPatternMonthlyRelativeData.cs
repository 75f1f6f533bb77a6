namespace Tellerix.Outlook
{
    using Tellerix.Common;
    using Tellerix.Util.Common;

    /// <summary>
    /// Simple class supporting the same instance methods as its base class
    /// OLPatternBase. In addition, this class provides properties specific
    /// to the monthly recurrence pattern of "Relative" kind, i.e.,  second Tuesday of every month
    /// as opposed to "Absolute" kind, i.e., 10th of every month.
    /// </summary>
    public class OLPatternMonthlyRelativeData : OLPatternBase
    {
        #region Constructors

        // Default ctor required for use with SOQL object initializers
        public OLPatternMonthlyRelativeData()
        {
        }

        // Internal ctor
        internal OLPatternMonthlyRelativeData(IFieldValueStore store)
            : base(store)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the days of week when this recurrence should occur (for
        /// recurrences that are of any kind of weekly kind including weekdays).
        /// </summary>
        public OLDaysOfWeek RecurrenceDayOfWeekMask
        {
            // Casting an int to an enum never fails, so any stored number comes back as a mask,
            // including bit combinations with no name. Throws when the field is absent.
            get { return (OLDaysOfWeek) GetFromStoreInt32(OLEventRecurrenceData.FieldRecurrenceDayOfWeekMask); }
            set { SetFromStoreInt32(OLEventRecurrenceData.FieldRecurrenceDayOfWeekMask, (int)value); }
        }

        /// <summary>
        /// Returns the index of the week (among all weeks in a given month) when this recurrence should
        /// occur (for recurrences that are of "Relative" kind, i.e. not "Absolute" kind).
        /// The "Absolute" kind is one that specifies a date for this occurence for example, the 10th of every month.
        /// </summary>
        public OLDayOfWeekIndex RecurrenceDayOfWeekIndex
        {
            // Same unchecked cast for the index; a missing field throws.
            get { return (OLDayOfWeekIndex)GetFromStoreInt32(OLEventRecurrenceData.FieldRecurrenceDayOfWeekIndex); }
            set { SetFromStoreInt32(OLEventRecurrenceData.FieldRecurrenceDayOfWeekIndex, (int)value); }
        }

        /// <summary>
        /// A override returning this pattern's maximum occurrences. 
        /// </summary>
        public override int MaxOccurrences
        {
            // Same caps as the absolute monthly kind.
            get { return OLEventRecurrenceData.MaxMonthlyFutureOccurrences; }
        }

        /// <summary>
        /// A override returning this pattern's Increment in occurrences. 
        /// </summary>
        public override int IncrementInOccurrences
        {
            get { return OLEventRecurrenceData.MonthlyOccurrencesIncrement; }
        }

        #endregion

        #region Operators

        /// <summary>
        /// Besides the base fields, both the whole mask and the index must match. The cast to
        /// OLPatternBase reaches the base operator rather than recursing into this one.
        /// </summary>
        public static bool operator ==(OLPatternMonthlyRelativeData lhs, OLPatternMonthlyRelativeData rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            // Check base type members
            if ((OLPatternBase)lhs != (OLPatternBase)rhs)
            {
                return false;
            }

            return (lhs.RecurrenceDayOfWeekMask == rhs.RecurrenceDayOfWeekMask && 
                lhs.RecurrenceDayOfWeekIndex == rhs.RecurrenceDayOfWeekIndex);
        }

        public static bool operator !=(OLPatternMonthlyRelativeData lhs, OLPatternMonthlyRelativeData rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            OLPatternMonthlyRelativeData other = obj as OLPatternMonthlyRelativeData;

            return (this == other);
        }

        public override int GetHashCode()
        {
            // XOR of index, mask and base hash. For example, index 2 and mask 4 contribute 2 ^ 4 =
            // 6, the same as index 4 with mask 2, which a hash may allow.
            int hashCode = (int)RecurrenceDayOfWeekIndex ^ (int)RecurrenceDayOfWeekMask ^ base.GetHashCode();

            return hashCode;
        }

        #endregion
    }
}
