/*
 * Pairs Outlook calendar events with Tellerix event records so that sync can link items that
 * already exist on both sides. Local matching groups Outlook events by a formatted start key, then
 * compares event type, trimmed subject, duration and, for recurring masters, the full recurrence
 * pattern. Server matching turns each Outlook event into a reduced lookup record, queries the
 * session's Match, and skips Tellerix ids that are already mapped. The combined mode sends
 * recurring masters to server matching and everything else to local matching, then merges the two
 * result sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Outlook;
using Tellerix.Server;
using static Tellerix.Server.Match;
using Tellerix.Synchronization.Properties;
using log4net;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class can be used to find the matches of Outlook and TELLERIX Event Records. 
    /// </summary>
    public class EventRecordMatcher : RecordMatcher
    {

        /// <summary>
        /// Day mask that combines Monday through Friday into one value.
        /// </summary>
        public const TellerixDayofWeekMask
            TellerixDayOfWeekEveryWeekday =  TellerixDayofWeekMask.Monday
                                      | TellerixDayofWeekMask.Tuesday
                                      | TellerixDayofWeekMask.Wednesday
                                      | TellerixDayofWeekMask.Thursday
                                      | TellerixDayofWeekMask.Friday;

        #region Fields and constructors

        /// <summary>
        /// Used only by GetSalesforceMatchRecord to turn an Outlook event into a Tellerix event
        /// before the lookup record is trimmed down.
        /// </summary>
        private readonly FieldMappingRecordConverter fieldMappingRecordConverter;
        /// <summary>
        /// May be null, in which case OutlookFilter returns null.
        /// </summary>
        private readonly ISyncFilter syncFilter;

        /// <summary>
        /// Create the specialized matcher for Event sync.
        /// </summary>
        internal EventRecordMatcher(
            SyncDirection syncDirection,
            ITellerixSession tellerixSession,
            IOLSession outlookSession,
            IList<IOLSyncFolderConfiguration> syncFolders,
            SyncedMappingItemPersistence mappingPersistence,
            ILog logger,
            ISyncFilter syncFilter,
            FieldMappingRecordConverter fieldMappingRecordConverter)

            : base(
                TellerixOlEntityType.Event,
                syncDirection,
                tellerixSession,
                outlookSession,
                syncFolders,
                mappingPersistence,
                logger)
        {
            // Both collaborators are stored as given; the base class receives the Event entity
            // type and the shared session, folder and mapping arguments.
            this.syncFilter = syncFilter;
            this.fieldMappingRecordConverter = fieldMappingRecordConverter;
        }

        #endregion Fields and constructors

        #region Properties and indexers

        /// <summary>
        /// Read the appropriate filter from configuration, translate to Outlook synctax, and return the body. 
        /// </summary>
        internal override string OutlookFilter
        {
            // Null when no sync filter was supplied; otherwise the filter produces the Outlook
            // filter text.
            get { return syncFilter == null ? null : syncFilter.GetOutlookSyncFilter(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Perform Client-Side only matching on event records.
        /// </summary>
        protected override MatchResults MatchClientSide(MatchParameters matchParameters)
        {
            // An empty MatchResults is returned unchanged when nothing can be paired.
            MatchResults matchResults = new MatchResults();
            // With no records on either side no pair can exist, so the lookup caches are never
            // built.
            if (matchParameters.TellerixRecords.Count == 0 || matchParameters.OutlookRecords.Count == 0)
            {
                return matchResults;
            }

            // Build lookup caches.
            Dictionary<string, List<IOLEvent>> allDayOutlookEvents = new Dictionary<string, List<IOLEvent>>();
            // All-day and timed events are kept in separate dictionaries, so an all-day event can
            // never match a timed one even when their formatted start keys are equal.
            Dictionary<string, List<IOLEvent>> outlookEvents = new Dictionary<string, List<IOLEvent>>();
            foreach (IOLRecord record in matchParameters.OutlookRecords)
            {
                // Every Outlook record is expected to be an IOLEvent, because the result of the
                // cast is used right away.
                IOLEvent outlookEvent = record as IOLEvent;
                string whenKey = Tellerix.Server.TellerixSession.FormatSalesforceDateTime(outlookEvent.StartDate, !outlookEvent.IsAllDay);
                Dictionary<string, List<IOLEvent>> events = outlookEvent.IsAllDay ? allDayOutlookEvents : outlookEvents;
                List<IOLEvent> list = null;
                // Several Outlook events can share one start key; they collect in one list and are
                // told apart later by type, subject and duration.
                if (!events.TryGetValue(whenKey, out list))
                {
                    list = new List<IOLEvent>();
                    events.Add(whenKey, list);
                }
                list.Add(outlookEvent);
            }

            // Loop through all salesforce records and attempt to find a match
            int unmatchedCount = matchParameters.OutlookRecords.Count;
            // The outer loop stops early once unmatchedCount reaches zero. The counter drops by
            // one for each accepted or provisional pairing, so it can end before every Tellerix
            // record has been visited.
            for (int index = 0; index < matchParameters.TellerixRecords.Count && unmatchedCount > 0; ++index)
            {
                ITellerixRecord tellerixRecord = matchParameters.TellerixRecords[index];
                TellerixEvent tellerixEvent = tellerixRecord as TellerixEvent;
                Dictionary<string, List<IOLEvent>> events = tellerixEvent.IsAllDay ? allDayOutlookEvents : outlookEvents;
                List<IOLEvent> outlookItems = null;
                // If we didn't find any events with the start date of this tellerix event, then there is no match
                if (!events.TryGetValue(
                        Tellerix.Server.TellerixSession.FormatSalesforceDateTime(tellerixEvent.StartDate, !tellerixEvent.IsAllDay),
                        out outlookItems))
                {
                    // With no Outlook event at the same start key this Tellerix event stays
                    // unpaired.
                    continue;
                }

                string tellerixSubject = tellerixEvent.Subject;
                if (!string.IsNullOrEmpty(tellerixSubject))
                {
                    tellerixSubject = tellerixSubject.Trim();
                }

                bool matched = false;
                // Holds a provisional pair: an Outlook pattern master with no end date that
                // matches in every other way. It is used only when no definite match is found for
                // this Tellerix event.
                KeyValuePair<IOLRecord, ITellerixRecord>? match = (null);

                // The scan ends as soon as matched is true, which happens only for a definite
                // match; a provisional match leaves matched false so the search goes on.
                for (int cacheIndex = 0; cacheIndex < outlookItems.Count && !matched; ++cacheIndex)
                {
                    IOLEvent outlookItem = outlookItems[cacheIndex];
                    // A single event and a recurring master are never paired, even with equal
                    // subject and start.
                    if (outlookItem.EventType != tellerixEvent.EventType)
                    {
                        continue;
                    }

                    // The easy case: neither are recurring.
                    // If outlook and tellerix subject matches, then we are done!
                    string outlookSubject = outlookItem.Subject;
                    // Two empty subjects count as equal, but an empty subject never equals a
                    // non-empty one.
                    if (string.IsNullOrEmpty(outlookSubject) && string.IsNullOrEmpty(tellerixSubject))
                    {
                        matched = true;
                    }
                    else if (string.IsNullOrEmpty(outlookSubject) || string.IsNullOrEmpty(tellerixSubject))
                    {
                        matched = false;
                    }
                    else
                    {
                        // The comparison ignores case, so " Call " in Tellerix and "call" in
                        // Outlook match after trimming.
                        matched = outlookSubject.Trim().Equals(tellerixSubject, StringComparison.OrdinalIgnoreCase);
                    }

                    // A different duration rules out the pair whatever the subject gave.
                    if (outlookItem.Duration != tellerixEvent.Duration)
                    {
                        matched = false;
                    }

                    if (matched)
                    {
                        // The subject and duration result is reset here, so that only the
                        // recurrence rules below decide the outcome.
                        matched = false;
                        // Pattern masters must also agree on the full recurrence pattern through
                        // RecurringEventsMatch; single events need no further check.
                        if (outlookItem.EventType == EventType.NonRecurring
                            || (outlookItem.EventType == EventType.PatternMaster
                                && RecurringEventsMatch(outlookItem, tellerixEvent)))
                        {
                            // This is the proper match.
                            matched = outlookItem.EventType == EventType.NonRecurring
                                      ||
                                      (outlookItem.EventType == EventType.PatternMaster
                                       && !outlookItem.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind
                                           .Equals(OLPatternEndKind.NoEndDate));
                            // A single event, or a master whose pattern has an end, is a definite
                            // match. A master with no end date is only kept as a provisional
                            // match.
                            if (matched)
                            {
                                // The Outlook item is taken out of its cache list so no later
                                // Tellerix event can claim it. No index adjustment is needed
                                // because matched ends the inner loop.
                                outlookItems.RemoveAt(cacheIndex);
                                ((ICollection<KeyValuePair<IOLRecord, ITellerixRecord>>)matchResults.MatchList).Add(
                                    new KeyValuePair<IOLRecord, ITellerixRecord>(outlookItem,
                                                                             tellerixEvent));
                            }
                            else if (match == null)
                            {
                                // Post-decrementing the index makes the loop's ++ land on the same
                                // slot, which now holds the next item. For example, with [A, B, C]
                                // and B removed at index 1, the index becomes 0 and then 1, so C
                                // is checked next.
                                outlookItems.RemoveAt(cacheIndex--);
                                match = new KeyValuePair<IOLRecord, ITellerixRecord>(outlookItem, tellerixEvent);
                            }
                            // The counter drops for provisional pairs as well as definite ones.
                            --unmatchedCount;
                        }
                        else if (outlookItem.EventType == EventType.PatternOccurrence)
                        {
                            throw new NotImplementedException();
                        }
                    }
                }

                // The provisional pair is recorded only if the scan ended without a definite match
                // for this Tellerix event.
                if (!matched && match != null)
                {
                    ((ICollection<KeyValuePair<IOLRecord, ITellerixRecord>>)matchResults.MatchList).Add(match.Value);
                }
            }

            // We are done, return the results.
            return matchResults;
        }

        /// <summary>
        /// Perform Outlook to Salesforce only matching on event records. 
        /// </summary>
        protected override MatchResults MatchOutlookToSalesforce(MatchParameters matchParameters)
        {
            // Results are filled in by index against matchParameters.OutlookRecords; Tellerix
            // records in matchParameters are not read here.
            MatchResults matchResults = new MatchResults();

            // Build the lookup caches.
            Dictionary<TellerixRecordId, TellerixRecordId> mappedTellerixIds = MappingPersistence.GetAllMappedTellerixIds();

            // The mapped ids are loaded before this check, so that read happens even when there
            // are no Outlook records.
            if (matchParameters.OutlookRecords.Count == 0)
            {
                return matchResults;
            }

            // The loop below reads OutlookRecords by result index, so this list must keep the same
            // order and count as OutlookRecords.
            IList<ITellerixRecord> lookupRecords = new List<ITellerixRecord>();
            // The foreach casts each record to IOLEvent, so a record of another type throws
            // InvalidCastException here.
            foreach (IOLEvent outlookEvent in matchParameters.OutlookRecords)
            {
                // Convert the record, and build a lookup record for match.
                ITellerixEvent lookupEvent = GetSalesforceMatchRecord(outlookEvent);

                // Rules for recurring events:
                if (outlookEvent.EventType == EventType.PatternMaster)
                {
                    // For a master with no end date, the end-date field is taken out of the lookup
                    // so it does not take part in the server-side match.
                    if (outlookEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndKind.Equals(OLPatternEndKind.NoEndDate))
                    {
                        // This is the easy case, always prefer records without end date no dates. We can just strip the
                        // end date from the match without any risk.
                        lookupEvent.RemoveField("RECURRENCEENDDATEONLY");
                    }
                }

                // Exactly one lookup record is added for each Outlook event, which keeps the two
                // lists aligned by index.
                lookupRecords.Add(lookupEvent);
            }

            // The default of true stays only if reading the setting throws before the assignment;
            // the using block disposes the configuration setter afterwards.
            bool syncPrivateRecords = true;
            using (ILocalAdvancedOptionsConfigurationSetter localAdvancedOptionsConfig =
                new ConfigurationProvider().GetLocalAdvancedOptionsConfigurationSetter())
            {
                // The per-entity setting for events is passed to Match together with the lookup
                // records.
                syncPrivateRecords = localAdvancedOptionsConfig.GetSyncPrivateRecords(TellerixOlEntityType.Event);
            }

            // Lookup matches from Salesforce
            MatchResult[] tellerixMatchResults = this.TellerixSession.Match<MatchResult>(
                lookupRecords, syncPrivateRecords);
            // A null reply is treated as no matches, not as an error.
            if (tellerixMatchResults == null)
            {
                return matchResults;
            }

            // Build up the result
            for (int index = 0; index < tellerixMatchResults.Length; ++index)
            {
                MatchResult tellerixMatchResult = tellerixMatchResults[index];
                // A failed result is logged with its first error, or an empty string if it lists
                // none, and that Outlook event stays unpaired.
                if (!tellerixMatchResult.Success)
                {
                    string error = string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.LandanorMatchError,
                        SyncEntityType,
                        tellerixMatchResult.Errors.Count > 0 ? tellerixMatchResult.Errors[0] : string.Empty);
                    Logger.Error(error);
                }
                else
                {
                    // The first returned record that is not already mapped wins; the rest are
                    // ignored.
                    foreach (ITellerixRecord tellerixRecord in tellerixMatchResult.Records)
                    {
                        if (!mappedTellerixIds.ContainsKey(tellerixRecord.Id))
                        {
                            // The result index selects the Outlook record, relying on the reply
                            // holding one result per lookup record in the same order.
                            matchResults.MatchList[matchParameters.OutlookRecords[index]] = tellerixRecord;
                            // Marking the id now stops a later Outlook event in this same reply
                            // from taking the same Tellerix record.
                            mappedTellerixIds[tellerixRecord.Id] = tellerixRecord.Id;
                            break;
                        }
                    }
                }
            }
            return matchResults;
        }

        protected override MatchResults MatchSyncBothWays(MatchParameters matchParameters)
        {
            // Pattern masters go to server matching and all other records go to local matching.
            IList<IOLRecord> oneAndRecurringEvents = new List<IOLRecord>();
            IList<IOLRecord> otherEvents = new List<IOLRecord>();
            foreach (IOLRecord r in matchParameters.OutlookRecords)
            {
                // Only OLEvent instances whose type is PatternMaster are treated as recurring.
                OLEvent e = r as OLEvent;
                if (e != null && e.EventType == EventType.PatternMaster)
                {
                    oneAndRecurringEvents.Add(e);
                }
                else
                {
                    otherEvents.Add(e);
                }
            }

            MatchResults matchResults = new MatchResults();
            if (otherEvents.Count > 0)
            {
                MatchParameters tmp = new MatchParameters(otherEvents, matchParameters.TellerixRecords);
                // Local matching runs against the full Tellerix record list from the caller.
                matchResults = MatchClientSide(tmp);
            }

            if (oneAndRecurringEvents.Count > 0)
            {
                // An empty Tellerix list is passed because MatchOutlookToSalesforce ignores it and
                // queries the server itself.
                MatchResults tmp = MatchOutlookToSalesforce(
                    new MatchParameters(oneAndRecurringEvents, new List<ITellerixRecord>()));

                if (otherEvents.Count == 0)
                {
                    // With no local matches to merge, the server results are returned directly.
                    return tmp;
                }
                // Server pairs are added into the local results so the caller gets both sets in
                // one MatchResults.
                matchResults.Merge(tmp);
            }

            return matchResults;
        }

        #endregion Methods

        #region Helper methods

        /// <summary>
        /// Decide whether recurring events are exactly the same, i.e. have the same start time, end time and recurrence pattern.
        /// </summary>
        /// <returns>
        /// True - This event is a match.
        /// False - This event is not a match.
        /// </returns>
        private static bool RecurringEventsMatch(IOLEvent outlookEvent, ITellerixEvent tellerixEvent)
        {
            // Unequal durations end the check before the pattern conversion is done.
            if (outlookEvent.Duration != tellerixEvent.Duration)
            {
                return false;
            }

            // Convert the Salesforce event to an outlook event for analysis
            IOLEvent convertedOutlookEvent = (IOLEvent)OLRecordFactory.Create(OLEntityType.Event);
            SalesforceToOutlookRecurringEventPatternConverter.ValidateAndConvert(tellerixEvent, convertedOutlookEvent);

            // Different pattern types, such as weekly against monthly, never match.
            if (outlookEvent.RecurrenceData.RecurrenceType != convertedOutlookEvent.RecurrenceData.RecurrenceType)
            {
                return false;
            }

            // Each case compares the interval, then the end date, then the fields that define that
            // pattern type; the first difference returns false.
            switch (outlookEvent.RecurrenceData.RecurrenceType)
            {
                // A daily pattern is defined only by its interval and end date.
                case OLPatternType.RecursDaily:
                    {
                        OLPatternDailyData o = outlookEvent.RecurrenceData.DailyData;
                        OLPatternDailyData s = convertedOutlookEvent.RecurrenceData.DailyData;
                        if (o.RecurrenceInterval != s.RecurrenceInterval)
                        {
                            return false;
                        }

                        // End dates are compared only when the Outlook pattern has an end; with no
                        // end date, whatever end the converted Tellerix pattern carries is
                        // ignored.
                        if (!o.RecurrenceEndKind.Equals(OLPatternEndKind.NoEndDate))
                        {
                            // Compare the recurrence end dates
                            DateTime? oDate = o.RecurrenceEndDateOnly;
                            DateTime? sDate = s.RecurrenceEndDateOnly;
                            // Both end dates must be present or both missing, and equal when
                            // present. A value on one side and none on the other fails.
                            if (oDate.HasValue != sDate.HasValue
                                || (oDate.HasValue && !oDate.Value.Equals(sDate.Value)))
                            {
                                return false;
                            }
                        }
                    }
                    break;

                case OLPatternType.RecursWeekly:
                    {
                        // Weekly patterns also compare the day-of-week mask, so Monday and
                        // Wednesday every week does not match Monday every week.
                        OLPatternWeeklyData o = outlookEvent.RecurrenceData.WeeklyData;
                        OLPatternWeeklyData s = convertedOutlookEvent.RecurrenceData.WeeklyData;
                        if (o.RecurrenceInterval != s.RecurrenceInterval)
                        {
                            return false;
                        }

                        if (!o.RecurrenceEndKind.Equals(OLPatternEndKind.NoEndDate))
                        {
                            // Compare the recurrence end dates
                            DateTime? oDate = o.RecurrenceEndDateOnly;
                            DateTime? sDate = s.RecurrenceEndDateOnly;
                            if (oDate.HasValue != sDate.HasValue
                                || (oDate.HasValue && !oDate.Value.Equals(sDate.Value)))
                            {
                                return false;
                            }
                        }

                        // Compare the recurrence mask
                        if (o.RecurrenceDayOfWeekMask != s.RecurrenceDayOfWeekMask)
                        {
                            return false;
                        }
                    }
                    break;

                // Very similar to the weekly pattern and the recurrence pattern
                // is nearly the same as Weekly
                case OLPatternType.RecursWeekdays:
                    {
                        // Weekday patterns read WeekdaysData but compare the same fields as weekly
                        // patterns, including the mask.
                        OLPatternWeeklyData o = outlookEvent.RecurrenceData.WeekdaysData;
                        OLPatternWeeklyData s = convertedOutlookEvent.RecurrenceData.WeekdaysData;
                        if (o.RecurrenceInterval != s.RecurrenceInterval)
                        {
                            return false;
                        }

                        if (!o.RecurrenceEndKind.Equals(OLPatternEndKind.NoEndDate))
                        {
                            // Compare the recurrence end dates
                            DateTime? oDate = o.RecurrenceEndDateOnly;
                            DateTime? sDate = s.RecurrenceEndDateOnly;
                            if (oDate.HasValue != sDate.HasValue
                                || (oDate.HasValue && !oDate.Value.Equals(sDate.Value)))
                            {
                                return false;
                            }
                        }

                        // Compare the recurrence mask
                        if (o.RecurrenceDayOfWeekMask != s.RecurrenceDayOfWeekMask)
                        {
                            return false;
                        }
                    }
                    break;

                case OLPatternType.RecursMonthly:
                    {
                        // Absolute monthly patterns also compare the day of month, so the 15th
                        // does not match the 16th.
                        OLPatternMonthlyAbsoluteData o = outlookEvent.RecurrenceData.MonthlyAbsoluteData;
                        OLPatternMonthlyAbsoluteData s = convertedOutlookEvent.RecurrenceData.MonthlyAbsoluteData;
                        if (o.RecurrenceInterval != s.RecurrenceInterval)
                        {
                            return false;
                        }

                        if (!o.RecurrenceEndKind.Equals(OLPatternEndKind.NoEndDate))
                        {
                            // Compare the recurrence end dates
                            DateTime? oDate = o.RecurrenceEndDateOnly;
                            DateTime? sDate = s.RecurrenceEndDateOnly;
                            if (oDate.HasValue != sDate.HasValue
                                || (oDate.HasValue && !oDate.Value.Equals(sDate.Value)))
                            {
                                return false;
                            }
                        }

                        // Compare the day of month field.
                        if (o.RecurrenceDayOfMonth != s.RecurrenceDayOfMonth)
                        {
                            return false;
                        }
                    }
                    break;

                case OLPatternType.RecursMonthlyNth:
                    {
                        // Relative monthly patterns compare both the week index and the day mask;
                        // these two together pick, for example, the second Tuesday.
                        OLPatternMonthlyRelativeData o = outlookEvent.RecurrenceData.MonthlyRelativeData;
                        OLPatternMonthlyRelativeData s = convertedOutlookEvent.RecurrenceData.MonthlyRelativeData;
                        if (o.RecurrenceInterval != s.RecurrenceInterval)
                        {
                            return false;
                        }

                        if (!o.RecurrenceEndKind.Equals(OLPatternEndKind.NoEndDate))
                        {
                            // Compare the recurrence end dates
                            DateTime? oDate = o.RecurrenceEndDateOnly;
                            DateTime? sDate = s.RecurrenceEndDateOnly;
                            if (oDate.HasValue != sDate.HasValue
                                || (oDate.HasValue && !oDate.Value.Equals(sDate.Value)))
                            {
                                return false;
                            }
                        }

                        // Compare the day of week index.
                        if (o.RecurrenceDayOfWeekIndex != s.RecurrenceDayOfWeekIndex)
                        {
                            return false;
                        }

                        // Compare the recurrence mask
                        if (o.RecurrenceDayOfWeekMask != s.RecurrenceDayOfWeekMask)
                        {
                            return false;
                        }
                    }
                    break;

                case OLPatternType.RecursYearly:
                    {
                        // Absolute yearly patterns compare both the day of month and the month of
                        // year.
                        OLPatternYearlyAbsoluteData o = outlookEvent.RecurrenceData.YearlyAbsoluteData;
                        OLPatternYearlyAbsoluteData s = convertedOutlookEvent.RecurrenceData.YearlyAbsoluteData;

                        if (o.RecurrenceInterval != s.RecurrenceInterval)
                        {
                            return false;
                        }

                        if (!o.RecurrenceEndKind.Equals(OLPatternEndKind.NoEndDate))
                        {
                            // Compare the recurrence end dates
                            DateTime? oDate = o.RecurrenceEndDateOnly;
                            DateTime? sDate = s.RecurrenceEndDateOnly;
                            if (oDate.HasValue != sDate.HasValue
                                || (oDate.HasValue && !oDate.Value.Equals(sDate.Value)))
                            {
                                return false;
                            }
                        }

                        // Compare the day of month field.
                        if (o.RecurrenceDayOfMonth != s.RecurrenceDayOfMonth)
                        {
                            return false;
                        }

                        // Compare the month of year
                        if (o.RecurrenceMonthOfYear != s.RecurrenceMonthOfYear)
                        {
                            return false;
                        }
                    }
                    break;

                case OLPatternType.RecursYearlyNth:
                    {
                        // Relative yearly patterns compare the week index, the month and the day
                        // mask.
                        OLPatternYearlyRelativeData o = outlookEvent.RecurrenceData.YearlyRelativeData;
                        OLPatternYearlyRelativeData s = convertedOutlookEvent.RecurrenceData.YearlyRelativeData;

                        if (o.RecurrenceInterval != s.RecurrenceInterval)
                        {
                            return false;
                        }

                        if (!o.RecurrenceEndKind.Equals(OLPatternEndKind.NoEndDate))
                        {
                            // Compare the recurrence end dates
                            DateTime? oDate = o.RecurrenceEndDateOnly;
                            DateTime? sDate = s.RecurrenceEndDateOnly;
                            if (oDate.HasValue != sDate.HasValue
                                || (oDate.HasValue && !oDate.Value.Equals(sDate.Value)))
                            {
                                return false;
                            }
                        }

                        // Compare the day of week index
                        if (o.RecurrenceDayOfWeekIndex != s.RecurrenceDayOfWeekIndex)
                        {
                            return false;
                        }

                        // Compare the month of year
                        if (o.RecurrenceMonthOfYear != s.RecurrenceMonthOfYear)
                        {
                            return false;
                        }

                        // Compare the day of week mask
                        if (o.RecurrenceDayOfWeekMask != s.RecurrenceDayOfWeekMask)
                        {
                            return false;
                        }
                    }
                    break;

                default:
                    // Any other pattern type throws instead of returning false, and the exception
                    // propagates out of the local matching that called this method.
                    throw new NotSupportedException("Not Supported Recurrence");
            }

            // Reached only when every field for the pattern type agrees.
            return true;
        }

        private ITellerixEvent GetSalesforceMatchRecord(IOLEvent record)
        {
            // The full field mapping runs first; only the fields copied below are kept in the
            // lookup, so the server matches on those criteria alone.
            ITellerixEvent tellerixEvent = fieldMappingRecordConverter.ConvertToTellerixRecord(record) as ITellerixEvent;
            TellerixEvent lookupRecord = TellerixRecordFactory.Create(TellerixEntityType.Event) as TellerixEvent;
            lookupRecord.Subject = tellerixEvent.Subject;
            lookupRecord.IsAllDay = tellerixEvent.IsAllDay;
            lookupRecord.StartDate = tellerixEvent.StartDate;
            lookupRecord.EventType = tellerixEvent.EventType;

            lookupRecord.Subject = tellerixEvent.Subject != null ? tellerixEvent.Subject.Trim() : tellerixEvent.Subject;

            lookupRecord.StartDate = tellerixEvent.StartDate;
            if (!lookupRecord.IsAllDay)
            {
                // For timed events ACTIVITYDATE is set to midnight of the local calendar day,
                // marked as UTC. For example, a start of 23:00 UTC on day N at local offset +2
                // gives 01:00 on day N+1, so ACTIVITYDATE becomes day N+1 at 00:00.
                var localWhen = lookupRecord.StartDate.ToLocalTime();
                lookupRecord.SetDateTime("ACTIVITYDATE",
                                                          new DateTime(
                                                              localWhen.Year,
                                                              localWhen.Month,
                                                              localWhen.Day,
                                                              0,
                                                              0,
                                                              0,
                                                              DateTimeKind.Utc));
            }

            // Duration is part of the lookup so that events with equal start and subject but
            // different lengths are kept apart.
            lookupRecord.Duration = tellerixEvent.Duration;
            lookupRecord.IsAllDay = tellerixEvent.IsAllDay;

            // Recurrence fields are copied only for masters, so single events are looked up
            // without pattern data; the caller may then remove the end date again.
            if (lookupRecord.EventType == EventType.PatternMaster)
            {
                foreach (string fieldName in TellerixEventRecurrenceData.RecurrenceFields)
                {
                    lookupRecord.CopyFieldFrom(tellerixEvent, fieldName);
                }
            }

            return lookupRecord;
        }

        #endregion
    }
}
