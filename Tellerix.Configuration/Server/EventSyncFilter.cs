using System;
using System.Globalization;
using System.Text;
using System.Xml;

using Tellerix.Outlook;
using Tellerix.Util.Common;

namespace Tellerix.Configuration.Server
{
	/// <summary>
	/// This sync filter is used for Event Sync.
	/// It implements the sync window based on recurrence type. 
	/// </summary>
    public sealed class EventSyncFilter : ConfigurableDateSyncFilter
	{
		/// <summary>
		/// Number of years (negative) into the past that are synced.
		///	
		/// Non-recurring events always have a fixed sync window into the past to limit server load.
		/// The default value is -1 year.
		/// 
		/// Recurring events have a sync window into the past that depends on the recurrence type:
		/// daily, weekly, monthly or yearly.
		/// </summary>
		public static int MaxYearsInPastNonRecurring = -1;
        /// <summary>
        /// These windows are negative year offsets added to today's date. Each recurrence type has
        /// its own field, so a series that repeats less often can reach further into the past than
        /// one that repeats daily.
        /// </summary>
        public static int MaxYearsInPastDaily = -1;
        public static int MaxYearsInPastWeekly = -1;
        public static int MaxYearsInPastMonthly = -5;
        public static int MaxYearsInPastYearly = -10;

        #region OutlookIntegration Query internal properties names ('odd' capitalization)
        /// <summary>
        /// These names are resolved once, in the static constructor, against the event property
        /// table. A name that fails to resolve there breaks type initialisation for the whole
        /// class.
        /// </summary>
        private const string
            ClipStartPropName = "CLIPSTART",
            ClipEndPropName = "CLIPEND",
            EndPropName = "END",
            GlobalAppointmentIdPropName = "GLOBALAPPOINTMENTID",
            AllDayEventPropName = "ALLDAYEVENT", // 'full-day event'
            IsRecurringPropName = "ISRECURRING", // recurring flag
            RecurrenceTypePropName = "RECURRENCETYPE"; // pattern type: daily, weekly, monthly, yearly
        #endregion

        //Constants that identify the different recurrence types
        private static int RecTypeDaily = 1;
        /// <summary>
        /// These codes are written into the query text and compared with the recurrence type
        /// property of a series. They must match the values that property holds for weekly, monthly
        /// and yearly series.
        /// </summary>
        private static int RecTypeWeekly = 2;
        private static int RecTypeMonthly = 3;
        private static int RecTypeYearly = 4;

        /// <summary>
        /// This constant is the base query that identifies the settings
        /// sync recurring events and exclude recurring events
        /// Using string.format to convert to the final query format string
        /// the final query format string will follow the pattern {0}, {1}, {2}, ...
        /// This final query format string needs to be parsable by GetOutlookSyncFilter
        /// </summary>
        private static readonly string 
            IncludeRecurringQueryFormatString = string.Empty,
            ExcludeRecurringQueryFormatString = string.Empty;

