namespace Tellerix.Application.Upgrades
{
    /// <summary>
    /// When an upgrade runs.
    /// </summary>
    public enum UpgradePrecedence
    {
        /// <summary>
        /// Runs before sync.
        /// </summary>
        PreSync = 0,

        /// <summary>
        /// Runs asynchronously.
        /// </summary>
        Async = 1,
    }
}
