namespace Tellerix.Outlook
{
    using Tellerix.Common;
    using Tellerix.Util.Common;

    /// <summary>
    /// Simple class supporting the same instance methods as its base class
    /// OLPatternBase. In addition, this class provides "MaxOccurrences" that the caller can access
    /// (no need to double-dispatch) OLPatternType first.
    /// </summary>
    public class OLPatternDailyData : OLPatternBase
    {
        #region Constructors

        // Default ctor required for use with SOQL object initializers
        public OLPatternDailyData()
        {
        }

        // Internal ctor
        internal OLPatternDailyData(IFieldValueStore store)
            : base(store)
        {
        }

        #endregion

        /// <summary>
        /// A override returning this pattern's maximum occurrences. 
        /// </summary>
        public override int MaxOccurrences
        {
            // Daily patterns are capped at 100 future occurrences, stepped 25 at a time through
            // IncrementInOccurrences.
            get { return OLEventRecurrenceData.MaxDailyFutureOccurrences; }
        }

        /// <summary>
        /// A override returning this pattern's Increment in occurrences. 
        /// </summary>
        public override int IncrementInOccurrences
        {
            get { return OLEventRecurrenceData.DailyOccurrencesIncrement; }
        }

        #region Operators

        /// <summary>
        /// Equal exactly when the base fields are. The casts to OLPatternBase choose the base
        /// operator; comparing the two OLPatternDailyData operands directly would call this
        /// operator again and recurse without end.
        /// </summary>
        public static bool operator ==(OLPatternDailyData lhs, OLPatternDailyData rhs)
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

            // Currently no daily-recurrence-only members
            return true;
        }

        public static bool operator !=(OLPatternDailyData lhs, OLPatternDailyData rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            OLPatternDailyData other = obj as OLPatternDailyData;

            return (this == other);
        }

        /// <summary>
        /// Same as the base hash, since no daily-only fields take part in equality.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
