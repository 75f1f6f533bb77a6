namespace Tellerix.Server
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text;

    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Server.Properties;
    using Tellerix.Server.SyncApi;
    using Tellerix.Util.Common;

    #endregion Using directives

    /// <summary>
    /// The match class implements the methods responsible for 
    /// identifying corresponding records between Salesforce and
    /// Outlook.
    /// </summary>
    public class Match
    {
        /// <summary>
        /// Max limit for number of OR conditions in SOQL query.
        /// </summary>
        private const int MaximumSupportedSoqlConditionSize = 100;

        /// <summary>
        /// Max limit for SOQL query size in number of charachters.
        /// </summary>
        private const int MaximumSoqlQueryTextSize = 9900;

        /// <summary>
        /// Max limit for number of requests per SOQL query.
        /// </summary>
        private const int MaximumRequestsPerSoqlQuery = 30;

        /// <summary>
        /// SOQL query format string for fetching events.
        /// </summary>
        private const string SoqlQueryString =
            "select Id, ActivityDateTime, ActivityDate, Subject, DurationInMinutes, IsAllDayEvent from Event " +
            "where ({0}) and RecurrenceActivityId=null and IsRecurrence=False" +
            " and OwnerId='{1}' and IsDeleted=false and IsArchived=false";

        /// <summary>
        /// SOQL query format string for fetching events, getting all the recurring 
        /// events with their fields.
        /// </summary>
        private const string SoqlQueryStringRecurringEvents =
            "select Id, ActivityDateTime, ActivityDate, Subject, DurationInMinutes, IsAllDayEvent, IsRecurrence, RecurrenceActivityId, " +
            "RecurrenceDayOfMonth, RecurrenceDayOfWeekMask, RecurrenceInstance, RecurrenceInterval, " +
            "RecurrenceMonthOfYear, RecurrenceStartDateTime, RecurrenceType from Event " +
            "where ({0}) and OwnerId='{1}' and IsDeleted=false and IsRecurrence=true";

        /// <summary>
        /// Represents the active session.
        /// </summary>
        private readonly TellerixSession session;

        /// <summary>
        /// Keeps the session whose UserId limits every SOQL query to the caller's own events and
        /// whose command session sends the match batches.
        /// </summary>
        internal Match(TellerixSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Encapsulates the match function results.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034", Justification = "as designed")]
        public abstract class MatchResult
        {
            /// <summary>
            /// Initializes a new instance of the MatchResult class.
            /// </summary>
            protected MatchResult()
            {
                this.Success = false;
                this.Records = new List<ITellerixRecord>();
                this.Errors = new List<string>();
            }

            /// <summary>
            /// Gets or sets a value indicating whether the PIM records matching
            /// input Pim record has been found.
            /// </summary>
            /// <remarks>Get/Set method used for reading/setting values.</remarks>
            public bool Success { get; set; }

            /// <summary>
            /// Gets or sets the matching PIM records.
            /// </summary>
            /// <remarks>Get/Set method used for reading/setting values.</remarks>
            [SuppressMessage(
                "Microsoft.Design", 
                "CA1002", 
                Justification = "we need List<string> here")]
            [SuppressMessage(
                "Microsoft.Usage", 
                "CA2227", 
                Justification = "Need get/set function to read/set values.")]
            public List<ITellerixRecord> Records { get; set; }

            /// <summary>
            /// Gets or sets the errors encountered while searching the corresponding
            /// PIM record.
            /// </summary>
            /// <remarks>Get/Set method used for reading/setting values.</remarks>
            [SuppressMessage(
                "Microsoft.Usage", 
                "CA2227", 
                Justification = "Need get/set function to read/set values.")]
            [SuppressMessage(
                "Microsoft.Design", 
                "CA1002", 
                Justification = "we need List<string> here")]
            public List<string> Errors { get; set; }
        }

        /// <summary>
        /// Encapsulates the Event match function results.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034", Justification = "as designed")]
        public class EventMatchResult : MatchResult
        {
            /// <summary>
            /// Initializes a new instance of the EventMatchResult class.
            /// </summary>
            public EventMatchResult()
            {
            }

            /// <summary>
            /// Initializes a new instance of the EventMatchResult class.
            /// </summary>
            /// <param name="commandResult">Corresponding command result.</param>
            public EventMatchResult(MatchCommandResult commandResult)
            {
                // Reads the nullable success flag with .Value, so a command result without a
                // success value throws here rather than being taken as a failure.
                this.Success = commandResult.saveResult.success.Value;
                this.Records = new List<ITellerixRecord>();
                this.Errors = new List<string>();

                TellerixEvent tellerixEvent;

                if (this.Success)
                {
                    // Store all the match results in this structure
                    if (commandResult.resultset != null)
                    {
                        foreach (var matchResult in commandResult.resultset)
                        {
                            // Each server match becomes a bare event that carries only the record
                            // id and its modification stamp; nothing else is copied from the
                            // result.
                            tellerixEvent = new TellerixEvent(new TellerixRecordId(matchResult.matchId));
                            tellerixEvent.LastModified = matchResult.sysModStamp.Value;
                            this.Records.Add(tellerixEvent);
                        }
                    }
                }
                else
                {
                    // Store all the match errors in this structure
                    foreach (var commandError in commandResult.saveResult.errors)
                    {
                        // On failure the Records list stays empty and only the server messages are
                        // kept, so callers must check Success before reading Records.
                        this.Errors.Add(commandError.message);
                    }
                }
            }
        }

        /// <summary>
        /// Encapsulates the Task match function results.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034", Justification = "as designed")]
        public class TaskMatchResult : MatchResult
        {
            /// <summary>
            /// Initializes a new instance of the TaskMatchResult class.
            /// </summary>
            public TaskMatchResult()
            {
            }

            /// <summary>
            /// Initializes a new instance of the TaskMatchResult class.
            /// </summary>
            /// <param name="commandResult">Corresponding command result.</param>
            public TaskMatchResult(MatchCommandResult commandResult)
            {
                // Same conversion as the event result, but the ids become task records; a missing
                // success value throws.
                this.Success = commandResult.saveResult.success.Value;
                this.Records = new List<ITellerixRecord>();
                this.Errors = new List<string>();

                TellerixTask tellerixTask;

                if (this.Success)
                {
                    // Store all the match results in this strcuture
                    if (commandResult.resultset != null)
                    {
                        foreach (var matchResult in commandResult.resultset)
                        {
                            // Only the id and the modification stamp are taken from each task
                            // match.
                            tellerixTask = new TellerixTask(new TellerixRecordId(matchResult.matchId));
                            tellerixTask.LastModified = matchResult.sysModStamp.Value;
                            this.Records.Add(tellerixTask);
                        }
                    }
                }
                else
                {
                    // Store all the match errors in this structure
                    foreach (var commandError in commandResult.saveResult.errors)
                    {
                        this.Errors.Add(commandError.message);
                    }
                }
            }
        }

        /// <summary>
        /// This method fetches corresponding events from Salesforce using Soql and 
        /// landanorCommands Match.
        /// </summary>
        /// <param name="inputRecords">Collection of Salesforce records.</param>
        /// <param name="matchPrivate">If set to true, returns both the private and 
        /// non-private events.</param>
        /// <returns>Array of match results for input records.</returns>
        internal MatchResult[] MatchRecords(
            ICollection<ITellerixRecord> inputRecords,
            bool matchPrivate = true)
        {
            // separate single events, recurrence masters and the other recurring events.
            List<ITellerixEvent> nonRecurrenceEvents = new List<ITellerixEvent>();
            // Recurring events that carry RECURRENCEENDDATEONLY go to the match command; other
            // recurring events and single events are matched by SOQL date queries.
            List<ITellerixEvent> recurrencedMaster = new List<ITellerixEvent>();
            List<ITellerixEvent> recurrenceNonMaster = new List<ITellerixEvent>();
            ITellerixEvent tellerixEvent;

            foreach (ITellerixRecord record in inputRecords)
            {
                // Every input record must be an event; any other record type gives a null here and
                // fails on the next line.
                tellerixEvent = record as ITellerixEvent;
                if (tellerixEvent.EventType == EventType.PatternMaster)
                {
                    if (tellerixEvent.GetDateTime("RECURRENCEENDDATEONLY") != null)
                    {
                        recurrencedMaster.Add(tellerixEvent);
                    }
                    else
                    {
                        recurrenceNonMaster.Add(tellerixEvent);
                    }
                }
                else
                {
                    nonRecurrenceEvents.Add(tellerixEvent);
                }
            }

            // Each call returns candidates keyed by the formatted ACTIVITYDATE, and the loop below
            // looks them up under the same key.
            Dictionary<string, List<ITellerixEvent>> nonRecurrenceMatchedEvents = this.SoqlMatchEvents(nonRecurrenceEvents, matchPrivate);

            Dictionary<string, List<ITellerixEvent>> recurrenceMatchedEvents = this.SoqlMatchEvents(recurrenceNonMaster, matchPrivate);

            // These results come back in the order of recurrencedMaster, and the loop below reads
            // them with a separate index j.
            MatchCommandResult[] recurringMatchedEvents = this.LandanorCommandMatch(recurrencedMaster);

            // now do the matching:
            MatchResult[] results = new MatchResult[inputRecords.Count];
            // i walks over all the input records; j moves forward only for recurrence masters. The
            // second pass must split the records with exactly the same tests as the first pass, or
            // j drifts out of step with recurringMatchedEvents.
            int i = 0;
            int j = 0;

            foreach (ITellerixEvent fEvt in inputRecords)
            {
                if (fEvt.EventType == EventType.PatternMaster)
                {
                    // use command match
                    if (fEvt.GetDateTime("RECURRENCEENDDATEONLY") != null)
                    {
                        results[i++] = new EventMatchResult(recurringMatchedEvents[j++]);
                    }
                    else
                    {
                        // use soql match.
                        MatchResult eventResult = results[i++] = new EventMatchResult();
                        // A SOQL lookup counts as successful even when nothing is found; no match
                        // means an empty Records list, not an error.
                        eventResult.Success = true;
                        List<ITellerixEvent> list = null;
                        if (recurrenceMatchedEvents.TryGetValue(
                            TellerixSession.FormatSalesforceDateTime(fEvt.GetDateTime("ACTIVITYDATE").Value, false),
                            out list))
                        {
                            string subject = fEvt.Subject;
                            if (!string.IsNullOrEmpty(subject))
                            {
                                subject = subject.Trim();
                            }

                            foreach (ITellerixEvent inputEvent in list)
                            {
                                string inputEventSubejct = inputEvent.Subject;
                                bool match = false;

                                DateTime startDate = inputEvent.StartDate;
                                // Despite its name, this holds the input event's start time. It is
                                // compared by hour and minute only, because the date is already
                                // equal through the ACTIVITYDATE key.
                                DateTime lastModified = fEvt.StartDate;

                                if (fEvt.RecurrenceData.PatternType == inputEvent.RecurrenceData.PatternType &&
                                    inputEvent.EventType == EventType.PatternMaster)
                                {
                                    // the end date is not compared.
                                    fEvt.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly = inputEvent.RecurrenceData.RecurrenceBaseData.RecurrenceEndDateOnly = DateTime.Today;
                                    // Both end dates are set to today just before this comparison,
                                    // so the end date has no effect on whether the recurrence data
                                    // is equal.
                                    if (fEvt.RecurrenceData == inputEvent.RecurrenceData)
                                    {
                                        match = true;
                                    }

                                    // The checks after this one can only reject a recurrence
                                    // match. A recurrence mismatch, an all-day mismatch, a different
                                    // start time or a different duration always rejects the
                                    // candidate, and the subject decides the rest.
                                    if (!match || fEvt.IsAllDay != inputEvent.IsAllDay)
                                    {
                                        match = false;
                                    }
                                    else if (!fEvt.IsAllDay && (startDate.Hour != lastModified.Hour || startDate.Minute != lastModified.Minute))
                                    {
                                        // check time, it has to be exactly the same
                                        match = false;
                                    }
                                    else if (fEvt.Duration != inputEvent.Duration)
                                    {
                                        // duration 
                                        match = false;
                                    }
                                    else if (string.IsNullOrEmpty(subject) && string.IsNullOrEmpty(inputEventSubejct))
                                    {
                                        // Two empty subjects count as a match; an empty subject on
                                        // only one side never does.
                                        match = true;
                                    }
                                    else if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(inputEventSubejct))
                                    {
                                        match = false;
                                    }
                                    else
                                    {
                                        // Subjects are compared after trimming both sides and
                                        // ignoring case, so "Call " and "call" match.
                                        match = subject.Equals(inputEventSubejct.Trim(), StringComparison.OrdinalIgnoreCase);
                                    }
                                }

                                if (match)
                                {
                                    eventResult.Records.Add(inputEvent);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Single events follow the same rules as recurring ones, without the
                    // recurrence comparison: all-day flag, duration, start time unless all-day,
                    // and then subject.
                    MatchResult eventResult = results[i++] = new EventMatchResult();
                    eventResult.Success = true;
                    List<ITellerixEvent> list = null;
                    if (nonRecurrenceMatchedEvents.TryGetValue(
                        TellerixSession.FormatSalesforceDateTime(fEvt.GetDateTime("ACTIVITYDATE").Value, false),
                        out list))
                    {
                        string subject = fEvt.Subject;
                        if (!string.IsNullOrEmpty(subject))
                        {
                            subject = subject.Trim();
                        }

                        foreach (ITellerixEvent inputEvent in list)
                        {
                            string inputEventSubejct = inputEvent.Subject;
                            bool match = false;

                            DateTime startDate = inputEvent.StartDate;
                            DateTime lastModified = fEvt.StartDate;

                            // A candidate is dropped unless its all-day flag and its duration both
                            // equal the input's.
                            if (fEvt.IsAllDay != inputEvent.IsAllDay)
                            {
                                match = false;
                            }
                            else if (fEvt.Duration != inputEvent.Duration)
                            {
                                // duration 
                                match = false;
                            }
                            else
                            {
                                // The time is checked only for timed events; all-day events are
                                // matched on their date alone.
                                if (!fEvt.IsAllDay && (startDate.Hour != lastModified.Hour || startDate.Minute != lastModified.Minute))
                                {
                                    // check time, it has to be exactly the same
                                    match = false;
                                }
                                else if (string.IsNullOrEmpty(subject) && string.IsNullOrEmpty(inputEventSubejct))
                                {
                                    match = true;
                                }
                                else if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(inputEventSubejct))
                                {
                                    match = false;
                                }
                                else
                                {
                                    match = subject.Equals(inputEventSubejct.Trim(), StringComparison.OrdinalIgnoreCase);
                                }
                            }

                            if (match)
                            {
                                eventResult.Records.Add(inputEvent);
                            }
                        }
                    }
                }
            }

            // Each entry is at the same index as its input record in inputRecords.
            return results;
        }

        /// <summary>
        /// Match the supplied tasks against existing tasks in TELLERIX.
        /// </summary>
        /// <param name="inputRecords">the tasks to be matched against the tasks in tellerix.</param>
        /// <param name="matchHint">datetime to specify who recently the records are modified in TELLERIX.</param>
        /// <returns>The match result for each of the task supplied. Null subject results are assumed to be matched for efficiency.</returns>
        internal MatchResult[] MatchTaskRecords(ICollection<ITellerixRecord> inputRecords, DateTime matchHint)
        {
            // separte tasks:
            List<ITellerixTask> dueDateTasks = new List<ITellerixTask>();
            // Each task falls into exactly one group, and the subject is checked first. A task
            // with no subject is never sent to the server, even when it has a due date.
            List<ITellerixTask> noDueDateTasks = new List<ITellerixTask>();
            List<ITellerixTask> noSubjectTask = new List<ITellerixTask>();

            ITellerixTask task;
            foreach (ITellerixRecord record in inputRecords)
            {
                task = record as ITellerixTask;
                // Every input must be a task; any other type gives a null and fails here.
                if (string.IsNullOrEmpty(task.Subject))
                {
                    noSubjectTask.Add(task);
                }
                else if (task.IsDueDateSet)
                {
                    dueDateTasks.Add(task);
                }
                else
                {
                    noDueDateTasks.Add(task);
                }
            }

            // do matching:
            MatchCommandResult[] matchedWithDueDate = this.LandanorCommandMatchTasks(dueDateTasks, DateTime.MinValue);
            MatchCommandResult[] matchedWithoutDueDate = this.LandanorCommandMatchTasks(noDueDateTasks, matchHint);

            // Sanity check
            ErrorCheck.Assert(
                matchedWithDueDate.Length + matchedWithoutDueDate.Length + noSubjectTask.Count == 
                inputRecords.Count, 
                "Match results size different from total records.");

            // These entries stay null for any task whose group has run out of command results, so
            // callers may find null entries.
            MatchResult[] results = new TaskMatchResult[inputRecords.Count];

            int i = 0, j = 0, k = 0;
            foreach (ITellerixRecord record in inputRecords)
            {
                task = record as ITellerixTask;

                // The tests here must be in the same order as in the first loop, so that j and k
                // stay aligned with their result arrays.
                if (string.IsNullOrEmpty(task.Subject))
                {
                    // always assume the task match...cost too much to bother with it.
                    results[i] =
                        new TaskMatchResult
                        {
                            Errors = new List<string>(), 
                            Records = new List<ITellerixRecord>(), 
                            Success = true
                        };
                }
                else if (task.IsDueDateSet)
                {
                    if (j < matchedWithDueDate.Length)
                    {
                        results[i] = new TaskMatchResult(matchedWithDueDate[j]);
                        j++;
                    }
                }
                else
                {
                    if (k < matchedWithoutDueDate.Length)
                    {
                        results[i] = new TaskMatchResult(matchedWithoutDueDate[k]);
                        k++;
                    }
                }

                i++;
            }

            return results;
        }

        // Process the users input data so that it can be sorted in increasing date
        // order in linear time. This will improve the performance of the server.
        private static void LandanorCommandMatchPreProcess(
            List<ITellerixEvent> records,
            out ITellerixEvent[] sortedRecords,
            out int[] originalToSortedIndex)
        {
            // Sorting by calendar date groups events from the same day together. Example: inputs
            // on Mar 3, Mar 1, Mar 3 become Mar 1, Mar 3, Mar 3, and the map is [1, 0, 2].
            sortedRecords = new ITellerixEvent[records.Count];
            originalToSortedIndex = new int[records.Count];

            SortedDictionary<long, List<Pair<ITellerixEvent, int>>> dateTimeDictionary =
                new SortedDictionary<long, List<Pair<ITellerixEvent, int>>>();

            int i;
            for (i = 0; i < sortedRecords.Length; i++)
            {
                ITellerixEvent evt = records[i];
                // Only the date part of StartDate is used as the key. Events on the same day keep
                // their input order, because each day's list is appended to in order.
                long startDateAsTicksOnly = evt.StartDate.Date.Ticks;

                List<Pair<ITellerixEvent, int>> recordList = null;

                if (!dateTimeDictionary.TryGetValue(startDateAsTicksOnly, out recordList))
                {
                    recordList = new List<Pair<ITellerixEvent, int>>();
                    dateTimeDictionary[startDateAsTicksOnly] = recordList;
                }

                recordList.Add(new Pair<ITellerixEvent, int>(evt, i)); // save the original index for later use.
            }

            int j = 0;
            foreach (List<Pair<ITellerixEvent, int>> recordList in dateTimeDictionary.Values)
            {
                foreach (Pair<ITellerixEvent, int> record in recordList)
                {
                    sortedRecords[j] = record.First;
                    // The map goes from original index to sorted position, so results[i] =
                    // sorted[map[i]] puts them back in input order.
                    originalToSortedIndex[record.Second] = j;
                    ++j;
                }
            }
        }

        /// <summary>
        /// Generate appropriate filters for input records and form a collection of 
        /// SOQL queries for the match operation.
        /// </summary>
        /// <param name="records">Collection of input Database records.</param>
        /// <param name="matchPrivate">Match private property.</param>
        /// <returns>Collection of SOQL queries for the match operation.</returns>
        private List<StringBuilder> GenerateSoqlQueries(ITellerixEvent[] records, bool matchPrivate)
        {
            List<StringBuilder> soqlQueryStringOrConditions = new List<StringBuilder>();
            // Each ACTIVITYDATE appears only once across all queries; a second event on the same
            // day adds no condition because the first query already returns that day.
            Dictionary<string, string> handledDate = new Dictionary<string, string>();

            int qscCount = 0, remainingCount = records.Length;
            StringBuilder soqlQueryStringOrCondition = null;

            bool firstElement = true;
            bool eventContainsRecurrence = false;

            foreach (ITellerixEvent evt in records)
            {
                if (evt.EventType == EventType.PatternMaster)
                {
                    eventContainsRecurrence = true;
                }

                // Counts down the records still to be handled, so the last one can close the
                // current builder even when it is skipped.
                --remainingCount;

                // Query formation
                {
                    DateTime? startDate = evt.GetDateTime("ACTIVITYDATE");
                    string dateText = TellerixSession.FormatSalesforceDateTime(startDate.Value, false);
                    if (handledDate.ContainsKey(dateText))
                    {
                        // if all the records are duplicate in the date -> we will continue
                        // we may need to clean up the last OR condition
                        if (remainingCount == 0)
                        {
                            // Only clears the reference; the builder has already been added to the
                            // list, so its conditions are still sent.
                            soqlQueryStringOrCondition = null;
                        }

                        continue;
                    }
                    else
                    {
                        handledDate.Add(dateText, dateText);
                    }

                    // ok this is the real start of insertion code: (SOQLSTRING)
                    if ((soqlQueryStringOrCondition != null
                      && soqlQueryStringOrCondition.Length > MaximumSoqlQueryTextSize)
                      || ++qscCount >= MaximumRequestsPerSoqlQuery)
                    {
                        // Start a new query if the text size or the number of conditions is exceeded
                        qscCount = 0;
                        soqlQueryStringOrCondition = null;
                    }

                    // Start a new part of the  soql query if there isn't a previous query
                    // Start a new part of the  soql query if maximum number of conditions are reached
                    if (soqlQueryStringOrCondition == null)
                    {
                        // The builder goes into the list before it is filled, so later appends to
                        // soqlQueryStringOrCondition appear in the stored entry.
                        soqlQueryStringOrConditions.Add(soqlQueryStringOrCondition = new StringBuilder());
                        firstElement = true;
                    }

                    // Separate SOQL query parts with an OR
                    if (firstElement)
                    {
                        firstElement = false;
                    }
                    else
                    {
                        soqlQueryStringOrCondition.Append(" or ");
                    }

                    soqlQueryStringOrCondition.Append("ActivityDate=");
                    // The date is written unquoted, because SOQL takes date literals without
                    // quotes.
                    soqlQueryStringOrCondition.Append(TellerixSession.FormatSalesforceDateTime(evt.GetDateTime("ACTIVITYDATE").Value, false));

                    // all the records are duplicate in the date -> and this is the last record
                    if (remainingCount == 0)
                    {
                        soqlQueryStringOrCondition = null;
                    }
                }
            }

            // now formation entire soql query string
            List<StringBuilder> fullQueries = new List<StringBuilder>();
            foreach (StringBuilder tmpQuery in soqlQueryStringOrConditions)
            {
                StringBuilder query = new StringBuilder();
                // If any input is recurring, the recurring-event template is used for every query
                // in the batch. That template selects only recurrence masters and returns the
                // recurrence fields.
                query.AppendFormat(
                    eventContainsRecurrence ? SoqlQueryStringRecurringEvents : SoqlQueryString,
                    tmpQuery.ToString(),
                    this.session.UserId);

                // Add the IsPrivate False condition if MatchPrivate is set to false.
                if (!matchPrivate)
                {
                    // Adds the private filter after the template's fixed conditions, so it is
                    // joined by AND with all of them.
                    query.AppendFormat(CultureInfo.InvariantCulture, " and {0}=false", "ISPRIVATE");
                }

                fullQueries.Add(query);
            }

            return fullQueries;
        }

        /// <summary>
        /// Convert the SOQL query formatted string into actual Tellerix Records.
        /// </summary>
        /// <param name="queries">Collection of actual Tellerix Records mapped with SOQL query parts.</param>
        /// <returns>The Tellerix Records corresponding to the SOQL query.</returns>
        private Dictionary<string, List<ITellerixEvent>> SoqlMatchQuery(List<StringBuilder> queries)
        {
            Dictionary<string, List<ITellerixEvent>> results = new Dictionary<string, List<ITellerixEvent>>();

            foreach (StringBuilder query in queries)
            {
                // Results from all queries are merged under the same date key as used in
                // MatchRecords; if two queries return the same day, both sets go into one list.
                IQueryResultCollection<ITellerixRecord> queryResults = this.session.Query(query.ToString());
                if (queryResults.Count > 0)
                {
                    foreach (ITellerixEvent evt in queryResults)
                    {
                        List<ITellerixEvent> list = null;
                        string numberKey = TellerixSession.FormatSalesforceDateTime(evt.GetDateTime("ACTIVITYDATE").Value, false);
                        if (!results.TryGetValue(numberKey, out list))
                        {
                            list = new List<ITellerixEvent>();
                            results.Add(numberKey, list);
                        }

                        list.Add(evt);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns tellerix events matching input events using SOQL.
        /// </summary>
        /// <param name="records">Tellerix events used for fetching matching records.</param>
        /// <param name="matchPrivate">Input to to fetch either both, the private and non private 
        /// events or only non-private events corresponding to input events.</param>
        /// <returns>Collection of matching Salesforce records.</returns>
        private Dictionary<string, List<ITellerixEvent>> SoqlMatchEvents(List<ITellerixEvent> records, bool matchPrivate)
        {
            ITellerixEvent[] sortedRecords = null;
            int[] originalToSortedIndex = null;
            // Only the sorted records are used here. Sorting puts the dates in order so that each
            // query covers a run of nearby dates; the index map is not needed because results are
            // keyed by date.
            LandanorCommandMatchPreProcess(
                records,
                out sortedRecords,
                out originalToSortedIndex);

            List<StringBuilder> queries = this.GenerateSoqlQueries(sortedRecords, matchPrivate);

            return this.SoqlMatchQuery(queries);
        }

        /// <summary>
        /// Returns the matching tellerix events using Command Match.
        /// </summary>
        /// <param name="records">Tellerix events used for fetching matching records.</param>
        /// <returns>Collection of matching Salesforce records.</returns>
        private MatchCommandResult[] LandanorCommandMatch(List<ITellerixEvent> records)
        {
            // An empty input returns an empty array and makes no server call.
            MatchCommandResult[] results = new MatchCommandResult[records.Count];
            if (records.Count == 0)
            {
                return results;
            }

            MatchCommandResult[] tempResults = new MatchCommandResult[records.Count];

            ITellerixEvent[] sortedRecords = null;
            int[] originalToSortedIndex = null;
            LandanorCommandMatchPreProcess(
                records,
                out sortedRecords,
                out originalToSortedIndex);

            BaseCommand[] commands = null;
            int count = 0, batchSize = 0;

            int globalCount = 0;

            foreach (ITellerixEvent evt in sortedRecords)
            {
                if (count == 0)
                {
                    // Before each batch, globalCount moves forward by the size of the batch just
                    // sent, so it is the starting offset in sorted order of the batch being built.
                    globalCount = globalCount + batchSize;
                    int toBeProcessed = records.Count - globalCount;

                    // At most 20 commands are sent per call, and the last batch takes whatever is
                    // left. Example: 45 records go out as 20, 20 and 5.
                    batchSize = Math.Min(toBeProcessed, 20);
                    commands = new BaseCommand[batchSize];
                }

                if (evt.EventType == EventType.PatternMaster)
                {
                    // Recurring masters are matched without either activity date field. Single
                    // events send only the field that fits them: the date for all-day events, the
                    // date-time for timed ones. The fields are removed from the caller's event
                    // objects.
                    evt.RemoveField("ACTIVITYDATE");
                    evt.RemoveField("ACTIVITYDATETIME");
                }
                else
                {
                    // it is Single event
                    if (evt.IsAllDay)
                    {
                        evt.RemoveField("ACTIVITYDATETIME");
                    }
                    else
                    {
                        evt.RemoveField("ACTIVITYDATE");
                    }
                }

                var commandEntry = commands[count] = new BaseCommand();
                commandEntry.primarySObject = (sObject)TellerixRecordSObjectConverter.GetAsSObject(
                    evt, 
                    this.session, 
                    false, 
                    Tellerix.Common.OperationType.Update, 
                    typeof(sObject));

                commandEntry.commandType = CommandTypeEnum.MATCH_CMD;
                commandEntry.commandTypeSpecified = true;

                // TELLERIX bug workaround: There is a bug in the Match service, which caused it to match 
                // on the name (subject), even if the subject was null.  The fix is to have at least one
                // field that is non-null. So we set the fieldsToNull with a non-null valued array.
                commandEntry.primarySObject.fieldsToNull = new string[] { };

                // A batch is sent only when it is full. Batch sizes always add up to
                // records.Count, so no records are left over when the loop ends.
                if (++count == batchSize)
                {
                    MatchCommandResult[] batchResults = this.session.SyncApiCommandSession.match(commands);

                    // Look for errors due to exceeed limit restrictions
                    for (int i = 0; i < batchSize; ++i)
                    {
                        if (!batchResults[i].saveResult.success.Value)
                        {
                            StatusCode? statusCode = batchResults[i].saveResult.errors[0].statusCode;
                            // Only a LIMIT_EXCEEDED failure is retried, and only once, as a single
                            // command. Checking errors[0] assumes a failed result has at least one
                            // error.
                            if (statusCode == StatusCode.LIMIT_EXCEEDED && statusCode != null)
                            {
                                batchResults[i] = this.session.SyncApiCommandSession.match(new BaseCommand[] { commands[i] })[0];
                            }
                        }
                    }

                    // Batches are stored by their offset in sorted order, and the map below puts
                    // them back in input order.
                    Array.Copy(batchResults, 0, tempResults, globalCount, batchSize);
                    count = 0;
                }
            }

            for (int i = 0; i < results.Length; i++)
            {
                results[i] = tempResults[originalToSortedIndex[i]];
            }

            return results;
        }

        /// <summary>
        /// Returns the matching tellerix tasks using Command Match.
        /// </summary>
        /// <param name="records">Tellerix tasks used for fetching matching records.</param>
        /// <param name="matchHint">This is an optimization hints to only return 
        /// matching items that has been modified after matchHint date time.</param>
        /// <returns>Collection of matching Salesforce records.</returns>
        private MatchCommandResult[] LandanorCommandMatchTasks(List<ITellerixTask> records, DateTime matchHint)
        {
            MatchCommandResult[] results = new MatchCommandResult[records.Count];
            if (records.Count == 0)
            {
                return results;
            }

            BaseCommand[] commands = null;
            int count = 0, batchSize = 0;

            int globalCount = 0;

            foreach (ITellerixTask task in records)
            {
                if (count == 0)
                {
                    globalCount = globalCount + batchSize;
                    int toBeProcessed = records.Count - globalCount;

                    batchSize = Math.Min(toBeProcessed, 20);

                    commands = new BaseCommand[batchSize];
                }

                var commandEntry = commands[count] = new BaseCommand();
                commandEntry.primarySObject = (sObject)TellerixRecordSObjectConverter.GetAsSObject(
                    task, 
                    this.session, 
                    false, 
                    Tellerix.Common.OperationType.Update, 
                    typeof(sObject));

                commandEntry.commandType = CommandTypeEnum.MATCH_CMD;
                commandEntry.commandTypeSpecified = true;

                // DateTime.MinValue means no filter; any other value limits matches to records
                // modified since that time.
                if (matchHint != DateTime.MinValue)
                {
                    commandEntry.ifModifiedSinceDateTime = matchHint;
                    commandEntry.ifModifiedSinceDateTimeSpecified = true;
                }

                // TELLERIX bug workaround: There is a bug in the Match service, which caused it to match 
                // on the name (subject), even if the subject was null.  The fix is to have at least one
                // field that is non-null. So we set the fieldsToNull with a non-null valued array.
                commandEntry.primarySObject.fieldsToNull = new string[] { };

                if (++count == batchSize)
                {
                    MatchCommandResult[] batchResults = this.session.SyncApiCommandSession.match(commands);

                    // Look for errors due to exceeed limit restrictions
                    for (int i = 0; i < batchSize; ++i)
                    {
                        if (!batchResults[i].saveResult.success.Value)
                        {
                            StatusCode? statusCode = batchResults[i].saveResult.errors[0].statusCode;
                            if (statusCode == StatusCode.LIMIT_EXCEEDED && statusCode != null)
                            {
                                // A retried command replaces its slot, so each slot still holds
                                // one result per input task.
                                batchResults[i] = this.session.SyncApiCommandSession.match(new BaseCommand[] { commands[i] })[0];
                            }
                        }
                    }

                    // Tasks are not sorted, so the results are written straight into input order.
                    Array.Copy(batchResults, 0, results, globalCount, batchSize);
                    count = 0;
                }
            }

            return results;
        }
    }
}
