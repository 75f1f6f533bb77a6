namespace Tellerix.Common
{
    /// <summary>
    /// Operation type as follows.
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// creation
        /// </summary>
        Create,

        /// <summary>
        /// update
        /// </summary>
        Update,

        /// <summary>
        /// deletion
        /// </summary>
        Delete,
    }
}
