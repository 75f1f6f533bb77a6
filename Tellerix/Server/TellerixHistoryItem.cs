namespace Tellerix.Server {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using Tellerix.Util.Common;

    /// <summary>
    /// Represents an item in TELLERIX history
    /// </summary>
    /// <threadsafety static="false" instance="false" />
    public sealed class TellerixHistoryItem {
        private readonly TellerixRecordId tellerixId;
        /// <summary>
        /// Readonly: acknowledging a newer version means building a new item with the new ack
        /// timestamp rather than changing this one.
        /// </summary>
        private readonly DateTime? ackedSystemModstamp;
        private String tellerixDisplayName;
        private DateTime? readSystemModstamp;
        private bool forceUpdate;
        private DateTime? tellerixEndDate;

        /// <summary>
        /// Constructor for TellerixHistoryItem
        /// </summary>
        /// <param name="id">id of the record</param>
        /// <exception cref="System.ArgumentNullException">if id null</exception>
        public TellerixHistoryItem(TellerixRecordId id) : this(id, null, null, null, null) {
        }

        /// <summary>
        /// Constructor for TellerixHistoryItem
        /// </summary>
        /// <param name="id">id of the record</param>
        /// <param name="displayName">name of the record</param>
        /// <param name="fieldsHash">hash of the fields in the record</param>
        /// <param name="lastModifiedTime">timestamp to which record was last updated</param>
        /// <exception cref="System.ArgumentNullException">if id null</exception>
        public TellerixHistoryItem(TellerixRecordId id, String displayName, byte[] fieldsHash, DateTime? lastModifiedTime) : this(id, displayName, fieldsHash, lastModifiedTime, null) {
        }

        /// <summary>
        /// Constructor for TellerixHistoryItem
        /// </summary>
        /// <param name="id">id of the record</param>
        /// <param name="displayName">name of the record</param>
        /// <param name="fieldsHash">hash of the fields in the record</param>
        /// <param name="lastModifiedTime">timestamp to which record was last updated</param>
        /// <param name="ackTimestamp">timestamp of the acknowledged version of the record</param>
        /// <exception cref="System.ArgumentNullException">if id null</exception>
        public TellerixHistoryItem(TellerixRecordId id, String displayName, byte[] fieldsHash, DateTime? lastModifiedTime, DateTime? ackTimestamp) {
            // Checked before any field is set, so an item without an id is never created. Id and
            // the acknowledged modstamp are readonly and fixed for the life of the item.
            ErrorCheck.NotNull(id, "tellerixId");

            this.tellerixId = id;
            this.tellerixDisplayName = displayName;
            // The array is stored as passed, not copied, so changes the caller makes to it later
            // show through FieldsHash.
            this.FieldsHash = fieldsHash;
            this.readSystemModstamp = lastModifiedTime;
            this.ackedSystemModstamp = ackTimestamp;
        }

        /// <summary>
        /// This overload also takes the critical change hash and end date. The shorter overloads
        /// leave both null, so TellerixEndDate can only be set through this constructor.
        /// </summary>
        public TellerixHistoryItem(TellerixRecordId id, String displayName, byte[] fieldsHash, byte[] criticalChangeHash, DateTime? endDate, DateTime? lastModifiedTime, DateTime? ackTimestamp) {
            ErrorCheck.NotNull(id, "tellerixId");

            this.tellerixId = id;
            this.tellerixDisplayName = displayName;
            this.FieldsHash = fieldsHash;
            this.CriticalChangeHash = criticalChangeHash;
            this.tellerixEndDate = endDate;
            this.readSystemModstamp = lastModifiedTime;
            this.ackedSystemModstamp = ackTimestamp;
        }

        /// <summary>
        /// Gets id of the record.
        /// </summary>
        public TellerixRecordId Id
        {
            get { return this.tellerixId; }
        }

        /// <summary>
        /// Gets or sets name of the record.
        /// </summary>
        public String DisplayName
        {
            get { return this.tellerixDisplayName; }
            set { this.tellerixDisplayName = value; }
        }

        /// <summary>
        /// Gets or sets hash of the fields in the record.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819", Justification = "Need to have this as byte array as do not want a conversion penalty from ICollection")]
        public Byte[] FieldsHash { get; set; }

        public Byte[] CriticalChangeHash { get; set; }

        /// <summary>
        /// Gets or sets timestamp to which record was last updated.
        /// </summary>
        public DateTime? LastModifiedTime
        {
            get { return this.readSystemModstamp; }
            set { this.readSystemModstamp = value; }
        }

        public DateTime? TellerixEndDate {
            get { return this.tellerixEndDate; }
        }

        internal DateTime? AckedSystemModstamp {
            get { return this.ackedSystemModstamp; }
        }

        /// <summary>
        /// Gets a value indicating whether the record has been acknowledged.
        /// </summary>
        public bool Acked
        {
            get
            {

                // Acked only when the modstamp last read equals the acknowledged one, compared as
                // nullable values: two nulls count as equal, so an item never read and never
                // acknowledged reports Acked unless ForceUpdate is set.
                return this.readSystemModstamp == this.ackedSystemModstamp && !this.forceUpdate;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the item has not been read before and native
        /// is the publish side.
        /// </summary>
        public bool IsMobileMarkedRecordCandidate {
            get {
                // A null acknowledged modstamp means no version of this record has been
                // acknowledged yet. A null Source also passes the Salesforce check, so an
                // unacknowledged contact of unknown origin is still a candidate.
                return ackedSystemModstamp == null && this.Source != Tellerix.Server.Source.Salesforce &&
                       Id.GetTellerixEntityType() == TellerixEntityType.Contact;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this record needs to be force updated.
        /// </summary>
        public bool ForceUpdate
        {
            get { return this.forceUpdate; }

            // Setting this to true makes Acked false even when the modstamps match, so the record
            // is synced again without a newer change.
            set { this.forceUpdate = value; }
        }

        /// <summary>
        /// Gettor/Setter for the source of the last change to this record.
        /// </summary>
        public Source? Source { get; set; }

        /// <summary>
        ///Returns the String that represents the current object.
        /// </summary>
        /// <returns> A string that represents the current object.</returns>
        public override String ToString() {
            // A null display name prints as empty, e.g. id followed by a bare comma, so the output
            // never contains the text of a null.
            return String.Format(CultureInfo.InvariantCulture, "{0},{1}", this.tellerixId, this.tellerixDisplayName ?? String.Empty);
        }
    }
}