        /// <summary>
        /// These fields are initialized in a static constructor,
        /// since building them is too complex to do in line.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810", Justification="static member is too complex to initialize in line")]
        static EventSyncFilter()
        {
            // Fetch the stuff we will need
            OLPropertiesXmlPersistence pm = OLPropertiesXmlPersistence.Instance;
            // One builder produces both query strings. It is cleared after the first query is
            // built, so the order of the two builds matters.
            StringBuilder buf = new StringBuilder();

            // outlook internal property names
            OLPropertyInfo RecurringStartTime =         pm.GetPropertyInfoOrNamedProperty(OLEntityType.Event, ClipStartPropName);
            OLPropertyInfo RecurringEndTime =           pm.GetPropertyInfoOrNamedProperty(OLEntityType.Event, ClipEndPropName);
            OLPropertyInfo NonRecurringEndTime =        pm.GetPropertyInfoOrNamedProperty(OLEntityType.Event, EndPropName);
            OLPropertyInfo GlobalApptId =               pm.GetPropertyInfoOrNamedProperty(OLEntityType.Event, GlobalAppointmentIdPropName);
            OLPropertyInfo AllDay =                     pm.GetPropertyInfoOrNamedProperty(OLEntityType.Event, AllDayEventPropName);
            OLPropertyInfo IsRecurring =                pm.GetPropertyInfoOrNamedProperty(OLEntityType.Event, IsRecurringPropName);
            OLPropertyInfo RecurrenceType =             pm.GetPropertyInfoOrNamedProperty(OLEntityType.Event, RecurrenceTypePropName);

            // escape these quickly
            string RecurringStartTimeEscaped =          SyncFilterBase.EscapeForStringFormat(RecurringStartTime.GetRdoPropertyTag());
            string RecurringEndTimeEscaped =            SyncFilterBase.EscapeForStringFormat(RecurringEndTime.GetRdoPropertyTag());
            string NonRecurringEndTimeEscaped =         SyncFilterBase.EscapeForStringFormat(NonRecurringEndTime.GetRdoPropertyTag());
            string GlobalApptIdEscaped =                SyncFilterBase.EscapeForStringFormat(GlobalApptId.GetRdoPropertyTag());
            string AllDayEscaped =                      SyncFilterBase.EscapeForStringFormat(AllDay.GetRdoPropertyTag());
            string IsRecurringEscaped =                 SyncFilterBase.EscapeForStringFormat(IsRecurring.GetRdoPropertyTag());
            string RecurrenceTypeEscaped =              SyncFilterBase.EscapeForStringFormat(RecurrenceType.GetRdoPropertyTag());

            // Doubled braces such as '{{0}}' come out as literal '{0}'. They become placeholders
            // that GetOutlookSyncFilter fills later. The single-brace slots are filled now with
            // the property tags. This clause keeps an item whose end time is at or after
            // placeholder {0}. The series end is used when it is set; otherwise the item's own end
            // is used.
            buf.AppendFormat((IFormatProvider)CultureInfo.InvariantCulture, 
                "((({0} IS NOT NULL AND (({0} >= '{{0}}' AND {2} = 'FALSE') OR ({0} > '{{0}}' AND {2} = 'TRUE'))) OR ({0} IS NULL AND (({1} >= '{{0}}' AND {2} = 'FALSE') OR ({1} > '{{0}}' AND {2} = 'TRUE')))) ",
                RecurringEndTimeEscaped, NonRecurringEndTimeEscaped, AllDayEscaped);
            
            // Placeholder {1} is the start bound for non-recurring items. Placeholders {2} to {5}
            // are the daily, weekly, monthly and yearly start bounds. Each bound is paired with
            // its recurrence type code, so the recurrence type values must line up with that
            // placeholder order.
            buf.AppendFormat((IFormatProvider)CultureInfo.InvariantCulture, 
                "AND ({0} IS NOT NULL AND (({0} >= '{{1}}' AND {1} = 'FALSE') OR (({0} >= '{{2}}' AND {2} = '{3}') OR ({0} >= '{{3}}' AND {2} = '{4}') OR ({0} >= '{{4}}' AND {2} = '{5}') OR ({0} >= '{{5}}' AND {2} = '{6}'))))", 
                RecurringStartTimeEscaped, IsRecurringEscaped, RecurrenceTypeEscaped, RecTypeDaily, RecTypeWeekly, RecTypeMonthly, RecTypeYearly);

            // Items without a global appointment id are never matched, in both queries.
            buf.AppendFormat((IFormatProvider)CultureInfo.InvariantCulture, " AND {0} IS NOT NULL)", GlobalApptIdEscaped);

            IncludeRecurringQueryFormatString = buf.ToString();

            // Reuse the SB
            buf.Length = 0;

            // This query is used when recurring events are not synced. It keeps only non-recurring
            // items, where the flag is null or 'FALSE', that end on or after placeholder {0}. It
            // uses no other placeholder.
            buf.Append("(");
            // A timed item may end exactly at the bound. An all-day item must end strictly after
            // it.
            buf.AppendFormat((IFormatProvider)CultureInfo.InvariantCulture, "(({0} >= '{{0}}' AND {1} = 'FALSE') OR ({0} > '{{0}}' AND {1} = 'TRUE'))", 
                                                                                        NonRecurringEndTimeEscaped, 
                                                                                                                    AllDayEscaped);
            buf.Append(" AND ");
            buf.Append("(");
            buf.AppendFormat((IFormatProvider)CultureInfo.InvariantCulture, "({0} IS NULL)",                 IsRecurringEscaped);
            buf.Append(" OR ");
            buf.AppendFormat((IFormatProvider)CultureInfo.InvariantCulture, "({0} = 'FALSE')",               IsRecurringEscaped);
            buf.Append(")");
            buf.Append(" AND ");
            buf.AppendFormat((IFormatProvider)CultureInfo.InvariantCulture, "({0} IS NOT NULL)",             GlobalApptIdEscaped);
            buf.Append(")");

            // Placeholders left for runtime: {0} only.
            ExcludeRecurringQueryFormatString = buf.ToString();
            // done with static init
        }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="filter">A user defined filter in Outlook format</param>
		public EventSyncFilter( String filter ) 
			: base( filter, OLEntityType.Event )
		{
		}

