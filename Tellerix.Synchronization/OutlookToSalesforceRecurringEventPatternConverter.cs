namespace Tellerix.Synchronization {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using RecordConvertor;
    using Util.Common;
    using Outlook;
    using Common;
    using Server;
    /// <summary>
    /// Handles recurring pattern conversion for Outlook To Salesforce
    /// </summary>
    public static class OutlookToSalesforceRecurringEventPatternConverter {
        /// <summary>
        /// Validates and converts the recurring pattern from Outlook to Salesforce
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822",
            Justification = "Need to be instance for better design")]
        public static void ValidateAndConvert(IOLEvent srcOutlookEvent, ITellerixEvent targetTellerixEvent,
            OperationType operation) {
            // Both arguments are dereferenced below, so a null fails here with the parameter name
            // instead of deep inside a pattern case.
            ErrorCheck.NotNull(srcOutlookEvent, "srcOutlookEvent");
            ErrorCheck.NotNull(targetTellerixEvent, "targetTellerixEvent");

            // Note: We need to explicitly pass event type because Salesforce event type value
            // When Salesforce records are pulled from sforce server, event type values is null
            // So Records engine is unable to identify the exact event type as they are differnet for Task and
            // Event recrods.
            // We should not be using fieldMapping.FieldProperties.Type to find event types as current
            // means does not work for Task-Event recurrence sync since type may be 
            // picklist for both types and fixed event for all types of recurrences.
            // So .. explicitly set the event type
            targetTellerixEvent.EventType = Tellerix.Common.EventType.PatternMaster;

            // Set by every supported case below; the default case throws, so it is never null when
            // the end date is assigned.
            TellerixPatternBase tellerixPattern = null;
            switch (srcOutlookEvent.RecurrenceData.RecurrenceType)
            {
                // Each case copies the Outlook pattern into a new server pattern bound to the
                // target event, stores it on the matching slot of the target recurrence data, and
                // keeps it in tellerixPattern for the shared end-date step.
                case OLPatternType.RecursDaily:
                    var olDailyPatternData = srcOutlookEvent.RecurrenceData.DailyData;
                    TellerixPatternDailyData tellerixPatternDailyData = new TellerixPatternDailyData(targetTellerixEvent)
                    {
                        RecurrenceStartDateTime = olDailyPatternData.RecurrenceStartDateTime,
                        RecurrenceInterval = olDailyPatternData.RecurrenceInterval
                    };

                    tellerixPattern = targetTellerixEvent.RecurrenceData.DailyData = tellerixPatternDailyData;
                    break;

                case OLPatternType.RecursYearly:
                    var olYearlyPatternData = srcOutlookEvent.RecurrenceData.YearlyAbsoluteData;
                    TellerixPatternYearlyData tellerixPatternYearlyData = new TellerixPatternYearlyData(targetTellerixEvent)
                    {
                        RecurrenceStartDateTime = olYearlyPatternData.RecurrenceStartDateTime,
                        RecurrenceMonthOfYear = srcOutlookEvent.RecurrenceData.YearlyAbsoluteData
                            .RecurrenceMonthOfYear,
                        RecurrenceDayOfMonth = srcOutlookEvent.RecurrenceData.YearlyAbsoluteData.RecurrenceDayOfMonth
                    };

                    tellerixPattern = targetTellerixEvent.RecurrenceData.YearlyData = tellerixPatternYearlyData;
                    break;

                // Outlook's day-of-week index becomes the server's RecurrenceInstance, as in the
                // monthly relative case.
                case OLPatternType.RecursYearlyNth:
                    var olYearlyNthPatternData = srcOutlookEvent.RecurrenceData.YearlyRelativeData;
                    TellerixPatternYearlyNthData tellerixPatternYearlyNthData = new TellerixPatternYearlyNthData(targetTellerixEvent)
                    {
                        RecurrenceStartDateTime = olYearlyNthPatternData.RecurrenceStartDateTime,
                        RecurrenceDayOfWeekMask =
                            (TellerixDayofWeekMask)srcOutlookEvent.RecurrenceData.YearlyRelativeData.RecurrenceDayOfWeekMask,
                        RecurrenceInstance =
                            (TellerixInstanceIndex)srcOutlookEvent.RecurrenceData.YearlyRelativeData.RecurrenceDayOfWeekIndex,
                        RecurrenceMonthOfYear = srcOutlookEvent.RecurrenceData.YearlyRelativeData.RecurrenceMonthOfYear,
                    };

                    tellerixPattern = targetTellerixEvent.RecurrenceData.YearlyNthData = tellerixPatternYearlyNthData;
                    break;

                case OLPatternType.RecursWeekly:
                    var olWeeklyPatternData = srcOutlookEvent.RecurrenceData.WeeklyData;
                    TellerixPatternWeeklyData tellerixPatternWeeklyData = new TellerixPatternWeeklyData(targetTellerixEvent)
                    {
                        RecurrenceStartDateTime = olWeeklyPatternData.RecurrenceStartDateTime,
                        RecurrenceDayOfWeekMask = (TellerixDayofWeekMask)srcOutlookEvent.RecurrenceData.WeeklyData.RecurrenceDayOfWeekMask,
                        RecurrenceInterval = srcOutlookEvent.RecurrenceData.WeeklyData.RecurrenceInterval
                    };

                    tellerixPattern = targetTellerixEvent.RecurrenceData.WeeklyData = tellerixPatternWeeklyData;
                    break;

                // Only the day-of-week mask is copied; no interval is set for the every-weekday
                // pattern.
                case OLPatternType.RecursWeekdays:
                    var weekDaysData = srcOutlookEvent.RecurrenceData.WeekdaysData;
                    TellerixPatternEveryWeekdayData tellerixPatternEveryWeekdayData = new TellerixPatternEveryWeekdayData(targetTellerixEvent)
                    {
                        RecurrenceStartDateTime = weekDaysData.RecurrenceStartDateTime,
                        RecurrenceDayOfWeekMask =
                            (TellerixDayofWeekMask)srcOutlookEvent.RecurrenceData.WeekdaysData.RecurrenceDayOfWeekMask,
                    };

                    tellerixPattern = targetTellerixEvent.RecurrenceData.EveryWeekdayData = tellerixPatternEveryWeekdayData;
                    break;

                case OLPatternType.RecursMonthly:
                    var monthPatternData = srcOutlookEvent.RecurrenceData.MonthlyAbsoluteData;
                    TellerixPatternMonthlyData tellerixPatternMonthlyData = new TellerixPatternMonthlyData(targetTellerixEvent)
                    {
                        RecurrenceStartDateTime = monthPatternData.RecurrenceStartDateTime,
                        RecurrenceDayOfMonth = srcOutlookEvent.RecurrenceData.MonthlyAbsoluteData.RecurrenceDayOfMonth,
                        RecurrenceInterval = srcOutlookEvent.RecurrenceData.MonthlyAbsoluteData.RecurrenceInterval,
                    };

                    tellerixPattern = targetTellerixEvent.RecurrenceData.MonthlyData = tellerixPatternMonthlyData;
                    break;

                case OLPatternType.RecursMonthlyNth:
                    var monthlyNthPatternData = srcOutlookEvent.RecurrenceData.MonthlyRelativeData;
                    TellerixPatternMonthlyNthData tellerixPatternMonthlyNthData = new TellerixPatternMonthlyNthData(targetTellerixEvent)
                    {
                        RecurrenceStartDateTime = monthlyNthPatternData.RecurrenceStartDateTime,
                        RecurrenceDayOfWeekMask =
                            (TellerixDayofWeekMask)srcOutlookEvent.RecurrenceData.MonthlyRelativeData.RecurrenceDayOfWeekMask,
                        RecurrenceInterval = srcOutlookEvent.RecurrenceData.MonthlyRelativeData.RecurrenceInterval,
                        RecurrenceInstance =
                            (TellerixInstanceIndex)srcOutlookEvent.RecurrenceData.MonthlyRelativeData.RecurrenceDayOfWeekIndex,
                    };

                    tellerixPattern = targetTellerixEvent.RecurrenceData.MonthlyNthData = tellerixPatternMonthlyNthData;
                    break;

                // Any Outlook pattern without a server counterpart stops the conversion before the
                // target is given an end date or deleted occurrences.
                default:
                    throw new NotSupportedException("Unsupported Outlook pattern type.");
            }

            // Runs after the pattern is built and before the end date is read, since auto
            // extension may change the source recurrence end time used on the next line.
            RecurringEventAutoExtension.HandleAutoExtension(srcOutlookEvent, operation);

            // Value throws if TellerixPatternEndTime has no value, so every supported pattern must
            // end with an end time set at this point.
            tellerixPattern.RecurrenceEndDateOnly = srcOutlookEvent.RecurrenceData.TellerixPatternEndTime.Value;
            // Deleted occurrences are copied last, once the pattern and its end date are in place.
            ConvertDeleteExceptions(srcOutlookEvent, targetTellerixEvent);
        }

        /// <summary>
        /// Checks that all day event values are at midnight (UTC) and 
        /// gets just the date part for other non-all day events as salesforce cannot handle time component.
        /// </summary>
        /// <param name="isAllDayEvent">True if event is all day event, false otherwise.</param>
        /// <param name="eventDateWithTimeComponent">Event date with time component.</param>
        /// <returns>Event date with time component stripped.</returns>
        public static DateTime ConvertToEndDateOnly(bool isAllDayEvent, DateTime eventDateWithTimeComponent) {
            // All-day values must already be UTC midnight; they pass through unchanged after the
            // check.
            if (isAllDayEvent) {
                ErrorCheck.Assert(
                    eventDateWithTimeComponent.Kind == DateTimeKind.Utc 
                    && (eventDateWithTimeComponent.Hour == 0) 
                    && (eventDateWithTimeComponent.Minute == 0), 
                    "Invalid all day event datetime value.");

                // Store date time with 12 midnight for all day events.
                return eventDateWithTimeComponent;
            } else {
                // NOTE: SF still transforms date times ending with 00:00 (mod 24) non-inclusively i.e.
                // if we set SF.RecurrenceEndDateTime = 12:00 PM, 2/2/2009, it pulls 1:00 PM, 2/2/2009.
                var localDateTime = DateTimeHelper.ToLocalTimeNotCached(eventDateWithTimeComponent);

                // For a timed event, only the local calendar date is kept and labelled UTC at
                // midnight. A UTC value that falls on 2/2/2009 at 23:30 local time becomes
                // 2/2/2009 00:00 UTC.
                return new DateTime(localDateTime.Year, localDateTime.Month, localDateTime.Day, 0, 0, 0, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Each deleted Outlook occurrence becomes a key with a null value; a date that is already
        /// present is handled by the target collection's Add.
        /// </summary>
        private static void ConvertDeleteExceptions(IOLEvent srcOutlookEvent, ITellerixEvent targetTellerixEvent) {
            foreach (DateTime deletedOccurrence in srcOutlookEvent.RecurrenceData.DeletedOccurrences) {
                targetTellerixEvent.RecurrenceData.DeletedOccurrences.Add(deletedOccurrence, null);
            }
        }
    }
}
