/*
 * Pulls the client configuration from the server session and stores it locally as admin options,
 * advanced options, email-to-case routing addresses and entity settings. All of these writes run
 * in a single transaction. After the commit, it records the refresh time and notifies subscribers,
 * and a failed notification is only logged.
 */
namespace Tellerix.Configuration.Server
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.Transactions;

  using log4net;

  using Tellerix.Common.Configuration;
  using Tellerix.Server;
  using Tellerix.Util.Common;

  public static class EmailClientConfigHelper
  {
    [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
    public static void GetAndPersistTellerixConfiguration(ITellerixSession tellerixSession, ILog logger)
    {
      ErrorCheck.NotNull(tellerixSession, "tellerixSession");

      // Persist our settings
      var provider = new ConfigurationProvider();

      // A Required scope makes the setter writes, the routing-address writes (whose own Required
      // scope joins this one) and the entity settings commit or roll back together. An exception
      // before Complete discards all of them.
      using (var scope = new TransactionScope(TransactionScopeOption.Required))
      {
        // Remember to change emailclientconfigxmlpersistence.cs
        // as well if we add settings here.
        using (var setter = provider.GetTellerixAdminOptionsConfigurationSetter())
        {
          var configuration = tellerixSession.GetDescribeMobileData().ClientConfiguration;
          setter.AddEmailForwardingAddress     = configuration.addEmailForwardingAddress;
          setter.CanAddEmail                   = configuration.addEmail;
          setter.CanAddCase                    = configuration.addCase;
          setter.CanUseSidePanel               = configuration.sidePanel;
          setter.SyncRecurringEvents           = configuration.syncRecurringEvents;
          setter.PersonAccountRecordTypeId     = configuration.personAccountRecordTypeId;
          setter.CanAddEmailAttachments        = configuration.addEmailAttachment;
          setter.EmailAttachmentsSizeLimit     = configuration.attachmentSizeLimit;
          setter.ClientVersionNumber           = configuration.clientVersionNumber;
          setter.UpgradeNotificationsOn        = configuration.upgradeNotification;
          // These three values are fixed here rather than read from the server. The
          // advanced-settings loop below runs afterward and can overwrite any property whose name
          // matches.
          setter.HTTPTimeout                   = 30;
          setter.MaxLogFileSize                = 1;
          setter.MaxRetries                    = 3;

          // Apply these settings only if we actually got them back from the server.
          if (configuration.AdvancedSettings != null)
          {
            foreach (var setting in configuration.AdvancedSettings)
            {
              // Each advanced setting is matched to a setter property by the string form of its
              // name, using reflection. An unrecognized name is reported through
              // ErrorCheck.Assert, and read-only properties are skipped.
              var property = setter.GetType().GetProperty(setting.name.ToString());
              ErrorCheck.Assert(
                property.IsNotNull(),
                string.Format(
                CultureInfo.InvariantCulture,
                                                "The following advanced setting could not be set because its name was not recognized: {0}",
                                                setting.name.ToString()));
              if (property.CanWrite)
              {
                // Server values arrive as strings and are converted to the property's type, for
                // example "60" to the int 60.
                property.SetValue(setter, ConvertStringToValue(setting.value, property.PropertyType), null);
              }
            }
          }

          // Email To Case Routing Addresses
          using (var emailRouter = new EmailToCaseRoutingAddressDatabasePersistence())
          {
            emailRouter.SetEmailToCaseRoutingAddresses(configuration.EmailToCaseRoutingAddresses);
          }

          // Entity Settings
          using (new SyncEntityConfigurationDatabasePersistence(configuration.EntitySettings))
          {
          }
        }

        // The commit happens only when the scope is disposed after Complete has been called.
        scope.Complete();
      }

      // This *must* come after the transaction has been committed otherwise we will not accurately be able to pick
      // up any changes that were made and need to be applied.
      using (var setter = provider.GetTellerixAdminOptionsConfigurationSetter())
      {
        setter.LastConfigRefresh = DateTime.UtcNow;
      }

      UpdateSubscribersOnChange(logger);
    }

    /// <summary>
    /// Every exception is caught, and logged when a logger is given. A notification failure
    /// therefore never undoes or aborts configuration that has already been saved.
    /// </summary>
    public static void UpdateSubscribersOnChange(ILog logger)
    {
      try
      {
        using (var client = new AddinConfigurationClient())
        {
          client.TheConfigurationHasBeenUpdated();
        }
      }
      catch (Exception exception)
      {
        if (logger != null)
        {
          logger.Error("Error trying to notify our subscribers of a configuration change.", exception);
        }
      }
    }

    // Convert our strings into a value we can (hopefully) store in the target property.
    internal static object ConvertStringToValue(string value, Type type)
    {
      // A null value passes through as null instead of being converted.
      if (value == null)
      {
        return null;
      }

      // Uri gets its own branch because Convert.ChangeType only converts between IConvertible
      // types.
      if (type == typeof(Uri))
      {
        return new Uri(value);
      }

      // The invariant culture makes parsing independent of the machine locale, so "1.5" always
      // means one and a half.
      return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
  }
}
