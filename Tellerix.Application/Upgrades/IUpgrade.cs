using System;
using Tellerix.Synchronization;
using Tellerix.Util.Common;

namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// Contract of an upgrade step.
    /// </summary>
    public interface IUpgrade : ICancelableOperation
    {
        /// <summary>
        /// Fired when the upgrade starts.
        /// </summary>
        event EventHandler<EventArgs> UpgradeStartedEvent;

        /// <summary>
        /// Fired when the upgrade finishes.
        /// </summary>
        event EventHandler<EventArgs> UpgradeFinishedEvent;

        /// <summary>
        /// When the upgrade runs.
        /// </summary>
        UpgradePrecedence UpgradePrecedence { get; }

        /// <summary>
        /// Version of the upgrade.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Whether the upgrade is needed.
        /// </summary>
        bool NeedUpgrade { get; }

        /// <summary>
        /// Whether this is a major upgrade.
        /// </summary>
        bool MajorUpgrade { get; }

        /// <summary>
        /// Runs the upgrade.
        /// </summary>
        /// <param name="syncApplication">Application</param>
        /// <param name="syncManager">Sync manager</param>
        void Run(SyncApplication syncApplication, SyncManager syncManager);
    }
}
