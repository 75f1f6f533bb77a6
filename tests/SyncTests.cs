using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolmeVan.Store;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Synchronization;
using Tellerix.Util.Common;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// SyncManager between the Outlook store stand-in and the CRM server stand-in, built and
    /// started as the tray application does.
    /// </summary>
    [Collection("Process-wide state")]
    public sealed class SyncTests : IDisposable
    {
        private const string User = "user@example.test";
        /// <summary>
        /// The default entity set for Sync: contacts, events and tasks.
        /// </summary>
        private const TellerixOlEntityTypeFlag All = TellerixOlEntityTypeFlag.Contact | TellerixOlEntityTypeFlag.Event | TellerixOlEntityTypeFlag.Task;
        private readonly StandIns standIns = new StandIns();
        private readonly ConfigurationProvider provider;
        private readonly OLSession outlook;
        private readonly TellerixSession server;
        private readonly SyncManager manager;
        /// <summary>
        /// The tests read and write Outlook items through this store directly, apart from the
        /// OLSession the manager uses.
        /// </summary>
        private readonly MapiStore store;

        /// <summary>
        /// The refresh token is issued before the database is reset, and the sign-in settings are
        /// written into the fresh database. The folder settings are stored before the manager is
        /// built, so its first start finds them.
        /// </summary>
        public SyncTests()
        {
            standIns.StartCrmServer();
            string token = standIns.IssueRefreshToken(User);
            TestEnvironment.UseFreshDatabase();
            standIns.StartOutlook();
            provider = new ConfigurationProvider();
            server = new TellerixSession();
            store = MapiStore.Open();
            outlook = new OLSession(false);
            using (var setter = provider.GetTellerixLogOnConfigurationSetter())
            {
                setter.UserName = User;
                setter.UserOAuthRefreshToken = SecureStringHelper.ToSecureString(token);
                setter.ServerUrl = standIns.ServerUrl;
            }
            using (var local = provider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                foreach (var type in new[] { OLEntityType.Contact, OLEntityType.Event, OLEntityType.Task })
                {
                    OLRecordId folder, folderStore;
                    outlook.GetDefaultFolder(type, out folder, out folderStore);
                    // Converts the Outlook entity type to the configuration's type by name, so the
                    // two enums need members with the same names.
                    local.SetClientSyncFolder((TellerixOlEntityType)Enum.Parse(typeof(TellerixOlEntityType), type.ToString()), new OLSyncFolderConfiguration(folder, folderStore));
                }
            }
            // The server session is logged on before the manager is built over it and the Outlook
            // session.
            using (var logOn = provider.GetTellerixLogOnConfiguration(true))
                server.LogOn(logOn);
            manager = new SyncManager(outlook, server);
        }

        public void Dispose()
        {
            manager.Dispose();
            server.Dispose();
            outlook.Dispose();
            standIns.Dispose();
        }

        /// <summary>Runs a sync as the application does; returns the number of changes applied.</summary>
        private int Sync(TellerixOlEntityTypeFlag entities = All)
        {
            int changes = 0;
            // The second parameter is true only on the manager's first start in this test, when
            // its status is still NotStarted.
            manager.Start(new SyncParameters(true, manager.Status == SyncManagerStatus.NotStarted, entities));
            // Waits at most 600 × 100 ms (60 s) for the run to end, then requires the Finished
            // state.
            for (int i = 0; i < 600 && SyncManager.IsRunningSyncStatus(manager.Status); i++)
                Thread.Sleep(100);
            Assert.Equal(SyncManagerStatus.Finished, manager.Status);
            var errors = new List<string>();
            foreach (TellerixOlEntityType type in new[] { TellerixOlEntityType.Contact, TellerixOlEntityType.Event, TellerixOlEntityType.Task })
            {
                var progress = manager.GetSyncEntityProgress(type);
                // Types outside the requested set have no progress and are skipped.
                if (progress == null)
                    continue;
                // Adds the creates, updates and deletes on both sides. For example, one contact
                // sent up and two tasks brought down gives 3.
                changes += progress.OutlookRecordCount.TotalCreateUpdateDeletes + progress.TellerixRecordCount.TotalCreateUpdateDeletes;
                if (progress.TopLevelException != null)
                    errors.Add(type + ": " + progress.TopLevelException);
                var e = progress.SyncErrors;
                if (e == null)
                    continue;
                errors.AddRange(e.TellerixUploadErrors.SelectMany(p => p.Second.GetErrors()).Select(x => type + " upload: " + x));
                errors.AddRange(e.OutlookUploadErrors.SelectMany(p => p.Second.GetErrors()).Select(x => type + " download: " + x));
                errors.AddRange(e.OLRecordErrors.Select(p => type + " outlook record: " + p.Second));
                errors.AddRange(e.TellerixRecordErrors.Select(p => type + " server record: " + p.Second));
                errors.AddRange(e.MatchErrors.Select(p => type + " match: " + p.Second));
            }
            // All errors from all types go into one failure message, so a failing test shows them
            // together.
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            return changes;
        }

        /// <summary>
        /// Creates a new item in the given default folder and sets its properties through Edit.
        /// </summary>
        private void NewItem(int folder, params object[] values)
        {
            Edit(store.GetDefaultFolder(folder).CreateItem(), values);
        }

        /// <summary>
        /// Returns the single item whose property equals the value, or null when there is none; it
        /// throws if more than one item matches. Equals compares boxed numbers by value.
        /// </summary>
        private MapiItem Find(int folder, string name, object value)
        {
            return store.GetDefaultFolder(folder).Items().SingleOrDefault(i => Equals(i.Get(StandIns.Tag(name)), value));
        }

        /// <summary>
        /// Values come in name/value pairs; an odd count throws when the last name has no value.
        /// The item is saved once, after all properties are set.
        /// </summary>
        private void Edit(MapiItem item, params object[] values)
        {
            for (int i = 0; i < values.Length; i += 2)
                item.Set(StandIns.Tag((string)values[i]), values[i + 1]);
            item.Save();
        }

        private ITellerixRecord Server(string soql)
        {
            // Like Find, this gives null when nothing matches and throws when more than one record
            // does.
            return server.Query(soql).SingleOrDefault();
        }

        /// <summary>
        /// Values come in name/value pairs, and each value's runtime type picks the setter.
        /// DateTime, int and bool have their own setters; anything else is cast to string, so a
        /// double would throw. A null id creates a record, any other id updates it; a failed result
        /// fails the test with the server's errors.
        /// </summary>
        private void ServerEdit(TellerixEntityType type, TellerixRecordId id, params object[] values)
        {
            var record = TellerixRecordFactory.Create(type);
            record.Id = id;
            for (int i = 0; i < values.Length; i += 2)
            {
                if (values[i + 1] is DateTime)
                    record.SetDateTime((string)values[i], (DateTime)values[i + 1]);
                else if (values[i + 1] is int)
                    record.SetInt32((string)values[i], (int)values[i + 1]);
                else if (values[i + 1] is bool)
                    record.SetBoolean((string)values[i], (bool)values[i + 1]);
                else
                    record.SetString((string)values[i], (string)values[i + 1]);
            }
            var result = id == null ? server.Create(record) : server.Update(record);
            Assert.True(result.Success, string.Join(", ", result.GetErrors()));
        }

        [Fact]
        public void ContactsGoBothWays()
        {
            NewItem(10, "FIRSTNAME", "Grace", "LASTNAME", "Hopper", "EMAIL1ADDRESS", "grace@example.com", "COMPANYNAME", "Example Ltd");
            NewItem(10, "LASTNAME", "Lamarr", "EMAIL1ADDRESS", "hedy@example.com", "COMPANYNAME", "Wireless Inc");
            NewItem(10, "FIRSTNAME", "Ada", "LASTNAME", "Example", "EMAIL1ADDRESS", "ada@example.test");
            Sync();
            // Ada, created in Outlook, leaves exactly one server contact, so she was not
            // duplicated.
            Assert.Single(server.Query("select Id from Contact where Email = 'ada@example.test'"));
            var grace = (ITellerixContact)Server("select Id, LastName, AccountId from Contact where Email = 'grace@example.com'");
            Assert.Equal("Hopper", grace.GetString("LASTNAME"));
            // Grace's company name matches an existing account, so the contact is linked to it.
            Assert.Equal(Server("select Id from Account where Name = 'Example Ltd'").Id, grace.AccountId);
            var hedy = (ITellerixContact)Server("select Id, AccountId from Contact where Email = 'hedy@example.com'");
            // Hedy's company has no matching account; the contact stays unlinked and the company
            // name is kept in an association queue item.
            Assert.Null(hedy.AccountId);
            Assert.Equal("Wireless Inc", Server("select Id, AssociationData from AssociationQueueItem where ParentId = '" + hedy.Id + "'").GetString("ASSOCIATIONDATA"));
            Assert.Equal("Example", Find(10, "EMAIL1ADDRESS", "ada@example.test").Get(StandIns.Tag("LASTNAME")));
            var ada = Server("select Id from Contact where Email = 'ada@example.test'").Id;
            Thread.Sleep(1100);

            Edit(Find(10, "EMAIL1ADDRESS", "grace@example.com"), "JOBTITLE", "Admiral");
            ServerEdit(TellerixEntityType.Contact, ada, "TITLE", "Countess");
            ServerEdit(TellerixEntityType.Contact, null, "LASTNAME", "Jackson", "EMAIL", "mary@example.test");
            // Hedy is edited on both sides in the same round; the server value "Research" ends up
            // on both sides.
            Edit(Find(10, "EMAIL1ADDRESS", "hedy@example.com"), "DEPARTMENT", "Labs");
            ServerEdit(TellerixEntityType.Contact, hedy.Id, "DEPARTMENT", "Research");
            Sync();
            Assert.Equal("Admiral", Server("select Id, Title from Contact where Email = 'grace@example.com'").GetString("TITLE"));
            Assert.Equal("Countess", Find(10, "EMAIL1ADDRESS", "ada@example.test").Get(StandIns.Tag("JOBTITLE")));
            Assert.Equal("Jackson", Find(10, "EMAIL1ADDRESS", "mary@example.test").Get(StandIns.Tag("LASTNAME")));
            Assert.Equal("Research", Find(10, "EMAIL1ADDRESS", "hedy@example.com").Get(StandIns.Tag("DEPARTMENT")));
            Assert.Equal("Research", Server("select Id, Department from Contact where Email = 'hedy@example.com'").GetString("DEPARTMENT"));
            Thread.Sleep(1100);

            Find(10, "EMAIL1ADDRESS", "grace@example.com").Delete();
            Assert.True(server.Delete(ada).Success);
            // Hedy is deleted in Outlook while her server record is edited in the same round. The
            // server edit wins, and she comes back to Outlook with the new title.
            Find(10, "EMAIL1ADDRESS", "hedy@example.com").Delete();
            ServerEdit(TellerixEntityType.Contact, hedy.Id, "TITLE", "Inventor");
            Sync();
            Assert.Null(Server("select Id from Contact where Email = 'grace@example.com'"));
            Assert.Null(Find(10, "EMAIL1ADDRESS", "ada@example.test"));
            Assert.Equal("Inventor", Find(10, "EMAIL1ADDRESS", "hedy@example.com").Get(StandIns.Tag("JOBTITLE")));
            // Running again changes nothing on either side.
            Assert.Equal(0, Sync());
        }

        [Fact]
        public void TasksCarryDueDateStatusAndPriorityBothWays()
        {
            var due = DateTime.Today.AddDays(5);
            // Outlook status 1 becomes server "In Progress" and importance 2 becomes "High".
            NewItem(13, "Subject", "Call Bob", "DUEDATE", due, "STATUS", 1, "IMPORTANCE", 2);
            // Server "Waiting on someone else" becomes Outlook status 3 and "Low" becomes
            // importance 0.
            ServerEdit(TellerixEntityType.Task, null, "SUBJECT", "Send the quote", "ACTIVITYDATE", due.AddDays(1), "STATUS", "Waiting on someone else", "PRIORITY", "Low");
            Sync();
            var bob = Server("select Id, ActivityDate, Status, Priority from Task where Subject = 'Call Bob'");
            Assert.Equal(due, bob.GetDateTime("ACTIVITYDATE"));
            Assert.Equal("In Progress", bob.GetString("STATUS"));
            Assert.Equal("High", bob.GetString("PRIORITY"));
            var quote = Find(13, "Subject", "Send the quote");
            // The due date is compared as a local date, because Outlook stores it as a time value.
            Assert.Equal(due.AddDays(1), ((DateTime)quote.Get(StandIns.Tag("DUEDATE"))).ToLocalTime().Date);
            Assert.Equal(3, quote.Get(StandIns.Tag("STATUS")));
            Assert.Equal(0, quote.Get(StandIns.Tag("IMPORTANCE")));
            Thread.Sleep(1100);

            // Second round: status 2 becomes "Completed" and importance 1 becomes "Normal". From
            // the server, "Deferred" becomes status 4 and "High" becomes importance 2.
            Edit(Find(13, "Subject", "Call Bob"), "STATUS", 2, "IMPORTANCE", 1, "DUEDATE", due.AddDays(2));
            ServerEdit(TellerixEntityType.Task, Server("select Id from Task where Subject = 'Send the quote'").Id, "STATUS", "Deferred", "PRIORITY", "High", "ACTIVITYDATE", due.AddDays(3));
            Sync();
            bob = Server("select Id, ActivityDate, Status, Priority from Task where Subject = 'Call Bob'");
            Assert.Equal(due.AddDays(2), bob.GetDateTime("ACTIVITYDATE"));
            Assert.Equal("Completed", bob.GetString("STATUS"));
            Assert.Equal("Normal", bob.GetString("PRIORITY"));
            quote = Find(13, "Subject", "Send the quote");
            Assert.Equal(due.AddDays(3), ((DateTime)quote.Get(StandIns.Tag("DUEDATE"))).ToLocalTime().Date);
            Assert.Equal(4, quote.Get(StandIns.Tag("STATUS")));
            Assert.Equal(2, quote.Get(StandIns.Tag("IMPORTANCE")));
            Assert.Equal(0, Sync());
        }

        [Fact]
        public void EventsWithRecurrenceExceptionsGoToTheServerAndComeBack()
        {
            var start = DateTime.Today.AddDays(3).AddHours(10).ToUniversalTime();
            NewItem(9, "Subject", "Kickoff", "START", start, "END", start.AddHours(1));
            // Marked private in Outlook; it stays local while private records are not synced for
            // events.
            NewItem(9, "Subject", "Dentist", "START", start.AddDays(1), "END", start.AddDays(1).AddHours(1), "Sensitivity", 2);
            var first = DateTime.Today.AddDays(1).AddHours(9);
            // Creates a weekly "Weekly sync" series starting at first. Its occurrence at first + 7
            // days is deleted and the one at first + 15 days is moved and renamed, as the
            // assertions below check.
            StandIns.SeedWeeklySeries(store, first);
            // A private server event; with private records off it is not brought into Outlook.
            ServerEdit(TellerixEntityType.Event, null, "SUBJECT", "Board meeting", "ACTIVITYDATETIME", start.AddDays(2), "DURATIONINMINUTES", 30, "ISPRIVATE", true);
            using (var local = provider.GetLocalAdvancedOptionsConfigurationSetter())
                local.SetSyncPrivateRecords(TellerixOlEntityType.Event, false);
            Sync();
            Assert.Equal(start, Server("select Id, ActivityDateTime from Event where Subject = 'Kickoff'").GetDateTime("ACTIVITYDATETIME"));
            Assert.Null(Server("select Id from Event where Subject = 'Dentist'"));
            Assert.Null(Find(9, "Subject", "Board meeting"));
            var master = Server("select Id, RecurrenceType, RecurrenceInterval from Event where Subject = 'Weekly sync' and IsRecurrence = true");
            Assert.Equal("RecursWeekly", master.GetString("RECURRENCETYPE"));
            Assert.Equal(first.AddDays(15).ToUniversalTime(), Server("select Id, ActivityDateTime from Event where Subject = 'Weekly sync (moved)'").GetDateTime("ACTIVITYDATETIME"));
            // The deleted or moved occurrences reach the server as recurrence exception records of
            // the master.
            Assert.NotNull(Server("select Id from EventRecurrenceException where RecurrenceEventId = '" + master.Id + "'"));
            // A series written from Outlook comes back in the change feed; the product never takes a
            // series as unchanged, so it is re-applied to Outlook once.
            Assert.Equal(1, Sync());
            Assert.Equal(0, Sync());

            ServerEdit(TellerixEntityType.Event, Server("select Id from Event where Subject = 'Kickoff'").Id, "LOCATION", "Room 4");
            // Both the single event and the series master get a new location on the server.
            ServerEdit(TellerixEntityType.Event, master.Id, "LOCATION", "Lab");
            // Turning private records on lets Dentist go up and Board meeting come down in the
            // next sync.
            using (var local = provider.GetLocalAdvancedOptionsConfigurationSetter())
                local.SetSyncPrivateRecords(TellerixOlEntityType.Event, true);
            Sync();
            OLRecordId calendar, calendarStore;
            outlook.GetDefaultFolder(OLEntityType.Event, out calendar, out calendarStore);
            var ids = outlook.QueryFolderWithMinFields(calendar, calendarStore, OLEntityType.Event, null, null).Select(e => e.Id);
            var events = outlook.Retrieve(calendar, calendarStore, OLEntityType.Event, ids, new[] { "LOCATION" }).Cast<IOLEvent>().ToList();
            Assert.Equal("Room 4", events.Single(e => e.Subject == "Kickoff").GetString("LOCATION"));
            var series = events.Single(e => e.EventType == EventType.PatternMaster).RecurrenceData;
            Assert.Equal("Lab", events.Single(e => e.EventType == EventType.PatternMaster).GetString("LOCATION"));
            // After the master's update comes back, the series still has its one deleted and one
            // modified occurrence.
            Assert.Equal(first.AddDays(7).Date, series.DeletedOccurrences.Single().ToLocalTime().Date);
            Assert.Equal("Weekly sync (moved)", series.ModifiedOccurrences.Single().Value.Subject);
            Assert.Contains(events, e => e.Subject == "Board meeting");
            Assert.NotNull(Server("select Id from Event where Subject = 'Dentist'"));
            Assert.Equal(0, Sync());

            int onServer = server.Query("select Id from Event").Count;
            // The new calendar is made as a directory under the store's root and then looked up by
            // its path to get its entry id.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(store.Root, "Calendar", "Team"));
            var team = new OLRecordId(store.GetFolder(new MapiFolder(store, "Calendar/Team").EntryID).EntryID);
            using (var local = provider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                local.SetClientSyncFolder(TellerixOlEntityType.Event, new OLSyncFolderConfiguration(team, calendarStore));
                // Moving events to another folder together with a resync fills that folder from
                // the server.
                local.SetResync(TellerixOlEntityType.Event, true);
            }
            Sync();
            ids = outlook.QueryFolderWithMinFields(team, calendarStore, OLEntityType.Event, null, null).Select(e => e.Id);
            events = outlook.Retrieve(team, calendarStore, OLEntityType.Event, ids, new[] { "LOCATION" }).Cast<IOLEvent>().ToList();
            // All server events arrive in the new folder, including "Kick-off", which was on the
            // server before the test. The server count stays the same, so the resync made no
            // duplicates.
            Assert.Equal(new[] { "Board meeting", "Dentist", "Kick-off", "Kickoff", "Weekly sync" }, events.Select(e => e.Subject).OrderBy(n => n, StringComparer.Ordinal));
            series = events.Single(e => e.EventType == EventType.PatternMaster).RecurrenceData;
            Assert.Equal(first.AddDays(7).Date, series.DeletedOccurrences.Single().ToLocalTime().Date);
            Assert.Equal("Weekly sync (moved)", series.ModifiedOccurrences.Single().Value.Subject);
            Assert.Equal(onServer, server.Query("select Id from Event").Count);

            // An event setting without a filter is refused as invalid configuration.
            var database = Tellerix.Common.Factories.DatabaseFactory.GetDatabase();
            // Clears the stored filter of the Event setting directly in the database; exactly one
            // row must change.
            using (var command = database.GetSqlStringCommand("UPDATE " + BootstrapConfiguration.Instance.SyncEntityConfigurationTableName + " SET syncFilter = NULL WHERE entityName = 'Event'"))
                Assert.Equal(1, database.ExecuteNonQuery(command));
            // Sync is not used here because it fails on any error, and this run is expected to
            // fail.
            manager.Start(new SyncParameters(true, false, TellerixOlEntityTypeFlag.Event));
            for (int i = 0; i < 100 && SyncManager.IsRunningSyncStatus(manager.Status); i++)
                Thread.Sleep(100);
            // The event run fails with a ConfigurationInvalidException wrapped in its top-level
            // exception.
            Assert.IsType<ConfigurationInvalidException>(manager.GetSyncEntityProgress(TellerixOlEntityType.Event).TopLevelException.InnerException);
        }

        [Fact]
        public void ServerDeletesOfEventsAndTasksReachOutlookButArchivedOnesStay()
        {
            ServerEdit(TellerixEntityType.Task, null, "SUBJECT", "Old chore", "ACTIVITYDATE", DateTime.Today, "STATUS", "Not Started", "PRIORITY", "Normal");
            Sync();
            // "Kick-off" and "Send the offer" were on the server before the test and come down in
            // the first sync.
            Assert.NotNull(Find(9, "Subject", "Kick-off"));
            Assert.NotNull(Find(13, "Subject", "Send the offer"));
            Thread.Sleep(1100);

            Assert.True(server.Delete(Server("select Id from Event where Subject = 'Kick-off'").Id).Success);
            Assert.True(server.Delete(Server("select Id from Task where Subject = 'Send the offer'").Id).Success);
            // Moves the task's date two years back, so it becomes an old record on the server.
            ServerEdit(TellerixEntityType.Task, Server("select Id from Task where Subject = 'Old chore'").Id, "ACTIVITYDATE", DateTime.Today.AddYears(-2));
            Sync();
            Assert.Null(Find(9, "Subject", "Kick-off"));
            Assert.Null(Find(13, "Subject", "Send the offer"));
            // Deleted server records are removed from Outlook, but the task moved into the past
            // stays.
            Assert.NotNull(Find(13, "Subject", "Old chore"));
            Assert.Equal(0, Sync());
        }

        [Fact]
        public void MassDeleteIsHeldBackUntilTheUserProceeds()
        {
            const TellerixOlEntityTypeFlag ContactsAndTasks = TellerixOlEntityTypeFlag.Contact | TellerixOlEntityTypeFlag.Task;
            // Makes 16 contacts and 16 tasks; with the one record of each type present at start,
            // the server holds 17 of each after the sync.
            for (int i = 0; i < 16; i++)
            {
                NewItem(10, "LASTNAME", "Person" + i, "EMAIL1ADDRESS", "p" + i + "@example.com");
                NewItem(13, "Subject", "Chore" + i, "DUEDATE", DateTime.Today.AddDays(i));
            }
            Sync(ContactsAndTasks);
            Assert.Equal(17, server.Query("select Id from Contact").Count);
            Assert.Equal(17, server.Query("select Id from Task").Count);
            // Selects only the items created above by name prefix. OfType<string> drops the
            // property a kind of item lacks, such as a task's last name.
            foreach (var item in store.GetDefaultFolder(10).Items().Concat(store.GetDefaultFolder(13).Items()).Where(i => new[] { i.Get(StandIns.Tag("LASTNAME")), i.Get(StandIns.Tag("Subject")) }.OfType<string>().Any(n => n.StartsWith("Person") || n.StartsWith("Chore"))).ToList())
                item.Delete();
            // Deleting 16 of 17 records is held back: the deletes are listed as suspicious and the
            // server still has all 17.
            Sync(ContactsAndTasks);
            Assert.Equal(16, manager.GetSyncEntityProgress(TellerixOlEntityType.Contact).SyncErrors.SuspiciousDeletes.Count);
            Assert.Equal(16, manager.GetSyncEntityProgress(TellerixOlEntityType.Task).SyncErrors.SuspiciousDeletes.Count);
            Assert.Equal(17, server.Query("select Id from Contact").Count);
            Assert.Equal(17, server.Query("select Id from Task").Count);

            // Proceeding applies the held deletes in a run of their own, awaited here for at most
            // 30 s.
            manager.ProceedWithDelayedDeletes();
            for (int i = 0; i < 300 && SyncManager.IsRunningSyncStatus(manager.Status); i++)
                Thread.Sleep(100);
            Assert.Equal(SyncManagerStatus.Finished, manager.Status);
            Assert.Equal(SyncEngineStatus.Finished, manager.GetSyncEntityProgress(TellerixOlEntityType.Contact).SyncStatus);
            // Only the records present at start remain on the server.
            Assert.Equal("ada@example.test", server.Query("select Id, Email from Contact").Single().GetString("EMAIL"));
            Assert.Equal("Send the offer", server.Query("select Id, Subject from Task").Single().GetString("SUBJECT"));
            Assert.Equal(0, Sync(ContactsAndTasks));
        }

        [Fact]
        public void DecliningTheMassDeleteKeepsTheServerRecordsUntilAResyncRestoresThem()
        {
            for (int i = 0; i < 16; i++)
                NewItem(10, "LASTNAME", "Person" + i, "EMAIL1ADDRESS", "p" + i + "@example.com");
            Sync();
            foreach (var item in store.GetDefaultFolder(10).Items().Where(i => ((string)i.Get(StandIns.Tag("LASTNAME"))).StartsWith("Person")).ToList())
                item.Delete();
            Sync();
            Assert.Equal(16, manager.GetSyncEntityProgress(TellerixOlEntityType.Contact).SyncErrors.SuspiciousDeletes.Count);

            // Declining ends the run without deleting anything on the server.
            manager.DoNotProceedWithDelayedDeletes();
            for (int i = 0; i < 300 && SyncManager.IsRunningSyncStatus(manager.Status); i++)
                Thread.Sleep(100);
            Assert.Equal(SyncManagerStatus.Finished, manager.Status);
            Assert.Equal(17, server.Query("select Id from Contact").Count);
            // The declined deletes are neither retried nor undone: the next sync changes nothing,
            // lists no suspicious deletes and leaves Outlook with its one contact.
            Assert.Equal(0, Sync());
            Assert.Empty(manager.GetSyncEntityProgress(TellerixOlEntityType.Contact).SyncErrors.SuspiciousDeletes);
            Assert.Single(store.GetDefaultFolder(10).Items());

            using (var local = provider.GetLocalAdvancedOptionsConfigurationSetter())
                local.SetResync(TellerixOlEntityType.Contact, true);
            // A resync restores the 16 server contacts to Outlook, giving 17 on both sides.
            Sync();
            Assert.Equal(17, store.GetDefaultFolder(10).Items().Count());
            Assert.Equal(17, server.Query("select Id from Contact").Count);
            Assert.Equal(0, Sync());
        }

        [Fact]
        public void RecurrencePatternsAreConvertedBothWays()
        {
            var first = DateTime.Today.AddDays(2).AddHours(14);
            var review = store.GetDefaultFolder(9).CreateItem();
            review.Set(StandIns.Tag("Subject"), "Review");
            // Type 3 with Instance 2 and one weekday bit becomes "RecursMonthlyNth" on the
            // "Second" weekday; for a Wednesday the mask is 1 << 3 = 8.
            review.Recurrence = new Recurrence { Type = 3, Interval = 1, DayOfWeekMask = 1 << (int)first.DayOfWeek, Instance = 2, Start = first, EndKind = 2, Occurrences = 6, Duration = 30 };
            review.Save();
            var start = DateTime.UtcNow.Date.AddDays(1).AddHours(8);
            // A server series repeating every 2 days and ending 20 days after its start.
            ServerEdit(TellerixEntityType.Event, null, "SUBJECT", "Standup", "ACTIVITYDATETIME", start, "DURATIONINMINUTES", 15, "ISRECURRENCE", true,
                "RECURRENCETYPE", "RecursDaily", "RECURRENCEINTERVAL", 2, "RECURRENCESTARTDATETIME", start, "RECURRENCEENDDATEONLY", start.Date.AddDays(20));
            // An Outlook series with the same subject, time and duration but another interval is no match.
            var daily = store.GetDefaultFolder(9).CreateItem();
            daily.Set(StandIns.Tag("Subject"), "Standup");
            daily.Recurrence = new Recurrence { Type = 0, Interval = 1, Start = start.ToLocalTime(), EndKind = 3, Duration = 15 };
            daily.Save();
            Sync(TellerixOlEntityTypeFlag.Event);
            // The two Standup series are kept apart, giving two recurring Standup events on the
            // server.
            Assert.Equal(2, server.Query("select Id from Event where Subject = 'Standup' and IsRecurrence = true").Count);
            var master = Server("select Id, RecurrenceType, RecurrenceInstance, RecurrenceDayOfWeekMask, RecurrenceInterval from Event where Subject = 'Review' and IsRecurrence = true");
            Assert.Equal("RecursMonthlyNth", master.GetString("RECURRENCETYPE"));
            Assert.Equal("Second", master.GetString("RECURRENCEINSTANCE"));
            Assert.Equal(1 << (int)first.DayOfWeek, master.GetInt32("RECURRENCEDAYOFWEEKMASK"));
            // Picks the Outlook series that came from the server by its interval of 2.
            var standup = store.GetDefaultFolder(9).Items().Single(i => Equals(i.Get(StandIns.Tag("Subject")), "Standup") && i.Recurrence.Interval == 2).Recurrence;
            Assert.Equal(0, standup.Type);
            Assert.Equal(2, standup.Interval);
            // Server "RecursDaily" becomes Outlook type 0; the interval and end date are kept.
            Assert.Equal(start.Date.AddDays(20), standup.PatternEndDate.Date);
        }

        [Fact]
        public void ChangeFeedIgnoresUnknownDeletesAndAResyncMakesNoDuplicates()
        {
            NewItem(10, "LASTNAME", "Hopper", "EMAIL1ADDRESS", "grace@example.com");
            Sync(TellerixOlEntityTypeFlag.Contact);
            var created = TellerixRecordFactory.Create(TellerixEntityType.Contact);
            created.SetString("LASTNAME", "Passing");
            var id = server.Create(created).Id;
            // The record is created and deleted between two syncs, so the next sync sees a delete
            // for a record it never downloaded.
            Assert.True(server.Delete(id).Success);
            // That delete is ignored, and the record is not brought into Outlook either.
            Assert.Equal(0, Sync(TellerixOlEntityTypeFlag.Contact));

            using (var local = provider.GetLocalAdvancedOptionsConfigurationSetter())
                local.SetResync(TellerixOlEntityType.Contact, true);
            Sync(TellerixOlEntityTypeFlag.Contact);
            // After a resync, each side has Grace and the contact present at start, without
            // duplicates.
            Assert.Equal(2, server.Query("select Id from Contact").Count);
            Assert.Equal(2, store.GetDefaultFolder(10).Items().Count());
            Assert.Equal(0, Sync(TellerixOlEntityTypeFlag.Contact));
        }

        [Fact]
        public void ClientWinsResolutionKeepsTheOutlookSideOfAConflict()
        {
            Sync(TellerixOlEntityTypeFlag.Contact);
            // Sets every entity's conflict resolution to client wins in the settings the server
            // describes.
            var settings = server.GetDescribeMobileData().ClientConfiguration.EntitySettings;
            foreach (var entity in settings.OfType<SyncEntity>())
                entity.conflictResolution = ConflictResolutionType.ClientWins;
            // The persistence object is only created and disposed here. The later check that the
            // Outlook value wins relies on this block storing the settings.
            using (new SyncEntityConfigurationDatabasePersistence(settings))
            {
            }
            Thread.Sleep(1100);
            var ada = Server("select Id from Contact where Email = 'ada@example.test'").Id;
            Edit(Find(10, "EMAIL1ADDRESS", "ada@example.test"), "JOBTITLE", "Analyst");
            ServerEdit(TellerixEntityType.Contact, ada, "TITLE", "Countess");
            // The same contact is changed on both sides; with client wins, Outlook's "Analyst"
            // reaches the server and stays in Outlook.
            Sync(TellerixOlEntityTypeFlag.Contact);
            Assert.Equal("Analyst", Server("select Id, Title from Contact where Email = 'ada@example.test'").GetString("TITLE"));
            Assert.Equal("Analyst", Find(10, "EMAIL1ADDRESS", "ada@example.test").Get(StandIns.Tag("JOBTITLE")));
            Assert.Equal(0, Sync(TellerixOlEntityTypeFlag.Contact));
        }
    }
}
