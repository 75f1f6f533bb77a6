namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// Commons declarations
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// Outlook process name
        /// </summary>
        public const string OutlookProcessName = "Outlook";

        /// <summary>
        /// LANDANOR Process name
        /// </summary>
        public const string LANDANORProcessName = "TellerixMsOl";

        /// <summary>
        /// Identifier of items sent to Salesforce
        /// </summary>
        public const string OLSentToSalesforceIdentifier = "SentToSalesforce";
    }
}
