using System;
using System.Collections.Generic;
using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// A writable interface set for admin configuration
    /// </summary>
    public interface ITellerixAdminOptionsConfigurationSetter : IDisposable
    {
        /// <summary>
        /// Gets or sets the max retries.
        /// </summary>
        /// <value>The max retries.</value>
        int MaxRetries
        {
            // This is written but, per the read interface, no longer used for retries.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the size of the max log file.
        /// </summary>
        /// <value>The size of the max log file.</value>
        int MaxLogFileSize
        {
            // This is in megabytes, the same unit as the read interface.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the max number log files.
        /// </summary>
        /// <value>The max number log files.</value>
        int MaxNumberLogFiles
        {
            // Zero is allowed, as the read interface notes.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sync server frequency.
        /// </summary>
        /// <value>The sync server frequency.</value>
        int SyncFrequency
        {
            // Write the value in seconds.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the full-increment sync frequency (task syncs only).
        /// </summary>
        /// <value>The full-increment sync frequency.</value>
        int FullIncrementSyncFrequency
        {
            // The read interface states the wider rule: this covers all types unless
            // NoSyncFolderFilter is true.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the person account record type id.
        /// </summary>
        /// <value>The person account record type id.</value>
        string PersonAccountRecordTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ITellerixAdminOptionsConfiguration"/> can add emails.
        /// See the CanAddEmail property for a description. (E2C)
        /// </summary>
        /// <value><c>true</c> if can add email; otherwise, <c>false</c>.</value>
        bool CanAddEmail
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ITellerixAdminOptionsConfiguration"/> can add cases.
        /// See the CanAddCase property for a description. (A2C)
        /// </summary>
        /// <value><c>true</c> if can add case; otherwise, <c>false</c>.</value>
        bool CanAddCase
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [can use side panel].
        /// </summary>
        /// <value><c>true</c> if [can use side panel]; otherwise, <c>false</c>.</value>
        bool CanUseSidePanel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [sync recurring events].
        /// </summary>
        /// <value><c>true</c> if [sync recurring events]; otherwise, <c>false</c>.</value>
        bool SyncRecurringEvents
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the add email forwarding address.
        /// (E2C)
        /// </summary>
        /// <value>The add email forwarding address.</value>
        string AddEmailForwardingAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [can add email attachments].
        /// (E2C)
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [can add email attachments]; otherwise, <c>false</c>.
        /// </value>
        bool CanAddEmailAttachments
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the email attachments size limit.
        /// </summary>
        /// <value>The email attachments size limit.</value>
        int EmailAttachmentsSizeLimit
        {
            // Write the value in megabytes.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the client version number.
        /// </summary>
        /// <value>The client version number.</value>
        string ClientVersionNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [upgrade notifications on].
        /// </summary>
        /// <value><c>true</c> if [upgrade notifications on]; otherwise, <c>false</c>.</value>
        bool UpgradeNotificationsOn
        {
            get;
            set;
        }

        /// <summary>
        /// Sets whether or not the client needs to perform the specified upgrade task.
        /// </summary>
        /// <param name="upgradeClass">The upgrade class.</param>
        /// <param name="needsUpgrade">if set to <c>true</c> [needs upgrade].</param>
        void SetNeedsUpgrade( Type upgradeClass, Boolean needsUpgrade );

        /// <summary>
        /// Gets or sets the default resource URL, which Outlook is able to connect to and check for updates.
        /// </summary>
        /// <value>The default resource URL.</value>
        Uri DefaultResourceUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HTTP timeout.
        /// </summary>
        /// <value>The HTTP timeout.</value>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Need to keep the name same as the server-side configuration name.")]
        int HTTPTimeout
        {
            // Write the value in seconds, under the same name as the server setting.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the last config refresh.
        /// </summary>
        /// <value>The last config refresh.</value>
        DateTime LastConfigRefresh
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the last config change.
        /// </summary>
        /// <value>The last config change.</value>
        DateTime LastConfigChange
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the last reset.
        /// </summary>
        /// <value>The last reset.</value>
        DateTime LastReset
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sync state id.
        /// </summary>
        /// <value>The sync state id.</value>
        String SyncStateId
        {
            // Writing a new value here marks a different sync state.
            get;
            set;
        }

        /// <summary>
        /// Gets the E-mail to case routing addresses.
        /// </summary>
        /// <value>The E-mail to case routing addresses.</value>
        IList<IEmailToCaseRoutingAddress> EmailToCaseRoutingAddresses
        {
            // This is read-only; change the list with SetEmailToCaseRoutingAddresses.
            get;
        }

        /// <summary>
        /// This replaces the whole stored list rather than adding entries.
        /// </summary>
        void SetEmailToCaseRoutingAddresses( IList<IEmailToCaseRoutingAddress> addresses );
    }
}
