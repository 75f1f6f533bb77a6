namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// Provides the add-in configuration
    /// </summary>
    public interface IAddinConfigProvider
    {
        /// <summary>
        /// AddInConfiguration
        /// </summary>
        IAddInConfiguration Configuration { get; }

        /// <summary>
        /// Forces reload of config fields
        /// </summary>
        void RefreshConfiguration();
    }
}
