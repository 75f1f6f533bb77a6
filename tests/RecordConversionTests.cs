/*
 * Writes records through OLSession and reads them back through the session, the raw store and the
 * Outlook object model. It checks each mapping: recurrence patterns and exceptions, the
 * last-modified check on recurring events, field types, all-day detection, task status and
 * priority, lookup by id and message class, sync filters, and what a sync connector has already
 * acknowledged. The constructor sets TZ before anything reads local time, and Dispose restores the
 * saved value. Items the session would not write are seeded straight into store folders.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using SolmeVan.Store;
using Tellerix.Common;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Outlook;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// The record conversion rules of the Outlook data layer, written and read back through
    /// OLSession over the COM-library stand-in's store, in a time zone east of UTC (so that a
    /// morning falls on the previous UTC day).
    /// </summary>
    [Collection("Process-wide state")]
    public sealed class RecordConversionTests : IDisposable
    {
        private readonly StandIns standIns = new StandIns();
        /// <summary>
        /// Captured before the constructor changes TZ; if TZ was unset this is null, and setting
        /// null in Dispose removes the variable again.
        /// </summary>
        private readonly string timeZone = Environment.GetEnvironmentVariable("TZ");
        private readonly OLSession session;
        private OLRecordId contacts, contactStore, calendar, calendarStore, tasks, taskStore;

        public RecordConversionTests()
        {
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            // Without clearing, TimeZoneInfo.Local keeps a zone cached earlier in the process and
            // local times would not be Tokyo times.
            TimeZoneInfo.ClearCachedData();
            TestEnvironment.UseFreshDatabase();
            standIns.StartOutlook();
            session = new OLSession(false);
            session.GetDefaultFolder(OLEntityType.Contact, out contacts, out contactStore);
            session.GetDefaultFolder(OLEntityType.Event, out calendar, out calendarStore);
            session.GetDefaultFolder(OLEntityType.Task, out tasks, out taskStore);
        }

        public void Dispose()
        {
            session.Dispose();
            standIns.Dispose();
            Environment.SetEnvironmentVariable("TZ", timeZone);
            TimeZoneInfo.ClearCachedData();
        }

        /// <summary>
        /// Creates an item in a store folder given by number, with an optional message class, sets
        /// Subject and whatever the callback sets, then saves. The item is returned for its
        /// EntryID.
        /// </summary>
        private static MapiItem Seed(int folder, string subject, Action<MapiItem> set, string messageClass = null)
        {
            var item = MapiStore.Open().GetDefaultFolder(folder).CreateItem(messageClass);
            item.Set(StandIns.Tag("Subject"), subject);
            set(item);
            item.Save();
            return item;
        }

        /// <summary>
        /// Sorted, so comparisons do not depend on the order a query returns records in.
        /// </summary>
        private static string[] Subjects(System.Collections.Generic.IEnumerable<IOLRecord> records)
        {
            return records.Select(r => r.GetString("Subject")).OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// A timed or all-day event with END computed as start plus minutes, and with busy status
        /// and sensitivity set as ints.
        /// </summary>
        private static OLEvent Event(string subject, DateTime start, int minutes, bool allDay = false)
        {
            var e = new OLEvent { Subject = subject, StartDate = start, Duration = minutes, IsAllDay = allDay };
            e.SetDateTime("END", start.AddMinutes(minutes));
            e.SetInt32("BUSYSTATUS", 2);
            e.SetInt32("SENSITIVITY", 0);
            return e;
        }

        /// <summary>
        /// Sets the fields every pattern shares. EndAfterOccurrences gets a count of 6, which the
        /// object-model check reads back as Occurrences, and EndByDate gets a date three years on.
        /// </summary>
        private static T Pattern<T>(T pattern, DateTime start, int interval, OLPatternEndKind end) where T : OLPatternBase
        {
            pattern.RecurrenceStartDateTime = start;
            pattern.RecurrenceInterval = interval;
            pattern.RecurrenceEndKind = end;
            if (end == OLPatternEndKind.EndAfterOccurrences)
                pattern.RecurrenceEndAfterOccurrences = 6;
            if (end == OLPatternEndKind.EndByDate)
                pattern.RecurrenceEndDateOnly = DateTime.SpecifyKind(start.ToLocalTime().Date.AddYears(3), DateTimeKind.Utc);
            return pattern;
        }

        /// <summary>
        /// Fails with the result's joined errors as message, then reads the event back with all
        /// standard fields.
        /// </summary>
        private IOLEvent CreateAndRead(IOLEvent record)
        {
            var created = session.Create(calendar, calendarStore, record);
            Assert.True(created.Success, string.Join("; ", created.GetErrors().Select(e => e.ToString())));
            return (IOLEvent)session.Retrieve(calendar, calendarStore, OLEntityType.Event, created.Id, OLEvent.GetStandardFieldNames());
        }

        [Fact]
        public void RecurrencePatternsAreWrittenAndReadBackEqual()
        {
            // 08:00 in Tokyo is 23:00 UTC the day before.
            var start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Local).ToUniversalTime();
            // One round per pattern: daily every two days ending after a count, weekly on two days
            // ending by date, monthly on the first Monday with no end, and yearly by date. The
            // yearly day and month match the start's local date, one day after its UTC date.
            var patterns = new Action<OLEventRecurrenceData>[]
            {
                r => r.DailyData = Pattern(new OLPatternDailyData(), start, 2, OLPatternEndKind.EndAfterOccurrences),
                r => r.WeeklyData = Pattern(new OLPatternWeeklyData { RecurrenceDayOfWeekMask = OLDaysOfWeek.Monday | OLDaysOfWeek.Thursday }, start, 1, OLPatternEndKind.EndByDate),
                r => r.MonthlyRelativeData = Pattern(new OLPatternMonthlyRelativeData { RecurrenceDayOfWeekMask = OLDaysOfWeek.Monday, RecurrenceDayOfWeekIndex = OLDayOfWeekIndex.First }, start, 1, OLPatternEndKind.NoEndDate),
                r => r.YearlyAbsoluteData = Pattern(new OLPatternYearlyAbsoluteData { RecurrenceDayOfMonth = 2, RecurrenceMonthOfYear = 3 }, start, 1, OLPatternEndKind.EndByDate),
            };
            foreach (var setPattern in patterns)
            {
                // A new master for each round, so no data carries over between patterns.
                var master = Event("Review", start, 45);
                master.EventType = EventType.PatternMaster;
                setPattern(master.RecurrenceData);
                var read = CreateAndRead(master);
                Assert.Equal(EventType.PatternMaster, read.EventType);
                Assert.Equal(master.RecurrenceData.RecurrenceType, read.RecurrenceData.RecurrenceType);
                // Compared with the == operator of the recurrence data; the pattern type as
                // message names the failing round.
                Assert.True(master.RecurrenceData == read.RecurrenceData, master.RecurrenceData.RecurrenceType.ToString());
                Assert.Equal(45, read.Duration);
            }
        }

        [Fact]
        public void ExceptionsAreWrittenReadBackAndSeenByTheObjectModel()
        {
            var start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Local);
            var master = Event("Standup", start.ToUniversalTime(), 30);
            master.EventType = EventType.PatternMaster;
            master.RecurrenceData.WeeklyData = Pattern(new OLPatternWeeklyData { RecurrenceDayOfWeekMask = OLDaysOfWeek.Monday }, start.ToUniversalTime(), 1, OLPatternEndKind.EndAfterOccurrences);
            // The deleted occurrence is the second Monday, given by its UTC start.
            var deleted = start.AddDays(7).ToUniversalTime();
            master.RecurrenceData.DeletedOccurrences.Add(deleted);
            var moved = Event("Standup (moved)", start.AddDays(15).AddHours(2).ToUniversalTime(), 60);
            // The modified occurrence is keyed by the local date of the Monday it replaces, two
            // weeks on. Its own start moves a day and two hours later and it lasts 60 minutes.
            master.RecurrenceData.ModifiedOccurrences.Add(start.AddDays(14).Date, moved);

            var read = CreateAndRead(master);
            // The record keeps the deletion in UTC and the moved occurrence under the same
            // local-date key.
            Assert.Equal(new[] { deleted }, read.RecurrenceData.DeletedOccurrences);
            var occurrence = read.RecurrenceData.ModifiedOccurrences.Single();
            Assert.Equal(start.AddDays(14).Date, occurrence.Key);
            Assert.Equal("Standup (moved)", occurrence.Value.Subject);
            Assert.Equal(moved.StartDate, occurrence.Value.StartDate);
            Assert.Equal(60, occurrence.Value.Duration);

            // Opens the saved item through the object model by entry id and store id, to check
            // that the object model reads the stored recurrence.
            var item = (AppointmentItem)new ApplicationClass().Session.GetItemFromID(read.EntryId.ToString(), calendarStore.ToString());
            Assert.True(item.IsRecurring);
            var pattern = item.GetRecurrencePattern();
            Assert.Equal(OlRecurrenceType.olRecursWeekly, pattern.RecurrenceType);
            Assert.Equal(6, pattern.Occurrences);
            var exceptions = pattern.Exceptions.Cast<Microsoft.Office.Interop.Outlook.Exception>().ToList();
            // The object model gives local times: OriginalDate and the moved start equal the local
            // values the test began from, not their UTC forms.
            Assert.Equal(start.AddDays(7), exceptions[0].OriginalDate);
            Assert.True(exceptions[0].Deleted);
            Assert.Equal("Standup (moved)", exceptions[1].AppointmentItem.Subject);
            Assert.Equal(start.AddDays(15).AddHours(2), exceptions[1].AppointmentItem.Start);
        }

        [Fact]
        public void RecurringEventsAreUpdatedWithTheLastModifiedCheck()
        {
            var start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Local);
            var master = Event("Standup", start.ToUniversalTime(), 30);
            master.EventType = EventType.PatternMaster;
            master.RecurrenceData.WeeklyData = Pattern(new OLPatternWeeklyData { RecurrenceDayOfWeekMask = OLDaysOfWeek.Monday }, start.ToUniversalTime(), 1, OLPatternEndKind.EndAfterOccurrences);
            var read = CreateAndRead(master);

            read.Subject = "Standup (biweekly)";
            // Changes the subject, doubles the interval and deletes the third Monday, which is
            // still an occurrence at interval 2.
            read.RecurrenceData.WeeklyData.RecurrenceInterval = 2;
            read.RecurrenceData.DeletedOccurrences.Add(start.AddDays(14).ToUniversalTime());
            // A time five minutes before LastModified yields OLRecordModifiedException as the
            // first error. The next call passes the record's own LastModified and succeeds.
            Assert.IsType<OLRecordModifiedException>(session.Update(calendar, calendarStore, read, read.LastModified.Value.AddMinutes(-5)).GetErrors()[0]);
            Assert.True(session.Update(calendar, calendarStore, read, read.LastModified.Value).Success);

            var updated = (IOLEvent)session.Retrieve(calendar, calendarStore, OLEntityType.Event, read.Id, OLEvent.GetStandardFieldNames());
            Assert.Equal("Standup (biweekly)", updated.Subject);
            // The whole recurrence, interval 2 included, reads back equal, and the new deletion is
            // the only one stored.
            Assert.True(read.RecurrenceData == updated.RecurrenceData);
            Assert.Equal(new[] { start.AddDays(14).ToUniversalTime() }, updated.RecurrenceData.DeletedOccurrences);
        }

        [Fact]
        public void FieldTypesAreStoredAsThePropertyXmlDefinesThem()
        {
            var contact = new OLContact { FirstName = "Ada", LastName = "Lovelace", Categories = "Tellerix,Friends" };
            contact.SetInt32("SENSITIVITY", 2);
            contact.SetDateTime("BIRTHDAY", new DateTime(1815, 12, 10, 17, 30, 0, DateTimeKind.Utc));
            contact.SetString("EMAIL1ENTRYID", "00AB10FF");
            contact.SetString("BODY", new string('x', 300));
            var id = session.Create(contacts, contactStore, contact).Id;

            // The raw item shows the stored types: an int, a date, a byte array and a string
            // array.
            var item = MapiStore.Open().GetItem(id.ToString());
            Assert.Equal(2, item.Get(StandIns.Tag("Sensitivity")));
            // 17:30 UTC is 02:30 the next day in Tokyo, yet the stored value is the UTC calendar
            // date with no time: the time is dropped, not shifted.
            Assert.Equal(new DateTime(1815, 12, 10), item.Get(StandIns.Tag("BIRTHDAY")));
            // The hex string is stored as its bytes, two hex digits per byte.
            Assert.Equal(new byte[] { 0x00, 0xAB, 0x10, 0xFF }, item.Get(StandIns.Tag("EMAIL1ENTRYID")));
            Assert.Equal(new[] { "Tellerix", "Friends" }, item.Get(StandIns.Tag("Categories")));

            var read = session.Retrieve(contacts, contactStore, OLEntityType.Contact, id, new[] { "FIRSTNAME", "SENSITIVITY", "BIRTHDAY", "EMAIL1ENTRYID", "Categories", "BODY" });
            Assert.Equal("Ada", read.GetString("FIRSTNAME"));
            Assert.Equal(2, read.GetInt32("SENSITIVITY"));
            // Read back, the birthday is midnight UTC of that date, the bytes return as the same
            // hex text, and the category array is joined with commas again.
            Assert.Equal(new DateTime(1815, 12, 10, 0, 0, 0, DateTimeKind.Utc), read.GetDateTime("BIRTHDAY"));
            Assert.Equal("00AB10FF", read.GetString("EMAIL1ENTRYID"));
            Assert.Equal("Tellerix,Friends", read.Categories);
            Assert.Equal(300, read.GetString("BODY").Length);
        }

        [Fact]
        public void AllDayEventsKeepTheirDatesAndWholeDays()
        {
            // UTC midnight is how the record carries an all-day date; this event spans two whole
            // days of 1440 minutes.
            var day = new DateTime(2026, 3, 5, 0, 0, 0, DateTimeKind.Utc);
            var read = CreateAndRead(Event("Holiday", day, 2 * 1440, true));
            Assert.True(read.IsAllDay);
            Assert.Equal(day, read.StartDate);
            Assert.Equal(day.AddDays(2), read.GetDateTime("END"));
            Assert.Equal(2 * 1440, read.Duration);
            // The object model shows the same start as local midnight of that date.
            var item = (AppointmentItem)new ApplicationClass().Session.GetItemFromID(read.EntryId.ToString());
            Assert.True(item.AllDayEvent);
            Assert.Equal(new DateTime(2026, 3, 5), item.Start);

            var master = Event("Away", day, 1440, true);
            master.EventType = EventType.PatternMaster;
            master.RecurrenceData.WeeklyData = Pattern(new OLPatternWeeklyData { RecurrenceDayOfWeekMask = OLDaysOfWeek.Thursday }, day, 1, OLPatternEndKind.EndAfterOccurrences);
            // An all-day series keeps its deletion as UTC midnight of the day one week after the
            // first.
            master.RecurrenceData.DeletedOccurrences.Add(day.AddDays(7));
            var series = CreateAndRead(master);
            Assert.True(series.IsAllDay);
            Assert.Equal(day, series.StartDate);
            Assert.True(master.RecurrenceData == series.RecurrenceData);
            Assert.Equal(new[] { day.AddDays(7) }, series.RecurrenceData.DeletedOccurrences);

            // Flagged all-day but not starting at local midnight, or not whole days: a timed event.
            var ten = new DateTime(2026, 3, 6, 10, 0, 0, DateTimeKind.Local).ToUniversalTime();
            // Ten o'clock Tokyo time with a full day's length, so it is whole days but does not
            // start at local midnight.
            Seed(9, "Offset", m => { m.Set(StandIns.Tag("ALLDAYEVENT"), true); m.Set(StandIns.Tag("START"), ten); m.Set(StandIns.Tag("END"), ten.AddDays(1)); });
            // ten.Date is UTC midnight and nine hours earlier is Tokyo midnight, so Short starts
            // at local midnight. It ends at 03:00 UTC, noon local, only twelve hours later.
            Seed(9, "Short", m => { m.Set(StandIns.Tag("ALLDAYEVENT"), true); m.Set(StandIns.Tag("START"), ten.Date.AddHours(-9)); m.Set(StandIns.Tag("END"), ten.Date.AddHours(3)); });
            // The two events created above are filtered out by subject, leaving the two seeded
            // ones.
            var timed = session.QueryFolderWithType(calendar, calendarStore, OLEntityType.Event, OLEvent.GetStandardFieldNames(), null).Cast<IOLEvent>()
                .Where(e => e.Subject != "Holiday" && e.Subject != "Away").ToList();
            Assert.Equal(2, timed.Count);
            Assert.All(timed, e => Assert.False(e.IsAllDay));
            Assert.Equal(ten, timed.Single(e => e.Subject == "Offset").StartDate);
        }

        [Fact]
        public void TaskStatusAndPriorityMapBothWays()
        {
            var statuses = new[] { "Not Started", "In Progress", "Completed", "Waiting on someone else", "Deferred" };
            var priorities = new[] { "Low", "Normal", "High" };
            // Index i is the stored STATUS of each status name, and i modulo 3 the Importance of
            // each priority: Low 0, Normal 1, High 2.
            for (int i = 0; i < statuses.Length; i++)
            {
                var id = session.Create(tasks, taskStore, new OLTask { Subject = statuses[i], Status = statuses[i], Priority = priorities[i % 3], Categories = "A,B" }).Id;
                var item = MapiStore.Open().GetItem(id.ToString());
                Assert.Equal(new[] { "A", "B" }, item.Get(StandIns.Tag("Categories")));
                Assert.Equal(i, item.Get(StandIns.Tag("STATUS")));
                Assert.Equal(i % 3, item.Get(StandIns.Tag("Importance")));
                var read = (IOLTask)session.Retrieve(tasks, taskStore, OLEntityType.Task, id, OLTask.GetStandardFieldNames());
                Assert.Equal(statuses[i], read.Status);
                Assert.Equal(priorities[i % 3], read.Priority);
                // No DueDate was given, so IsDueDateSet stays false.
                Assert.False(read.IsDueDateSet);
            }
            var due = new DateTime(2026, 3, 10, 0, 0, 0, DateTimeKind.Utc);
            // Unknown names are stored as 0 and 1, the values of Not Started and Normal.
            var unknown = session.Create(tasks, taskStore, new OLTask { Subject = "Unknown", Status = "Someday", Priority = "Urgent", DueDate = due }).Id;
            Assert.Equal(0, MapiStore.Open().GetItem(unknown.ToString()).Get(StandIns.Tag("STATUS")));
            Assert.Equal(1, MapiStore.Open().GetItem(unknown.ToString()).Get(StandIns.Tag("Importance")));
            // The due date comes back as UTC midnight even when Retrieve gets no field list.
            Assert.Equal(due, ((IOLTask)session.Retrieve(tasks, taskStore, OLEntityType.Task, unknown, null)).DueDate);
            // Stored values outside the mapping read back as the same defaults, Not Started and
            // Normal.
            Seed(13, "Odd", m => { m.Set(StandIns.Tag("STATUS"), 9); m.Set(StandIns.Tag("Importance"), 7); });
            var odd = (IOLTask)session.QueryFolderWithType(tasks, taskStore, OLEntityType.Task, OLTask.GetStandardFieldNames(), null).Single(t => t.GetString("Subject") == "Odd");
            Assert.Equal("Not Started", odd.Status);
            Assert.Equal("Normal", odd.Priority);
        }

        [Fact]
        public void QueriesByIdAndMessageClassReturnTheRightItems()
        {
            // Three items in the contact folder: a plain contact, one with a derived message class
            // and a distribution list. The query returns the first two, so derived classes count
            // as contacts and lists do not.
            var ada = Seed(10, "Ada", m => { });
            Seed(10, "Carl", m => { }, "IPM.Contact.Custom");
            var team = Seed(10, "Team", m => { }, "IPM.DistList");
            Assert.Equal(new[] { "Ada", "Carl" }, Subjects(session.QueryFolderWithMinFields(contacts, contactStore, OLEntityType.Contact, null, null)));
            // An id matching no item, here one with an apostrophe, is skipped instead of failing
            // the call.
            var byId = session.Retrieve(contacts, contactStore, OLEntityType.Contact, new[] { new OLRecordId(ada.EntryID), new OLRecordId("O'Brien") }, new[] { "Subject" });
            Assert.Equal(new[] { "Ada" }, Subjects(byId));
            // Retrieving the distribution list by id as a contact throws
            // OLInvalidRecordTypeException naming the required type.
            var wrongType = Assert.Throws<OLInvalidRecordTypeException>(() => session.Retrieve(contacts, contactStore, OLEntityType.Contact, new OLRecordId(team.EntryID), null));
            Assert.Equal(OLEntityType.Contact, wrongType.RequiredEntityType);
            Assert.EndsWith("Supplied record type: Contact. Supported record types: Contact, Task, Event.", wrongType.Message);

            var first = Seed(9, "First", m => m.Set(StandIns.Tag("START"), DateTime.UtcNow));
            Seed(9, "Second", m => m.Set(StandIns.Tag("START"), DateTime.UtcNow));
            // The store gives the seeded event a GLOBALAPPOINTMENTID. Retrieve accepts its hex
            // form as an event id, returns only that event and reports its store EntryID.
            var globalId = MapiProps.Hex((byte[])MapiStore.Open().GetItem(first.EntryID).Get(StandIns.Tag("GLOBALAPPOINTMENTID")));
            var events = session.Retrieve(calendar, calendarStore, OLEntityType.Event, new[] { new OLRecordId(globalId) }, new[] { "Subject" });
            Assert.Equal(new[] { "First" }, Subjects(events));
            Assert.Equal(new OLRecordId(first.EntryID), events[0].EntryId);
        }

        [Fact]
        public void SyncFiltersSelectTheRightItems()
        {
            Seed(10, "Ada", m => { });
            Seed(10, "Bob", m => m.Set(StandIns.Tag("Categories"), new[] { "Friends", "No sync" }));
            var contactFilter = new ContactSyncFilter();
            // The second contact carries the No sync category: all-but-marked drops it, and
            // none-but-marked keeps only it.
            contactFilter.SetSelectiveSyncSettings(SyncMethod.AllButMarkedToNotSync, new OLSyncCategory("No sync", null));
            Assert.Equal(new[] { "Ada" }, Subjects(session.QueryFolderWithMinFields(contacts, contactStore, OLEntityType.Contact, null, contactFilter.GetOutlookSyncFilter())));
            contactFilter.SetSelectiveSyncSettings(SyncMethod.NoneButMarkedToSync, new OLSyncCategory("No sync", null));
            Assert.Equal(new[] { "Bob" }, Subjects(session.QueryFolderWithMinFields(contacts, contactStore, OLEntityType.Contact, null, contactFilter.GetOutlookSyncFilter())));

            var today = DateTime.Today.AddHours(9);
            // at seeds a timed one-hour event. weekly seeds a weekly series on the start's
            // weekday, with the given end kind and a pattern end date 35 days after the start.
            Action<MapiItem> at(DateTime start) => m => { m.Set(StandIns.Tag("START"), start.ToUniversalTime()); m.Set(StandIns.Tag("END"), start.AddHours(1).ToUniversalTime()); };
            Action<MapiItem> weekly(DateTime start, int kind) => m => m.Recurrence = new Recurrence { Type = 1, DayOfWeekMask = 1 << (int)start.DayOfWeek, Start = start, EndKind = kind, PatternEndDate = start.AddDays(35), Duration = 60 };
            Seed(9, "Old", at(today.AddDays(-60)));
            Seed(9, "Recent", at(today.AddDays(-10)));
            Seed(9, "Weekly", weekly(today.AddDays(-60), 3));
            Seed(9, "Ended weekly", weekly(today.AddDays(-80), 1));
            Seed(9, "Daily since long", m => m.Recurrence = new Recurrence { Type = 0, Interval = 1, Start = today.AddYears(-2), EndKind = 3, Duration = 30 });
            using (var options = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
                options.SyncRecurringEvents = true;
            // LAST_N_DAYS:30 keeps Recent, 10 days back, and drops Old, 60 days back. Ended weekly
            // is dropped too: its pattern end date lies 80 - 35 = 45 days back.
            var eventFilter = new EventSyncFilter("LAST_N_DAYS:30");
            eventFilter.SetSelectiveSyncSettings(SyncMethod.AllButMarkedToNotSync, new OLSyncCategory("No sync", null));
            // Weekly is included only while SyncRecurringEvents is on; after the option is turned
            // off, the same filter object leaves it out.
            Assert.Equal(new[] { "Recent", "Weekly" }, Subjects(session.QueryFolderWithMinFields(calendar, calendarStore, OLEntityType.Event, null, eventFilter.GetOutlookSyncFilter())));
            using (var options = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter())
                options.SyncRecurringEvents = false;
            Assert.Equal(new[] { "Recent" }, Subjects(session.QueryFolderWithMinFields(calendar, calendarStore, OLEntityType.Event, null, eventFilter.GetOutlookSyncFilter())));

            Seed(13, "Due soon", m => m.Set(StandIns.Tag("DUEDATE"), DateTime.Today.AddDays(5)));
            Seed(13, "Overdue", m => m.Set(StandIns.Tag("DUEDATE"), DateTime.Today.AddDays(-10)));
            Seed(13, "Undated", m => { });
            Seed(13, "Done", m => { m.Set(StandIns.Tag("DUEDATE"), DateTime.Today.AddDays(2)); m.Set(StandIns.Tag("COMPLETE"), true); });
            Seed(13, "Recurring", m => { m.Set(StandIns.Tag("DUEDATE"), DateTime.Today.AddDays(2)); m.Set(StandIns.Tag("TASKISRECURRING"), true); });
            // LAST_N_DAYS:7 over due dates passes Due soon, 5 days ahead, and the undated task.
            // Overdue, 10 days back, and the recurring task do not pass.
            ISyncFilter taskFilter = new TaskSyncFilter("LAST_N_DAYS:7");
            taskFilter.SetSelectiveSyncSettings(SyncMethod.AllButMarkedToNotSync, new OLSyncCategory("No sync", null));
            Assert.Equal(new[] { "Done", "Due soon", "Undated" }, Subjects(session.QueryFolderWithMinFields(tasks, taskStore, OLEntityType.Task, null, taskFilter.GetOutlookSyncFilter())));
            // MatchFilter also drops the completed task, which GetOutlookSyncFilter still lets
            // through.
            Assert.Equal(new[] { "Due soon", "Undated" }, Subjects(session.QueryFolderWithMinFields(tasks, taskStore, OLEntityType.Task, null, taskFilter.MatchFilter)));
        }

        [Fact]
        public void AcknowledgedExceptionsAreNotSentAgain()
        {
            var start = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Local);
            var master = Event("Standup", start.ToUniversalTime(), 30);
            master.EventType = EventType.PatternMaster;
            master.RecurrenceData.WeeklyData = Pattern(new OLPatternWeeklyData { RecurrenceDayOfWeekMask = OLDaysOfWeek.Monday }, start.ToUniversalTime(), 1, OLPatternEndKind.NoEndDate);
            master.RecurrenceData.DeletedOccurrences.Add(start.AddDays(7).ToUniversalTime());
            master.RecurrenceData.ModifiedOccurrences.Add(start.AddDays(14).Date, Event("Standup (moved)", start.AddDays(15).ToUniversalTime(), 30));
            // A series with no end, a deletion one week after the start and a moved occurrence at
            // two weeks.
            var entryId = CreateAndRead(master).EntryId.ToString();

            var folders = new[] { new OLSyncFolderConfiguration(calendar, calendarStore) };
            using (var connector = new OLSyncConnector(session, OLEntityType.Event, OLEvent.GetStandardFieldNames()))
            {
                // The first scan reports the series as created, deletion included; acknowledging
                // it marks that state as sent.
                var first = connector.GetChangedData(folders, null, false);
                var series = (IOLEvent)first.CreatedItems.Single();
                Assert.Single(series.RecurrenceData.DeletedOccurrences);
                connector.AcknowledgeChangedData(first.CreatedItems, new IOLRecord[0], new IOLRecord[0]);

                var item = (AppointmentItem)new ApplicationClass().Session.GetItemFromID(entryId);
                // GetOccurrence takes the local start of the fifth Monday; changing it through the
                // object model adds a new exception.
                var later = item.GetRecurrencePattern().GetOccurrence(start.AddDays(28));
                later.Subject = "Standup (new room)";
                later.Save();
                var second = connector.GetChangedData(folders, null, false);
                // The update carries only what was not acknowledged yet: the earlier deletion and
                // move are left out, and the new subject change is sent.
                var update = ((IOLEvent)second.UpdatedItems.Single()).RecurrenceData;
                Assert.Empty(update.DeletedOccurrences);
                Assert.Equal("Standup (new room)", update.ModifiedOccurrences.Single().Value.Subject);
            }
        }
    }
}
