namespace Tellerix.Outlook
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Tellerix.Common;
    using Tellerix.Util.Common;

    /// <summary>
    /// Common base class for representing all data about different
    /// recurrence types. The derived classes define their own
    /// fields.
    /// </summary>
    public abstract class OLPatternBase
    {
        #region Member Variables

        /// <summary>
        /// Often the same store an OLEventRecurrenceData holds. Nothing is cached, so each property
        /// reads or writes the store directly. The parameterless ctor gives a pattern its own
        /// FieldValueStore, which the event's typed setters copy from.
        /// </summary>
        private readonly IFieldValueStore store;

        #endregion

        #region Constructors

        /// <summary>
        /// Default ctor that creates an internal store and simply calls the other ctor.
        /// </summary>
        protected OLPatternBase()
            : this(new FieldValueStore())
        {
        }

        /// <summary>
        /// Ctor that lets the caller specify the store.
        /// </summary>
        /// <param name="store"></param>
        protected OLPatternBase(IFieldValueStore store)
        {
            ErrorCheck.NotNull(store, "store");

            this.store = store;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A virtual property returning this pattern's maximum occurrences. 
        /// </summary>
        public virtual int MaxOccurrences
        {
            // Zero unless a pattern kind overrides it with its cap from OLEventRecurrenceData.
            get { return 0; }
        }

        /// <summary>
        /// A virtual property returning this pattern's Increment in occurrences. 
        /// </summary>
        public virtual int IncrementInOccurrences
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets or sets the pattern's starting date + start time.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification="Need to throw exception when propery not found")]
        public DateTime RecurrenceStartDateTime
        {
            get 
            {
                // A missing start throws instead of returning a default. As a result, ==, != and
                // GetHashCode also throw for a pattern with no start.
                DateTime? ret = store.GetDateTime(OLEventRecurrenceData.FieldRecurrenceStartDateTime);
                if (!ret.HasValue)
                {
                    throw new PropertyNotSetException("Property Not Set", OLEventRecurrenceData.FieldRecurrenceStartDateTime);
                }
                return ret.Value; 
            }
                        
            set { store.SetDateTime(OLEventRecurrenceData.FieldRecurrenceStartDateTime, value); }
        }

        /// <summary>
        /// Gets or sets the pattern's ending kind.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Need to throw exception when propery not found")]
        public OLPatternEndKind RecurrenceEndKind
        {
            get
            {
                int? ret = store.GetInt32(OLEventRecurrenceData.FieldRecurrenceEndKind);
                if (!ret.HasValue)
                {
                    throw new PropertyNotSetException("Property Not Set", OLEventRecurrenceData.FieldRecurrenceEndKind);
                }
                // Enum.ToObject does not check the int, so an undefined end kind comes back as is.
                // == then treats two distinct such patterns as unequal.
                return (OLPatternEndKind)Enum.ToObject(typeof(OLPatternEndKind), ret.Value); 
            }
                        
            set { store.SetInt32(OLEventRecurrenceData.FieldRecurrenceEndKind, (int)value); }
        }

        /// <summary>
        /// Gets or sets the number of occurrences after which this recurrence ends.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Need to throw exception when propery not found")]
        public int RecurrenceEndAfterOccurrences
        {
            get 
            {
                int? ret = store.GetInt32(OLEventRecurrenceData.FieldRecurrenceOccurrences);
                if (!ret.HasValue)
                {
                    throw new PropertyNotSetException("Property Not Set", OLEventRecurrenceData.FieldRecurrenceOccurrences);
                }
                return ret.Value; 
            }
                        
            set { store.SetInt32(OLEventRecurrenceData.FieldRecurrenceOccurrences, value); }
        }

        /// <summary>
        /// Gets or sets the recurrence pattern's end date (if the pattern has the
        /// "end on date" kind).
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Need to throw exception when propery not found")]
        public DateTime? RecurrenceEndDateOnly
        {
            get 
            {
                // The type is nullable only for the setter. The getter never returns null and
                // throws when the field is absent.
                DateTime? ret = store.GetDateTime(OLEventRecurrenceData.FieldRecurrenceEndDateOnly);
                if (!ret.HasValue)
                {
                    throw new PropertyNotSetException("Property Not Set", OLEventRecurrenceData.FieldRecurrenceEndDateOnly);
                }
                return new DateTime?(ret.Value);
            }
                        
            set
            {
                // Null removes the field, so a later read throws rather than returning an old
                // date.
                if(value == null)
                {
                    store.RemoveField(OLEventRecurrenceData.FieldRecurrenceEndDateOnly);
                }
                else
                {
                    store.SetDateTime(OLEventRecurrenceData.FieldRecurrenceEndDateOnly, value.Value);
                }
            }
        }

        /// <summary>
        /// Gets or sets how often this recurring event occurs.
        /// </summary>
        public int RecurrenceInterval
        {
            get { return GetFromStoreInt32(OLEventRecurrenceData.FieldRecurrenceInterval); }
            set { SetFromStoreInt32(OLEventRecurrenceData.FieldRecurrenceInterval, value); }
        }

        #endregion

        #region Operators

        public static bool operator == (OLPatternBase lhs, OLPatternBase rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(rhs, null) || ReferenceEquals(lhs, null))
            {
                return false;
            }

            // Start, interval and end kind are compared first. Any of them missing on either side
            // throws.
            if (lhs.RecurrenceStartDateTime != rhs.RecurrenceStartDateTime ||
                lhs.RecurrenceInterval != rhs.RecurrenceInterval ||
                lhs.RecurrenceEndKind != rhs.RecurrenceEndKind)
            {
                return false;
            }

            // Only the end detail for the active kind is compared. For example, two NoEndDate
            // patterns with different stored occurrence counts are equal.
            switch (lhs.RecurrenceEndKind)
            {
                case OLPatternEndKind.EndAfterOccurrences:
                    return (lhs.RecurrenceEndAfterOccurrences == rhs.RecurrenceEndAfterOccurrences);
                case OLPatternEndKind.EndByDate:
                    return (lhs.RecurrenceEndDateOnly == rhs.RecurrenceEndDateOnly);
                case OLPatternEndKind.NoEndDate:
                    return true;
                default:
                    return false;
            }
        }

        public static bool operator !=(OLPatternBase lhs, OLPatternBase rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            OLPatternBase other = obj as OLPatternBase;

            return (this == other);
        }

        public override int GetHashCode()
        {
            // XOR of the same values == compares, mixing in only the active end detail, so equal
            // patterns hash alike.
            int hashCode = RecurrenceStartDateTime.GetHashCode() ^
                RecurrenceEndKind.GetHashCode() ^
                RecurrenceInterval.GetHashCode();

            switch (RecurrenceEndKind)
            {
                case OLPatternEndKind.EndAfterOccurrences:
                    hashCode ^= RecurrenceEndAfterOccurrences.GetHashCode();
                    break;
                case OLPatternEndKind.EndByDate:
                    hashCode ^= RecurrenceEndDateOnly.GetHashCode();
                    break;
                case OLPatternEndKind.NoEndDate:
                default:
                    break;
            }

            return hashCode;
        }

        #endregion

        #region Interfaces to be exposed internally

        /// <summary>
        /// Copies from this pattern's store into destination, one field per call.
        /// </summary>
        internal void CopyFieldTo(IFieldValueStore destination, string fieldName)
        {
            ErrorCheck.NotNull(destination, "destination");
            ErrorCheck.NotEmpty(fieldName, "fieldName");

            destination.CopyFieldFrom(store, fieldName);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Gets the value of the specified int field in store.
        /// </summary>
        /// <param name="fieldName">Name of the int field</param>
        /// <exception cref="Tellerix.Common.PropertyNotSetException">If the specified field does not exist
        /// or is set to null in the store. Use this method for getting field values that must 
        /// exist in the store as 
        /// a consequence of previous actions in the your program logic.</exception>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Need to throw exception when propery not found")]
        protected int GetFromStoreInt32(string fieldName)
        {
            // Throws rather than defaulting to 0, so a missing interval or day field is never
            // taken as a real value.
            int? value = store.GetInt32(fieldName);
            if (!value.HasValue)
            {
                throw new PropertyNotSetException("Property Not Set", fieldName);
            }

            return (int)value;
        }

        /// <summary>
        /// Sets a new valuw to the specified int field (creates the field if it doesn't exist).
        /// </summary>
        /// <param name="fieldName">Name of the int field</param>
        /// <param name="value">Value to set into the field</param>
        protected void SetFromStoreInt32(string fieldName, int value)
        {
            store.SetInt32(fieldName, value);
        }

        #endregion
    }
}
