/*
 * Converts calendar event records between Tellerix (Salesforce) records and Outlook records,
 * building on a generic field-mapping converter. EventRecordConverter lets its base class copy the
 * mapped fields and overrides the per-field hooks so that sensitivity, reminder and busy-status
 * values get their own conversions. For a recurring master event it then converts the recurrence
 * pattern: the static converter below handles the Tellerix-to-Outlook direction and
 * OutlookToSalesforceRecurringEventPatternConverter handles the reverse. Modified occurrences are
 * converted one by one through the same top-level methods. Errors that are not already
 * SyncEngineBaseException are wrapped, so callers see either sync-engine exceptions or mapping
 * exceptions.
 */
namespace Tellerix.Synchronization
{
    using System;
    using System.Collections.Generic;
    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;

    /// <summary>See <see cref="EventRecordConverter"/>.</summary>
    internal static class SalesforceToOutlookRecurringEventPatternConverter
    {
        /// <summary>Outlook daily interval ceiling.</summary>
        internal const int OutlookDailyIntervalCeiling = 999;

        /// <summary>Outlook Weekly Interval Ceiling.</summary>
        internal const int OutlookWeeklyIntervalCeiling = 99;

        /// <summary>Outlook monthly Interval Ceiling.</summary>
        internal const int OutlookMonthlyIntervalCeiling = 99;

