namespace Tellerix.Application
{
    /// <summary>
    /// Where a record lives.
    /// </summary>
    public enum RecordLocation
    {
        /// <summary>
        /// Record is in Outlook.
        /// </summary>
        Outlook = 0,

        /// <summary>
        /// Record is on the server.
        /// </summary>
        Salesforce = 1,
    }
}
