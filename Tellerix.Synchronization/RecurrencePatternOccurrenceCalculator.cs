namespace Tellerix.Synchronization
{
    using System;
    using System.Linq;
    using Tellerix.Server;
    using Tellerix.Util.Common;
    using Tellerix.Common;

    /// <summary>
    /// This class is responsible for calculating pattern end.
    /// 
    /// This class is logic copy/paste from the legacy adapter for the following patterns:
    /// 1) NextRecurrenceDateTime methods
    /// 2) SetNextValidTellerixEndTimeForAllOccurrences methods
    /// 
    /// The following USE cases are not completely backwards compatible:
    /// 1) (MAX_DATETIME == nextPatternEnd) is unsupported. Deprecated and removed.
    /// 2) Support for setting "occurrenceAfterThisDateIsFutureOccurrence" DateTime.MaxValue is unsupported. Changed to null.
    /// 
    /// This class does not validate patterns to ensure pattern is correct. It's left to the caller to validate first.
    /// </summary>
    public static class RecurrencePatternOccurrenceCalculator
    {
        /// <summary>
        /// Delegates to the pattern type specific overload to calculate the pattern end time.
        /// </summary>
        public static DateTime CalculatePatternEndTimeForOccurrences(ITellerixEvent tellerixEvent, DateTime calculateNextValidSalesforceEndDateFromStartDate, int? occurrences, DateTime? occurrenceAfterThisDateIsFutureOccurrence, DateTime? maximumPatternEndDateOnly)
        {
            // Only Daily, Yearly and YearlyNth go through this dispatch. Every other pattern type,
            // including the weekly, every-weekday and monthly kinds, throws NotSupportedException
            // here. Those kinds have their own overloads taking the pattern data directly.
            switch (tellerixEvent.RecurrenceData.PatternType)
            {
                case TellerixPatternType.RecursDaily:
                    return RecurrencePatternOccurrenceCalculator.CalculatePatternEndTimeForOccurrences(
                        tellerixEvent.IsAllDay,
                        tellerixEvent.RecurrenceData.DailyData,
                        calculateNextValidSalesforceEndDateFromStartDate,
                        occurrences,
                        occurrenceAfterThisDateIsFutureOccurrence,
                        maximumPatternEndDateOnly);
                case TellerixPatternType.RecursYearly:
                    return RecurrencePatternOccurrenceCalculator.CalculatePatternEndTimeForOccurrences(
                        tellerixEvent.IsAllDay,
                        tellerixEvent.RecurrenceData.YearlyData,
                        calculateNextValidSalesforceEndDateFromStartDate,
                        occurrences,
                        occurrenceAfterThisDateIsFutureOccurrence,
                        maximumPatternEndDateOnly);
                case TellerixPatternType.RecursYearlyNth:
                    return RecurrencePatternOccurrenceCalculator.CalculatePatternEndTimeForOccurrences(
                        tellerixEvent.IsAllDay,
                        tellerixEvent.RecurrenceData.YearlyNthData,
                        calculateNextValidSalesforceEndDateFromStartDate,
                        occurrences,
                        occurrenceAfterThisDateIsFutureOccurrence,
                        maximumPatternEndDateOnly);
                default:
                    throw new NotSupportedException("salesforce pattern type");
            }
        }

        /// <summary>
        /// Daily Occurrences Pattern End Time Calculator.
        /// </summary>
        public static DateTime CalculatePatternEndTimeForOccurrences(bool isAllDay, TellerixPatternDailyData recurrenceData, DateTime calculateNextValidSalesforceEndDateFromStartDate, int? occurrences, DateTime? occurrenceAfterThisDateIsFutureOccurrence, DateTime? maximumPatternEndDateOnly)
        {  
            #region Implementation (2 References: ~NextRecurrenceDateTime, ~SetNextValidTellerixEndTimeForAllOccurrences)

            // A non-null boundary date switches the calculation into future-occurrence mode. In
            // that mode the occurrences argument is never validated and never consumed. Only the
            // bounded walk further down runs.
            bool isFuturePatternOccurrence = occurrenceAfterThisDateIsFutureOccurrence.IsNotNull();
            
            bool hasMaximum = maximumPatternEndDateOnly.IsNotNull();
            if (hasMaximum)
            {
                // SpecifyKind only relabels the value as Local and does not shift the clock time.
                // The label is needed so the cap compares as a local date against nextPatternEnd,
                // which is Local from here on.
                maximumPatternEndDateOnly = DateTime.SpecifyKind(maximumPatternEndDateOnly.Value, DateTimeKind.Local);
            }

            ErrorCheck.NotNull(recurrenceData, "recurrenceData");
            DateTime startFromDate = calculateNextValidSalesforceEndDateFromStartDate.Date;
            // The date being counted from may not come before the pattern's own start date,
            // compared on dates only. Time of day on either side is ignored.
            if (startFromDate < recurrenceData.RecurrenceStartDateTime.Date)
            {
                throw new ArgumentException("startFromDate should be at or after recurrenceData startDate", "recurrenceData");
            }


            if (!isFuturePatternOccurrence)
            {
                // A null occurrences value is accepted. The occurrence loop then never runs,
                // because null > 0 is false, so the result is the first instance itself.
                if (occurrences < 1 && occurrences.HasValue)
                {
                    throw new ArgumentException("Occurrences should be greater than 0", "occurrences");
                }    
            }

            /* Look for the first repeating event instance starting from the start date */
            DateTime result = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); //Some invalid date that we can test on later.
            int maxOccurrenceLoopCount = 0;
            if (isFuturePatternOccurrence)
            {
                // The boundary must sit on midnight, because it is later compared and shifted as a
                // pure date.
                ErrorCheck.Assert(occurrenceAfterThisDateIsFutureOccurrence.Value.Hour == 0 && occurrenceAfterThisDateIsFutureOccurrence.Value.Minute == 0, "invalid boundary date: has time component");

                // When the boundary date equals the end date of the starting instance, the target
                // moves one day past it. The step counter starts at 1, so one fewer step is
                // allowed before the loop cap.
                if (occurrenceAfterThisDateIsFutureOccurrence.Value.Date == OutlookToSalesforceRecurringEventPatternConverter.ConvertToEndDateOnly(isAllDay, calculateNextValidSalesforceEndDateFromStartDate))
                {   
                    // Assume that for all-day event, the pattern end for the last one is the same date as today.
                    // Therefore, make it past this range.
                    maxOccurrenceLoopCount = 1;
                    result = occurrenceAfterThisDateIsFutureOccurrence.Value.AddDays(1);
                }
                else if(occurrenceAfterThisDateIsFutureOccurrence.Value.Date < OutlookToSalesforceRecurringEventPatternConverter.ConvertToEndDateOnly(isAllDay, calculateNextValidSalesforceEndDateFromStartDate))
                {
                    // When the boundary is before the starting instance, the counter also starts
                    // at 1, because that instance already lies past the boundary.
                    maxOccurrenceLoopCount = 1;
                    result = occurrenceAfterThisDateIsFutureOccurrence.Value;
                }
                else
                {
                    result = occurrenceAfterThisDateIsFutureOccurrence.Value;
                }
            }

            // SetToLocal asserts a Utc kind, so callers must pass the start as UTC. All-day starts
            // keep their calendar date; timed starts are converted to local time.
            DateTime nextPatternEnd = SetToLocal(isAllDay, calculateNextValidSalesforceEndDateFromStartDate);
            // The boundary is always converted as all-day, keeping its calendar date at local
            // midnight, so the comparison below is date against date.
            DateTime localResult = SetToLocal(true, result).Date;
            // This walk is only left by reaching the cap date or by exhausting the counter.
            // Without a cap it always takes the counter route.
            while(isFuturePatternOccurrence)
            {
                nextPatternEnd = nextPatternEnd.AddDays(recurrenceData.RecurrenceInterval);
                // The cap is inclusive. Once a step lands on or after it, the result is the cap
                // date itself, not the last instance before it.
                if (hasMaximum && maximumPatternEndDateOnly <= nextPatternEnd)
                {
                    nextPatternEnd = maximumPatternEndDateOnly.Value;
                    break;
                }

                // Only steps landing on or after the boundary are counted. Example: the counter
                // starts at 0, the boundary is 10 days ahead and the interval is 1 day. Then 10
                // uncounted steps run before the 100 counted ones stop the loop.
                if (isFuturePatternOccurrence && nextPatternEnd >= localResult) 
                {
                    maxOccurrenceLoopCount++;
                    if(maxOccurrenceLoopCount == 100) //Prevent infinite loop
                    {
                        break;
                    }
                }      
            }
        
           // The occurrences count includes the first instance, hence the minus one. Example: a
           // start of Jan 1, an interval of 2 days and 3 occurrences give two steps, ending on Jan
           // 5.
           for (occurrences = (occurrences == null ? null : occurrences - 1); !isFuturePatternOccurrence && occurrences > 0; occurrences--)
            {
                nextPatternEnd = nextPatternEnd.AddDays(recurrenceData.RecurrenceInterval);
                if (hasMaximum && maximumPatternEndDateOnly <= nextPatternEnd)
                {
                    nextPatternEnd = maximumPatternEndDateOnly.Value;
                    break;
                }
            }
            
            // The result is returned in UTC. For all-day events the date is kept and relabelled
            // rather than shifted.
            return SetToUtc(isAllDay, nextPatternEnd);

            #endregion
        }

        /// <summary>
        /// Yearly Occurrences Pattern End Time Calculator.
        /// </summary>
        public static DateTime CalculatePatternEndTimeForOccurrences(bool isAllDay, TellerixPatternYearlyData recurrenceData, DateTime calculateNextValidSalesforceEndDateFromStartDate, int? occurrences, DateTime? occurrenceAfterThisDateIsFutureOccurrence, DateTime? maximumPatternEndDateOnly)
        {  
            #region Implementation (2 References: ~NextRecurrenceDateTime, ~SetNextValidTellerixEndTimeForAllOccurrences)

            // The same future-mode switch applies as in the daily overload: a boundary date makes
            // occurrences irrelevant.
            bool isFuturePatternOccurrence = occurrenceAfterThisDateIsFutureOccurrence.IsNotNull();

            bool hasMaximum = maximumPatternEndDateOnly.IsNotNull();
            if (hasMaximum)
            {
                maximumPatternEndDateOnly = DateTime.SpecifyKind(maximumPatternEndDateOnly.Value, DateTimeKind.Local);
            }

            ErrorCheck.NotNull(recurrenceData, "recurrenceData");
            DateTime startFromDate = calculateNextValidSalesforceEndDateFromStartDate.Date;
            if (startFromDate < recurrenceData.RecurrenceStartDateTime.Date)
            {
                throw new ArgumentException("startFromDate should be at or after recurrenceData startDate", "recurrenceData");
            }

            if (!isFuturePatternOccurrence)
            {
                if (occurrences < 1 && occurrences.HasValue)
                {
                    throw new ArgumentException("Occurrences should be greater than 0", "occurrences");
                }    
            }

            /* Look for the first repeating event instance starting from the start date */
            DateTime result = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); //Some invalid date that we can test on later.
            int maxOccurrenceLoopCount = 0;
            if (isFuturePatternOccurrence)
            {
                ErrorCheck.Assert(occurrenceAfterThisDateIsFutureOccurrence.Value.Hour == 0 && occurrenceAfterThisDateIsFutureOccurrence.Value.Minute == 0, "invalid boundary date: has time component");

                if (occurrenceAfterThisDateIsFutureOccurrence.Value.Date == OutlookToSalesforceRecurringEventPatternConverter.ConvertToEndDateOnly(isAllDay, calculateNextValidSalesforceEndDateFromStartDate))
                {   
                    // Assume that for all-day event, the pattern end for the last one is the same date as today.
                    // Therefore, make it past this range.
                    maxOccurrenceLoopCount = 1;
                    result = occurrenceAfterThisDateIsFutureOccurrence.Value.AddDays(1);
                }
                else if(occurrenceAfterThisDateIsFutureOccurrence.Value.Date < OutlookToSalesforceRecurringEventPatternConverter.ConvertToEndDateOnly(isAllDay, calculateNextValidSalesforceEndDateFromStartDate))
                {
                    maxOccurrenceLoopCount = 1;
                    result = occurrenceAfterThisDateIsFutureOccurrence.Value;
                }
                else
                {
                    result = occurrenceAfterThisDateIsFutureOccurrence.Value;
                }
            }

            int monthOfYear = recurrenceData.RecurrenceMonthOfYear;
            int dayOfMonth = recurrenceData.RecurrenceDayOfMonth;

            // GetYearsInstance moves the start onto the configured month and day of the same local
            // year. A day past the month's end is clamped, so Feb 29 becomes Feb 28 in a non-leap
            // year.
            DateTime nextPatternEnd = GetYearsInstance(calculateNextValidSalesforceEndDateFromStartDate, monthOfYear, dayOfMonth, isAllDay);
            // Unlike the daily overload, the boundary is converted using the event's own all-day
            // flag.
            DateTime localResult = SetToLocal(isAllDay, result);
            // If this year's instance already fell before the local start date, counting begins
            // with next year's instance. Example: a Mar 15 rule with a start of Jun 1 2023 counts
            // from Mar 15 2024.
            if (nextPatternEnd.Date < calculateNextValidSalesforceEndDateFromStartDate.ToLocalTime().Date)
            {
                nextPatternEnd = nextPatternEnd.AddYears(1);
                // The instance is rebuilt after AddYears so a clamped day can grow back. AddYears
                // alone would keep, for example, Feb 28.
                nextPatternEnd = GetYearsInstance(nextPatternEnd, monthOfYear, dayOfMonth, isAllDay);
            }
            while(isFuturePatternOccurrence)
            {
                nextPatternEnd = nextPatternEnd.AddYears(1);
                nextPatternEnd = GetYearsInstance(nextPatternEnd, monthOfYear, dayOfMonth, isAllDay);

                if (hasMaximum && maximumPatternEndDateOnly <= nextPatternEnd)
                {
                    nextPatternEnd = maximumPatternEndDateOnly.Value;
                    break;
                }

                // Yearly walks stop after the counter reaches 9, so at most 9 counted steps land
                // on or after the boundary.
                if (isFuturePatternOccurrence && nextPatternEnd >= localResult)
                {
                    maxOccurrenceLoopCount++;
                    if(maxOccurrenceLoopCount == 9) 
                    {
                        break;
                    }
                }      
            }

            // The count includes the first instance. Example: a Mar 15 2024 first instance and 3
            // occurrences end on Mar 15 2026.
            for (occurrences = occurrences == null ? null : occurrences - 1; !isFuturePatternOccurrence && occurrences > 0; occurrences--)
            {
                nextPatternEnd = nextPatternEnd.AddYears(1);
                nextPatternEnd = GetYearsInstance(nextPatternEnd, monthOfYear, dayOfMonth, isAllDay);

                if (hasMaximum && maximumPatternEndDateOnly <= nextPatternEnd)
                {
                    nextPatternEnd = maximumPatternEndDateOnly.Value;
                    break;
                }
            }
            
            return SetToUtc(isAllDay, nextPatternEnd);

            #endregion
        }

        public static DateTime CalculatePatternEndTimeForOccurrences(bool isAllDay, TellerixPatternYearlyNthData recurrenceData, DateTime calculateNextValidSalesforceEndDateFromStartDate, int? occurrences, DateTime? occurrenceAfterThisDateIsFutureOccurrence, DateTime? maximumPatternEndDateOnly)
        {   
            #region Implementation (2 References: ~NextRecurrenceDateTime, ~SetNextValidTellerixEndTimeForAllOccurrences)

            bool isFuturePatternOccurrence = occurrenceAfterThisDateIsFutureOccurrence.IsNotNull();

            bool hasMaximum = maximumPatternEndDateOnly.IsNotNull();
            if (hasMaximum)
            {
                maximumPatternEndDateOnly = DateTime.SpecifyKind(maximumPatternEndDateOnly.Value, DateTimeKind.Local);
            }

            ErrorCheck.NotNull(recurrenceData, "recurrenceData");
            DateTime startFromDate = calculateNextValidSalesforceEndDateFromStartDate.Date;
            if (startFromDate < recurrenceData.RecurrenceStartDateTime.Date)
            {
                throw new ArgumentException("startFromDate should be at or after recurrenceData startDate", "recurrenceData");
            }

            if (!isFuturePatternOccurrence)
            {
                if (occurrences < 1 && occurrences.HasValue)
                {
                    throw new ArgumentException("Occurrences should be greater than 0", "occurrences");
                }
            }

            /* Look for the first repeating event instance starting from the start date */
            DateTime result = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); //Some invalid date that we can test on later.
            int maxOccurrenceLoopCount = 0;
            if (isFuturePatternOccurrence)
            {
                ErrorCheck.Assert(occurrenceAfterThisDateIsFutureOccurrence.Value.Hour == 0 && occurrenceAfterThisDateIsFutureOccurrence.Value.Minute == 0, "invalid boundary date: has time component");

                if (occurrenceAfterThisDateIsFutureOccurrence.Value.Date == OutlookToSalesforceRecurringEventPatternConverter.ConvertToEndDateOnly(isAllDay, calculateNextValidSalesforceEndDateFromStartDate))
                {   
                    // Assume that for all-day event, the pattern end for the last one is the same date as today.
                    // Therefore, make it past this range.
                    maxOccurrenceLoopCount = 1;
                    result = occurrenceAfterThisDateIsFutureOccurrence.Value.AddDays(1);
                }
                else if(occurrenceAfterThisDateIsFutureOccurrence.Value.Date < OutlookToSalesforceRecurringEventPatternConverter.ConvertToEndDateOnly(isAllDay, calculateNextValidSalesforceEndDateFromStartDate))
                {
                    maxOccurrenceLoopCount = 1;
                    result = occurrenceAfterThisDateIsFutureOccurrence.Value;
                }
                else
                {
                    result = occurrenceAfterThisDateIsFutureOccurrence.Value;
                }
            }

            // The start must be UTC, because SetToLocal asserts it.
            DateTime nextPatternEnd = SetToLocal(isAllDay, calculateNextValidSalesforceEndDateFromStartDate);
            DateTime localResult = SetToLocal(isAllDay, result);
            TellerixInstanceIndex instance = recurrenceData.RecurrenceInstance;
            TellerixDayofWeekMask dayOfWeek = recurrenceData.RecurrenceDayOfWeekMask;
            // The search restarts from day 1 of the configured month in the start's year, keeping
            // the start's time of day.
            nextPatternEnd = new DateTime(nextPatternEnd.Year, recurrenceData.RecurrenceMonthOfYear, 1, nextPatternEnd.Hour, nextPatternEnd.Minute, nextPatternEnd.Second, nextPatternEnd.Kind);
            nextPatternEnd = CalculateDateForInstanceAndWeekMask(nextPatternEnd, instance, dayOfWeek);
            // This compares against the local date passed in to count from. An instance before
            // that date is skipped, so counting begins with next year's instance.
            if (nextPatternEnd.Date < SetToLocal(isAllDay, calculateNextValidSalesforceEndDateFromStartDate).Date)
            {
                nextPatternEnd = nextPatternEnd.AddYears(1);
                // After moving a year on, the instance is searched again, because the same weekday
                // position falls on a different date each year.
                nextPatternEnd = CalculateDateForInstanceAndWeekMask(nextPatternEnd, instance, dayOfWeek);
            }
            while(isFuturePatternOccurrence)
            {
                nextPatternEnd = nextPatternEnd.AddYears(1);
                nextPatternEnd = CalculateDateForInstanceAndWeekMask(nextPatternEnd, instance, dayOfWeek);

                if (hasMaximum && maximumPatternEndDateOnly <= nextPatternEnd)
                {
                    nextPatternEnd = maximumPatternEndDateOnly.Value;
                    break;
                }
                

                // Only the date part is compared with the local boundary here.
                if (isFuturePatternOccurrence && nextPatternEnd.Date >= localResult)
                {
                    maxOccurrenceLoopCount++;
                    // The counter is capped at 9, as in the yearly overload.
                    if(maxOccurrenceLoopCount == 9) 
                    {
                        break;
                    }
                }      
            }

            for (occurrences = (occurrences == null ? null : occurrences - 1); !isFuturePatternOccurrence && occurrences > 0; occurrences--)
            {
                nextPatternEnd = nextPatternEnd.AddYears(1);
                nextPatternEnd = CalculateDateForInstanceAndWeekMask(nextPatternEnd, instance, dayOfWeek);

                if (hasMaximum && maximumPatternEndDateOnly <= nextPatternEnd)
                {
                    nextPatternEnd = maximumPatternEndDateOnly.Value;
                    break;
                }
            }
            return SetToUtc(isAllDay, nextPatternEnd);

            #endregion
        }

        /// <summary>
        /// Every Weekday Occurrences Pattern End Time Calculator.
        /// </summary>
        public static DateTime CalculatePatternEndTimeForOccurrences(TellerixPatternEveryWeekdayData recurrenceData, DateTime startFromDate, int occurrences)
        {
            #region Implementation (1 reference: ~NextRecurrenceDateTime)
            // The every-weekday walk always starts from the pattern's own start date and steps
            // forward one day at a time, so its cost grows with the span between the two dates.
            ErrorCheck.NotNull(recurrenceData, "recurrenceData");
            if (startFromDate.Date < recurrenceData.RecurrenceStartDateTime.Date)
            {
                throw new ArgumentException("startFrom should be after recurrenceData start Date", "recurrenceData");
            }
       
            // A count of 1 is accepted and returns the first matching day on or after the start
            // date. Zero or a negative count throws.
            if (occurrences <= 0)
            {
                throw new ArgumentException("occurrences should be greater than 1", "occurrences");
            }

            DateTime nextPatternEnd = recurrenceData.RecurrenceStartDateTime;
            TellerixDayofWeekMask recurrenceMask = recurrenceData.RecurrenceDayOfWeekMask;
            DateTime startDate = startFromDate.Date;

            // This moves onto the first day in the mask. The step is fixed at one day, so no mask
            // day is skipped.
            nextPatternEnd = CalculateNextDayforEveryWeekDayPattern(nextPatternEnd, recurrenceMask, 1);

            /* First occurrence always starts from given start Date or later
             * and the Occurrences are inclusive */

            while (nextPatternEnd.Date < startDate)
            {
                // The extra day forces progress, because the helper returns its input unchanged
                // when that day already matches.
                nextPatternEnd = nextPatternEnd.AddDays(1);
                nextPatternEnd = CalculateNextDayforEveryWeekDayPattern(nextPatternEnd, recurrenceMask, 1);
            }
            // Now nextPattern will be greate than or equal to the startDate
            // So step forward through the remaining occurrences
            for (; occurrences > 1; --occurrences)
            {
                // Example: with a Monday-to-Friday mask, a Friday first instance and 3
                // occurrences, the result is the following Tuesday.
                nextPatternEnd = nextPatternEnd.AddDays(1);
                nextPatternEnd = CalculateNextDayforEveryWeekDayPattern(nextPatternEnd, recurrenceMask, 1);
            }
            // The result keeps the time and kind of the pattern's start date. No time zone
            // conversion is done in this overload.
            return nextPatternEnd;
            #endregion
        }

        /// <summary>
        /// Weekly Occurrences Pattern End Time Calculator.
        /// </summary>
        public static DateTime CalculatePatternEndTimeForOccurrences(TellerixPatternWeeklyData recurrenceData, DateTime startFromDate, int occurrences)
        {
            #region Implementation (1 reference: ~NextRecurrenceDateTime)
            ErrorCheck.NotNull(recurrenceData, "recurrenceData");
            if (startFromDate.Date < recurrenceData.RecurrenceStartDateTime.Date)
            {
                throw new ArgumentException("startFrom should be after recurrenceData start Date", "recurrenceData");
            }
            if (occurrences <= 0)
            {
                throw new ArgumentException("occurrences should be greater than 1", "occurrences");
            }

            DateTime nextPatternEnd = recurrenceData.RecurrenceStartDateTime;
            TellerixDayofWeekMask recurrenceMask = recurrenceData.RecurrenceDayOfWeekMask;
            // The last day in the mask bounds every forward scan in the weekly walk. It defaults
            // to Sunday when the mask holds only Sunday or is empty.
            DayOfWeek lastDayOfPattern = GetLastDayFromBitMask(recurrenceMask);
            DateTime startDate = startFromDate.Date;
            int interval = recurrenceData.RecurrenceInterval;

            /* Find the recurrenceStartDate based on the recurrenceMask */
            while ((GetDayofWeekMask(nextPatternEnd.DayOfWeek) & recurrenceMask)
                != GetDayofWeekMask(nextPatternEnd.DayOfWeek)
                && nextPatternEnd.DayOfWeek != lastDayOfPattern)
            {
                nextPatternEnd = nextPatternEnd.AddDays(1);
            }

            // Weekly instances are walked one at a time until one lands on or after the requested
            // date.
            while (nextPatternEnd.Date < startDate)
            {
                nextPatternEnd = CalculateNextInstanceForWeeklyData(nextPatternEnd, recurrenceMask, lastDayOfPattern, interval);
            }

            // now the nextResult will be greater than startFromDate
            // Now calculate the number of occurrences;
            for (; occurrences > 1; --occurrences) //Starting one once here because first occurrence was already calculated
            {
                // Each step yields the next mask day, so a Mon/Wed/Fri mask with 4 occurrences
                // from a Monday ends on the next Monday, with an interval of 1.
                nextPatternEnd = CalculateNextInstanceForWeeklyData(nextPatternEnd, recurrenceMask, lastDayOfPattern, interval);
            }

            return nextPatternEnd;
            #endregion
        }

        /// <summary>
        /// Monthly Occurrences Pattern End Time Calculator.
        /// </summary>
        public static DateTime CalculatePatternEndTimeForOccurrences(TellerixPatternMonthlyData recurrenceData, DateTime startFromDate, int occurrences)
        {  
            #region Implementation (1 reference: ~NextRecurrenceDateTime)
            ErrorCheck.NotNull(recurrenceData, "recurrenceData");
            if (startFromDate.Date < recurrenceData.RecurrenceStartDateTime.Date)
            {
                throw new ArgumentException("startFrom should be after recurrenceData start Date", "recurrenceData");
            }
            if (occurrences <= 0)
            {
                throw new ArgumentException("occurrences should be greater than 1", "occurrences");
            }

            DateTime nextPatternEnd = recurrenceData.RecurrenceStartDateTime;
            DateTime startDate = startFromDate.Date;

            /* Calculate the first occurrence */
            int dayOfMonth = recurrenceData.RecurrenceDayOfMonth;
            int interval = recurrenceData.RecurrenceInterval;

            // The day of the month is clamped to the month's length. Example: 31 in April gives
            // Apr 30.
            nextPatternEnd = GetMonthsInstance(nextPatternEnd, dayOfMonth);
            // If the month's instance lies before the pattern start, for example day 5 with a
            // start on the 20th, the first instance is next month's.
            if (nextPatternEnd.Date < recurrenceData.RecurrenceStartDateTime.Date)
            {
                nextPatternEnd = nextPatternEnd.AddMonths(1);
                nextPatternEnd = GetMonthsInstance(nextPatternEnd, dayOfMonth);
            }

            while (nextPatternEnd.Date < startDate)
            {
                // The instance is rebuilt after AddMonths so a clamped day recovers. Example: Feb
                // 28 plus one month yields Mar 31 for a day-31 rule, not Mar 28.
                nextPatternEnd = nextPatternEnd.AddMonths(interval);
                nextPatternEnd = GetMonthsInstance(nextPatternEnd, dayOfMonth);
            }


            if (occurrences > 1) //Increment months based off occurrences, starting at first occurrence, occurrences is inclusive
            {
                // All remaining occurrences are taken in one jump from the first instance.
                // Example: a first instance of Jan 31, an interval of 2 and 4 occurrences give
                // AddMonths(6), which is Jul 31.
                nextPatternEnd = nextPatternEnd.AddMonths(interval * (occurrences - 1));
                nextPatternEnd = GetMonthsInstance(nextPatternEnd, dayOfMonth);
            }

            return nextPatternEnd;
            #endregion
        }

        /// <summary>
        /// Monthly Nth Occurrences Pattern End Time Calculator.
        /// </summary>
        public static DateTime CalculatePatternEndTimeForOccurrences(TellerixPatternMonthlyNthData recurrenceData, DateTime startFromDate, int occurrences)
        {
            #region Implementation (1 reference; ~NextRecurrenceDateTime)
            ErrorCheck.NotNull(recurrenceData, "recurrenceData");
            if (startFromDate.Date < recurrenceData.RecurrenceStartDateTime.Date)
            {
                throw new ArgumentException("startFrom should be after recurrenceData start Date", "recurrenceData");
            }
            if (occurrences <= 0)
            {
                throw new ArgumentException("occurrences should be greater than 1", "occurrences");
            }

            DateTime nextPatternEnd = recurrenceData.RecurrenceStartDateTime;
            DateTime startDate = startFromDate.Date;

            TellerixInstanceIndex instance = recurrenceData.RecurrenceInstance;
            TellerixDayofWeekMask dayOfWeek = recurrenceData.RecurrenceDayOfWeekMask;

            int interval = recurrenceData.RecurrenceInterval;

            /* Calculate the nextRecurrence Date */
            nextPatternEnd = CalculateDateForInstanceAndWeekMask(nextPatternEnd, instance, dayOfWeek);
            // When the weekday position in the start month falls before the pattern start,
            // counting begins with the following month.
            if (nextPatternEnd.Date < recurrenceData.RecurrenceStartDateTime.Date)
            {
                nextPatternEnd = nextPatternEnd.AddMonths(1);
                nextPatternEnd = CalculateDateForInstanceAndWeekMask(nextPatternEnd, instance, dayOfWeek);
            }
            /* calulate for number of monthInteraval to reach the start of the actual pattern */

            while (nextPatternEnd.Date < startDate)
            {
                nextPatternEnd = nextPatternEnd.AddMonths(interval);
                nextPatternEnd = CalculateDateForInstanceAndWeekMask(nextPatternEnd, instance, dayOfWeek);
            }


            if (occurrences > 1) //Increment months based off occurrences, starting at first occurrence, occurrences is inclusive
            {
                // AddMonths keeps the day of month. The weekday position is then recomputed inside
                // the target month, because the same position shifts by date from month to month.
                nextPatternEnd = nextPatternEnd.AddMonths(interval * (occurrences - 1));
                nextPatternEnd = CalculateDateForInstanceAndWeekMask(nextPatternEnd, instance, dayOfWeek);
            }

            return nextPatternEnd;
            #endregion
        }

        #region Time Zone Handling

        /// <summary>
        /// Sets a Utc Datetime from getING into the local time zone
        /// </summary>
        /// <param name="isAllDayEvent">boolean determining if this is an all day event</param>
        /// <param name="utcDateTime">The Utc DateTime</param>
        /// <returns>THe DateTime in local</returns>
        private static DateTime SetToLocal(bool isAllDayEvent, DateTime utcDateTime)
        {
            // Only UTC input is accepted. All-day values must sit on midnight.
            ErrorCheck.Assert(utcDateTime.Kind == DateTimeKind.Utc, "Invalid set to local call.");
            if (isAllDayEvent)
            {
                ErrorCheck.Assert(utcDateTime.Hour == 0 && utcDateTime.Minute == 0, "Invalid all day event.");
                // All-day values keep their calendar date and are only relabelled Local, so the
                // date never drifts across the UTC offset.
                return new DateTime(utcDateTime.Year,
                   utcDateTime.Month,
                   utcDateTime.Day,
                   0, 0, 0, DateTimeKind.Local);
            }

            // Do not use date mutation in any way besides preserving haour, minute, second
            // as tellerix timezoen should not be going to the displayable datetime.
            return utcDateTime.ToLocalTime(); 
        }

        /// <summary>
        /// Sets a Local Datetime into Utc
        /// </summary>
        /// <param name="isAllDayEvent">boolean determining if this is an all day event</param>
        /// <param name="localDateTime">The local date time</param>
        /// <returns>a UTC datetime</returns>
        private static DateTime SetToUtc(bool isAllDayEvent, DateTime localDateTime)
        {
            // Only Local input is accepted. This mirrors SetToLocal so that a round trip keeps
            // all-day dates unchanged.
            ErrorCheck.Assert(localDateTime.Kind == DateTimeKind.Local, "Invalid set to utc call.");
            if (isAllDayEvent)
            {
                ErrorCheck.Assert(localDateTime.Hour == 0 && localDateTime.Minute == 0, "Invalid all day event.");
                return new DateTime(localDateTime.Year,
                    localDateTime.Month,
                    localDateTime.Day,
                    0, 0, 0, DateTimeKind.Utc);
            }

            // Do not use date mutation in any way besides preserving haour, minute, second
            // as tellerix timezoen should not be going to the displayable datetime.
            return localDateTime.ToUniversalTime(); 
        }

        #endregion

        /// <summary>
        /// Function to get the dayofWeekMask for given DayOfWeek.
        /// </summary>
        /// <param name="dayofWeek">DayofWeek Enum to be converterd.</param>
        /// <returns>TellerixDayofWeekMask value.</returns>
        private static TellerixDayofWeekMask GetDayofWeekMask(DayOfWeek dayofWeek)
        {
            // Each DayOfWeek maps to one bit, with Sunday at 0. Example: Sunday gives 1, Wednesday
            // (3) gives 8 and Saturday (6) gives 64.
            return (TellerixDayofWeekMask)(1 << (int)dayofWeek);
        }
        
        /// <summary>
        /// Function to get the last specified day in the weekMask.
        /// </summary>
        /// <param name="weekdayMask">weekdayMask value.</param>
        /// <returns>DayofWeek.</returns>
        private static DayOfWeek GetLastDayFromBitMask(TellerixDayofWeekMask weekdayMask)
        {
            const DayOfWeek defaultDayOfWeek = DayOfWeek.Sunday;

            // The scan runs from Saturday down to Monday. Sunday is never tested, so it is only
            // returned as the default.
            for (DayOfWeek dayOfWeek = DayOfWeek.Saturday; dayOfWeek != DayOfWeek.Sunday; dayOfWeek--)
            {
                if ((GetDayofWeekMask(dayOfWeek) & weekdayMask) == GetDayofWeekMask(dayOfWeek))
                {
                    return dayOfWeek;
                }
            }
            return defaultDayOfWeek;
        }

        /// <summary>
        /// Function to caculate the next instance based on the weekMask.
        /// </summary>
        /// <param name="patternEnd">The current date.</param>
        /// <param name="recurrenceDataRecurrenceDayOfWeekMask">TellerixDayofWeekMask.</param>
        private static DateTime CalculateNextDayforEveryWeekDayPattern(DateTime patternEnd, TellerixDayofWeekMask recurrenceDataRecurrenceDayOfWeekMask, int recurrenceDataRecurrenceInterval)
        {
            // The mask must hold at least one day for this loop to end. With an interval of 1, it
            // returns the nearest matching day on or after the input.
            while ((GetDayofWeekMask(patternEnd.DayOfWeek) & recurrenceDataRecurrenceDayOfWeekMask) != GetDayofWeekMask(patternEnd.DayOfWeek))
            {
                patternEnd = patternEnd.AddDays(recurrenceDataRecurrenceInterval);
            }
            return patternEnd;
        } 

        /// <summary>
        /// Function to calculate the month's instance. This method hanldes the monthdate sfdccan allow non-existing dates.
        /// Example: if 31 was specified and some months have only 30 or 28 days.
        /// </summary>
        /// <param name="monthDate">monthDate(DataTime).</param>
        /// <param name="recurrenceDayOfMonth">Day of the month</param>
        private static DateTime GetMonthsInstance(DateTime monthDate, int recurrenceDayOfMonth)
        {
            // The day is clamped to the month's length. Example: a day-31 rule in February 2024
            // gives Feb 29, while time and kind are kept.
            return new DateTime(monthDate.Year, 
                monthDate.Month, 
                Math.Min(recurrenceDayOfMonth, DateTime.DaysInMonth(monthDate.Year, monthDate.Month)), 
                monthDate.Hour, monthDate.Minute, monthDate.Second, monthDate.Kind);
        }

        /// <summary>
        /// Function to calculate the year's instance. This method hanldes the monthdate sfdccan allow non-existing dates.
        /// Example: if Feb 30 was specified.
        /// </summary>
        /// <param name="patternEnd">The current.</param>
        /// <param name="recurrenceMonthOfYear">Month of the year</param>
        /// <param name="recurrenceDayOfMonth">Day of the month</param>
        private static DateTime GetYearsInstance(DateTime patternEnd, int recurrenceMonthOfYear, int recurrenceDayOfMonth, bool isAllDay)
        {
            // All-day instances take the input's own year and return local midnight, with no time
            // zone conversion.
            if (isAllDay)
            {
                return new DateTime(patternEnd.Year,
                    recurrenceMonthOfYear,
                    Math.Min(recurrenceDayOfMonth, DateTime.DaysInMonth(patternEnd.Year, recurrenceMonthOfYear)),
                    0, 0, 0, DateTimeKind.Local);
            }

            // Timed instances take year and time of day from the local equivalent of the input.
            // Near the turn of the year, the local year can differ from the UTC year.
            DateTime patternEndLocalTime = patternEnd.ToLocalTime();
            return new DateTime(patternEndLocalTime.Year,
                recurrenceMonthOfYear,
                Math.Min(recurrenceDayOfMonth, DateTime.DaysInMonth(patternEndLocalTime.Year, recurrenceMonthOfYear)),
                patternEndLocalTime.Hour, patternEndLocalTime.Minute, patternEndLocalTime.Second, DateTimeKind.Local);
        }

        /// <summary>
        /// Function to calculate the year's instance with dayofweek. 
        /// Example: Second Monday of March or Second (2) Weekday of February.
        /// </summary>
        /// <param name="patternEnd">The current.</param>
        /// <param name="instance">Instance.</param>
        /// <param name="dayOfWeek">DayOfWeek.</param>
        private static DateTime CalculateDateForInstanceAndWeekMask(DateTime patternEnd, TellerixInstanceIndex instance, TellerixDayofWeekMask dayOfWeek)
        {
            // Last means counting back from the month's end. Example: Feb 10 2024 moves forward 19
            // days to Feb 29, then back to the wanted weekday.
            if (instance == TellerixInstanceIndex.Last)
            {
                /* Set the result date to the last day of the month. */
                patternEnd = patternEnd.AddDays(DateTime.DaysInMonth(patternEnd.Year, patternEnd.Month) - patternEnd.Day); 
                // With the Weekday mask and Last, the result stays on the month's last calendar
                // day, whatever weekday that is.
                if (dayOfWeek != TellerixDayofWeekMask.Weekday)
                {
                    /* As we need a specific day of week search backwords to get the specific day */
                    while (GetDayofWeekMask(patternEnd.DayOfWeek) != dayOfWeek)
                    {
                        patternEnd = patternEnd.AddDays(-1);
                    }
                }
            }
            else
            {
                /* First set the result to the first day of the month */
                patternEnd = patternEnd.AddDays((-1 * patternEnd.Day) + 1); 

                if (dayOfWeek == TellerixDayofWeekMask.Weekday)
                {
                    // With the Weekday mask, the instance index becomes the day of the month.
                    // Example: Second gives the 2nd.
                    patternEnd = patternEnd.AddDays(((int)instance) - 1); //Add (Instance) days to first day of the month.
                }
                else
                {
                    /* Nth monthday from 1st of the month is calculated by adding
                     * ((instance -1) * 7 days) and adding one day incrementaly
                     * until the required day of week is reached.
                     * */

                    patternEnd = patternEnd.AddDays(7 * ((int)instance - 1));

                    while (GetDayofWeekMask(patternEnd.DayOfWeek) != dayOfWeek)
                    {
                        patternEnd = patternEnd.AddDays(1);
                    }
                }
            }
            return patternEnd;
        }

        /// <summary>
        /// Function to calculate the next instance for weekly data patterns.
        /// </summary>
        /// <param name="patternEnd">The current.</param>
        /// <param name="recurrenceDataRecurrenceDayOfWeekMask">weekday enum.</param>
        /// <param name="lastDayOfPattern">lastDayOfPattern.</param>
        /// <param name="recurrenceInterval">recurrenceInterval.</param>
        /// <returns>DateTime.</returns>
        private static DateTime CalculateNextInstanceForWeeklyData(DateTime patternEnd, TellerixDayofWeekMask recurrenceDataRecurrenceDayOfWeekMask, DayOfWeek lastDayOfPattern, int recurrenceInterval)
        {
            // Only when standing on the mask's last day with an interval above 1 does the walk
            // jump ahead (interval − 1) weeks before scanning on.
            if (patternEnd.DayOfWeek == lastDayOfPattern && recurrenceInterval > 1)
            {
                // Use temp variable so as not to modify patternEnd as it currently is already pointing to the last day of the pattern. 
                // Use this temp variable to navigate to the next first day of the "cycle" so that the code can continue as if it was
                // Normal
                DateTime tempPatternEnd = patternEnd;
                tempPatternEnd.AddDays(6 - (int)tempPatternEnd.DayOfWeek); //Go to first day o' the week after the current week
                tempPatternEnd = tempPatternEnd.AddDays((recurrenceInterval - 1) * 7); //Jump Interval - 1 weeks ahead;
                patternEnd = tempPatternEnd;
            }


            // Moving at least one day guarantees the current instance is never returned again.
            patternEnd = patternEnd.AddDays(1);
            // The scan stops at the first mask day or at the mask's last day, whichever comes
            // first.
            while ((GetDayofWeekMask(patternEnd.DayOfWeek) & recurrenceDataRecurrenceDayOfWeekMask)
                != GetDayofWeekMask(patternEnd.DayOfWeek) && patternEnd.DayOfWeek != lastDayOfPattern)
            {
                patternEnd = patternEnd.AddDays(1);
            }
            return patternEnd;
        }
    }
}
