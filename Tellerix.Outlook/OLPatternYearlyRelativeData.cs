/*
 * Yearly pattern set by a weekday position within a month: it stores a day-of-week mask, a
 * day-of-week index and a month of year as ints in the inherited field store, and casts the first
 * two back to enums on read. The occurrence limits are constant overrides. Two patterns are equal
 * only when the base parts are equal and all three fields match.
 */
using Tellerix.Common;

namespace Tellerix.Outlook
{
    public class OLPatternYearlyRelativeData : OLPatternBase
    {
        public OLPatternYearlyRelativeData()
            : base()
        {
        }

        internal OLPatternYearlyRelativeData(IFieldValueStore store) : base(store)
        {
        }

        public OLDaysOfWeek RecurrenceDayOfWeekMask
        {
            get
            {
                return (OLDaysOfWeek)GetFromStoreInt32("RECURRENCEDAYOFWEEKMASK");
            }
            set
            {
                SetFromStoreInt32("RECURRENCEDAYOFWEEKMASK", (int)value);
            }
        }

        /// <summary>
        /// The value is stored as an int under its own key. An int with no matching enum member is
        /// still returned, because the cast does no validation.
        /// </summary>
        public OLDayOfWeekIndex RecurrenceDayOfWeekIndex
        {
            get
            {
                return (OLDayOfWeekIndex)GetFromStoreInt32("RECURRENCEDAYOFWEEKINDEX");
            }
            set
            {
                SetFromStoreInt32("RECURRENCEDAYOFWEEKINDEX", (int)value);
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
        /// Reference equality covers two nulls, and ReferenceEquals covers a single null without
        /// recursion. The OLPatternBase cast then binds the base operator before the three field
        /// comparisons run.
        /// </summary>
        public static bool operator ==(OLPatternYearlyRelativeData lhs, OLPatternYearlyRelativeData rhs)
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

            return (lhs.RecurrenceDayOfWeekMask == rhs.RecurrenceDayOfWeekMask &&
                   lhs.RecurrenceDayOfWeekIndex == rhs.RecurrenceDayOfWeekIndex &&
                   lhs.RecurrenceMonthOfYear == rhs.RecurrenceMonthOfYear);
        }

        public static bool operator !=(OLPatternYearlyRelativeData lhs, OLPatternYearlyRelativeData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// An obj of another type becomes null through as, which gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            OLPatternYearlyRelativeData other = obj as OLPatternYearlyRelativeData;
            return (this == other);
        }

        /// <summary>
        /// Hash is the XOR of the mask, the month and the base hash. A mask value of 4 with month 4
        /// cancels to 0, which leaves only the base hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.RecurrenceDayOfWeekMask.GetHashCode() ^ this.RecurrenceMonthOfYear.GetHashCode() ^ base.GetHashCode());
        }
    }
}
