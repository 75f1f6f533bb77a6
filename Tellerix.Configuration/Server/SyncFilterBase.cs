/*
 * Builds the pieces of the WHERE clause for Outlook RDO queries. The privacy condition is computed
 * once, at construction, from the local advanced options. The category condition is computed when
 * SetSelectiveSyncSettings is called. AssembleQuery joins these pieces with AND, plus a
 * caller-supplied condition, and throws until the category condition exists, which IsInitialized
 * reports.
 */
namespace Tellerix.Configuration.Server
{
  using System;
  using System.Globalization;
  using System.Text;

  using Tellerix.Configuration.Client;
  using Tellerix.Outlook;
  using Tellerix.Util.Common;

  public abstract class SyncFilterBase
  {
    private const string CategoriesField = "Categories";
    private const string PrivateField = "Sensitivity";

    private readonly OLEntityType entityType;

    private SyncMethod syncMethod;

    private OLSyncCategory syncCategory;

    protected SyncFilterBase(OLEntityType entityType)
    {
      this.entityType = entityType;
      // The privacy option is read only here, so a later change to it affects only instances
      // created afterward.
      this.DeterminePrivacyFilter();
    }

    public bool IsInitialized
    {
      get
      {
        // This stays false for any sync method other than the two that DetermineCategoryFilter
        // handles, because the category filter is left empty for them.
        return !string.IsNullOrEmpty(this.CategorySyncFilter);
      }
    }

    public string CategorySyncFilter { get; private set; }

    public string PrivacySyncFilter { get; private set; }

    public void SetSelectiveSyncSettings(SyncMethod syncMethod, OLSyncCategory syncCategory)
    {
      ErrorCheck.NotNull(syncCategory, "syncCategory");

      this.syncMethod = syncMethod;
      this.syncCategory = syncCategory;

      this.DetermineCategoryFilter();
    }

    /// <summary>
    /// Braces are doubled so the text survives a later string.Format unchanged, for example "a{b}"
    /// becomes "a{{b}}".
    /// </summary>
    protected static string EscapeForStringFormat(string escape)
    {
      var temp1 = escape.Replace("{", "{{");
      var temp2 = temp1.Replace("}", "}}");
      return temp2;
    }

    /// <summary>
    /// A quote is doubled inside an RDO string literal, so "O'Brien" becomes "O''Brien".
    /// </summary>
    protected static string EscapeForRdoQuery(string escape)
    {
      var temp1 = escape.Replace("'", "''");
      return temp1;
    }

    protected string AssembleQuery(string filter)
    {
      var query = new StringBuilder();

      if (string.IsNullOrEmpty(this.CategorySyncFilter))
      {
        throw new InvalidOperationException("Selective sync settings have not been specified");
      }

      query.Append(this.CategorySyncFilter);

      if (!string.IsNullOrEmpty(this.PrivacySyncFilter))
      {
        query.Append(" AND ");
        query.Append(this.PrivacySyncFilter);
      }

      if (!string.IsNullOrEmpty(filter))
      {
        query.Append(" AND ");
        query.Append(filter);
      }

      // Example result: "WHERE (tag = 'Sync') AND ((prop IS NULL) OR (prop = 0)) AND <date
      // condition>".
      return string.Format(CultureInfo.InvariantCulture, "WHERE {0}", query.ToString());
    }

    private void DetermineCategoryFilter()
    {
      ErrorCheck.NotNull(this.syncCategory, "SyncCategory");

      // Quotes are escaped first and braces second. The built text is later passed to
      // string.Format as a format string, and an unescaped brace there would throw or be misread.
      var escapedSyncCategory = EscapeForStringFormat(EscapeForRdoQuery(this.syncCategory.Name));

      var persistence = OLPropertiesXmlPersistence.Instance;

      var categoryField = persistence.GetPropertyInfoOrNamedProperty(this.entityType, CategoriesField);

      var builder = new StringBuilder();

      if (this.syncMethod == SyncMethod.AllButMarkedToNotSync)
      {
        // Items that are not tagged with the configured category.
        builder.AppendFormat(
          CultureInfo.InvariantCulture,
          "NOT ({0} = '{1}')",
          EscapeForStringFormat(categoryField.GetRdoPropertyTag()),
          escapedSyncCategory);
      }
      else if (this.syncMethod == SyncMethod.NoneButMarkedToSync)
      {
        // Items that are explicitly tagged with the configured category.
        builder.AppendFormat(
          CultureInfo.InvariantCulture,
          "({0} = '{1}')",
          EscapeForStringFormat(categoryField.GetRdoPropertyTag()),
          escapedSyncCategory);
      }

      // With no arguments, string.Format turns each "{{" back into "{", which is why every piece
      // was brace-escaped beforehand.
      this.CategorySyncFilter = string.Format(CultureInfo.InvariantCulture, builder.ToString());
    }

    private void DeterminePrivacyFilter()
    {
      var provider = new ConfigurationProvider();

      using (var getter = provider.GetLocalAdvancedOptionsConfigurationSetter())
      {
        var syncPrivate = getter.GetSyncPrivateRecords(OutlookEntityMapping.GetSyncEntityType(this.entityType));

        var builder = new StringBuilder();

        // When private records are not synced, items pass only if the property is missing or
        // equals 0. When they are synced, the filter stays empty and AssembleQuery leaves it out.
        if (!syncPrivate)
        {
          var persistence = OLPropertiesXmlPersistence.Instance;

          var prop = persistence.GetPropertyInfoOrNamedProperty(this.entityType, PrivateField);

          var propTag = EscapeForStringFormat(prop.GetRdoPropertyTag());

          builder.Append("(");
          builder.AppendFormat(CultureInfo.InvariantCulture, "({0} IS NULL)", propTag);
          builder.Append(" OR ");
          builder.AppendFormat(CultureInfo.InvariantCulture, "({0} = {1})", propTag, 0);
          builder.Append(")");
        }

        this.PrivacySyncFilter = string.Format(CultureInfo.InvariantCulture, builder.ToString());
      }
    }
  }
}
