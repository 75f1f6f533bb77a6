/*
 * Compares Outlook ids as exact strings. The constructor rejects null, so id is never null, and
 * ==, Equals, GetHashCode and ToString all work on that one string. Instances can serve as
 * dictionary keys.
 */
namespace Tellerix.Outlook
{
    using System;
    using Tellerix.Util.Common;

    /// <summary>
    /// A lightweight holder of an Outlook id (entry id, store id or global appointment id) with
    /// value equality.
    /// </summary>
    public sealed class OLRecordId
    {
        private readonly string id;

        public OLRecordId(string id)
        {
            ErrorCheck.NotNull(id, "id");
            this.id = id;
        }

        public static bool operator ==(OLRecordId lhs, OLRecordId rhs)
        {
            // This also covers the case where both sides are null, so two null references are
            // equal.
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive, so "00AB" and "00ab" are different
            // ids.
            return string.Equals(lhs.id, rhs.id, StringComparison.Ordinal);
        }

        public static bool operator !=(OLRecordId lhs, OLRecordId rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            // Any object that is not an OLRecordId becomes null here, and because this instance is
            // not null the result is false.
            return this == (obj as OLRecordId);
        }

        public override int GetHashCode()
        {
            // The string hash matches the ordinal equality above, so equal ids always hash alike.
            return id.GetHashCode();
        }

        public override string ToString()
        {
            return id;
        }
    }
}
