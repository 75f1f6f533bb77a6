/*
 * Exercises OLSession end to end on a store that the constructor fills directly through MapiStore
 * before the session is opened. Each test gets a fresh database and a started Outlook from
 * StandIns. It then works through the default contact, calendar and task folders, whose ids the
 * constructor resolves once. Reads check typed records and recurrence data; writes check creation,
 * the last-modified check on update, deletion and categories. Dispose closes the session before
 * StandIns.
 */
using System;
using System.Linq;
using SolmeVan.Store;
using Tellerix.Common;
using Tellerix.Outlook;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// OLSession over the COM-library stand-in's store, seeded with a contact, a single and a
    /// weekly appointment (one occurrence deleted, one moved) and a task.
    /// </summary>
    [Collection("Process-wide state")]
    public sealed class OutlookDataTests : IDisposable
    {
        private readonly StandIns standIns = new StandIns();
        private readonly OLSession session;
        /// <summary>
        /// Record and store ids of the three default folders, filled by GetDefaultFolder and passed
        /// as a pair to the folder calls.
        /// </summary>
        private OLRecordId contacts, contactStore, calendar, calendarStore, tasks, taskStore;

        public OutlookDataTests()
        {
            // Seeding writes straight to the store, so the database and Outlook must be up first;
            // the session opens only after the items are saved.
            TestEnvironment.UseFreshDatabase();
            standIns.StartOutlook();
            Seed();
            session = new OLSession(false);
            session.GetDefaultFolder(OLEntityType.Contact, out contacts, out contactStore);
            session.GetDefaultFolder(OLEntityType.Event, out calendar, out calendarStore);
            session.GetDefaultFolder(OLEntityType.Task, out tasks, out taskStore);
        }

        public void Dispose()
        {
            session.Dispose();
            standIns.Dispose();
        }

        /// <summary>
        /// Writes by property tag, bypassing OLSession, so the reads see items the conversion code
        /// did not write. Start times are local times turned into UTC. The task's STATUS 1 and
        /// Importance 2 are what the first test reads back as In Progress and High.
        /// </summary>
        private static void Seed()
        {
            var store = MapiStore.Open();
            var contact = store.GetDefaultFolder(10).CreateItem();
            contact.Set(StandIns.Tag("FIRSTNAME"), "Ada");
            contact.Set(StandIns.Tag("LASTNAME"), "Lovelace");
            contact.Set(StandIns.Tag("EMAIL1ADDRESS"), "ada@example.com");
            contact.Set(StandIns.Tag("BUSINESSTELEPHONENUMBER"), "555-0100");
            contact.Set(StandIns.Tag("Sensitivity"), 0);
            contact.Save();
            var single = store.GetDefaultFolder(9).CreateItem();
            var start = DateTime.Today.AddDays(3).AddHours(10).ToUniversalTime();
            single.Set(StandIns.Tag("Subject"), "Kickoff");
            single.Set(StandIns.Tag("START"), start);
            single.Set(StandIns.Tag("END"), start.AddHours(1));
            single.Set(StandIns.Tag("Sensitivity"), 0);
            single.Save();
            // A weekly series from tomorrow at 09:00, which the first test expects to carry one
            // deleted and one moved occurrence.
            StandIns.SeedWeeklySeries(store, DateTime.Today.AddDays(1).AddHours(9));
            var task = store.GetDefaultFolder(13).CreateItem();
            task.Set(StandIns.Tag("Subject"), "Call Bob");
            task.Set(StandIns.Tag("DUEDATE"), DateTime.Today.AddDays(5).ToUniversalTime());
            task.Set(StandIns.Tag("STATUS"), 1);
            task.Set(StandIns.Tag("Importance"), 2);
            task.Set(StandIns.Tag("Sensitivity"), 0);
            task.Save();
        }

        [Fact]
        public void SeededItemsAreQueriedWithTheirRecurrence()
        {
            var contact = (IOLContact)session.QueryFolderWithType(contacts, contactStore, OLEntityType.Contact, new[] { "EMAIL1ADDRESS" }, null).Single();
            Assert.Equal("ada@example.com", contact.Email);
            // Events are read in two steps: ids from a minimal query, then full records with BODY
            // through Retrieve.
            var ids = session.QueryFolderWithMinFields(calendar, calendarStore, OLEntityType.Event, null, null).Select(e => e.Id);
            var events = session.Retrieve(calendar, calendarStore, OLEntityType.Event, ids, new[] { "BODY" }).Cast<IOLEvent>().ToList();
            Assert.Contains(events, e => e.EventType == EventType.NonRecurring && e.Subject == "Kickoff");
            var weekly = events.Single(e => e.EventType == EventType.PatternMaster).RecurrenceData;
            Assert.Equal(OLPatternType.RecursWeekly, weekly.RecurrenceType);
            Assert.Single(weekly.DeletedOccurrences);
            Assert.Equal("Weekly sync (moved)", weekly.ModifiedOccurrences.Single().Value.Subject);
            var task = (IOLTask)session.QueryFolderWithType(tasks, taskStore, OLEntityType.Task, null, null).Single();
            Assert.Equal("In Progress", task.Status);
            Assert.Equal("High", task.Priority);
        }

        [Fact]
        public void ItemsAreCreatedUpdatedWithTheLastModifiedCheckAndMovedToDeletedItems()
        {
            var created = session.Create(contacts, contactStore, new OLContact { FirstName = "Grace", LastName = "Hopper", Email = "grace@example.com" });
            Assert.True(created.Success);
            var grace = session.Retrieve(contacts, contactStore, OLEntityType.Contact, created.Id, new[] { "JOBTITLE" });
            grace.SetString("JOBTITLE", "Rear Admiral");
            // Update succeeds when the time passed equals the record's LastModified.
            Assert.True(session.Update(contacts, contactStore, grace, grace.LastModified.Value).Success);
            Assert.Equal("Rear Admiral", session.Retrieve(contacts, contactStore, OLEntityType.Contact, created.Id, new[] { "JOBTITLE" }).GetString("JOBTITLE"));
            grace.SetString("JOBTITLE", "Stale");
            // A time five minutes before LastModified makes Update report
            // OLRecordModifiedException as the first error of its result instead of throwing.
            var stale = session.Update(contacts, contactStore, grace, grace.LastModified.Value.AddMinutes(-5));
            Assert.IsType<OLRecordModifiedException>(stale.GetErrors()[0]);

            var task = session.Create(tasks, taskStore, new OLTask { Subject = "Write report", Status = "Not Started", Priority = "Low", DueDate = DateTime.UtcNow.Date.AddDays(7) });
            // The list overload of Delete returns a result per id; index 0 belongs to the task.
            Assert.True(session.Delete(tasks, taskStore, OLEntityType.Task, new[] { task.Id })[0].Success);
            Assert.True(session.Delete(contacts, contactStore, OLEntityType.Contact, created.Id).Success);
            // Store folder 3 is read directly: the deleted task must show up there, so Delete
            // moves items rather than erasing them.
            var deletedItems = MapiStore.Open().GetDefaultFolder(3).Items().Select(i => i.Get(StandIns.Tag("Subject")) as string).ToList();
            Assert.Contains("Write report", deletedItems);
            // Only the seeded contact is left after the created one is deleted.
            Assert.Single(session.QueryFolderWithType(contacts, contactStore, OLEntityType.Contact, null, null));
        }

        [Fact]
        public void CategoriesAreCreatedAndTheFolderPickerReturnsAFolder()
        {
            // The category collection is disposable and is passed back into
            // AddCategoryToStoreOrSession, which adds the new entry to it.
            using (var categories = session.GetCategoriesFromStoreOrSession(contactStore))
            {
                string id = session.AddCategoryToStoreOrSession(contactStore, "Tellerix", Microsoft.Office.Interop.Outlook.OlCategoryColor.olCategoryColorGreen, null, categories);
                Assert.Contains(categories, c => c.Id == id && c.Name == "Tellerix");
                // The same name in other letter case returns the existing id, so category names
                // match without regard to case.
                Assert.Equal(id, session.AddCategoryToStoreOrSession(contactStore, "tellerix", null, null, categories));
            }
            var picker = session.GetFolderSelectionUI();
            picker.AllowedFolderType = OLEntityType.Contact;
            // With only contact folders allowed, the picker's selection after ShowDialog is the
            // default contacts folder.
            picker.ShowDialog();
            Assert.Equal(contacts, picker.SelectedFolderEntryId);
        }
    }
}
