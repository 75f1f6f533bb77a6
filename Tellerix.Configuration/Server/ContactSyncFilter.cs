/*
 * Contact sync filter with no date condition: its Outlook query holds only the base class's
 * category and privacy conditions, and it supplies no server-side filter.
 */
namespace Tellerix.Configuration.Server
{
  using Tellerix.Outlook;
  using Tellerix.Server;

  public sealed class ContactSyncFilter : SyncFilterBase, ISyncFilter
  {
    public ContactSyncFilter()
      : base(OLEntityType.Contact)
    {
    }

    public bool CheckActualDeletes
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
        return null;
      }
    }

    public string MatchFilter
    {
      get
      {
        return this.GetOutlookSyncFilter();
      }
    }

    public string GetOutlookSyncFilter()
    {
      // An empty string makes AssembleQuery skip the trailing " AND " clause. The call still
      // throws if the selective sync settings were never set.
      return this.AssembleQuery(string.Empty);
    }
  }
}
