/*
 * Yearly pattern tied to a calendar date: it stores the day of month and the month of year as ints
 * in the inherited field store. It overrides the two occurrence properties with constants. Two
 * patterns are equal when the base parts are equal and both date fields match.
 */
using Tellerix.Common;

namespace Tellerix.Outlook
{
    public class OLPatternYearlyAbsoluteData : OLPatternBase
    {
        public OLPatternYearlyAbsoluteData()
            : base()
        {
        }

        internal OLPatternYearlyAbsoluteData(IFieldValueStore store) : base(store)
        {
        }

        public int RecurrenceDayOfMonth
        {
            get
            {
                return GetFromStoreInt32("RECURRENCEDAYOFMONTH");
            }
            set
            {
                SetFromStoreInt32("RECURRENCEDAYOFMONTH", value);
            }
        }

        public int RecurrenceMonthOfYear
        {
            get
            {
                return GetFromStoreInt32("RECURRENCEMONTHOFYEAR");
            }
            set
            {
                SetFromStoreInt32("RECURRENCEMONTHOFYEAR", value);
            }
        }

        public override int MaxOccurrences
        {
            get
            {
                return 9;
            }
        }

        public override int IncrementInOccurrences
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Two nulls give true and a single null gives false. The cast to OLPatternBase binds the
        /// base operator instead of this one, which would otherwise call itself. After that, day 15
        /// of month 3 equals day 15 of month 3 only if the base parts also match.
        /// </summary>
        public static bool operator ==(OLPatternYearlyAbsoluteData lhs, OLPatternYearlyAbsoluteData rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            if (object.ReferenceEquals(rhs, null) || object.ReferenceEquals(lhs, null))
            {
                return false;
            }

            if (!((OLPatternBase)lhs == (OLPatternBase)rhs))
            {
                return false;
            }

            return (lhs.RecurrenceDayOfMonth == rhs.RecurrenceDayOfMonth &&
                   lhs.RecurrenceMonthOfYear == rhs.RecurrenceMonthOfYear);
        }

        public static bool operator !=(OLPatternYearlyAbsoluteData lhs, OLPatternYearlyAbsoluteData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Any object that is not this type becomes null after as, so the operator returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            OLPatternYearlyAbsoluteData other = obj as OLPatternYearlyAbsoluteData;
            return (this == other);
        }

        /// <summary>
        /// Hash is the XOR of the two date fields. Int32 hashes are the values themselves, so day 3
        /// in month 3 gives 3 ^ 3 = 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.RecurrenceDayOfMonth.GetHashCode() ^ this.RecurrenceMonthOfYear.GetHashCode());
        }
    }
}
