/*
 * Weekly recurrence pattern data: it keeps a day-of-week mask in the inherited field store as an
 * int and overrides the two base occurrence properties with constants. Two patterns are equal when
 * the base parts are equal and the masks match. The weekday subclass reuses all of this and
 * changes only the occurrence maximum.
 */
using Tellerix.Common;

namespace Tellerix.Outlook
{
    public class OLPatternWeeklyData : OLPatternBase
    {
        public OLPatternWeeklyData()
            : base()
        {
        }

        internal OLPatternWeeklyData(IFieldValueStore store)
            : base(store)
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

        public override int MaxOccurrences
        {
            get
            {
                return 53;
            }
        }

        public override int IncrementInOccurrences
        {
            get
            {
                return 13;
            }
        }

        /// <summary>
        /// Reference equality runs first, so two nulls are equal. The ReferenceEquals null tests
        /// avoid re-entering this operator. The cast to OLPatternBase makes the compiler bind the
        /// base operator; a plain lhs == rhs would call this operator again and never end.
        /// </summary>
        public static bool operator ==(OLPatternWeeklyData lhs, OLPatternWeeklyData rhs)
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

            return lhs.RecurrenceDayOfWeekMask == rhs.RecurrenceDayOfWeekMask;
        }

        public static bool operator !=(OLPatternWeeklyData lhs, OLPatternWeeklyData rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// An argument of another type becomes null through as, so this == null returns false. An
        /// OLPatternWeekdailyData argument passes the cast and is compared on the same fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            OLPatternWeeklyData other = obj as OLPatternWeeklyData;
            return (this == other);
        }

        public override int GetHashCode()
        {
            return this.RecurrenceDayOfWeekMask.GetHashCode() ^ base.GetHashCode();
        }
    }

    /// <summary>
    /// Inherits the mask, the equality rules and the increment of 13, and overrides only
    /// MaxOccurrences.
    /// </summary>
    public class OLPatternWeekdailyData : OLPatternWeeklyData
    {
        public OLPatternWeekdailyData()
            : base()
        {
        }

        internal OLPatternWeekdailyData(IFieldValueStore store)
            : base(store)
        {
        }

        public override int MaxOccurrences
        {
            get
            {
                return 100;
            }
        }
    }
}
