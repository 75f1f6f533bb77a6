namespace Tellerix.Application
{
    /// <summary>
    /// Kind of alert shown to the user.
    /// </summary>
    public enum AlertType
    {
        /// <summary>
        /// No alert.
        /// </summary>
        None = 0,

        /// <summary>
        /// Error alert.
        /// </summary>
        Error = 1,

        /// <summary>
        /// Warning alert.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Informational alert.
        /// </summary>
        Info = 3,
    }
}
