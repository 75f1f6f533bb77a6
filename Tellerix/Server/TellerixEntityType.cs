/*
 * Represents an entity kind as an upper-cased name string and keeps one shared instance for each
 * known kind. Create turns a name (in any letter case) or a TellerixOlEntityType value into the
 * shared instance, or builds a new one for any other name. GetEntityTypeFromPrefix looks up shared
 * instances through a static table of three-character prefixes. Equality, hashing and ToString all
 * read the stored upper-cased string, so a separately built instance with the same name equals the
 * shared one.
 */
namespace Tellerix.Server
{
    using log4net;
    using Tellerix.Common.Configuration;
    using Tellerix.Util.Common;
    using System;
    using System.Collections.Generic;

    [Serializable]
    public sealed class TellerixEntityType
    {
        /// <summary>
        /// Set once by the constructor and always upper-case; equality, hashing, ToString and
        /// Custom read only this string.
        /// </summary>
        private readonly string type;
        public static readonly TellerixEntityType Account = new TellerixEntityType("ACCOUNT");
        public static readonly TellerixEntityType AssociationQueueItem = new TellerixEntityType("ASSOCIATIONQUEUEITEM");
        public static readonly TellerixEntityType Contact = new TellerixEntityType("CONTACT");
        public static readonly TellerixEntityType Event = new TellerixEntityType("EVENT");
        public static readonly TellerixEntityType EventRecurrenceDeleteException = new TellerixEntityType("EVENTRECURRENCEEXCEPTION");
        public static readonly TellerixEntityType EventRecurrenceModifyException = new TellerixEntityType("EVENTRECURRENCEMODIFYEXCEPTION");
        public static readonly TellerixEntityType MobileMarkedRecord = new TellerixEntityType("MOBILEMARKEDRECORD");
        public static readonly TellerixEntityType Task = new TellerixEntityType("TASK");
        public static readonly TellerixEntityType User = new TellerixEntityType("USER");
        /// <summary>
        /// Static fields initialise in textual order, so the instances above must stay declared
        /// before this table or it would hold nulls. Keys use the default case-sensitive comparer,
        /// so "00u" does not find Event.
        /// </summary>
        private static readonly IDictionary<string, TellerixEntityType> entityToPrefixMap = new Dictionary<string, TellerixEntityType> {
            { 
                "001",
                Account
            }, 
            { 
                "003",
                Contact
            }, 
            { 
                "00U",
                Event
            }, 
            { 
                "00T",
                Task
            }, 
            { 
                "6AA",
                AssociationQueueItem
            }, 
            { 
                "079",
                MobileMarkedRecord
            }, 
            { 
                "005",
                User
            }, 
            { 
                "10z",
                EventRecurrenceDeleteException
            }
        };

        /// <summary>
        /// Upper-casing with the invariant culture makes "contact" and "Contact" both store
        /// "CONTACT", independent of the current culture.
        /// </summary>
        internal TellerixEntityType(string type)
        {
            ErrorCheck.NotEmpty(type, "type");
            this.type = type.ToUpperInvariant();
        }

        public static TellerixEntityType Create(string type)
        {
            ErrorCheck.NotEmpty(type, "type");
            // For example, "task" becomes "TASK", matches Task.ToString() and returns the shared
            // Task instance rather than a new object.
            string upperType = type.ToUpperInvariant();
            if (Contact.ToString() == upperType)
            {
                return Contact;
            }
            if (Event.ToString() == upperType)
            {
                return Event;
            }
            if (Task.ToString() == upperType)
            {
                return Task;
            }
            if (Account.ToString() == upperType)
            {
                return Account;
            }
            if (AssociationQueueItem.ToString() == upperType)
            {
                return AssociationQueueItem;
            }
            if (MobileMarkedRecord.ToString() == upperType)
            {
                return MobileMarkedRecord;
            }
            if (User.ToString() == upperType)
            {
                return User;
            }
            if (EventRecurrenceDeleteException.ToString() == upperType)
            {
                return EventRecurrenceDeleteException;
            }
            // A name with no shared instance, such as "Widget__c", gets a fresh object storing
            // "WIDGET__C"; it passes the original string because the constructor upper-cases it
            // again.
            return new TellerixEntityType(type);
        }

        public static TellerixEntityType Create(TellerixOlEntityType type)
        {
            // Each mapped case goes through the string overload, so it returns the same shared
            // instance as Create("CONTACT") and the others.
            switch (type)
            {
                case TellerixOlEntityType.Contact:
                    return Create("CONTACT");

                case TellerixOlEntityType.Event:
                    return Create("EVENT");

                case TellerixOlEntityType.Task:
                    return Create("TASK");
            }
            return Create("");
        }

        public static bool operator !=(TellerixEntityType lhs, TellerixEntityType rhs) =>
            ((lhs == rhs) == false);

        public static bool operator ==(TellerixEntityType lhs, TellerixEntityType rhs)
        {
            // Also covers both sides being null, which counts as equal.
            if (object.ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            // Exactly one null side gives false; otherwise the stored strings are compared
            // ordinally, so two distinct objects named "EVENT" are equal.
            if (!(object.ReferenceEquals(rhs, null) | object.ReferenceEquals(lhs, null)))
            {
                return (0 == string.Compare(lhs.type, rhs.type, StringComparison.Ordinal));
            }
            return false;
        }

        /// <summary>
        /// Null or a non-TellerixEntityType argument gives false, never an exception.
        /// </summary>
        public override bool Equals(object obj)
        {
            TellerixEntityType o = obj as TellerixEntityType;
            if (object.ReferenceEquals(o, null))
            {
                return false;
            }
            // Delegating to == keeps Equals consistent with the operators, and with GetHashCode,
            // which hashes the same stored string.
            return (this == o);
        }

        public static TellerixEntityType GetEntityTypeFromPrefix(string prefix)
        {
            ErrorCheck.NotEmpty(prefix, "prefix");
            // An unmapped prefix throws TellerixServerUnknownTypePrefixException rather than
            // returning null.
            if (!entityToPrefixMap.ContainsKey(prefix))
            {
                throw new TellerixServerUnknownTypePrefixException(prefix);
            }
            return entityToPrefixMap[prefix];
        }

        /// <summary>
        /// Equal instances store identical strings, so they hash alike and work as dictionary keys.
        /// </summary>
        public override int GetHashCode() =>
            this.type.GetHashCode();

        public override string ToString() =>
            this.type.ToString();

        /// <summary>
        /// Because the stored name is upper-cased, an input like "Widget__c" becomes "WIDGET__C"
        /// and counts as custom.
        /// </summary>
        public bool Custom =>
            this.type.EndsWith("__C", StringComparison.Ordinal);
    }
}
