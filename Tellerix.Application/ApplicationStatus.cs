using System;

namespace Tellerix.Application
{
    /// <summary>
    /// Status flags of the application.
    /// </summary>
    [Flags]
    public enum ApplicationStatus
    {
        /// <summary>
        /// No status.
        /// </summary>
        None = 0,

        /// <summary>
        /// Outlook is not connected.
        /// </summary>
        OutlookNotConnected = 1,

        /// <summary>
        /// Server is not connected.
        /// </summary>
        SalesforceNotConnected = 2,

        /// <summary>
        /// Sync is running.
        /// </summary>
        Syncing = 4,

        /// <summary>
        /// Sync finished with errors.
        /// </summary>
        SyncedWithErrors = 8,

        /// <summary>
        /// Sync failed.
        /// </summary>
        SyncFailed = 16,

        /// <summary>
        /// Credentials were not entered.
        /// </summary>
        SalesforceCredentialsNotEntered = 32,

        /// <summary>
        /// Credentials are invalid.
        /// </summary>
        SalesforceCredentialsInvalid = 64,

        /// <summary>
        /// Log on is restricted.
        /// </summary>
        SalesforceLogOnRestricted = 128,

        /// <summary>
        /// Sync is not allowed.
        /// </summary>
        SyncNotAllowed = 256,

        /// <summary>
        /// Upgrades are running.
        /// </summary>
        UpgradesRunning = 512,

        /// <summary>
        /// Sync profile does not match.
        /// </summary>
        SyncProfileMismatch = 1024,

        /// <summary>
        /// Sync configuration is invalid.
        /// </summary>
        SyncConfigurationInvalid = 2048,

        /// <summary>
        /// Upgrades that must run before sync are pending.
        /// </summary>
        PreSyncUpgradesPending = 4096,

        /// <summary>
        /// Settings are open.
        /// </summary>
        SettingsOpen = 8192,

        /// <summary>
        /// Sync finished with warnings.
        /// </summary>
        SyncedWithWarnings = 16384,

        /// <summary>
        /// States related to syncing.
        /// </summary>
        SyncingStates = Syncing | SyncedWithErrors | SyncFailed | SyncNotAllowed,

        /// <summary>
        /// States related to logging on.
        /// </summary>
        SalesforceLogOnStates = SalesforceNotConnected | SalesforceCredentialsNotEntered | SalesforceCredentialsInvalid | SalesforceLogOnRestricted,

        /// <summary>
        /// States that prevent syncing.
        /// </summary>
        SyncingErrorStates = OutlookNotConnected | SalesforceNotConnected | SyncConfigurationInvalid,
    }
}