        /// <summary>
        /// Convert TELLERIX pattern to Outlook pattern
        /// </summary>
        /// <param name="sourceTellerixEvent">Tellerix event object</param>
        /// <param name="targetOutlookEvent">Outlook event object</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822",
            Justification = "Need to be instance for better design")]
        public static void ValidateAndConvert(ITellerixEvent sourceTellerixEvent, IOLEvent targetOutlookEvent)
        {
            // Each pattern type writes only its own data slot on the Outlook recurrence data.
            // Interval ceilings are checked before any pattern object is built, so an interval
            // that is too large leaves no slot filled. A pattern type with no case here still
            // leaves EventType set to PatternMaster but fills no slot.
            try
            {
                // Set before the switch, so the target is marked as a pattern master even if a
                // later check throws.
                targetOutlookEvent.EventType = EventType.PatternMaster;
                var outlookRecurrenceData = targetOutlookEvent.RecurrenceData;

                switch (sourceTellerixEvent.RecurrenceData.PatternType)
                {
                    case TellerixPatternType.RecursDaily:
                        // Example: a daily interval of 999 passes, while 1000 throws
                        // IntervalTooLarge. The weekly and both monthly branches use a ceiling of
                        // 99 in the same way.
                        if (sourceTellerixEvent.RecurrenceData.DailyData.RecurrenceInterval > OutlookDailyIntervalCeiling)
                        {
                            throw new S2ORecurrencePatternMismatchException(
                                S2ORecurrencePatternMismatchExceptionType.IntervalTooLarge);
                        }

                        var dailyPattern = new OLPatternDailyData
                            {
                                RecurrenceStartDateTime =
                                    sourceTellerixEvent.RecurrenceData.DailyData.RecurrenceStartDateTime,
                                RecurrenceInterval = sourceTellerixEvent.RecurrenceData.DailyData.RecurrenceInterval
                            };

                        // Every branch calls ConvertTellerixPatternEndKind, so the Outlook pattern
                        // always ends by date and never by occurrence count or without an end.
                        ConvertTellerixPatternEndKind(sourceTellerixEvent.RecurrenceData.DailyData, dailyPattern);
                        outlookRecurrenceData.DailyData = dailyPattern;

                        break;
                    case TellerixPatternType.RecursEveryWeekday:
                        // No interval ceiling is checked here because the Outlook interval is
                        // fixed below and the source interval is not read.
                        var everyWeekdayPattern = new OLPatternWeekdailyData
                            {
                                RecurrenceStartDateTime =
                                    sourceTellerixEvent.RecurrenceData.EveryWeekdayData.RecurrenceStartDateTime,
                                RecurrenceDayOfWeekMask =
                                    (OLDaysOfWeek)sourceTellerixEvent.RecurrenceData.EveryWeekdayData.RecurrenceDayOfWeekMask,

                                // As per TELLERIX behavior interval is always one, thats why setting it here.
                                RecurrenceInterval = 1
                            };

                        ConvertTellerixPatternEndKind(sourceTellerixEvent.RecurrenceData.EveryWeekdayData, everyWeekdayPattern);
                        outlookRecurrenceData.WeekdaysData = everyWeekdayPattern;

                        break;
                    case TellerixPatternType.RecursMonthly:
                        // The day-of-month form and the nth-weekday form share the same monthly
                        // ceiling.
                        if (sourceTellerixEvent.RecurrenceData.MonthlyData.RecurrenceInterval > OutlookMonthlyIntervalCeiling)
                        {
                            throw new S2ORecurrencePatternMismatchException(
                                S2ORecurrencePatternMismatchExceptionType.IntervalTooLarge);
                        }

                        var monthlyPattern = new OLPatternMonthlyAbsoluteData
                            {
                                RecurrenceStartDateTime =
                                    sourceTellerixEvent.RecurrenceData.MonthlyData.RecurrenceStartDateTime,
                                RecurrenceDayOfMonth = sourceTellerixEvent.RecurrenceData.MonthlyData.RecurrenceDayOfMonth,
                                RecurrenceInterval = sourceTellerixEvent.RecurrenceData.MonthlyData.RecurrenceInterval
                            };

                        ConvertTellerixPatternEndKind(sourceTellerixEvent.RecurrenceData.MonthlyData, monthlyPattern);
                        outlookRecurrenceData.MonthlyAbsoluteData = monthlyPattern;
                        
                        break;
                    case TellerixPatternType.RecursMonthlyNth:
                        if (sourceTellerixEvent.RecurrenceData.MonthlyNthData.RecurrenceInterval > OutlookMonthlyIntervalCeiling)
                        {
                            throw new S2ORecurrencePatternMismatchException(
                                S2ORecurrencePatternMismatchExceptionType.IntervalTooLarge);
                        }

                        var monthlyNthPattern = new OLPatternMonthlyRelativeData
                        {
                            RecurrenceStartDateTime = sourceTellerixEvent.RecurrenceData.MonthlyNthData.RecurrenceStartDateTime,
                            RecurrenceDayOfWeekMask = (OLDaysOfWeek)sourceTellerixEvent.RecurrenceData.MonthlyNthData.RecurrenceDayOfWeekMask,
                            RecurrenceInterval = sourceTellerixEvent.RecurrenceData.MonthlyNthData.RecurrenceInterval,
                            RecurrenceDayOfWeekIndex = (OLDayOfWeekIndex)sourceTellerixEvent.RecurrenceData.MonthlyNthData.RecurrenceInstance
                        };

                        ConvertTellerixPatternEndKind(sourceTellerixEvent.RecurrenceData.MonthlyNthData, monthlyNthPattern);
                        outlookRecurrenceData.MonthlyRelativeData = monthlyNthPattern;

                        break;
                    case TellerixPatternType.RecursWeekly:
                        if (sourceTellerixEvent.RecurrenceData.WeeklyData.RecurrenceInterval > OutlookWeeklyIntervalCeiling)
                        {
                            throw new S2ORecurrencePatternMismatchException(
                                S2ORecurrencePatternMismatchExceptionType.IntervalTooLarge);
                        }

                        var weeklyPattern = new OLPatternWeeklyData
                            {
                                RecurrenceStartDateTime =
                                    sourceTellerixEvent.RecurrenceData.WeeklyData.RecurrenceStartDateTime,
                                RecurrenceDayOfWeekMask =
                                    (OLDaysOfWeek)sourceTellerixEvent.RecurrenceData.WeeklyData.RecurrenceDayOfWeekMask,
                                RecurrenceInterval = sourceTellerixEvent.RecurrenceData.WeeklyData.RecurrenceInterval
                            };

                        ConvertTellerixPatternEndKind(sourceTellerixEvent.RecurrenceData.WeeklyData, weeklyPattern);
                        outlookRecurrenceData.WeeklyData = weeklyPattern;

                        break;
                    case TellerixPatternType.RecursYearly:
                        var dayOfMonth = sourceTellerixEvent.RecurrenceData.YearlyData.RecurrenceDayOfMonth;
                        var monthOfYear = sourceTellerixEvent.RecurrenceData.YearlyData.RecurrenceMonthOfYear;
                        var sDate = sourceTellerixEvent.RecurrenceData.YearlyData.RecurrenceStartDateTime;
                        // The month length comes from the start date's year. Example: day 31 with
                        // month 4 gives 31 > 30 and throws DayofMonthInvalid. A February 29
                        // pattern is always rejected, even when the start year is a leap year.
                        if ((dayOfMonth > System.Globalization.CultureInfo.InvariantCulture.Calendar.GetDaysInMonth(sDate.Year, monthOfYear))
                            || (dayOfMonth == 29 && monthOfYear == 2))
                        {
                            throw new S2ORecurrencePatternMismatchException(S2ORecurrencePatternMismatchExceptionType.DayofMonthInvalid);
                        }

                        var yearlyPattern = new OLPatternYearlyAbsoluteData
                            {
                                RecurrenceStartDateTime =
                                    sourceTellerixEvent.RecurrenceData.YearlyData.RecurrenceStartDateTime,
                                RecurrenceDayOfMonth = dayOfMonth,
                                RecurrenceInterval = 1,
                                RecurrenceMonthOfYear = sourceTellerixEvent.RecurrenceData.YearlyData.RecurrenceMonthOfYear
                            };
                        
                        ConvertTellerixPatternEndKind(sourceTellerixEvent.RecurrenceData.YearlyData, yearlyPattern);
                        outlookRecurrenceData.YearlyAbsoluteData = yearlyPattern;

                        break;
                    case TellerixPatternType.RecursYearlyNth:
                        var yearlyNthPattern = new OLPatternYearlyRelativeData
                            {
                                RecurrenceStartDateTime =
                                    sourceTellerixEvent.RecurrenceData.YearlyNthData.RecurrenceStartDateTime,
                                RecurrenceDayOfWeekMask = (OLDaysOfWeek)sourceTellerixEvent.RecurrenceData.YearlyNthData.RecurrenceDayOfWeekMask,

                                // As per TELLERIX behavior interval is always one, thats why setting it here.
                                RecurrenceInterval = 1,
                                RecurrenceDayOfWeekIndex = (OLDayOfWeekIndex)sourceTellerixEvent.RecurrenceData.YearlyNthData.RecurrenceInstance,
                                RecurrenceMonthOfYear = sourceTellerixEvent.RecurrenceData.YearlyNthData.RecurrenceMonthOfYear
                            };

                        ConvertTellerixPatternEndKind(sourceTellerixEvent.RecurrenceData.YearlyNthData, yearlyNthPattern);
                        outlookRecurrenceData.YearlyRelativeData = yearlyNthPattern;

                        break;
                }
            }
            catch (SyncEngineBaseException)
            {
                // Sync-engine exceptions pass through with their own type and detail.
                throw;
            }
            catch(System.Exception ex)
            {
                // Any other failure, such as a null pattern slot or an invalid calendar argument,
                // is reported as a pattern mismatch of type Unknown, with the original exception
                // kept as its inner exception.
                throw new S2ORecurrencePatternMismatchException(ex, S2ORecurrencePatternMismatchExceptionType.Unknown);
            }
        }

        /// <summary>
        /// Shared by every branch above: it fixes the end kind and copies only the date part of the
        /// end, so nothing about occurrence counts reaches Outlook.
        /// </summary>
        private static void ConvertTellerixPatternEndKind(TellerixPatternBase tellerixPatternBase, OLPatternBase outlookPatternBase)
        {
            //  Potential weak link. We don't have a way to mandate that while converting from 
            //  OL to TELLERIX the recurrence kind must be Date because TELLERIX doesn't allow any other 
            //  RecurrenceEndKind 
            outlookPatternBase.RecurrenceEndKind = OLPatternEndKind.EndByDate;
            outlookPatternBase.RecurrenceEndDateOnly = tellerixPatternBase.RecurrenceEndDateOnly;
        }
    }

    /// <summary>
    /// An <see cref="IRecordConverter"/> implementation for converting salesforce Event records to equivalent 
    ///     Outlook records.
    /// </summary>
    public class EventRecordConverter : FieldMappingRecordConverter
    {
        #region Local Types

        /// <summary>
        /// An array containing all Busy Status values as defined in Salesforce.
        ///     Remember this list should not be localized as it defines the values of a picklist in salesforce.
        /// </summary>
        private static readonly string[] SalesforceBusyStatusList = { "Free", string.Empty, "Busy", "OutOfOffice", string.Empty };

        /// <summary>
        /// An integer value indicating the business status being set as Busy in the current version of TELLERIX application UI i.e. B4.
        ///     This value might need to be modified if the salesforces final spec has "Busy" in some place other than 2nd spot. 
        ///     (e.g. if they changed the order in the list.)
        /// </summary>
        private const int DefaultBusyStatus = 2;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fieldMappings">An enumerator of <see cref="FieldMapping"/> objects being mapped between Outlook and tellerix 
        ///     records.</param>
        public EventRecordConverter(IEnumerable<FieldMapping> fieldMappings)
            : base(OutlookEntityMapping.GetOutlookEntityType(TellerixOlEntityType.Event), 
            TellerixEntityMapping.GetTellerixEntityType(TellerixOlEntityType.Event), fieldMappings)
        {            
        }

        #endregion
        
        #region IRecordConverter Members

        /// <summary>
        /// Converts an TELLERIX record to an equivalent Outlook record.
        /// </summary>
        /// <param name="tellerixRecord">The record to be converted.</param>
        /// <returns>A reference to the converted Outlook record.</returns>
        public override IOLRecord ConvertToOutlookRecord(ITellerixRecord tellerixRecord)
        {
            // The base conversion runs first and copies the mapped fields through the CopyField
            // overrides in this class. The event-specific recurrence work then runs on its result.
            try
            {
                var result = base.ConvertToOutlookRecord(tellerixRecord);
                var tellerixEvent = (ITellerixEvent)tellerixRecord;
                var outlookEvent = (IOLEvent)result;

                ErrorCheck.Assert(tellerixEvent != null, "EventRecordConverter got non-event record for salesforce.");
                ErrorCheck.Assert(outlookEvent != null, "EventRecordConverter got non-event record for Outlook.");

                // Salesforce never sends an Instance event, so there is no reason to convert it.
                outlookEvent.EventType = ((IEvent)tellerixEvent).EventType;

                // Only a pattern master carries a recurrence pattern, so other event types return
                // after the field copy.
                if (((IEvent)tellerixEvent).EventType == EventType.PatternMaster)
                {
                    // This may throw S2ORecurrencePatternMismatchException. That exception passes
                    // the catch below unchanged only if it is a SyncEngineBaseException; otherwise
                    // it is wrapped.
                    SalesforceToOutlookRecurringEventPatternConverter.ValidateAndConvert(tellerixEvent, outlookEvent);

                    // The exception lists are read only when HasExceptions is set, so a master
                    // without exceptions gets empty modified and deleted collections on the
                    // Outlook side.
                    if (tellerixEvent.RecurrenceData.HasExceptions)
                    {
                        foreach (var kvp in tellerixEvent.RecurrenceData.ModifiedOccurrences)
                        {
                            // Each modified occurrence is a full record, converted through this
                            // same method so its field mappings apply, and stored under its
                            // original occurrence key.
                            outlookEvent.RecurrenceData.ModifiedOccurrences.Add(kvp.Key,
                                                                                (IOLEvent)ConvertToOutlookRecord(
                                                                                    kvp.Value));
                        }

                        foreach (var kvp in tellerixEvent.RecurrenceData.DeletedOccurrences)
                        {
                            // Only the keys of deleted occurrences are carried over; their values
                            // are not needed on the Outlook side.
                            outlookEvent.RecurrenceData.DeletedOccurrences.Add(kvp.Key);
                        }
                    }
                }

                return result;
            }
            catch (Exception exception)
            {
                if (exception is SyncEngineBaseException)
                {
                    throw; // allow any of our exceptions to pass through
                }
                // Wraps any non-sync-engine failure, including failed casts and errors from the
                // base conversion, with the original as the inner exception.
                throw new RecordMappingException("An error occurred in converting salesforce record to Outlook record.",
                                                 exception);
            }
        }

        /// <summary>
        /// Converts an Outlook record to an equivalent TELLERIX record for insertion.
        /// </summary>
        /// <param name="outlookRecord">The record to be converted.</param>
        /// <returns>A reference to the converted TELLERIX record.</returns>
        public override ITellerixRecord ConvertToTellerixRecord(IOLRecord outlookRecord)
        {
            // The single-argument form always treats the record as a new insert. The recursive
            // occurrence conversion below relies on this.
            return ConvertToTellerixRecord(outlookRecord, OperationType.Create);
        }

        #endregion

        #region Additional public methods

        /// <summary>
        /// Converts an Outlook record to an equivalent TELLERIX record.
        /// </summary>
        /// <param name="outlookRecord">The record to be converted.</param>
        /// <param name="operationType">Operation type - insert, update, delete.</param>
        /// <returns>A reference to the converted TELLERIX record.</returns>
        public ITellerixRecord ConvertToTellerixRecord(IOLRecord outlookRecord, OperationType operationType)
        {
            try
            {
                // As in the other direction, the base copies the mapped fields first and the
                // recurrence handling works on the result.
                var result = base.ConvertToTellerixRecord(outlookRecord);
                var outlookEvent = (IOLEvent)outlookRecord;
                var tellerixEvent = (ITellerixEvent)result;

                ErrorCheck.Assert(tellerixEvent != null, "EventRecordConverter got non-event record for salesforce.");
                ErrorCheck.Assert(outlookEvent != null, "EventRecordConverter got non-event record for Outlook.");

                // Only pattern masters and pattern occurrences get extra handling; any other event
                // type is returned right after the field copy.
                switch (((IEvent)outlookEvent).EventType)
                {
                    case EventType.PatternMaster:
                        // The operation type reaches only the pattern converter. The modified
                        // occurrences below go through the single-argument overload and are always
                        // converted as Create.
                        OutlookToSalesforceRecurringEventPatternConverter.ValidateAndConvert(outlookEvent, tellerixEvent, operationType);
                        foreach (KeyValuePair<DateTime, IOLEvent> kvp in outlookEvent.RecurrenceData.ModifiedOccurrences)
                        {
                            DateTime instanceTime = kvp.Key;
                            // The all-day flag is read from the converted Tellerix record, not
                            // from the Outlook source. All-day keys keep their date unchanged,
                            // while timed keys are turned into UTC.
                            if (!(((IEvent)tellerixEvent).IsAllDay))
                            {
                                // DateTime.ToUniversalTime treats Local and Unspecified values as
                                // local time and leaves Utc values unchanged. The result depends
                                // on the machine's time zone.
                                instanceTime = instanceTime.ToUniversalTime();
                            }

                            tellerixEvent.RecurrenceData.ModifiedOccurrences.Add(instanceTime,
                                                                                (ITellerixEvent)ConvertToTellerixRecord(
                                                                                    kvp.Value));
                        }

                        break;
                    case EventType.PatternOccurrence:
                        // A single occurrence must not carry pattern fields to Tellerix, so every
                        // listed recurrence field is removed from the converted record.
                        foreach (var field in TellerixEventRecurrenceData.RecurrenceFields)
                        {
                            tellerixEvent.RemoveField(field);
                        }

                        break;
                }

                return result;
            }
            catch (Exception exception)
            {
                if (exception is SyncEngineBaseException)
                {
                    throw; // allow any of our exceptions to pass through
                }
                throw new RecordMappingException("An error occurred in converting from Outlook record to salesforce record.",
                                                 exception);
            }
        }
        
        #endregion
        
        #region FieldMappingRecordConverter overrides

        /// <summary>
        /// Default method for converting data between two field value stores.  A non-default
        ///     implementation will presumably be overridden by a derived class.
        /// </summary>
        /// <param name="sourceRecord">The source value store</param>
        /// <param name="destinationRecord">The destination value store</param>
        /// <param name="fieldMapping">the field mapping between the source and destination records</param>
        protected override void CopyFieldOutlookToTellerix(IFieldValueStore sourceRecord, IFieldValueStore destinationRecord,
                                                       FieldMapping fieldMapping)
        {
            var outlookEvent = sourceRecord as IOLEvent;
            var salesforceEvent = destinationRecord as ITellerixEvent;

            ErrorCheck.Assert(salesforceEvent != null, "EventRecordConverter got non event record for TELLERIX");
            ErrorCheck.Assert(outlookEvent != null, "EventRecordConverter got non event record for outlook");

            // Sensitivity and reminder mappings are fully handled by the special handler. Only
            // when it returns false does the busy-status check or the plain base copy run.
            if (!HandleSpecialFieldsConversionForOutlookToTellerix(outlookEvent, salesforceEvent, fieldMapping))
            {
                var destinationField = fieldMapping.clientName;
                var sourceField = fieldMapping.name;
                // In this direction the switch uses the client-side name, while the
                // Tellerix-to-Outlook direction switches on the Tellerix-side name.
                switch (destinationField.ToUpperInvariant())
                {
                    // The name is upper-cased with the invariant culture, so any casing of
                    // BusyStatus on the client side matches here.
                    case "BUSYSTATUS":
                        ConvertOutlookBusyStatusFieldForEvent(outlookEvent, salesforceEvent, destinationField, sourceField);
                        break;
                    default:
                        base.CopyFieldOutlookToTellerix(sourceRecord, destinationRecord, fieldMapping);
                        break;
                }
            }
        }

        /// <summary>
        /// Default method for converting data between two field value stores.  A non-default
        ///     implementation will presumably be overridden by a derived class.
        /// </summary>
        /// <param name="sourceRecord">The source value store</param>
        /// <param name="destinationRecord">The destination value store</param>
        /// <param name="fieldMapping">the field mapping between the source and destination records</param>
        protected override void CopyFieldTellerixToOutlook(IFieldValueStore sourceRecord, IFieldValueStore destinationRecord,
                                                       FieldMapping fieldMapping)
        {
            var outlookEvent = destinationRecord as IOLEvent;
            var salesforceEvent = sourceRecord as ITellerixEvent;

            ErrorCheck.Assert(salesforceEvent != null, "EventRecordConverter got non event record for TELLERIX");
            ErrorCheck.Assert(outlookEvent != null, "EventRecordConverter got non event record for outlook");

            if (!HandleSpecialFieldsConversionForTellerixToOutlook(salesforceEvent, outlookEvent, fieldMapping))
            {
                // Convert BusyStatus
                var sourceField = fieldMapping.name;
                var destinationField = fieldMapping.clientName;
                // The match ignores case here too, through the invariant upper-casing.
                switch (sourceField.ToUpperInvariant())
                {
                    // ShowAs holds a picklist string on the Tellerix side and must be turned into
                    // an Outlook integer status rather than copied directly.
                    case "SHOWAS":
                        ConvertTellerixShowAsFieldForEvent(salesforceEvent, outlookEvent, sourceField, destinationField);
                        break;
                    default:
                        base.CopyFieldTellerixToOutlook(sourceRecord, destinationRecord, fieldMapping);
                        break;
                }
            }
        }

        /// <summary>
        /// This determines if a field mapping represents a field which is somehow special and not
        ///     appropriate to be moved with blind assignment.  The definition of "special" is 
        ///     determined by the derived class and is presumably implemented at that layer in the 
        ///     "CopyField" methods.
        /// </summary>
        /// <param name="fieldMapping">mapping information for a specific field being synced</param>
        protected override bool IsSpecialFieldMapping(FieldMapping fieldMapping)
        {
            ErrorCheck.NotNull(fieldMapping, "fieldMapping");

            // Only these two client types are added as special; every other type is decided by the
            // base class.
            switch (fieldMapping.clientType)
            {
                case ClientFieldType.EventSensitivityType:
                case ClientFieldType.ReminderType:
                    return true;
                default:
                    return base.IsSpecialFieldMapping(fieldMapping);
            }
        }

        #endregion

        #region Field value conversions

        /// <summary>
        /// Only the privacy flag is copied. A false return means one side was not an event (the
        /// callers' as-casts gave null), and the callers then throw
        /// FieldTypeNotValidForRecordException.
        /// </summary>
        private static bool ConvertEventSensitivityTypeForEvent(IEvent sourceEventRecord, IEvent destinationEventRecord)
        {
            if (sourceEventRecord != null && destinationEventRecord != null)
            {
                destinationEventRecord.IsPrivate = sourceEventRecord.IsPrivate;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The picklist string is looked up case-insensitively, and its position in
        /// SalesforceBusyStatusList becomes the Outlook value. Example: "busy" matches position 2,
        /// so 2 is written, and "OutOfOffice" gives 3. An empty string matches the first empty
        /// entry at position 1, so the last entry can never be matched.
        /// </summary>
        private static void ConvertTellerixShowAsFieldForEvent(ITellerixEvent salesforceEvent, IOLEvent outlookEvent, string sourceField, string destinationField)
        {
            var salesforceBusyStatus = salesforceEvent.GetString(sourceField);
            ErrorCheck.Assert(salesforceBusyStatus != null, "EventRecordConverter SHOWAS value for salesforce record is null");

            // If no entry matches, this starting value from OLBusyStatus.None is what the check
            // below compares.
            var busyStatus = (int) OLBusyStatus.None;
            var ctr = 0;

            foreach (var statuslist in SalesforceBusyStatusList)
            {
                if (string.Compare(salesforceBusyStatus, statuslist, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    busyStatus = ctr;
                    break;
                }

                ctr++;
            }

            // The outlook does not have B4 B5 to denote absence and outOfOffice respectively. Hence mapping them to none
            if (busyStatus <= (int) OLBusyStatus.OutOfOffice)
            {
                outlookEvent.SetInt32(destinationField, busyStatus);
            }
        }

        /// <summary>
        /// This is the reverse of the ShowAs lookup: the Outlook integer is used as a position in
        /// SalesforceBusyStatusList.
        /// </summary>
        private static void ConvertOutlookBusyStatusFieldForEvent(IOLEvent outlookEvent, ITellerixEvent salesforceEvent, string sourceField, string destinationField)
        {
            var outlookBusyStatus = outlookEvent.GetInt32(sourceField);
            ErrorCheck.Assert(outlookBusyStatus.HasValue, "EventRecordConverter BUSYSTATUS value null for outlook record");
            
            string salesforceBusyStatus;
            // Values above OutOfOffice have no picklist entry, so they are treated as empty and
            // fall through to the default below.
            if (outlookBusyStatus.Value > (int) OLBusyStatus.OutOfOffice)
            {
                salesforceBusyStatus = string.Empty;
            }
            else
            {
                // Example: 0 gives "Free" and 3 gives "OutOfOffice", while 1 hits an empty entry.
                salesforceBusyStatus = SalesforceBusyStatusList[outlookBusyStatus.Value];
            }

            // Any empty result, whether from an empty entry or an out-of-range value, becomes the
            // entry at DefaultBusyStatus, so a non-empty picklist value is always written.
            if (salesforceBusyStatus.Length == 0)
            {
                salesforceBusyStatus = SalesforceBusyStatusList[DefaultBusyStatus];
            }

            salesforceEvent.SetString(destinationField, salesforceBusyStatus);
        }

        /// <summary>
        /// The reminder offset and the reminder flag travel together as one special field type. A
        /// false return signals that a record was not an event, as in the sensitivity conversion.
        /// </summary>
        private static bool ConvertReminderTypeForTellerixToOutlook(ITellerixEvent sourceEventRecord, IOLEvent destinationEventRecord)
        {
            if (sourceEventRecord != null && destinationEventRecord != null)
            {
                var reminderTime = sourceEventRecord.ReminderOffset;
                // Negative offsets are clamped. Example: -15 becomes 0 and 30 stays 30.
                reminderTime = reminderTime >= 0 ? reminderTime : 0;

                destinationEventRecord.ReminderOffset = reminderTime;
                destinationEventRecord.IsReminderSet = sourceEventRecord.IsReminderSet;
                return true;
            }
            return false;
        }

        private static bool ConvertReminderTypeForOutlookToTellerix(IOLEvent sourceEventRecord, ITellerixEvent destinationEventRecord)
        {
            if (sourceEventRecord != null && destinationEventRecord != null)
            {
                var reminderOffSet = sourceEventRecord.ReminderOffset;

                // The Tellerix record decides whether the offset fits, using the all-day flag. If
                // it refuses the offset, the reminder is switched off instead of copying Outlook's
                // reminder flag.
                if (destinationEventRecord.ApplyReminderOffset(reminderOffSet, sourceEventRecord.IsAllDay))
                {
                    destinationEventRecord.IsReminderSet = sourceEventRecord.IsReminderSet;
                }
                else
                {
                    destinationEventRecord.IsReminderSet = false;
                }

                // The method returns true whenever both records are events, even when the reminder
                // was switched off.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when this handler fully converted the field and false for other client
        /// types, so that the caller falls back to its name-based switch. A record that is not an
        /// event makes the helper return false, which is turned into
        /// FieldTypeNotValidForRecordException.
        /// </summary>
        private bool HandleSpecialFieldsConversionForTellerixToOutlook(ITellerixRecord sourceRecord, IOLRecord destinationRecord,
            FieldMapping fieldMapping)
        {
            ErrorCheck.NotNull(sourceRecord, "sourceRecord");
            ErrorCheck.NotNull(destinationRecord, "destinationRecord");
            ErrorCheck.NotNull(fieldMapping, "fieldMapping");

            var outlookEventRecord = destinationRecord as IOLEvent;
            var tellerixEventRecord = sourceRecord as ITellerixEvent;

            switch (fieldMapping.clientType)
            {
                case ClientFieldType.EventSensitivityType:
                    if (!ConvertEventSensitivityTypeForEvent(tellerixEventRecord, outlookEventRecord))
                    {
                        throw new FieldTypeNotValidForRecordException(fieldMapping,
                                                                      TellerixEntityType,
                                                                      OutlookEntityType,
                                                                      fieldMapping.clientType.ToString());
                    }
                    return true;

                case ClientFieldType.ReminderType:
                    if (!ConvertReminderTypeForTellerixToOutlook(tellerixEventRecord, outlookEventRecord))
                    {
                        throw new FieldTypeNotValidForRecordException(fieldMapping,
                                                                      TellerixEntityType,
                                                                      OutlookEntityType,
                                                                      fieldMapping.clientType.ToString());
                    }
                    return true;
            }
            // A false return hands the mapping back to CopyFieldTellerixToOutlook for ShowAs or
            // the plain base copy.
            return false;
        }

        /// <summary>
        /// This mirrors the Tellerix-to-Outlook handler in the other direction, including the
        /// exception thrown for records that are not events.
        /// </summary>
        private bool HandleSpecialFieldsConversionForOutlookToTellerix(IOLRecord sourceRecord, ITellerixRecord destinationRecord, 
            FieldMapping fieldMapping)
        {
            ErrorCheck.NotNull(sourceRecord, "sourceRecord");
            ErrorCheck.NotNull(destinationRecord, "destinationRecord");
            ErrorCheck.NotNull(fieldMapping, "fieldMapping");

            var outlookEventRecord = sourceRecord as IOLEvent;
            var tellerixEventRecord = destinationRecord as ITellerixEvent;

            switch (fieldMapping.clientType)
            {
                case ClientFieldType.EventSensitivityType:
                    if (!ConvertEventSensitivityTypeForEvent(outlookEventRecord, tellerixEventRecord))
                    {
                        throw new FieldTypeNotValidForRecordException(fieldMapping,
                                                                      TellerixEntityType,
                                                                      OutlookEntityType,
                                                                      fieldMapping.clientType.ToString());
                    }
                    return true;

                case ClientFieldType.ReminderType:
                    if (!ConvertReminderTypeForOutlookToTellerix(outlookEventRecord, tellerixEventRecord))
                    {
                        throw new FieldTypeNotValidForRecordException(fieldMapping, 
                                                                      TellerixEntityType,
                                                                      OutlookEntityType,
                                                                      fieldMapping.clientType.ToString());
                    }
                    return true;
            }
            // A false return lets CopyFieldOutlookToTellerix try the BusyStatus conversion or the
            // plain base copy.
            return false;
        }

        #endregion
    }
}
