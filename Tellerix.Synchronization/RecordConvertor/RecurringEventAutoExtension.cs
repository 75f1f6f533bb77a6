namespace Tellerix.Synchronization.RecordConvertor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Tellerix.Common;
    using Tellerix.Outlook;
    using Tellerix.Util.Common;

    /// <summary>
    /// The recurring event auto extension.
    /// </summary>
    public class RecurringEventAutoExtension
    {
        /// <summary>
        /// The handle auto extension.
        /// </summary>
        /// <param name="outlookEvent">
        /// The outlook Event.
        /// </param>
        /// <param name="operation">
        /// The operation.
        /// </param>
        internal static void HandleAutoExtension(IOLEvent outlookEvent, OperationType operation)
        {
            // Later steps read and overwrite TellerixPatternEndTime on this same object, so every
            // helper below shares state through recurrenceData rather than through return values.
            OLEventRecurrenceData recurrenceData = outlookEvent.RecurrenceData;
            OLPatternBase recurrenceBaseData = recurrenceData.RecurrenceBaseData;

            // A date-ended series takes its end date as given. A count-ended series turns its
            // count into the date of its last occurrence. A never-ending series leaves
            // TellerixPatternEndTime as it was.
            if (outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind
                == OLPatternEndKind.EndByDate)
            {
                outlookEvent.RecurrenceData.TellerixPatternEndTime =
                    recurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly;
            }
            else if (outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind
                     == OLPatternEndKind.EndAfterOccurrences)
            {
                DateTime? endDate = GetNthOccurrenceDate(
                    recurrenceData,
                    recurrenceBaseData.RecurrenceEndAfterOccurrences);
                // If the count cannot be turned into a date (for example, a count of zero or
                // less), the previous end time stays in place.
                if (endDate.HasValue)
                {
                    recurrenceData.TellerixPatternEndTime = endDate.Value;
                }
            }

            int occurrenceNumber = 0;
            DateTime? patternEndDate = null;

            int alreadySyncedOccurrences = 0;
            DateTime? tellerixRecurrenceEndDateOnly = null;

            // Create always computes a fresh window. Update, or a critical change to the pattern,
            // only extends the window when the history record says more occurrences remain to be
            // sent.
            if (operation == OperationType.Create)
                HandleCreate(recurrenceData, out occurrenceNumber, out patternEndDate);
            else if (operation == OperationType.Update || IsCriticalChange(outlookEvent))
            {
                // Returning here skips batching and exception filtering entirely, so an update
                // that needs no extension leaves the end date list and exceptions as they were.
                if (!NeedAutoExtension(outlookEvent, ref alreadySyncedOccurrences, ref tellerixRecurrenceEndDateOnly))
                    return;

                HandleUpdate(recurrenceData, ref alreadySyncedOccurrences, ref occurrenceNumber, ref patternEndDate);
            }

            // if auto extension is needed end it. The record will be sent to 
            // database check for anchor and on if end date needs change in TELLERIX
            bool endAutoExtension = patternEndDate.HasValue && EndAutoExtension(recurrenceData, patternEndDate.Value);

            // This must run before batching: it replaces patternEndDate with the series end date
            // when the extension is finishing, and the batch step relies on that value.
            ProcessRecordForDatabaseUpdate(recurrenceData, occurrenceNumber, endAutoExtension, ref patternEndDate);

            // Batches are only needed when the new window holds more than MaxOccurrences
            // occurrences beyond those already synced. With MaxOccurrences 10, synced 0 and
            // occurrenceNumber 25, three batches are built.
            if (occurrenceNumber - alreadySyncedOccurrences > recurrenceBaseData.MaxOccurrences)
            {
                // patternEndDate.Value throws if no end date could be computed, so a non-empty
                // window is assumed to have one.
                HandleBatches(recurrenceData, occurrenceNumber, alreadySyncedOccurrences, endAutoExtension, patternEndDate.Value);
            }

            // End date is set, filter out the exceptions which are not in range 
            FilterExceptions(recurrenceData);
        }

        /// <summary>
        /// The handle create.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence data.
        /// </param>
        /// <param name="occurrenceNumber">
        /// The occurrence number.
        /// </param>
        /// <param name="patternEndDate">
        /// The pattern end date.
        /// </param>
        internal static void HandleCreate(OLEventRecurrenceData recurrenceData, out int occurrenceNumber, out DateTime? patternEndDate)
        {
            OLPatternBase recurrenceBaseData = recurrenceData.RecurrenceBaseData;

            // A new series sends at most MaxOccurrences occurrences, counted from the first one.
            occurrenceNumber = recurrenceBaseData.MaxOccurrences;

            patternEndDate = GetNthOccurrenceDate(recurrenceData, occurrenceNumber);

            if (patternEndDate != null)
            {
                // For a series that has already started, the window is moved so that it begins
                // near today instead of at the first occurrence.
                if (recurrenceBaseData.RecurrenceStartDateTime.ToLocalTime().Date < DateTime.Today.Date)
                {
                    // The series started before today
                    HandlePastRecurringSeries(recurrenceData, ref occurrenceNumber, ref patternEndDate);
                }
            }
        }

        /// <summary>
        /// The handle past recurring series.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence data.
        /// </param>
        /// <param name="occurrenceNumber">
        /// The occurrence number.
        /// </param>
        /// <param name="patternEndDate">
        /// The pattern end date.
        /// </param>
        internal static void HandlePastRecurringSeries(OLEventRecurrenceData recurrenceData, ref int occurrenceNumber, ref DateTime? patternEndDate)
        {
            OLPatternBase recurrenceBaseData = recurrenceData.RecurrenceBaseData;

            // Only the occurrence-based window is used when the series never ends or ends later
            // than that window. Otherwise the real series end date is earlier and is used
            // directly.
            if ((recurrenceBaseData.RecurrenceEndKind == OLPatternEndKind.NoEndDate) ||
                (recurrenceBaseData.RecurrenceEndKind != OLPatternEndKind.NoEndDate
                 && recurrenceData.TellerixPatternEndTime > patternEndDate.Value))
            {
                int end = occurrenceNumber;
                patternEndDate = GetMaxOccurrenceDate(
                    recurrenceData,
                    end,
                    recurrenceBaseData.MaxOccurrences,
                    ref occurrenceNumber);
            }
            else
            {
                patternEndDate = recurrenceData.TellerixPatternEndTime;
            }
        }

        /// <summary>
        /// The need auto extension.
        /// </summary>
        /// <param name="outlookEvent">
        /// The outlook event.
        /// </param>
        /// <param name="alreadySyncedOccurrences">
        /// The already synced occurrences.
        /// </param>
        /// <param name="tellerixRecurrenceEndDateOnly">
        /// The the tellerix recurrence endDate.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        internal static bool NeedAutoExtension(IOLEvent outlookEvent, ref int alreadySyncedOccurrences, ref DateTime? tellerixRecurrenceEndDateOnly)
        {
            // Each call opens and disposes its own history store, so this method and
            // IsCriticalChange each read the record separately.
            using (var persistenceStore = new Tellerix.Outlook.OutlookHistoryDatabasePersistence(OLEntityType.Event))
            {
                var outlookHistoryItem = persistenceStore.GetRecordById(outlookEvent.Id);

                // With no history, or no synced count stored, nothing is known about what was
                // sent, so no extension happens.
                if (outlookHistoryItem == null || outlookHistoryItem.OccurrencesSynced == null)
                {
                    return false;
                }

                alreadySyncedOccurrences = (int)outlookHistoryItem.OccurrencesSynced;
                if (outlookHistoryItem.RecurrenceEndDateOnlyInTellerix != null)
                {
                    tellerixRecurrenceEndDateOnly = outlookHistoryItem.RecurrenceEndDateOnlyInTellerix;
                }

                switch (outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind)
                {
                    case OLPatternEndKind.EndAfterOccurrences:
                        // A count-ended series needs extending only while fewer than its total
                        // count have been synced.
                        return alreadySyncedOccurrences
                               < outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndAfterOccurrences;

                    case OLPatternEndKind.NoEndDate:
                        return true;
                    default:
                        // For a date-ended series, extension is needed when the date last sent is
                        // earlier than the current end. If either date is null, the lifted
                        // comparison is false.
                        return outlookHistoryItem.RecurrenceEndDateOnlyInTellerix
                            < outlookEvent.RecurrenceData.TellerixPatternEndTime;
                }
            }
        }

        /// <summary>
        /// The is critical change.
        /// </summary>
        /// <param name="outlookEvent">
        /// The outlook event.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        internal static bool IsCriticalChange(IOLEvent outlookEvent)
        {
            using (var persistenceStore = new Tellerix.Outlook.OutlookHistoryDatabasePersistence(OLEntityType.Event))
            {
                var outlookHistoryItem = persistenceStore.GetRecordById(outlookEvent.Id);

                if (outlookHistoryItem != null)
                {
                    // Comparing the raw recurrence blob hash first is cheap. The critical-field
                    // hash is only computed when the blob has changed at all.
                    var recurrencePatternHash = outlookEvent.GetCryptoHashForField(outlookEvent.GetString("APPOINTMENTRECUR"));

                    if (!IterableDataHelper.ArrayEquals(outlookHistoryItem.RecurrenceBlobHash, recurrencePatternHash))
                    {
                        var recurrenceCriticalDataHash = outlookEvent.GetCryptoHash(OLEventRecurrenceData.RecurrenceCriticalChangeFields);
                        // A blob change that leaves the critical fields unchanged, such as a
                        // change to exceptions only, is not treated as critical.
                        if (!IterableDataHelper.ArrayEquals(outlookHistoryItem.CriticalChangeHash, recurrenceCriticalDataHash))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The handle update.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence data.
        /// </param>
        /// <param name="alreadySyncedOccurrences">
        /// The already synced occurrences.
        /// </param>
        /// <param name="occurrenceNumber">
        /// The occurrence number.
        /// </param>
        /// <param name="patternEndDate">
        /// The pattern end date.
        /// </param>
        internal static void HandleUpdate(OLEventRecurrenceData recurrenceData, ref int alreadySyncedOccurrences, ref int occurrenceNumber, ref DateTime? patternEndDate)
        {
            // A series that starts after today is rebuilt from its first occurrence, covering
            // exactly the number of occurrences already synced.
            if (recurrenceData.RecurrenceBaseData.RecurrenceStartDateTime > DateTime.Today)
            {
                // hard update, because user made critical change(change time, pattern interval(if update), 
                // start date etc in outlook that does not allow us to keep track of previously synced section or having a constant end date
                recurrenceData.TellerixPatternEndTime = GetNthOccurrenceDate(recurrenceData, alreadySyncedOccurrences);
                patternEndDate = recurrenceData.TellerixPatternEndTime;
                occurrenceNumber = alreadySyncedOccurrences;
            }
            else
            {
                // A series that has already started slides its window from the last synced
                // occurrence toward today.
                patternEndDate = GetMaxOccurrenceDate(
                    recurrenceData,
                    alreadySyncedOccurrences,
                    recurrenceData.RecurrenceBaseData.MaxOccurrences,
                    ref occurrenceNumber);
            }
        }

        /// <summary>
        /// The end auto extension.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence data.
        /// </param>
        /// <param name="patternEndDate">
        /// The pattern end date.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        internal static bool EndAutoExtension(OLEventRecurrenceData recurrenceData, DateTime patternEndDate)
        {
            // The extension ends once the series' own end date comes before the window's end date,
            // meaning the window would pass the last occurrence. A never-ending series never ends
            // its extension.
            return recurrenceData.RecurrenceBaseData.RecurrenceEndKind != OLPatternEndKind.NoEndDate
                   && (recurrenceData.TellerixPatternEndTime.Value.Date < patternEndDate);
        }

        /// <summary>
        /// The process end dates for not ending event.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence data.
        /// </param>
        /// <param name="maxOccurrences">
        /// The max occurrences.
        /// </param>
        /// <param name="occurrenceNumberForEndDate">
        /// The occurrence number for end date.
        /// </param>
        /// <param name="alreadySyncedOccurrences">
        /// The already synced occurrences.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static List<DateTime> ProcessEndDatesForNotEndingEvent(OLEventRecurrenceData recurrenceData, int maxOccurrences, int occurrenceNumberForEndDate, int alreadySyncedOccurrences)
        {
            var endDateList = new List<DateTime>();
            // Each batch advances MaxOccurrences - 1 occurrences, so a batch's end occurrence is
            // also the start of the next one. Example: MaxOccurrences 10, synced 0, target 25
            // gives 25/9 = 2 full batches (end at occurrences 9 and 18) and a remainder of 7
            // (ending at occurrence 25).
            int totalOccInterval = occurrenceNumberForEndDate - alreadySyncedOccurrences;

            // MaxOccurrences of 1 makes this divide by zero, so it must be at least 2.
            int totalBatches = totalOccInterval / (maxOccurrences - 1);
            int dividend = totalOccInterval % (maxOccurrences - 1);

            for (int i = 0; i < totalBatches; i++)
            {
                alreadySyncedOccurrences = alreadySyncedOccurrences + maxOccurrences - 1;
                var endDate = GetNthOccurrenceDate(recurrenceData, alreadySyncedOccurrences);
                // Stops early if the pattern yields no date, which leaves fewer end dates than
                // batches.
                if (!endDate.HasValue)
                {
                    break;
                }

                endDateList.Add(endDate.Value);
            }

            if (dividend > 0)
            {
                alreadySyncedOccurrences = alreadySyncedOccurrences + dividend;
                var endDate = GetNthOccurrenceDate(recurrenceData, alreadySyncedOccurrences);
                if (endDate.HasValue)
                {
                    endDateList.Add(endDate.Value);
                }
            }

            return endDateList;
        }

        /// <summary>
        /// The handle batches.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence data.
        /// </param>
        /// <param name="occurrenceNumber">
        /// The occurrence number.
        /// </param>
        /// <param name="alreadySyncedOccurrences">
        /// The already synced occurrences.
        /// </param>
        /// <param name="endAutoExtension">
        /// The end auto extension.
        /// </param>
        /// <param name="patternEndDate">
        /// The pattern end date.
        /// </param>
        internal static void HandleBatches(OLEventRecurrenceData recurrenceData, int occurrenceNumber, int alreadySyncedOccurrences, bool endAutoExtension, DateTime patternEndDate)
        {
            if (!endAutoExtension)
            {
                recurrenceData.EndDateList = ProcessEndDatesForNotEndingEvent(
                    recurrenceData,
                    recurrenceData.RecurrenceBaseData.MaxOccurrences,
                    occurrenceNumber,
                    alreadySyncedOccurrences);
            }
            else
            {
                recurrenceData.EndDateList = ProcessEndDatesForEndDateOnlyPattern(
                    recurrenceData,
                    recurrenceData.RecurrenceBaseData.MaxOccurrences,
                    alreadySyncedOccurrences,
                    patternEndDate);
            }

            // The first batch end becomes the end time sent now. The later entries are kept for
            // the batches that follow.
            recurrenceData.TellerixPatternEndTime = recurrenceData.EndDateList[0];
        }

        /// <summary>
        /// The process record for database update.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence data.
        /// </param>
        /// <param name="occurrenceNumber">
        /// The occurrence number.
        /// </param>
        /// <param name="endAutoExtension">
        /// The end auto extension.
        /// </param>
        /// <param name="patternEndDate">
        /// The pattern end date.
        /// </param>
        internal static void ProcessRecordForDatabaseUpdate(OLEventRecurrenceData recurrenceData, int occurrenceNumber, bool endAutoExtension, ref DateTime? patternEndDate)
        {
            OLPatternBase recurrenceBaseData = recurrenceData.RecurrenceBaseData;

            if (endAutoExtension)
            {
                // When the extension is ending, the series end date becomes the pattern end, and
                // no further sync date is scheduled.
                patternEndDate = recurrenceData.TellerixPatternEndTime.Value.Date;
                recurrenceData.NextSyncDate = null;
                recurrenceData.TotalOccurrencesSynced = occurrenceNumber;
            }
            else
            {
                recurrenceData.TotalOccurrencesSynced = occurrenceNumber;
                // The next sync is scheduled IncrementInOccurrences past the start of the current
                // window. Example: occurrenceNumber 30, MaxOccurrences 10, increment 3 gives
                // occurrence 23.
                recurrenceData.NextSyncDate = GetNthOccurrenceDate(
                    recurrenceData,
                    occurrenceNumber - recurrenceBaseData.MaxOccurrences
                    + recurrenceBaseData.IncrementInOccurrences);
                recurrenceData.TellerixPatternEndTime = patternEndDate.Value;
            }
        }
        /// <summary>
        /// The process end dates for end date only pattern.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence data.
        /// </param>
        /// <param name="maxOccurrences">
        /// The max occurrences.
        /// </param>
        /// <param name="alreadySyncedOccurrences">
        /// The already synced occurrences.
        /// </param>
        /// <param name="patternEndDate">
        /// The pattern end date.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static List<DateTime> ProcessEndDatesForEndDateOnlyPattern(OLEventRecurrenceData recurrenceData, int maxOccurrences,  int alreadySyncedOccurrences, DateTime patternEndDate)
        {
            var endDateList = new List<DateTime>();
            // Batches step MaxOccurrences - 1 occurrences, the same as in the never-ending case.
            // The final entry is always the series end date, even if the last step fell short of
            // it.
            int oneBatch = maxOccurrences - 1;
            int occurrenceNumberForEndDate = alreadySyncedOccurrences + oneBatch;
            DateTime? endDate = GetNthOccurrenceDate(recurrenceData, occurrenceNumberForEndDate);
            while (endDate.HasValue && endDate.Value < patternEndDate)
            {
                endDateList.Add(endDate.Value);
                occurrenceNumberForEndDate += oneBatch;
                endDate = GetNthOccurrenceDate(recurrenceData, occurrenceNumberForEndDate);
            }

            endDateList.Add(patternEndDate);
            return endDateList;
        }

        /// <summary>
        /// The filter exceptions.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence data.
        /// </param>
        internal static void FilterExceptions(OLEventRecurrenceData recurrenceData)
        {
            // With no exceptions there is nothing to filter. A missing end time also leaves all
            // exceptions in place.
            if (recurrenceData.DeletedOccurrences.Count == 0 && recurrenceData.ModifiedOccurrences.Count == 0)
            {
                return;
            }

            if (!recurrenceData.TellerixPatternEndTime.HasValue)
            {
                return;
            }

            // This section takes care of the following scenario-
            // This is a special case where the end date is not montly nthday, yearly pattern. Here the end date
            // is calculated from the event start date which sometimes can turn out to be greater than the 
            // last occurrence date in the series. e.g. Consider the series below-
            //   a. start date = Aug 31, 2013 (monthly pattern that ends 10 times)
            //   b. end dates = [Oct 31, 2013, Dec 31, 2013, Jan 31, 2014]
            //   c. exceptions = [Nov 30, 2013, Dec 15, 2013]
            // 
            //   When sending the series in outlook, there is no event instance with start date Nov 31
            //   But we will receive exception details for start date = Nov 31. We checked this behaviour
            //   on Outlook 2003.
            // 
            //   Exceptions are send using start date, so we remove any exception that is greater than the
            //   series end date to avoid sending unwanted exceptions to TELLERIX

            DateTime endDate = recurrenceData.TellerixPatternEndTime.Value;
            // When there are several batches, the whole range up to the last batch end is kept,
            // not just the first batch.
            if (recurrenceData.EndDateList != null && recurrenceData.EndDateList.Count > 1)
            {
                endDate = recurrenceData.EndDateList[recurrenceData.EndDateList.Count - 1];
            }

            // Remove excess deleted exceptions
            recurrenceData.DeletedOccurrences.RemoveWhere(element => element.Date > endDate);

            // Remove excess modified exceptions
            foreach (var element in recurrenceData.ModifiedOccurrences.Where(element => element.Key.Date > endDate).ToList())
            {
                // The matches are copied with ToList first because removing entries while
                // enumerating the dictionary would throw.
                recurrenceData.ModifiedOccurrences.Remove(element.Key);
            }
        }

        /// <summary>
        /// Gets the max occurrence date.
        /// </summary>
        /// <param name="recurrencePattern">The recurrence pattern.</param>
        /// <param name="alreadySyncedOccurrences">
        /// The already synced occurrences.
        /// </param>
        /// <param name="maxOccurencesToSync">The max occurences to sync.</param>
        /// <param name="occurrenceNumberForEndDate">The occurrence number for end date.</param>
        /// <returns>
        /// Return the ocurrence count and date
        /// </returns>
        internal static DateTime? GetMaxOccurrenceDate(OLEventRecurrenceData recurrencePattern, int alreadySyncedOccurrences, int maxOccurencesToSync, ref int occurrenceNumberForEndDate)
        {
            // Starting from the last synced occurrence, this finds the occurrence nearest today
            // (n) and returns the date MaxOccurrences - 1 occurrences later.
            // occurrenceNumberForEndDate receives that occurrence number.
            DateTime? nthOccurenceDate = GetNthOccurrenceDate(recurrencePattern, alreadySyncedOccurrences);
            if (!nthOccurenceDate.HasValue)
            {
                return null;
            }

            int n = alreadySyncedOccurrences;
            DateTime? n2 = null;

            // Past start: walk forward until reaching today or the series end time, whichever
            // comes first.
            if (nthOccurenceDate.Value < DateTime.Today.Date)
            {
                do
                {
                    n2 = GetNthOccurrenceDate(recurrencePattern, ++n);

                    if (!n2.HasValue)
                    {
                        break;
                    }

                    if (!(n2.Value.Date < DateTime.Today))
                        break;

                    if (!recurrencePattern.TellerixPatternEndTime.HasValue)
                        break;
                }
                while (n2.Value.Date < recurrencePattern.TellerixPatternEndTime);

                // If the walk went past the series end time, it is clamped to that end time and n
                // steps back to the last occurrence within it.
                if (n2 > recurrencePattern.TellerixPatternEndTime)
                {
                    n2 = recurrencePattern.TellerixPatternEndTime;
                    n--;
                }
            }
            else if (nthOccurenceDate.Value > DateTime.Today.Date)
            {
                // Future start: walk back while dates stay after today, but never below occurrence
                // 1.
                do
                {
                    n2 = GetNthOccurrenceDate(recurrencePattern, --n);

                    if (!n2.HasValue)
                    {
                        break;
                    }
                }
                while (n2.Value.Date > DateTime.Today && n > 1);

                if (n2.HasValue)
                {
                    // The backward walk may overshoot into the past, so this steps forward again
                    // to the first occurrence on or after today.
                    if (n2.Value.Date < DateTime.Today)
                    {
                        n2 = GetNthOccurrenceDate(recurrencePattern, ++n);
                    }
                }
            }
            else
            {
                n2 = nthOccurenceDate;
            }

            if (!n2.HasValue)
            {
                return null;
            }

            // The window includes occurrence n itself, so the end is n + max - 1. Example: n 5 and
            // max 10 gives occurrence 14.
            occurrenceNumberForEndDate = n + maxOccurencesToSync - 1;

            // In case monthly and yearly pattern when there is no previously synced
            // occurrence. Then nth occrurrence date can be today. On the last occurrence date do not want to include 
            // the event for that day as we will get the end date in next payload as tellerix pattern end time and 
            // we will end up creating duplicate event instance for first occurrence of end date to tellerix. 
            // hence incrementing occurrenceNumberForEndDate by 1 such that  GetNthOccurrenceDate will return the end date.
            if (ExcludeTodayOccurrence(recurrencePattern, n2))
            {
                occurrenceNumberForEndDate = occurrenceNumberForEndDate + 1;
            }

            DateTime? endDate = GetNthOccurrenceDate(recurrencePattern, occurrenceNumberForEndDate);
            if (endDate.HasValue
                && recurrencePattern.RecurrenceBaseData.RecurrenceEndKind != OLPatternEndKind.NoEndDate
                && endDate > recurrencePattern.TellerixPatternEndTime)
            {
                // A bounded series whose window passes its end is cut at the series end time, and
                // the count falls back to n.
                occurrenceNumberForEndDate = n;
                return recurrencePattern.TellerixPatternEndTime;
            }

            // Throws if the pattern has no date for the end occurrence.
            return endDate.Value;
        }

        /// <summary>
        /// The exclude today occurrence.
        /// </summary>
        /// <param name="recurrencePattern">
        /// The recurrence pattern.
        /// </param>
        /// <param name="futureOccurrenceFromToday">
        /// The future Occurrence From Today.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        internal static bool ExcludeTodayOccurrence(OLEventRecurrenceData recurrencePattern, DateTime? futureOccurrenceFromToday)
        {
            // True only for an occurrence dated today whose local start time has already passed.
            return futureOccurrenceFromToday != null
                   && futureOccurrenceFromToday.Value == DateTime.Today.Date
                   && (recurrencePattern.RecurrenceBaseData.RecurrenceStartDateTime.ToLocalTime().TimeOfDay
                       < DateTime.Now.TimeOfDay);
        }

        /// <summary>
        /// The get nth occurrence date.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence pattern.
        /// </param>
        /// <param name="n">
        /// The n.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static DateTime? GetNthOccurrenceDate(OLEventRecurrenceData recurrenceData, int n)
        {
            return GetNthOccurrenceDate(recurrenceData, n, false);
        }

        /// <summary>
        /// The get nth occurrence date.
        /// </summary>
        /// <param name="recurrenceData">
        /// The recurrence pattern.
        /// </param>
        /// <param name="n">
        /// The ith occurrence.
        /// </param>
        /// <param name="getInUtc">
        /// Calculate in UTC time.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static DateTime? GetNthOccurrenceDate(OLEventRecurrenceData recurrenceData, int n, bool getInUtc)
        {
            DateTime? startTime = null;

            // Assuming start date time as of time date and not time span, when
            // calculating the recurrence pattern occurrences.
            switch (recurrenceData.RecurrenceType)
            {
                case OLPatternType.RecursDaily:
                    startTime = GetNthDailyOccurrenceDate(recurrenceData, n);
                    break;

                case OLPatternType.RecursWeekdays:
                    startTime = GetNthWeeklyOccurrenceDate(recurrenceData, n);
                    break;
                case OLPatternType.RecursWeekly:
                    startTime = GetNthWeeklyOccurrenceDate(recurrenceData, n);
                    break;

                case OLPatternType.RecursMonthly:
                    startTime = GetNthMonthlyOccurrenceDate(recurrenceData, n);
                    break;
                case OLPatternType.RecursMonthlyNth:
                    startTime = GetNthMonthlyNthOccurrenceDate(recurrenceData, n);
                    break;

                case OLPatternType.RecursYearly:
                    startTime = GetNthYearlyOccurrenceDate(recurrenceData, n);
                    break;
                case OLPatternType.RecursYearlyNth:
                    startTime = GetNthYearlyNthOccurrenceMonth(recurrenceData, n);
                    break;
            }

            if (startTime != null)
            {
                if (getInUtc)
                {
                    // In the UTC mode the date part is taken directly, with no offset adjustment.
                    return startTime.Value.Date;
                }

                // Offsets are compared so that a date whose daylight-saving offset differs from
                // the series start's offset is shifted by the difference before the day is taken.
                TimeSpan originalUtcOffset = recurrenceData.RecurrenceBaseData.RecurrenceStartDateTime - recurrenceData.RecurrenceBaseData.RecurrenceStartDateTime.ToLocalTime();
                TimeSpan startDayUtcOffset = startTime.Value - startTime.Value.ToLocalTime();
                if (originalUtcOffset.Equals(startDayUtcOffset))
                {
                    return startTime.Value.ToLocalTime().Date;
                }

                TimeSpan diff = startDayUtcOffset - originalUtcOffset;
                return startTime.Value.ToLocalTime().AddHours(diff.TotalHours).Date;
            }

            return null;
        }

        /// <summary>
        /// Returns the correct Nth date for a daily pattern.
        /// </summary>
        /// <param name="recurrencePattern">
        /// The recurrence pattern.
        /// </param>
        /// <param name="n">
        /// The n -th occurence in daily pattern.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static DateTime? GetNthDailyOccurrenceDate(OLEventRecurrenceData recurrencePattern, int n)
        {
            ErrorCheck.NotNull(recurrencePattern, "recurrencePattern");

            if (n <= 0)
            {
                return null;
            }

            if (n == 1)
            {
                return recurrencePattern.RecurrenceBaseData.RecurrenceStartDateTime;
            }

            return recurrencePattern.RecurrenceBaseData.RecurrenceStartDateTime.AddDays(
                recurrencePattern.RecurrenceBaseData.RecurrenceInterval * (n - 1));
        }

        /// <summary>
        /// Returns the correct Nth date for a weekday or weekly pattern.
        /// </summary>
        /// <param name="recurrencePattern">
        /// The recurrence pattern.
        /// </param>
        /// <param name="n">
        /// The n.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static DateTime? GetNthWeeklyOccurrenceDate(OLEventRecurrenceData recurrencePattern, int n)
        {
            ErrorCheck.NotNull(recurrencePattern, "recurrencePattern    ");

            ErrorCheck.NotNull(recurrencePattern.WeeklyData, "WeeklyData");

            if (n <= 0)
            {
                return null;
            }

            if (n == 1)
            {
                return recurrencePattern.WeeklyData.RecurrenceStartDateTime;
            }

            const int DayInRecurrence = 7;
            // An interval of zero or one both mean every week.
            int interval = recurrencePattern.WeeklyData.RecurrenceInterval <= 1
                               ? 1
                               : recurrencePattern.WeeklyData.RecurrenceInterval;

            // 2^day == size of bit mask for each DayOfWeek that describes which weekdays are valid
            // for a weekday or weekly pattern
            int validBitCount = CountBitsSet((int)recurrencePattern.WeeklyData.RecurrenceDayOfWeekMask, DayInRecurrence);

            // Start date of the recurrence pattern, will be accessed like a bit mask
            // which range from 2^0 to 2^6
            int startDayOffset = CountBitsSet((int)recurrencePattern.WeeklyData.RecurrenceDayOfWeekMask, (int)recurrencePattern.WeeklyData.RecurrenceStartDateTime.DayOfWeek);

            // Number of occurrence prior to this value
            int rangeNumber = (int)Math.Floor((double)((n - 1 + startDayOffset) / validBitCount));

            // Position in the specific range, this needs cyclic bit itteration
            int rangePosition = n + startDayOffset - (rangeNumber * validBitCount);

            int startDayPositionInWeek = (int)recurrencePattern.WeeklyData.RecurrenceStartDateTime.DayOfWeek;

            // Calculates the position of the `position`th `1` bit in a cyclic `DayInRecurrence` size bit mask
            int positionOfBitInMask = GetOccurrencePeriodPosition(0, (int)recurrencePattern.WeeklyData.RecurrenceDayOfWeekMask, DayInRecurrence, rangePosition);

            // Moves forward interval weeks for each whole week passed, then to the chosen weekday
            // relative to the start's weekday.
            DateTime startDate = recurrencePattern.WeeklyData.RecurrenceStartDateTime.AddDays(DayInRecurrence * (interval - 1) * rangeNumber + DayInRecurrence * rangeNumber + positionOfBitInMask - startDayPositionInWeek);

            return startDate;
        }

        /// <summary>
        /// Returns the correct Nth day for a Monthly pattern.
        /// </summary>
        /// <param name="recurrencePattern">
        /// The recurrence pattern.
        /// </param>
        /// <param name="n">
        /// The The ith occurrence.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static DateTime? GetNthMonthlyOccurrenceDate(OLEventRecurrenceData recurrencePattern, int n)
        {
            ErrorCheck.NotNull(recurrencePattern, "recurrencePattern");

            if (n <= 0)
            {
                return null;
            }

            if (n == 1)
            {
                return recurrencePattern.RecurrenceBaseData.RecurrenceStartDateTime;
            }

            return recurrencePattern.RecurrenceBaseData.RecurrenceStartDateTime.AddMonths(
                recurrencePattern.RecurrenceBaseData.RecurrenceInterval * (n - 1));
        }

        /// <summary>
        /// Returns an approximate Nth date for a Monthly pattern on the Nth day of the month
        /// (like: Second Friday of every other month), using the last day of the occurrence month.
        /// </summary>
        /// <param name="recurrencePattern">
        /// The recurrence pattern.
        /// </param>
        /// <param name="n">
        /// The The ith occurrence.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static DateTime? GetNthMonthlyNthOccurrenceDate(OLEventRecurrenceData recurrencePattern, int n)
        {
            ErrorCheck.NotNull(recurrencePattern, "recurrencePattern");

            if (n <= 0)
            {
                return null;
            }

            DateTime startDate = recurrencePattern.RecurrenceBaseData.RecurrenceStartDateTime;
            // Lands on the last day of the target month, not the Nth weekday. This is an upper
            // bound on the real occurrence date, and FilterExceptions deals with dates beyond the
            // real end.
            startDate = startDate.AddMonths(recurrencePattern.RecurrenceBaseData.RecurrenceInterval * (n - 1));

            // Get a Calendar for the current culture.
            Calendar calendar = CultureInfo.CurrentCulture.Calendar;
            int daysInMonth = calendar.GetDaysInMonth(startDate.Year, startDate.Month);
            // AddMonths clamps the day of the month, for example Aug 31 + 1 month gives Sep 30,
            // and this then moves to the month's last day.
            startDate = startDate.AddDays(daysInMonth - startDate.Day);
            return startDate;
        }

        /// <summary>
        /// Returns the correct Nth day for a Yearly pattern.
        /// </summary>
        /// <param name="recurrencePattern">
        /// The recurrence pattern.
        /// </param>
        /// <param name="n">
        /// The ith occurrence.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static DateTime? GetNthYearlyOccurrenceDate(OLEventRecurrenceData recurrencePattern, int n)
        {
            ErrorCheck.NotNull(recurrencePattern, "recurrencePattern");

            ErrorCheck.Assert(
                recurrencePattern.RecurrenceType == OLPatternType.RecursYearly,
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Occurrence calculation for {0} pattern called on {1} pattern type.",
                    OLPatternType.RecursYearly,
                    recurrencePattern.RecurrenceType));

            if (n <= 0)
            {
                return null;
            }

            // No assuming that interval field will always have value 1
            return recurrencePattern.RecurrenceBaseData.RecurrenceStartDateTime.AddYears(n - 1);
        }

        /// <summary>
        /// Returns an approximate Nth date for a Yearly pattern on the Nth day,
        /// using the last day of the occurrence month.
        /// </summary>
        /// <param name="recurrencePattern">
        /// The recurrence pattern.
        /// </param>
        /// <param name="n">
        /// The The ith occurrence.
        /// </param>
        /// <returns>
        /// The <see cref="DateTime"/>.
        /// </returns>
        internal static DateTime? GetNthYearlyNthOccurrenceMonth(OLEventRecurrenceData recurrencePattern, int n)
        {
            ErrorCheck.NotNull(recurrencePattern, "recurrencePattern");

            ErrorCheck.Assert(
                recurrencePattern.RecurrenceType == OLPatternType.RecursYearlyNth,
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Occurrence calculation for {0} pattern called on {1} pattern type.",
                    OLPatternType.RecursYearlyNth,
                    recurrencePattern.RecurrenceType));

            if (n <= 0)
            {
                return null;
            }

            DateTime startDate = recurrencePattern.RecurrenceBaseData.RecurrenceStartDateTime;

            // No assuming that interval field will always have value 1
            startDate = startDate.AddYears(n - 1);
            Calendar calendar = CultureInfo.CurrentCulture.Calendar;
            int daysInMonth = calendar.GetDaysInMonth(startDate.Year, startDate.Month);
            // As with the monthly Nth-day pattern, this returns the last day of the target month.
            startDate = startDate.AddDays(daysInMonth - startDate.Day);
            return startDate;
        }

        /// <summary>
        /// Count the number of bits set in bit mask.
        /// </summary>
        /// <param name="thisMask">
        /// The this Mask.
        /// </param>
        /// <param name="maxSize">
        /// The max Size.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private static int CountBitsSet(int thisMask, int maxSize)
        {
            int count = 0;

            for (int i = 0; i < maxSize; i++)
            {
                // Adds the low bit and shifts, so only the lowest maxSize bits are counted.
                count += thisMask & 0x01;

                thisMask = thisMask >> 1;
            }

            return count;
        }

        /// <summary>
        /// Returns where maximum set bit sequence will occur when an offset is given.
        /// The maxSize restricts how long the sequences of bits in thisMask to inspect.
        /// Since masks are cyclic, when looking in the positive direction the maxSize can be
        /// specified.
        /// </summary>
        /// <param name="startOffset">
        /// The start Offset.
        /// </param>
        /// <param name="thisMask">
        /// The this Mask.
        /// </param>
        /// <param name="maxSize">
        /// The max Size.
        /// </param>
        /// <param name="periodOccurrence">
        /// The period Occurrence.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private static int GetOccurrencePeriodPosition(int startOffset, int thisMask, int maxSize, int periodOccurrence)
        {
            int sequenceCount = 0;

            for (int i = 0; i < maxSize; i++)
            {
                // This is to make it cyclic so that start offset case where startOffset+i > maxSize is handled.
                int cyclicLocation = startOffset + i;
                // Positions past maxSize wrap around. With startOffset 0, as the one caller
                // passes, this branch is never reached.
                if (cyclicLocation >= maxSize)
                {
                    cyclicLocation = maxSize - i - startOffset;
                }

                int bitValue = (int)Math.Pow(2.0, cyclicLocation);

                if ((thisMask & bitValue) == bitValue)
                {
                    sequenceCount++;
                    if (sequenceCount == periodOccurrence)
                    {
                        return i;
                    }
                }
            }

            // Returns -1 when the mask has fewer than periodOccurrence set bits.
            return -1;
        }
    }
}
