/*
 * Wraps an 18-character identifier string, rejecting null or any other length when constructed,
 * and gives it value semantics. The == operator compares the stored strings ordinally, so letter
 * case matters; != and Equals both route through it, and GetHashCode hashes the same string. The
 * first three characters act as a prefix for looking up the entity type.
 */
namespace Tellerix.Server {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using global::Tellerix.Util.Common;



    /// <summary>
    /// A lightweight structure to store instances of valid Salesforce Ids
    /// </summary>
    public sealed class TellerixRecordId {
        
        /// <summary>
        /// Assigned only in the constructor, so an instance never holds null or a string of the
        /// wrong length.
        /// </summary>
        private readonly string id;

        public static readonly int ValidIdLength = 18;

        /// <summary>
        /// Create a case insesitive id, when supplied with an appropriate string
        /// </summary>
        /// <param name="id"></param>
        /// <exception cref="ArgumentNullException">If the supplied id is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">If the string length is not 18</exception>
        public TellerixRecordId(string id) {
            ErrorCheck.NotNull(id, "id"); //ArgumentNullException

            // Only the length is checked, not the characters; a 15-character id throws here.
            if(id.Length != TellerixRecordId.ValidIdLength) { throw new ArgumentOutOfRangeException("id", Properties.Resource.IdLengthIsNotOfValidLength); }

            this.id = id;
        }

        public static bool operator ==(TellerixRecordId lhs, TellerixRecordId rhs) {
            // Catches the same instance and also both sides null, so null == null is true.
            if(ReferenceEquals(lhs, rhs)) {
                return true;
            }
            if(ReferenceEquals(rhs, null)) {
                return false;
            }
            if(ReferenceEquals(lhs, null)) {
                return false;
            }

            // Ordinal comparison means "a01..." and "A01..." are unequal.
            return 0 == string.Compare(lhs.id, rhs.id, StringComparison.Ordinal);
        }

        public static bool operator !=(TellerixRecordId lhs, TellerixRecordId rhs) {
            return !(lhs == rhs);
        }

        [SuppressMessage(
            "Microsoft.Naming",
            "CA1720:IdentifiersShouldNotContainTypeNames",
            MessageId = "ulong",
            Justification = "We need to actually verify what we convert; we wouldn't be able to do that with an out variable"
        )]
        public TellerixEntityType GetTellerixEntityType() {
            // The constructor guarantees 18 characters, so taking the first three cannot run past
            // the end.
            return TellerixEntityType.GetEntityTypeFromPrefix(id.Substring(0, 3));
        }

        public override bool Equals(object obj) {
            TellerixRecordId refId = obj as TellerixRecordId;

            // The as cast yields null for other types, which returns false.
            return ReferenceEquals(refId, null) ? false : this == refId;
        }

        public override int GetHashCode() {
            return id.GetHashCode();
        }

        public override string ToString() {
            return id.ToString();
        }
    }
}