		/// <summary>
		/// Indicate that this sync filter checks for actual deletes in Outlook.
		/// This means it is possible to delete an item that belongs to this sync filter,
		/// but is outside of the start date window.
		/// "ActualDelete" means that the item was either deleted from Outlook 
		/// or moved to a non-syncable folder outside of Outlook.
		/// </summary>
		public override bool CheckActualDeletes
		{
			// Returning true lets a delete of an item outside the start date window still be
			// reported.
			get
        { return true; }
        }

		/// <summary>
		/// This sync filter is the only sync filter that needs to calculate UTC dates.
		/// Setting ChangeToUtc = true will change local appointment times
		/// to UTC before comparing against the sync filter windows.
		/// </summary>
		public override bool ChangeToUtc
		{
			get { return true; }
		}

		/// <summary>
		/// Returns the sync filter in Outlook Advanced Find format.
		/// </summary>
		/// <returns>Sync filter in Oulook format.</returns>
		public override String GetOutlookSyncFilter()
		{
			// Both the query format and the arguments consult the SyncRecurringEvents setting. The
			// two reads must agree, or the placeholders will not match the arguments.
			string query;
			// Get the start and end dates for each data input parameter
			DateTime date = CalculateStartDate();	// needs to be UTC time
			string offsetDate =	null;

			// See if we need to convert to UTC
			if( ChangeToUtc )
				date = date.ToUniversalTimeNotCached();

			// Calculate the start date using MaxYearsInPastNonRecurring
			offsetDate = XmlConvert.ToString( date.AddYears(MaxYearsInPastNonRecurring), DateFormat );
			// The raw start date becomes placeholder {0}, the end-time bound. Placeholder {1} is
			// that date shifted by MaxYearsInPastNonRecurring. With the default of -1, a start
			// date D gives an end bound of D and a start bound of D minus one year.
			string nonrecurDateStr = XmlConvert.ToString( date, DateFormat );
			//Get the start date to filter on for every recurrence type
			string dailyStartDate = GetStartTimeFilterForRecurrenceType( OLPatternType.RecursDaily );
			string weeklyStartDate = GetStartTimeFilterForRecurrenceType( OLPatternType.RecursWeekly );
			string monthlyStartDate = GetStartTimeFilterForRecurrenceType( OLPatternType.RecursMonthly );
			string yearlyStartDate = GetStartTimeFilterForRecurrenceType( OLPatternType.RecursYearly );


			// The setting is read here and again inside QueryFormat. Supplying six arguments to
			// the exclude query is harmless. Supplying one argument to the include query would
			// make string.Format throw a FormatException.
			using( ITellerixAdminOptionsConfigurationSetter nameValue = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter() )
			{
				if ( nameValue.SyncRecurringEvents )
					query = string.Format((IFormatProvider)CultureInfo.InvariantCulture, QueryFormat, nonrecurDateStr, offsetDate, dailyStartDate, weeklyStartDate, monthlyStartDate, yearlyStartDate );
				else
					query = string.Format((IFormatProvider)CultureInfo.InvariantCulture, QueryFormat, nonrecurDateStr );
			}
			
			// The assembled query is passed to AssembleQuery as the final step.
			return AssembleQuery( query );
		}

