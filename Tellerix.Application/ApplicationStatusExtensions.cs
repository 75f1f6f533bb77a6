namespace Tellerix.Application
{
    /// <summary>
    /// Flag test on the combined application status.
    /// </summary>
    public static class ApplicationStatusExtensions
    {
        /// <summary>
        /// True when every flag of <paramref name="flag"/> is set in <paramref name="status"/>.
        /// </summary>
        public static bool Has(this ApplicationStatus status, ApplicationStatus flag)
        {
            return (status & flag) == flag;
        }
    }
}
