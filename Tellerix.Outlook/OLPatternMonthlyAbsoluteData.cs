namespace Tellerix.Outlook
{
    using Tellerix.Common;
    using Tellerix.Util.Common;

    /// <summary>
    /// Simple class supporting the same instance methods as its base class
    /// OLPatternBase. In addition, this class provides properties specific
    /// to the monthly recurrence pattern of "Absolute" kind, i.e., 10th of every month
    /// as opposed to "Relative" kind, i.e.,  second Tuesday of every month.
    /// </summary>
    public class OLPatternMonthlyAbsoluteData : OLPatternBase
    {
        #region Constructors

        // Default ctor required for use with SOQL object initializers
        public OLPatternMonthlyAbsoluteData()
        {
        }

        // Internal ctor
        internal OLPatternMonthlyAbsoluteData(IFieldValueStore store)
            : base(store)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the day of month when this recurrence should occur (for
        /// monthly/everymonth recurrences i.e., 10th of every month).
        /// </summary>
        public int RecurrenceDayOfMonth
        {
            // Throws PropertyNotSetException when the day is not stored.
            get { return GetFromStoreInt32(OLEventRecurrenceData.FieldRecurrenceDayOfMonth); }
            set { SetFromStoreInt32(OLEventRecurrenceData.FieldRecurrenceDayOfMonth, value); }
        }

        /// <summary>
        /// A override returning this pattern's maximum occurrences. 
        /// </summary>
        public override int MaxOccurrences
        {
            // Shared with the relative monthly kind: 59 future occurrences, stepped 15 at a time.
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
        /// Base fields are compared first, then the day of month. The cast to OLPatternBase reaches
        /// the base operator instead of recursing here. A missing day on either side throws.
        /// </summary>
        public static bool operator ==(OLPatternMonthlyAbsoluteData lhs, OLPatternMonthlyAbsoluteData rhs)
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

            return (lhs.RecurrenceDayOfMonth == rhs.RecurrenceDayOfMonth);
        }

        public static bool operator !=(OLPatternMonthlyAbsoluteData lhs, OLPatternMonthlyAbsoluteData rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            OLPatternMonthlyAbsoluteData other = obj as OLPatternMonthlyAbsoluteData;

            return (this == other);
        }

        public override int GetHashCode()
        {
            // Mixes the day into the base hash so it tracks the extra field that == compares. For
            // example, day 10 XORs 10 into the base value.
            int hashCode = RecurrenceDayOfMonth.GetHashCode() ^ base.GetHashCode();

            return hashCode;
        }

        #endregion
    }
}
