/*
 * Holds the sync history state kept for one Outlook record: its id, display name, field and
 * recurrence hashes, modification and activity times, and recurrence end and progress details.
 * Every constructor chains into the thirteen-argument one, which checks only the id for null.
 * Every other value may be null and can be changed later through its property, while the id stays
 * fixed.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Globalization;
    using Tellerix.Util.Common;

    public sealed class OutlookHistoryItem
    {
        /// <summary>
        /// Assigned once in the constructor and exposed read-only, so an item's identity cannot
        /// change after creation.
        /// </summary>
        readonly OLRecordId id;
        string outlookDisplayName;
        byte[] fieldsHash;
        DateTime? lastModifiedTime;
        DateTime? activityDateTimeOriginal;
        byte[] recurrenceBlobHash;

        /// <summary>
        /// Creates an item that carries only its id; every other value starts as null.
        /// </summary>
        public OutlookHistoryItem(OLRecordId id)
            : this(id, null, null, null, null)
        {
        }

        public OutlookHistoryItem(OLRecordId id, string outlookDisplayName, byte[] fieldsHash, DateTime? lastModifiedTime)
            : this(id, outlookDisplayName, fieldsHash, lastModifiedTime, null)
        {
        }

        /// <summary>
        /// Chains to the full constructor and leaves the recurrence hash, critical-change hash,
        /// sync progress and recurrence end values null.
        /// </summary>
        public OutlookHistoryItem(OLRecordId id, string outlookDisplayName, byte[] fieldsHash, DateTime? lastModifiedTime, DateTime? activityDateTimeOriginal)
            : this(id, outlookDisplayName, fieldsHash,lastModifiedTime, activityDateTimeOriginal, null, null, null, null, null, null, null, null)
        {
            
        }

        public OutlookHistoryItem(OLRecordId id, string outlookDisplayName, byte[] fieldsHash, DateTime? lastModifiedTime, DateTime? activityDateTimeOriginal,
            byte[] recurrenceBlobHash, byte[] criticalChangeHash, DateTime? nextSyncDate, int? occurrencesSynced, OLPatternEndKind? patternEndKind, DateTime? recurrenceEndDateOnly,
            DateTime? recurrenceEndDateOnlyInTellerix, int? recurrenceOccurrences)
        {
            // Validates the id before any field is assigned, passing the label entryId rather than
            // the parameter's own name.
            ErrorCheck.NotNull(id,"entryId");
            this.id = id;
            this.outlookDisplayName = outlookDisplayName;
            this.fieldsHash = fieldsHash;
            this.lastModifiedTime = lastModifiedTime;
            this.activityDateTimeOriginal = activityDateTimeOriginal;
            this.recurrenceBlobHash = recurrenceBlobHash;
            CriticalChangeHash = criticalChangeHash;
            NextSyncDate = nextSyncDate;
            OccurrencesSynced = occurrencesSynced;
            // Unlike the other arguments, patternEndKind is stored under a property with a
            // different name, RecurrenceEndKind.
            RecurrenceEndKind = patternEndKind;
            RecurrenceEndDateOnly = recurrenceEndDateOnly;
            RecurrenceEndDateOnlyInTellerix = recurrenceEndDateOnlyInTellerix;
            RecurrenceOccurrences = recurrenceOccurrences;
        }

        public OLRecordId Id
        {
            get { return id; }
        }

        public string OutlookDisplayName
        {
            get { return outlookDisplayName; }
            set { outlookDisplayName = value; }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819",
            Justification = "Need to have this as byte array as do not want a conversion penalty from ICollection")]
        public byte[] FieldsHash
        {
            get { return fieldsHash; }
            // The array reference is stored as given, so later changes the caller makes to that
            // same array show through this property.
            set { fieldsHash = value; }
        }

        public DateTime? LastModifiedTime
        {
            get { return lastModifiedTime; }
            set { lastModifiedTime = value; }
        }

        public DateTime? ActivityDateTimeOriginal
        {
            get { return activityDateTimeOriginal; }
            set { activityDateTimeOriginal = value; }
        }

        public byte[] RecurrenceBlobHash
        {
            get { return recurrenceBlobHash; }
            set { recurrenceBlobHash = value; }
        }

        public byte[] CriticalChangeHash { get; set; }

        public DateTime? NextSyncDate { get; set; }

        public int? OccurrencesSynced { get; set; }

        public OLPatternEndKind? RecurrenceEndKind { get; set; }

        public DateTime? RecurrenceEndDateOnly { get; set; }

        public DateTime? RecurrenceEndDateOnlyInTellerix { get; set; }

        public int? RecurrenceOccurrences { get; set; }

        public override string ToString()
        {
            // Uses the invariant culture so the text does not vary with locale. A null display
            // name becomes empty, so such an item prints as its id followed by a trailing comma.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", Id, outlookDisplayName ?? string.Empty);
        }
    }
}
