/*
 * Turns a textual date filter (TODAY, LAST_MONTH, LAST_90_DAYS or LAST_N_DAYS:n, in any letter
 * case) into a start date and then into an Outlook query. The constructor rejects any text that
 * TryParse refuses and stores the parsed day count. GetOutlookSyncFilter computes the start date,
 * shifts it to UTC when a subclass asks for that, formats it, and drops it into the subclass's
 * QueryFormat. The result goes through the base AssembleQuery, so SetSelectiveSyncSettings must
 * have been called first or the query build throws.
 */
namespace Tellerix.Configuration.Server
{
  using System;
  using System.Globalization;
  using System.Xml;

  using Tellerix.Outlook;
  using Tellerix.Server;
  using Tellerix.Util.Common;

  public abstract class ConfigurableDateSyncFilter : SyncFilterBase, ISyncFilter
  {
    protected const string DateFormat = "yyyy-MM-dd HH:mm:ss";

    private const string Today = "TODAY";
    private const string LastMonth = "LAST_MONTH";
    private const string LastNDays = "LAST_N_DAYS:";
    private const string Last90Days = "LAST_90_DAYS";
    private readonly string Filter;
    private readonly int LastDays;

    protected ConfigurableDateSyncFilter(string filter, OLEntityType entity)
      : base(entity)
    {
      ErrorCheck.NotEmpty(filter, "filter");
      this.Filter = filter;

      int parse;
      // TryParse reads this.Filter, so the field must be assigned before this call.
      if (!this.TryParse(out parse))
      {
        throw new ConfigurableDateSyncFilterFormatException();
      }

      this.LastDays = parse;
    }

    public virtual bool CheckActualDeletes
    {
      get
      {
        return false;
      }
    }

    public string TellerixServerSyncFilter
    {
      get
      {
        return this.Filter;
      }
    }

    public virtual bool ChangeToUtc
    {
      get
      {
        return false;
      }
    }

    public string MatchFilter
    {
      get
      {
        return this.GetOutlookSyncFilter();
      }
    }

    protected abstract string QueryFormat { get; }

    public virtual string GetOutlookSyncFilter()
    {
      var startDate = this.CalculateStartDate();
      if (this.ChangeToUtc)
      {
        startDate = startDate.ToUniversalTimeNotCached();
      }

      var startDay = XmlConvert.ToString(startDate, DateFormat);
      // QueryFormat is expected to hold a {0} slot that receives the formatted date, for example
      // "2024-01-31 00:00:00".
      var query = string.Format(CultureInfo.InvariantCulture, this.QueryFormat, startDay);

      return this.AssembleQuery(query);
    }

    public bool TryParse(out int days)
    {
      // TODAY and LAST_MONTH report 0 days because CalculateStartDate computes their dates itself
      // and never reads LastDays for them.
      if (this.Filter.Equals(Today, StringComparison.OrdinalIgnoreCase) ||
          this.Filter.Equals(LastMonth, StringComparison.OrdinalIgnoreCase))
      {
        days = 0;
        return true;
      }

      if (this.Filter.Equals(Last90Days, StringComparison.OrdinalIgnoreCase))
      {
        days = 90;
        return true;
      }
      
      if (!this.Filter.StartsWith(LastNDays, StringComparison.OrdinalIgnoreCase))
      {
        days = 0;
        return false;
      }

      var index = this.Filter.IndexOf(LastNDays, StringComparison.OrdinalIgnoreCase);
      var value = this.Filter.Substring(index + LastNDays.Length);
      // "LAST_N_DAYS:7" gives 7, while "LAST_N_DAYS:" or "LAST_N_DAYS:-3" fail, so the constructor
      // throws.
      return int.TryParse(value, out days) && !(days < 0);
    }

    public override string ToString()
    {
      return this.Filter;
    }

    public DateTime CalculateStartDate()
    {
      switch (this.Filter.ToUpperInvariant())
      {
        case Today:
          return DateTime.Today;
        case LastMonth:
          // Worked example: on 15 March, AddMonths(-1) gives 15 February, and AddDays(-(15 - 1))
          // moves it to 1 February, which is the first day of the previous month.
          var temp = DateTime.Today.AddMonths(-1);
          temp = temp.AddDays(-(temp.Day - 1));
          return temp;
        default:
          // LAST_90_DAYS and LAST_N_DAYS:n reach this branch. Both subtract the stored count from
          // local midnight today.
          return DateTime.Today.AddDays(-this.LastDays);
      }
    }

    protected virtual string GetStartTimeFilterForRecurringEntities()
    {
      return null;
    }
  }
}
