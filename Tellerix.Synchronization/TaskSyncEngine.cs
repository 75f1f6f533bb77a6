namespace Tellerix.Synchronization
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    using Tellerix.Common.Utilities;
    using Tellerix.Configuration.Client;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;

    /// <summary>
    /// Syncs the records of SObjectType: Tasks from Outlook to Tellerix and vice-versa.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Avoid excess class coupling is not the correct warning anymore")]
    public class TaskSyncEngine : LandanorCommandSyncEngine
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskSyncEngine"/> class.
        /// </summary>
        /// <param name="outlookSession"> The Outlook session.</param>
        /// <param name="tellerixSession"> The Tellerix session.</param>
        /// <param name="syncEntityConfig"> The sync entity configuration.</param>
        /// <param name="syncFolders"> The list of IOLSyncFolderConfigurations.</param>
        public TaskSyncEngine(IOLSession outlookSession, ITellerixSession tellerixSession, ITellerixSyncEntityConfiguration syncEntityConfig, IList<IOLSyncFolderConfiguration> syncFolders)
            : base(outlookSession, tellerixSession, syncEntityConfig, syncFolders, new TaskRecordConverter(((ITellerixServerSyncEntityConfiguration)syncEntityConfig).GetFieldMappings()))
        {
        }

        /// <summary>
        /// Checks if sync engine is ready to use or not.
        /// </summary>
        /// <exception cref="TimeZonesMismatchException"> Thrown on mismatch between Outlook and Salesforce.com time zone settings.</exception>
        protected override void CheckIfReadyForSync()
        {
            // The base readiness checks run first, so the time zone lookup happens only when they
            // pass.
            base.CheckIfReadyForSync();

            string salesforceIdentifier = string.Empty;
            // The call fills salesforceIdentifier through the ref parameter and returns a second
            // identifier; both are logged and passed to the exception.
            string timezoneIdentifier = this.TellerixSession.GetUserTimeZoneIdentifier(ref salesforceIdentifier);
            // The local Windows offset and daylight saving state are logged next to the server
            // values, so a mismatch can be diagnosed from the log.
            this.Logger.InfoFormat(
                CultureInfo.InvariantCulture,
                "Time zone details -> Salesforce Region: {0}. Salesforce Identifier: {1}. Windows Offset: {2}. Windows Identifier: {3}. Is Windows Daylight Savings: {4}",
                salesforceIdentifier,
                timezoneIdentifier,
                System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now),
                TimeZoneInformation.GetWindowsTimeZoneIdentifierFromJavaTimeZoneIdentifier(salesforceIdentifier),
                System.TimeZone.CurrentTimeZone.IsDaylightSavingTime(System.DateTime.Now));

            // The sync is refused only when both checks fail: first the offset comparison, then
            // the identifier comparison. A match on either one lets the sync go ahead.
            if (!TimeZoneInformation.IsJavaTimezoneOffsetMatchingCurrentWindowsTimezoneOffset(TimeZoneInformation.GetTimezoneOffsetFromSalesforceIdentifier(timezoneIdentifier)))
            {
                if (!TimeZoneInformation.IsJavaTimezoneMatchingCurrentWindowsTimeZone(salesforceIdentifier))
                {
                    throw new TimeZonesMismatchException(salesforceIdentifier, timezoneIdentifier);
                }
            }
        }
    }
}
