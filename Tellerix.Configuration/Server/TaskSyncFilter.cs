using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Tellerix.Outlook;
using Tellerix.Util;


namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// This class is a TaskSyncFilter that filters tasks by due date (avoiding sync conflicts) and matchTasks
    /// which do not have a due date set.
    /// This class is sealed, if you want to inherit from it please inherit from a corresponding abstract class.
    /// </summary>
    public sealed class TaskSyncFilter : ConfigurableDateSyncFilter, ISyncFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskSyncFilter"/> class.
        /// </summary>
        /// <param name="filter">The sync filter.</param>
        public TaskSyncFilter( string filter )
            : base( filter, OLEntityType.Task )
        {
        }

        /// <summary>
        /// Gets the sync match filter.
        /// </summary>
        /// <value>The match filter.</value>
        public string MatchFilter
        {
            get
            {               
                // Starts from the base class's Outlook filter, then appends the not-complete
                // clause, so match queries see only the tasks the sync filter selects that are
                // still open.
                StringBuilder sb = new StringBuilder( GetOutlookSyncFilter() );
                sb.Append( QueryMatchAppendString );
                return sb.ToString();
            }
        }

        // This default Format String is initalized in the static constructor.
        private static readonly string QueryFormatString = string.Empty;
        private static readonly string QueryMatchAppendString = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskSyncFilter"/> class.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1810", Justification = "static member is too complex to initialize in line" )]
        static TaskSyncFilter()
        {
            // The filter text is built once per process from the task property map; a property
            // missing from that map makes this constructor throw, and every later use of the type
            // then fails with a TypeInitializationException.
            OLPropertiesXmlPersistence xmlPersistence =
                OLPropertiesXmlPersistence.Instance;

            // The finished string has the shape "((due >= '{0}') OR ((due IS NULL) AND (modified
            // >= '{0}'))) AND recurring = 'false' AND ((delegation IS NULL) OR (delegation =
            // '0'))".
            StringBuilder strBuilder = new StringBuilder();
            OLPropertyInfo propertyInfo =
                xmlPersistence.GetPropertyInfoOrNamedProperty( OLEntityType.Task, "DUEDATE" );
            OLPropertyInfo propertyInfoLastModification =
                xmlPersistence.GetPropertyInfoOrNamedProperty( OLEntityType.Task, "LastModificationTime" );

            strBuilder.Append( "(" );
            // The doubled braces survive this format call as a literal "{0}" placeholder, which is
            // filled later with the filter date; the property tag is escaped so any braces in it
            // are not read as placeholders.
            strBuilder.AppendFormat( CultureInfo.InvariantCulture, @"({0} >= '{{0}}')", EscapeForStringFormat( propertyInfo.GetRdoPropertyTag() ) );
            strBuilder.Append( " OR " );
            strBuilder.Append( "(" ); // begin second or block

            // A task with no due date still passes when it was modified on or after the same
            // filter date, so undated tasks are not dropped forever.
            strBuilder.AppendFormat( CultureInfo.InvariantCulture, @"({0} IS NULL)", EscapeForStringFormat( propertyInfo.GetRdoPropertyTag() ) );
            strBuilder.Append( " AND " );
            strBuilder.AppendFormat( CultureInfo.InvariantCulture, @"({0} >= '{{0}}')", EscapeForStringFormat( propertyInfoLastModification.GetRdoPropertyTag() ) );
            // Both parentheses close here: the inner one ends the AND pair, the outer one ends the
            // OR group opened above, so the OR binds tighter than the AND clauses that follow.
            strBuilder.Append( "))" ); // end second or block

            // exclude recurring tasks until Outlook 9/10 details are worked out
            strBuilder.Append( " AND " );
            propertyInfo =
                xmlPersistence.GetPropertyInfoOrNamedProperty( OLEntityType.Task, "ISRECURRING" );
            // Only tasks whose recurring flag is false pass, so recurring tasks never sync through
            // this filter.
            strBuilder.AppendFormat( CultureInfo.InvariantCulture, "{0} = 'false'", 
                EscapeForStringFormat( propertyInfo.GetRdoPropertyTag() ) );

            // delegated tasks behavior in Outlook 10 is not yet determined, so exclude them
            strBuilder.Append( " AND " );
            strBuilder.Append( "(" );
            propertyInfo =
                xmlPersistence.GetPropertyInfoOrNamedProperty( OLEntityType.Task, "DELEGATIONSTATE" );
            // A task with no delegation state is treated like one whose state is zero; any other
            // state is left out.
            strBuilder.AppendFormat( CultureInfo.InvariantCulture, "({0} IS NULL)",
                EscapeForStringFormat( propertyInfo.GetRdoPropertyTag() ) );
            strBuilder.Append( " OR " );
            // Zero is formatted with the invariant culture, so the literal is always '0' whatever
            // the machine's locale.
            strBuilder.AppendFormat( CultureInfo.InvariantCulture, "({0} = '{1}')", EscapeForStringFormat( propertyInfo.GetRdoPropertyTag() ),
                0L );
            strBuilder.Append( ")" );

            // This is the format string the base class receives through QueryFormat; it still
            // holds the date placeholder at this point.
            QueryFormatString = strBuilder.ToString();

            // Initialize QueryMatchAppendString
            QueryMatchAppendString += " AND ";
            // The not-complete clause is kept in a separate string so the plain sync filter still
            // brings back completed tasks, and only MatchFilter leaves them out.
            propertyInfo =
                xmlPersistence.GetPropertyInfoOrNamedProperty( OLEntityType.Task, "COMPLETE" );
            // This string starts with " AND ", so it is valid only when appended to a complete
            // filter expression.
            QueryMatchAppendString += string.Format( CultureInfo.InvariantCulture,
                "{0} = 'false'", propertyInfo.GetRdoPropertyTag() );
                
        }

        #region SyncFilterBase Override

        /// <summary>
        /// Gets a value indicating whether [check actual deletes].
        /// True if records need to be checked for actual deletion, since the sync filter is such that
        /// the record may have just fallen out of the filter.
        /// This only applies to ConfigurableDateSyncFilter and derivatives.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [check actual deletes]; otherwise, <c>false</c>.
        /// </value>
        public override bool CheckActualDeletes
        {
            // Tasks can leave the filter by passing their due date or being completed, so a task
            // that disappeared has to be checked for a real delete before it is removed on the
            // other side.
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether [change to UTC].
        /// True if the client sync filter needs to be converted to UTC, if the differences between the
        /// Outlook timezone and the server timezone are enough to cause sync issues (missing records or
        /// records that are between timezones but show up in the filter)
        /// This should be false for most filters.
        /// </summary>
        /// <value><c>true</c> if [change to UTC]; otherwise, <c>false</c>.</value>
        public override bool ChangeToUtc
        {
            // Dates in this filter are compared as they are, with no conversion to UTC.
            get { return false; }
        }

        /// <summary>
        /// Gets the query format.
        /// The basic string with replacement entries for dynamic filtering. Gets the underlying query format.
        /// </summary>
        /// <value>The query format.</value>
        protected override string QueryFormat
        {
            // Every instance returns the same string built in the static constructor; only the
            // date placeholder differs from one sync to the next.
            get { return QueryFormatString; }
        }

        #endregion
    }
}
