namespace Tellerix.Application.Upgrades
{
    using System;
    using Tellerix.Configuration;
    using Tellerix.Configuration.Client;
    using Tellerix.Synchronization;
    using Tellerix.Util.Common;

    /// <summary>
    /// Upgrades data from a prior version
    /// </summary>
    public class ShowPrivacySettingReminderUpgrade : CancelableOperation, IUpgrade
    {
        /// <summary>
        /// Indicates the upgrade will start.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeStartedEvent;

        /// <summary>
        /// Indicates the upgrade ended.
        /// </summary>
        public event EventHandler<EventArgs> UpgradeFinishedEvent;

        /// <summary>
        /// Gets when the upgrade needs to run relative to others
        /// </summary>
        public UpgradePrecedence UpgradePrecedence
        {
            get { return UpgradePrecedence.PreSync; }
        }

        /// <summary>
        /// Gets a collection of version numbers that describe what this upgrade handles
        /// </summary>
        public string Version
        {
            get 
            {
                return "1.6.176.00";
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not this upgrade will need to be run
        /// on startup of the application.
        /// </summary>
        /// <value>
        /// True if the upgrade needs to run, false otherwise.
        /// </value>
        public bool NeedUpgrade
        {
            get
            {
                // This is always false, so the startup check never asks for this upgrade to run.
                return false;
            }
        }

        /// <summary>
        /// A flag which indicates if we're performing a "major" upgrade
        /// </summary>    
        public bool MajorUpgrade
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the upgrade step.  This sets the privacy setting reminder date to today
        /// and marks the privacy setting as not visited.
        /// </summary>
        /// <param name="syncApplication">the SyncApplication that this upgrade will impact</param>
        /// <param name="syncManager">The sync manager</param>
        public void Run(SyncApplication syncApplication, SyncManager syncManager)
        {
            if (this.UpgradeStartedEvent != null)
            {
                this.UpgradeStartedEvent(this, EventArgs.Empty);
            }

            using (ILocalUserInterfaceOptionsConfigurationSetter uiOptionsConfigSetter = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                // Set reminder date to today
                DateTime today = DateTime.Today;
                // Today's local calendar date is stored with DateTimeKind.Utc at midnight, so the
                // date parts are kept as they are and no time-zone conversion is applied.
                uiOptionsConfigSetter.PrivateRecordSyncSettingReminderDate = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0, DateTimeKind.Utc);

                // We would like to show the privacy notice if user has not visited it at all
                uiOptionsConfigSetter.PrivateRecordSyncSettingVisited = false;
            }

            if (this.UpgradeFinishedEvent != null)
            {
                this.UpgradeFinishedEvent(this, EventArgs.Empty);
            }
        }
    }
}
