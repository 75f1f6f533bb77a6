using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using SolmeVan.Store;
using Tellerix.Common;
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
        private readonly string timeZone = Environment.GetEnvironmentVariable("TZ");
        private readonly OLSession session;
        private OLRecordId contacts, contactStore, calendar, calendarStore, tasks, taskStore;

        public RecordConversionTests()
        {
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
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

        private static OLEvent Event(string subject, DateTime start, int minutes, bool allDay = false)
        {
            var e = new OLEvent { Subject = subject, StartDate = start, Duration = minutes, IsAllDay = allDay };
            e.SetDateTime("END", start.AddMinutes(minutes));
            e.SetInt32("BUSYSTATUS", 2);
            e.SetInt32("SENSITIVITY", 0);
            return e;
        }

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
            var patterns = new Action<OLEventRecurrenceData>[]
            {
                r => r.DailyData = Pattern(new OLPatternDailyData(), start, 2, OLPatternEndKind.EndAfterOccurrences),
                r => r.WeeklyData = Pattern(new OLPatternWeeklyData { RecurrenceDayOfWeekMask = OLDaysOfWeek.Monday | OLDaysOfWeek.Thursday }, start, 1, OLPatternEndKind.EndByDate),
                r => r.MonthlyRelativeData = Pattern(new OLPatternMonthlyRelativeData { RecurrenceDayOfWeekMask = OLDaysOfWeek.Monday, RecurrenceDayOfWeekIndex = OLDayOfWeekIndex.First }, start, 1, OLPatternEndKind.NoEndDate),
                r => r.YearlyAbsoluteData = Pattern(new OLPatternYearlyAbsoluteData { RecurrenceDayOfMonth = 2, RecurrenceMonthOfYear = 3 }, start, 1, OLPatternEndKind.EndByDate),
            };
            foreach (var setPattern in patterns)
            {
                var master = Event("Review", start, 45);
                master.EventType = EventType.PatternMaster;
                setPattern(master.RecurrenceData);
                var read = CreateAndRead(master);
                Assert.Equal(EventType.PatternMaster, read.EventType);
                Assert.Equal(master.RecurrenceData.RecurrenceType, read.RecurrenceData.RecurrenceType);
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
            var deleted = start.AddDays(7).ToUniversalTime();
            master.RecurrenceData.DeletedOccurrences.Add(deleted);
            var moved = Event("Standup (moved)", start.AddDays(15).AddHours(2).ToUniversalTime(), 60);
            master.RecurrenceData.ModifiedOccurrences.Add(start.AddDays(14).Date, moved);

            var read = CreateAndRead(master);
            Assert.Equal(new[] { deleted }, read.RecurrenceData.DeletedOccurrences);
            var occurrence = read.RecurrenceData.ModifiedOccurrences.Single();
            Assert.Equal(start.AddDays(14).Date, occurrence.Key);
            Assert.Equal("Standup (moved)", occurrence.Value.Subject);
            Assert.Equal(moved.StartDate, occurrence.Value.StartDate);
            Assert.Equal(60, occurrence.Value.Duration);

            var item = (AppointmentItem)new ApplicationClass().Session.GetItemFromID(read.EntryId.ToString(), calendarStore.ToString());
            Assert.True(item.IsRecurring);
            var pattern = item.GetRecurrencePattern();
            Assert.Equal(OlRecurrenceType.olRecursWeekly, pattern.RecurrenceType);
            Assert.Equal(6, pattern.Occurrences);
            var exceptions = pattern.Exceptions.Cast<Microsoft.Office.Interop.Outlook.Exception>().ToList();
            Assert.Equal(start.AddDays(7), exceptions[0].OriginalDate);
            Assert.True(exceptions[0].Deleted);
            Assert.Equal("Standup (moved)", exceptions[1].AppointmentItem.Subject);
            Assert.Equal(start.AddDays(15).AddHours(2), exceptions[1].AppointmentItem.Start);
        }
    }
}
