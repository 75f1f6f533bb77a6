/*
 * Checks that the contact, event and task sync filters turn a sync method and category into the
 * expected Outlook query, and that their date tokens yield the expected start dates. Each test
 * gets fresh user folders and a new database before any filter is built, and the collection runs
 * these tests one at a time.
 */
using System;
using System.Globalization;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// The query strings the sync filters build over the Outlook folders, per sync method and date
    /// token.
    /// </summary>
    [Collection("Process-wide state")]
    public class SyncFilterTests
    {
        public SyncFilterTests()
        {
            // This sets a process-wide environment variable, which is why the class joins the
            // non-parallel collection.
            TestEnvironment.UseFreshDatabase();
        }

        [Fact]
        public void ContactFilterFollowsTheSyncMethod()
        {
            var contact = new ContactSyncFilter();
            // AllButMarkedToNotSync wraps the category match in NOT; NoneButMarkedToSync keeps it
            // bare.
            contact.SetSelectiveSyncSettings(SyncMethod.AllButMarkedToNotSync, new OLSyncCategory("No sync", null));
            Assert.Equal("WHERE NOT (Categories = 'No sync')", contact.GetOutlookSyncFilter());
            contact.SetSelectiveSyncSettings(SyncMethod.NoneButMarkedToSync, new OLSyncCategory("Sync", null));
            Assert.Equal("WHERE (Categories = 'Sync')", contact.GetOutlookSyncFilter());
        }

        [Fact]
        public void EventAndTaskFiltersStartAtTheirDateToken()
        {
            var events = new EventSyncFilter("LAST_N_DAYS:30");
            events.SetSelectiveSyncSettings(SyncMethod.AllButMarkedToNotSync, new OLSyncCategory("No sync", null));
            string eventFilter = events.GetOutlookSyncFilter();
            Assert.StartsWith("WHERE NOT (Categories = 'No sync') AND", eventFilter);
            // The lower bound is local midnight 30 days back, converted to UTC and formatted with
            // the invariant culture, so it matches on any machine locale.
            Assert.Contains(">= '" + DateTime.Today.AddDays(-30).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'", eventFilter);
            Assert.EndsWith("(GlobalAppointmentID IS NOT NULL))", eventFilter);

            ISyncFilter tasks = new TaskSyncFilter("TODAY");
            tasks.SetSelectiveSyncSettings(SyncMethod.NoneButMarkedToSync, new OLSyncCategory("Sync", null));
            Assert.StartsWith("WHERE (Categories = 'Sync') AND", tasks.GetOutlookSyncFilter());
            // MatchFilter is the plain sync filter with one more condition appended, on a named
            // MAPI property compared with 'false'.
            Assert.Equal(tasks.GetOutlookSyncFilter() + " AND \"http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/0x811C000B\" = 'false'", tasks.MatchFilter);

            var today = DateTime.Today;
            Assert.Equal(today, new TaskSyncFilter("TODAY").CalculateStartDate().Date);
            // Tokens are matched regardless of case; on the 15th of a month, "last_month" gives
            // the 1st of the month before.
            Assert.Equal(new DateTime(today.Year, today.Month, 1).AddMonths(-1), new TaskSyncFilter("last_month").CalculateStartDate().Date);
            Assert.Equal(today.AddDays(-90), new TaskSyncFilter("LAST_90_DAYS").CalculateStartDate().Date);
            Assert.Equal(today.AddDays(-7), new TaskSyncFilter("LAST_N_DAYS:7").CalculateStartDate().Date);
        }
    }
}
