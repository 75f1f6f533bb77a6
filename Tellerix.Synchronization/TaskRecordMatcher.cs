namespace Tellerix.Synchronization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Properties;
    
    using Tellerix.Common;
    using Tellerix.Configuration.Server;
    using log4net;
    using Tellerix.Server;
    using Tellerix.Outlook;
    using Tellerix.Configuration.Client;

    using Tellerix.Util.Common;

    using static Tellerix.Server.Match;
    using Tellerix.Configuration;
    using Tellerix.Common.Configuration;

    /// <summary>
    /// Class that handles Task entity matching
    /// </summary>
    public class TaskRecordMatcher : RecordMatcher
    {
        #region Properties

        /// <summary>
        /// The sync filter.
        /// </summary>
        private TaskSyncFilter taskSyncFilter;

        /// <summary>
        /// Field mapping record converter
        /// </summary>
        private FieldMappingRecordConverter fieldMappingRecordConverter;

        /// <summary>
        /// Null when no filter is set; the base class is left to decide what a null filter means
        /// for the Outlook query.
        /// </summary>
        internal override string OutlookFilter
        {
            get
            {
                return taskSyncFilter == null ? null : taskSyncFilter.MatchFilter;
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskRecordMatcher" /> class.
        /// </summary>
        /// <param name="syncDirection">
        /// The sync Direction.
        /// </param>
        /// <param name="tellerixSession">
        /// The tellerix session.
        /// </param>
        /// <param name="outlookSession">
        /// The outlook session.
        /// </param>
        /// <param name="syncFolders">
        /// The sync folders.
        /// </param>
        /// <param name="mappingPersistence">
        /// The mapping persistence.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <param name="syncFilter">
        /// The sync filter.
        /// </param>
        /// <param name="fieldMappingRecordConverter">
        /// The field mapping record converter.
        /// </param>
        internal TaskRecordMatcher(
            SyncDirection syncDirection,
            ITellerixSession tellerixSession,
            IOLSession outlookSession,
            IList<IOLSyncFolderConfiguration> syncFolders,
            SyncedMappingItemPersistence mappingPersistence,
            ILog logger,
            ISyncFilter syncFilter,
            FieldMappingRecordConverter fieldMappingRecordConverter) :
            base(
                TellerixOlEntityType.Task,
                syncDirection,
                tellerixSession,
                outlookSession,
                syncFolders,
                mappingPersistence,
                logger)
        {
            // The "as" cast yields null for any other ISyncFilter type, and the assert below
            // rejects that, so every later use of taskSyncFilter can assume a TaskSyncFilter.
            this.taskSyncFilter = syncFilter as TaskSyncFilter;
            ErrorCheck.Assert(this.taskSyncFilter.IsNotNull(), "SyncFilter wasn't of the right type");
            this.fieldMappingRecordConverter = fieldMappingRecordConverter;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Matching for Sync Mode "Sync to Outlook Only".
        /// </summary>
        /// <param name="matchParameters">
        /// An object that holds the records to evaluate for matching 
        /// </param>
        /// <returns>
        /// Match results for this SyncMode.
        /// </returns>
        protected override MatchResults MatchClientSide(MatchParameters matchParameters)
        {
            // An empty result, not null, is returned on every early exit, so callers can always
            // read the three lists.
            MatchResults result = new MatchResults();

            // If either list is empty, no reason to go further.
            if (matchParameters.TellerixRecords.Count == 0 || matchParameters.OutlookRecords.Count == 0)
            {
                return result;
            }

            // Create a unique key for Outlook Tasks based on the due date.  
            // This dictionary will only have 1 key for each due date and will have a list of tasks with that due date.
            Dictionary<string, List<IOLTask>> outlookTasks = new Dictionary<string, List<IOLTask>>();
            foreach (IOLRecord record in matchParameters.OutlookRecords)
            {
                // Cast record to an IOLTask.
                IOLTask currentOutlookTask = record as IOLTask;
                // Grouping by due date first means each CRM task is compared only with Outlook
                // tasks sharing its date, instead of with every Outlook task.
                ErrorCheck.Assert(currentOutlookTask != null, "Outlook record should be a task!");

                // If IsDueDateSet is true then the string is for the due date.  
                // If false then the string is empty for Outlook Task with no due date.
                // Tellerix.Server.TellerixSession.FormatSalesforceDateTime converts the DueDate DateTime to the proper string format.
                string formattedDueDate = string.Empty;
                // Tasks without a due date all share the empty-string key, so undated tasks only
                // ever match other undated tasks.
                if (currentOutlookTask.IsDueDateSet)
                {
                    // Both sides go through the same formatter with the same flag, so the keys
                    // compare as equal strings; changing the format on one side alone would stop
                    // all dated matches.
                    formattedDueDate = Tellerix.Server.TellerixSession.FormatSalesforceDateTime(currentOutlookTask.DueDate, false);
                }

                // Lookup all Outlook Tasks with the formattedDueDate.
                List<IOLTask> currentOutlookTasksWithCurrentKeyValue = null;
                // The first task seen for a date creates that date's list; later tasks with the
                // same date are appended to it.
                if (outlookTasks.TryGetValue(formattedDueDate, out currentOutlookTasksWithCurrentKeyValue) == false)
                {
                    // Outlook Task with the formattedDueDate was not found.
                    // Create a new List<IOLTask> for the key.
                    currentOutlookTasksWithCurrentKeyValue = new List<IOLTask>();
                    outlookTasks.Add(formattedDueDate, currentOutlookTasksWithCurrentKeyValue);
                }

                // Add the current task to the list of Outlook Tasks for the same dueDateKey.
                currentOutlookTasksWithCurrentKeyValue.Add(currentOutlookTask);
            }

            // Go through the Tellerix Tasks and look up the Outlook Tasks with the same due date.
            for (int tellerixTaskIndex = 0; tellerixTaskIndex < matchParameters.TellerixRecords.Count; tellerixTaskIndex++)
            {
                // Cast record to an TellerixTask.
                ITellerixRecord record = matchParameters.TellerixRecords[tellerixTaskIndex];
                TellerixTask currentTellerixTask = record as TellerixTask;
                // Both lists are assumed to hold only tasks; a record of another type fails the
                // assert rather than being skipped.
                ErrorCheck.Assert(currentTellerixTask != null, "Salesforce record should be a task!");

                // If IsDueDateSet is true then the string is for the due date.  
                // If false then the string is empty for a Tellerix Task with no due date.
                // Tellerix.Server.TellerixSession.FormatSalesforceDateTime converts the DueDate DateTime to the proper string format.
                string formattedDueDate = string.Empty;
                if (currentTellerixTask.IsDueDateSet)
                {
                    formattedDueDate = Tellerix.Server.TellerixSession.FormatSalesforceDateTime(currentTellerixTask.DueDate, false);
                }

                // Lookup all Outlook Tasks with the same due date.
                List<IOLTask> outlookTasksWithCurrentDueDate = null;
                // A CRM task whose due date key is not present at all is left out of every result
                // list.
                if (outlookTasks.TryGetValue(formattedDueDate, out outlookTasksWithCurrentDueDate))
                {
                    // Matching is based on subject.  Save the subject of the current Tellerix Tasks.
                    string currentTellerixTaskSubject = currentTellerixTask.Subject;

                    // Outlook Task with a match on the DueDate was found.
                    // Iterate over all Outlook Tasks and perform the case insensitive subject comparison.
                    IOLTask taskInMultipleOutlookMatchList = null;
                    // Set once a second Outlook task with the same date and subject turns up,
                    // which moves this pairing to the multiple-match lists instead of MatchList.
                    bool foundMultipleOutlookTasksWithCurrentDueDate = false;
                    for (int i = 0; i < outlookTasksWithCurrentDueDate.Count; i++)
                    {
                        IOLTask currentOutlookTask = outlookTasksWithCurrentDueDate[i];
                        bool subjectsMatch = false;
                        string currentOlTaskSubject = currentOutlookTask.Subject;
                        // A null or empty subject on either side never matches, so two tasks that
                        // are both untitled are not paired even when their dates agree.
                        if (string.IsNullOrEmpty(currentOlTaskSubject) || 
                            string.IsNullOrEmpty(currentTellerixTaskSubject))
                        {
                            subjectsMatch = false;
                        }
                        else
                        {
                            // Only the Outlook subject is trimmed here; the CRM subject is
                            // compared as it stands, ignoring case.
                            subjectsMatch = currentOlTaskSubject.Trim().Equals(
                                currentTellerixTaskSubject, StringComparison.OrdinalIgnoreCase);
                        }

                        if (subjectsMatch)
                        {
                            // The first subject match is held back, because whether it is a single
                            // match or part of a multiple depends on whether a second one follows.
                            if (taskInMultipleOutlookMatchList == null)
                            {
                                // Save the first time we match.
                                // If we find 2 or more matches we'll put them into the multiple lists below.
                                // But we need to save the first one to we can recover.
                                taskInMultipleOutlookMatchList = currentOutlookTask;
                            }
                            else
                            {
                                // Found a match!  This is the second (or greater) time we found a match.
                                // Check if this Outlook Task was already added to the multiple list.
                                if (result.MultipleOutlookMatchList.ContainsKey(currentOutlookTask) == false)
                                {
                                    // Completed Outlook tasks are never added to the multiple list
                                    // here, so they cannot raise an ambiguity on their own.
                                    if (currentOutlookTask.Status != "Completed")
                                    {
                                        result.MultipleOutlookMatchList.Add(currentOutlookTask, currentTellerixTask);
                                    }
                                }
                                else if (result.MultipleTellerixMatchList.ContainsKey(currentTellerixTask.Id) == false &&
                                    currentTellerixTask.IsComplete == false)
                                {
                                    // If we don't already have this Tellerix Task in the multiple list, then add it.
                                    // Completed tasks should not match.
                                    result.MultipleTellerixMatchList.Add(
                                        currentTellerixTask.Id, currentOutlookTask);
                                }

                                // No matter what set the foundMultipleOutlookTasksWithCurrentDueDate flag to true.
                                // This will clean out the matchList.
                                foundMultipleOutlookTasksWithCurrentDueDate = true;
                            }
                        }
                    }

                    // We're done looking for Outlook Tasks with the same dueDate and subject.
                    if (taskInMultipleOutlookMatchList != null)
                    {
                        // Once every Outlook task for this date has been checked, the held first
                        // match is filed as either a multiple or a single match.
                        ITellerixRecord currentTaskFromMultipleOutlookMatchList = null;
                        if (foundMultipleOutlookTasksWithCurrentDueDate)
                        {
                            // There were at least 2 Outlook Tasks with the same dueDate and subject.
                            // We need to make sure that they are put into the result.MultipleOutlookMatchList.
                            if (result.MultipleOutlookMatchList.ContainsKey(taskInMultipleOutlookMatchList) == false)
                            {
                                // The held first match still has to join the multiple list, since
                                // the loop only added the second and later matches.
                                result.MultipleOutlookMatchList.Add(taskInMultipleOutlookMatchList, record);
                            }
                            else if (result.MultipleOutlookMatchList.TryGetValue(taskInMultipleOutlookMatchList,
                                out currentTaskFromMultipleOutlookMatchList) &&
                                result.MultipleTellerixMatchList.ContainsKey(currentTaskFromMultipleOutlookMatchList.Id) ==
                                false)
                            {
                                // The Outlook task was already claimed as a multiple by an earlier
                                // CRM task; that CRM task is also marked ambiguous before the
                                // entry is pointed at the current record.
                                result.MultipleTellerixMatchList.Add(
                                    currentTaskFromMultipleOutlookMatchList.Id, 
                                    taskInMultipleOutlookMatchList);
                                result.MultipleOutlookMatchList[taskInMultipleOutlookMatchList] = record;
                            }
                        }
                        else
                        {
                            // There was only 1 Outlook Task with the same dueDate and subject.
                            // We need to make sure that they are in the result.MatchList.
                            if (result.MultipleOutlookMatchList.ContainsKey(taskInMultipleOutlookMatchList))
                            {
                                // This Outlook Task already exists in the multiple list.
                                // So add it to the multiple tellerix list.
                                result.MultipleTellerixMatchList.Add(
                                    currentTellerixTask.Id, 
                                    taskInMultipleOutlookMatchList);
                            }
                            else if (result.MultipleTellerixMatchList.ContainsKey(currentTellerixTask.Id))
                            {
                                // This Tellerix Task already exists in the multiple list.
                                // So add it to the multiple outlook list.
                                result.MultipleOutlookMatchList.Add(
                                    taskInMultipleOutlookMatchList, 
                                    currentTellerixTask);
                            }
                            else if (result.MatchList.TryGetValue(taskInMultipleOutlookMatchList,
                                out currentTaskFromMultipleOutlookMatchList))
                            {
                                // The current Outlook Task was found in the list of regular matches.
                                // Remove it from the list of matches and put both tasks in the multilists.
                                result.MatchList.Remove(taskInMultipleOutlookMatchList);
                                // Two CRM tasks claim the same Outlook task, so the earlier single
                                // match is withdrawn and both sides move to the multiple lists.
                                result.MultipleOutlookMatchList.Add(
                                    taskInMultipleOutlookMatchList, 
                                    currentTaskFromMultipleOutlookMatchList);
                                result.MultipleTellerixMatchList.Add(
                                    currentTellerixTask.Id, 
                                    taskInMultipleOutlookMatchList);
                            }
                            else
                            { 
                                // Add a match!
                                result.MatchList.Add(taskInMultipleOutlookMatchList, currentTellerixTask);
                            }
                        }
                    }
                }
            }

            // Each Outlook task appears as a key in at most one place: MatchList or
            // MultipleOutlookMatchList.
            return result;
        }

        /// <summary>
        /// Matching for Sync Mode "Sync to Tellerix Only".
        /// </summary>
        /// <param name="matchParameters">
        /// An object that holds the records to evaluate for matching 
        /// </param>
        /// <returns>
        /// Match results for this SyncMode.
        /// </returns>
        protected override MatchResults MatchOutlookToSalesforce(MatchParameters matchParameters)
        {
            MatchResults result = new MatchResults();

            // These are CRM ids already paired with Outlook items; found records with these ids
            // are not offered as new matches.
            Dictionary<TellerixRecordId, TellerixRecordId> alreadyMappedTellerixIds = MappingPersistence.GetAllMappedTellerixIds();

            // If none exist, no reason to go further.
            if (matchParameters.OutlookRecords.Count == 0)
            {
                return result;
            }

            // Get a tellerix representation of all the export records.
            IList<ITellerixRecord> exportRecords = new List<ITellerixRecord>();
            // The foreach cast assumes every Outlook record is an IOLTask and throws
            // InvalidCastException otherwise.
            foreach (IOLTask record in matchParameters.OutlookRecords)
            {
                exportRecords.Add(this.GetSalesforceMatchRecord(record));
            }

            // Perform the match against Salesforce.
            MatchResult[] results =
                TellerixSession.Match<MatchResult>(exportRecords, this.taskSyncFilter.CalculateStartDate(), true);
            // No results at all is treated as no matches, not as an error.
            if (results == null)
            {
                return result;
            }

            // We have tosave a record of results so we can detect multiple matches.
            Dictionary<TellerixRecordId, IOLRecord> singleMatches = new Dictionary<TellerixRecordId, IOLRecord>();

            // Loop through each response.
            for (int index = 0; index < results.Length; index++)
            {
                MatchResult matchResult = results[index];
                // A failed lookup is logged and skipped, and the other records carry on.
                if (!matchResult.Success)
                {
                    // An error occurred / contact/account could not be found; log it and skip this one.
                    string strError = string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.LandanorMatchError,
                        this.SyncEntityType,
                        matchResult.Errors.Count > 0 ? matchResult.Errors[0] : string.Empty);
                    this.Logger.Error(strError);
                }
                else
                {
                    // If we found any matching records, add the matches to our match list.
                    ITellerixRecord matchedRecord = null;

                    if (matchResult.Records.Count == 0)
                    {
                        continue;
                    }
                    else if (matchResult.Records.Count > 1)
                    {
                        // Candidates that are already mapped are dropped first, so one unmapped
                        // candidate still counts as a single match.
                        List<ITellerixRecord> notMappedRecords = new List<ITellerixRecord>();
                        foreach (ITellerixRecord otherRecord in matchResult.Records)
                        {
                            if (!alreadyMappedTellerixIds.ContainsKey(otherRecord.Id))
                            {
                                notMappedRecords.Add(otherRecord);
                            }
                        }

                        // Two or more unmapped candidates make this Outlook task ambiguous, and
                        // none of them goes to MatchList.
                        if (notMappedRecords.Count > 1)
                        {
                            foreach (ITellerixRecord otherRecord in notMappedRecords)
                            {
                                IOLRecord aMatchedOlRecord;
                                if (!result.MultipleTellerixMatchList.TryGetValue(otherRecord.Id, out aMatchedOlRecord))
                                {
                                    result.MultipleTellerixMatchList.Add(
                                        otherRecord.Id,
                                        matchParameters.OutlookRecords[index]);
                                    continue;
                                }
                                else
                                {
                                    if (!result.MultipleOutlookMatchList.ContainsKey(matchParameters.OutlookRecords[index]))
                                    {
                                        result.MultipleOutlookMatchList.Add(matchParameters.OutlookRecords[index],
                                        otherRecord);
                                        continue;
                                    }
                                    else if (!result.MultipleOutlookMatchList.ContainsKey(aMatchedOlRecord))
                                    {
                                        result.MultipleTellerixMatchList[otherRecord.Id] =
                                            matchParameters.OutlookRecords[index];
                                        result.MultipleOutlookMatchList.Add(aMatchedOlRecord, otherRecord);
                                    }
                                }
                            }

                            continue;
                        }
                        else if (notMappedRecords.Count == 0)
                        {
                            // Every candidate is already mapped: nothing left to match.
                            continue;
                        }
                        else
                        {
                            // Exactly one candidate is left unmapped.
                            matchedRecord = notMappedRecords[0];
                        }
                    }
                    else
                    {
                        matchedRecord = matchResult.Records[0];
                    }

                    // This CRM record was already the single match of an earlier Outlook task, so
                    // both Outlook tasks become multiples and the earlier match is withdrawn.
                    if (singleMatches.ContainsKey(matchedRecord.Id))
                    {
                        // remove first match
                        result.MatchList.Remove(singleMatches[matchedRecord.Id]);
                        // The id is removed from the mapped set so a later single hit on it is
                        // handled by the duplicate check above, not dropped as already mapped.
                        alreadyMappedTellerixIds.Remove(matchedRecord.Id);
                        if (!result.MultipleOutlookMatchList.ContainsKey(singleMatches[matchedRecord.Id]))
                        {
                            result.MultipleOutlookMatchList.Add(singleMatches[matchedRecord.Id], matchedRecord);
                        }

                        if (!result.MultipleOutlookMatchList.ContainsKey(matchParameters.OutlookRecords[index]))
                        {
                            result.MultipleOutlookMatchList.Add(matchParameters.OutlookRecords[index], matchedRecord);
                        }
                    }
                    else if (!alreadyMappedTellerixIds.ContainsKey(matchedRecord.Id))
                    {
                        // The CRM id is recorded as mapped right away, so later Outlook tasks that
                        // find it are caught by the duplicate check.
                        result.MatchList[matchParameters.OutlookRecords[index]] = matchedRecord;
                        singleMatches[matchedRecord.Id] = matchParameters.OutlookRecords[index];
                        alreadyMappedTellerixIds[matchedRecord.Id] = matchedRecord.Id;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matching for Sync Mode "Sync Both Ways".
        /// </summary>
        /// <param name="matchParameters">
        /// An object that holds the records to evaluate for matching 
        /// </param>
        /// <returns>
        /// Match results for this SyncMode.
        /// </returns>
        protected override MatchResults MatchSyncBothWays(MatchParameters matchParameters)
        {
            // Two-way sync uses the same client-side date and subject pairing as Outlook-only
            // sync.
            return this.MatchClientSide(matchParameters);
        }

        /// <summary>
        /// Generates an TellerixTask object from an OlTask
        /// </summary>
        /// <param name="record">The <see cref="IOLTask"/></param>
        /// <returns>The <see cref="TellerixTask"/></returns>
        private ITellerixTask GetSalesforceMatchRecord(IOLTask record)
        {
            // Convert the task to an TellerixTask
            var tellerixTask = fieldMappingRecordConverter.ConvertToTellerixRecord(record) as ITellerixTask;

            // We're only going to get the Subject and due date for matching purposes.
            var task = TellerixRecordFactory.Create(TellerixEntityType.Task) as TellerixTask;
            // The subject is trimmed so that whitespace around it does not affect the server-side
            // match; a null subject stays null.
            task.Subject = tellerixTask.Subject != null 
                                    ? tellerixTask.Subject.Trim() 
                                    : tellerixTask.Subject;

            // An unset due date is left unset, so the server can tell it apart from a real date.
            if (tellerixTask.IsDueDateSet)
            {
                task.DueDate = tellerixTask.DueDate;
            }

            // The returned task holds only the subject and due date; no other mapped field is
            // sent.
            return task;
        }

        #endregion
    }
}
