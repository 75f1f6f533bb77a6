using System;
using System.Collections.Generic;
using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// A read-only interface for holding server admin options
    /// </summary>
    public interface ITellerixAdminOptionsConfiguration: IDisposable
    {
        /// <summary>
        /// Gets the maximum number of retries; admin configurable, unused since retries were replaced with alerts
        /// </summary>
        /// <value>The max retries.</value>
        int MaxRetries
        {
            // This is still persisted and exposed, but the comment above says it no longer drives
            // retries.
            get;
        }

        /// <summary>
        /// Gets the size of the max log file, in MB.
        /// </summary>
        /// <value>The size of the max log file.</value>
        int MaxLogFileSize
        {
            // Values are in megabytes.
            get;
        }

        /// <summary>
        /// Gets the maximum number of log files to keep; can be zero to infinity.
        /// </summary>
        /// <value>The max number log files.</value>
        int MaxNumberLogFiles
        {
            // Zero is a valid value.
            get;
        }

        /// <summary>
        /// Gets the synchronization server frequency in seconds. This frequency is used for the amount
        /// of time to wait from on sync request to the next.
        /// </summary>
        /// <value>The sync server frequency.</value>
        int SyncFrequency
        {
            // This is in seconds, measured between one sync request and the next.
            get;
        }

        /// <summary>
        /// Gets the full-increment sync frequency. This is the amount of time between full-increment syncs
        /// A full increment sync re-syncs all items within the SyncFilter. If NoSyncFolderFilter is true (admin
        /// setting), then this only applies to task syncs, otherwise it applies to all sync types.
        /// </summary>
        /// <value>The full-increment sync frequency.</value>
        int FullIncrementSyncFrequency
        {
            // This applies only to tasks when NoSyncFolderFilter is true, and to every type
            // otherwise.
            get;
        }

        /// <summary>
        /// Gets the person account record type id; not used at this time.
        /// </summary>
        /// <value>The person account record type id.</value>
        string PersonAccountRecordTypeId
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ITellerixAdminOptionsConfiguration"/> can add emails.
        /// For E2C
        /// </summary>
        /// <value><c>true</c> if can add email; otherwise, <c>false</c>.</value>
        bool CanAddEmail
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ITellerixAdminOptionsConfiguration"/> can add cases.
        /// For A2C
        /// </summary>
        /// <value><c>true</c> if can add case; otherwise, <c>false</c>.</value>
        bool CanAddCase
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the admin configuration allows the use of the side panel.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can use side panel; otherwise, <c>false</c>.
        /// </value>
        bool CanUseSidePanel
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether syncing events allows recurring events.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if syncing events allows recurring events; otherwise, <c>false</c>.
        /// </value>
        bool SyncRecurringEvents
        {
            get;
        }

        /// <summary>
        /// Gets the email forwarding address for quick association. This is determined by the admin settings, so
        /// make sure the admin config has this set before using it.
        /// </summary>
        /// <value>The add email forwarding address.</value>
        string AddEmailForwardingAddress
        {
            // Check that the admin configuration has been loaded before using this; it may be
            // empty.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether we should include attachments as part of the e-mail.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if we should add e-mail attachments; otherwise, <c>false</c>.
        /// </value>
        bool CanAddEmailAttachments
        {
            get;
        }

        /// <summary>
        /// Gets the email attachments size limit in MB
        /// </summary>
        /// <value>The email attachments size limit.</value>
        int EmailAttachmentsSizeLimit
        {
            // Values are in megabytes, and the limit matters only when CanAddEmailAttachments is
            // true.
            get;
        }

        /// <summary>
        /// Gets the client version number.
        /// </summary>
        /// <value>The client version number.</value>
        string ClientVersionNumber
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether we should notify client users of updates to the client.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if on; otherwise, <c>false</c>.
        /// </value>
        bool UpgradeNotificationsOn
        {
            get;
        }

        /// <summary>
        /// Gets whether or not the client needs to perform the specified upgrade task.
        /// </summary>
        /// <param name="upgradeClass">The upgrade class.</param>
        /// <returns></returns>
        bool? GetNeedsUpgrade( Type upgradeClass );

        
        /// <summary>
        /// Gets the resource URL that is the default - so if no adoDb is present the code that
        /// determines URL structure falls back to white-listed (in SfcSyncTellerixAndOutlook app.config file).
        /// </summary>
        /// <value>The default resource URL.</value>
        Uri DefaultResourceUrl
        {
            // This is the fallback used when no adoDb value gives the URL.
            get;
        }

        /// <summary>
        /// Gets the HTTP timeout in seconds.
        /// </summary>
        /// <value>The HTTP timeout.</value>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep the name same as the server-side configuration name.")]
        int HTTPTimeout
        {
            // Values are in seconds; the name matches the server-side setting name.
            get;
        }

        /// <summary>
        /// Gets the last confirmation of client configuration from the server.
        /// </summary>
        /// <value>The last config refresh.</value>
        DateTime LastConfigRefresh
        {
            // This is when the server last confirmed the configuration, which may be later than
            // the last actual change.
            get;
        }
        /// <summary>
        /// Gets the last configuration change (from server know-how).
        /// </summary>
        /// <value>The last config change.</value>
        DateTime LastConfigChange
        {
            // Comparing this with LastConfigRefresh shows whether the local copy is stale.
            get;
        }

        /// <summary>
        /// Gets the last reset.
        /// </summary>
        /// <value>The last reset.</value>
        DateTime LastReset
        {
            get;
        }

        /// <summary>
        /// Gets the sync state id.
        /// </summary>
        /// <value>The sync state id.</value>
        string SyncStateId
        {
            get;
        }

        /// <summary>
        /// Gets the routing e-mail addresses for A2C
        /// </summary>
        IList<IEmailToCaseRoutingAddress> EmailToCaseRoutingAddresses
        {
            // This is the routing list used for case creation from email.
            get;
        }
    }
}