		//The format string for this sync filter. Depending on the setting of SyncRecurringEvents
		//either the include recurring event query or the exclude recurring event query is returned for constructing the final outlook filter
        protected override string QueryFormat
		{
			get {
				// This opens a new configuration setter on every read and disposes it once the
				// value is chosen.
				using( ITellerixAdminOptionsConfigurationSetter nameValue = new ConfigurationProvider().GetTellerixAdminOptionsConfigurationSetter() )
				{
				if ( nameValue.SyncRecurringEvents )
					return IncludeRecurringQueryFormatString;
				else
					return ExcludeRecurringQueryFormatString;
			}
		}

        }

		/// <summary>
		/// Returns the start time outlook filter for recurring entities.
		/// The start date will be calculated by adding MaxYearsInPastNonRecurring to the current date.
		/// </summary>
		/// <returns>String containing the start date in the filter's date format.</returns>
		protected override string GetStartTimeFilterForRecurringEntities()
		{
			// Calculate the start date using MaxYearsInPastNonRecurring
			DateTime startDate = DateTime.Today.AddYears(MaxYearsInPastNonRecurring);

			// See if we need to convert to UTC
			if( ChangeToUtc )
				startDate = startDate.ToUniversalTimeNotCached();

			// The date is computed from local today, then converted to UTC, then formatted.
			// Converting before AddYears could shift the date across a day boundary differently.
			return XmlConvert.ToString( startDate, DateFormat );
		}

		/// <summary>
		/// Returns the start time outlook filter for recurring entities of a specific recurrence type.
		/// The start date will be calculated by adding the corresponding MaxYearsInPast value for the
		/// recurrence type to the current date.
		/// </summary>
		/// <returns>String containing the start date in the filter's date format.</returns>
		protected string GetStartTimeFilterForRecurrenceType( OLPatternType patternType )
        {
			//Calculate the date to filter on
			DateTime startDate = DateTime.Today;

			// Nth-weekday monthly and yearly patterns share the monthly and yearly windows. With the
			// defaults, today T gives a monthly bound of T minus 5 years and a yearly bound of T
			// minus 10 years.
			switch ( patternType )
			{
				case OLPatternType.RecursDaily:
				case OLPatternType.RecursWeekdays:
					startDate = startDate.AddYears( MaxYearsInPastDaily );
					break;
				case OLPatternType.RecursWeekly:
					startDate = startDate.AddYears( MaxYearsInPastWeekly );
					break;
				case OLPatternType.RecursMonthly:
				case OLPatternType.RecursMonthlyNth:
					startDate = startDate.AddYears( MaxYearsInPastMonthly );
					break;
				case OLPatternType.RecursYearly:
				case OLPatternType.RecursYearlyNth:
					startDate = startDate.AddYears( MaxYearsInPastYearly );
					break;
				default:
					// Any other pattern type throws, so adding a recurrence type needs a new case
					// here.
					throw new ArgumentOutOfRangeException( string.Format( (IFormatProvider)CultureInfo.InvariantCulture, "PatternType {0} is not supported.", patternType ) );
			}
			// See if we need to convert to UTC
			if( ChangeToUtc )
				startDate = startDate.ToUniversalTimeNotCached();

			return XmlConvert.ToString( startDate, DateFormat );
        }
    }
}
