/*
 * Reads and writes administrator options as named values, using an optional XML option source and
 * a composite store built from the registry, that XML source and a configuration database table.
 * Several getters first ask the XML source when there is one, then the composite, then a constant
 * default. Every property setter writes only through the composite. Each member except Dispose
 * first checks the disposed flag, so the object must not be used after Dispose, which closes the
 * database store. DeleteConfigurations goes around the composite and removes a fixed set of keys
 * from the database store in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Transactions;

using Tellerix.Common.Configuration;
using Tellerix.Configuration.Properties;
using Tellerix.Util.Common;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// Represents a configuration for admin user options .
    /// </summary>
    public sealed class TellerixAdminOptionsConfiguration : ITellerixAdminOptionsConfiguration, ITellerixAdminOptionsConfigurationSetter, IDisposable
    {

        /// <summary>
        /// Public fallbacks returned when nothing is stored, so other code can reference the same
        /// numbers. DefaultHttpTimeoutSeconds is the value HTTPTimeout reads back when the key is
        /// absent.
        /// </summary>
        public const int DefaultMaxRetries = 3;
        public const int DefaultMaxLogFileSize = 1; //MByte.
        public const int DefaultHttpTimeoutSeconds = 30;
        //Private constants.
        private const int DefaultMaxNumberLogFiles = 4;
        /// <summary>
        /// Fallbacks in seconds: 600 is used when SyncFrequency has no stored value, and 86400 when
        /// FullIncrementSyncFrequency has none.
        /// </summary>
        private const int DefaultSyncFrequency = 600; //seconds
        private const int DefaultFullIncrementSyncFrequency = 86400;

        private const bool DefaultCanAddEmail = false;
        private const bool DefaultCanAddCase = false;
        private const bool DefaultCanUseSidePanel = false;
        /// <summary>
        /// Floor applied only by the HTTPTimeout setter; values read back from the store are never
        /// clamped.
        /// </summary>
        private const int MinimumHTTPTimeoutSeconds = 15;
        private const bool DefaultCanAddEmailAttachments = false;
        /// <summary>
        /// Fallback for EmailAttachmentsSizeLimit. It is also used in place of a resolved limit
        /// that is zero or negative, not only a missing one.
        /// </summary>
        private const int DefaultEmailAttachmentsSizeLimit = 5242880;

        private const string DefaultClientVersionNumber = "0";
        private const bool DefaultUpgradeNotification = false;
        /// <summary>
        /// Used by DefaultResourceUrl when the stored string is null or empty.
        /// </summary>
        private const string DefaultDefaultResourceUrl = "https://na1.salesforce.com/";

        /// <summary>
        /// Key names in the name-value stores. The numeric options such as MaxRetries take their
        /// keys from IdentifierConverter instead of a constant here.
        /// </summary>
        private const string HTTPTimeoutIdentifier = "HTTPTimeout";
        private const string PersonAccountRecordTypeIdIdentifier = "PersonAccountRecordTypeId";
        private const string LastConfigRefreshIdentifier = "LastConfigRefresh";
        private const string LastConfigChangeIdentifier = "LastConfigChange";
        private const string LastResetIdentifier = "LastReset";
        private const string SyncStateIdIdentifier = "SyncStateId";
        private const string CanAddEmailIdentifier = "AddEmail";
        private const string CanAddCaseIdentifier = "AddCase";
        private const string CanUseSidePanelIdentifier = "SidePanel";
        private const string SyncRecurringEventsIdentifier = "SyncRecurringEvents";
        private const bool DefaultSyncRecurringEvents = false;
        /// <summary>
        /// Joined with a dot and a type's short name to give one key per upgrade class.
        /// </summary>
        private const string NeedsUpgradeIdentifierPrefix = "NeedsUpgrade";
        private const string AddEmailFwdAddressIdentifier = "AddEmailForwardingAddress";
        private const string CanAddEmailAttachmentsIdentifier = "AddEmailAttachment";
        private const string EmailAttachmentsSizeLimitIdentifier = "AttachmentsSizeLimit";
        private const string ClientVersionNumberIdentifier = "ClientVersionNumber";
        private const string UpgradeNotificationIdentifier = "UpgradeNotification";
        private const string DefaultResourceUrlIdentifier = "ResourceUrl";

        /// <summary>
        /// Store behind nearly every read and write in this class; it is built over the three
        /// stores declared below.
        /// </summary>
        private readonly INameValueConfigurationPersistence compositeNameValueDatabasePersistence;
        /// <summary>
        /// Kept as the concrete database type so DeleteConfigurations can call RemoveField and
        /// Dispose can close it.
        /// </summary>
        private readonly NameValueConfigurationDatabasePersistence databaseNameValueDatabasePersistence;
        private readonly INameValueConfigurationPersistence registryNameValueDatabasePersistence;
        private readonly INameValueConfigurationPersistence xmlNameValueDatabasePersistence;
        /// <summary>
        /// XML option source consulted first by several getters. It stays null after the
        /// parameterless constructor, and every getter that reads it checks for null first.
        /// </summary>
        private readonly ITellerixGeneralOptionsPersistence adminOptionPersistence;
        /// <summary>
        /// Set by Dispose and tested by CheckObjectDisposed at the start of every other member.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Rejects a null argument, then gives the composite the registry, XML-backed and database
        /// stores in that order, with the database store passed again as its own argument. The same
        /// argument object is used both inside the XML-backed store and directly as
        /// adminOptionPersistence.
        /// </summary>
        public TellerixAdminOptionsConfiguration(EmailClientConfigXmlPersistence emailClientConfigXmlPersistence)
        {
            ErrorCheck.NotNull(emailClientConfigXmlPersistence, "emailClientConfigXmlPersistence");
            databaseNameValueDatabasePersistence = new NameValueConfigurationDatabasePersistence(BootstrapConfiguration.Instance.ConfigurationTableName);
            registryNameValueDatabasePersistence = new NameValueConfigurationRegistryPersistence(BootstrapConfiguration.Instance.RegistryRootPath);
            xmlNameValueDatabasePersistence = new NameValueConfigurationAdvancedOptionsPersistence(emailClientConfigXmlPersistence);
            adminOptionPersistence = emailClientConfigXmlPersistence;
            compositeNameValueDatabasePersistence =
                new CompositeNameValueConfigurationPersistence(new[] { registryNameValueDatabasePersistence,xmlNameValueDatabasePersistence, databaseNameValueDatabasePersistence }, databaseNameValueDatabasePersistence);

        }
        /// <summary>
        /// Builds the composite over only the registry and database stores. Because
        /// adminOptionPersistence stays null, the XML-first getters go straight to the composite.
        /// </summary>
        public TellerixAdminOptionsConfiguration()
        {
            databaseNameValueDatabasePersistence = new NameValueConfigurationDatabasePersistence(BootstrapConfiguration.Instance.ConfigurationTableName);
            registryNameValueDatabasePersistence = new NameValueConfigurationRegistryPersistence(BootstrapConfiguration.Instance.RegistryRootPath);
            compositeNameValueDatabasePersistence =
                new CompositeNameValueConfigurationPersistence(new[] { registryNameValueDatabasePersistence, databaseNameValueDatabasePersistence }, databaseNameValueDatabasePersistence);
        }
        #region ITellerixAdminOptionsConfiguration Members

        /// <summary>
        /// The max number of retries if a session is expired.
        /// </summary>
        public int MaxRetries
        {
            // Resolves the key through IdentifierConverter on every access. When the composite
            // returns null, the result is DefaultMaxRetries, 3.
            get
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.MaxRetries);
                return compositeNameValueDatabasePersistence.GetInt(identifier) ?? DefaultMaxRetries;
            }
            set
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.MaxRetries);
                // Saves any integer as given; no range is enforced on the retry count.
                compositeNameValueDatabasePersistence.SaveInt(identifier, value);
            }
        }

        /// <summary>
        /// The max size of log file.
        /// </summary>
        public int MaxLogFileSize
        {
            // Returns 1 when nothing is stored; like the other numeric setters, the setter saves
            // without validation.
            get
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.MaxLogFileSize);
                return compositeNameValueDatabasePersistence.GetInt(identifier) ?? DefaultMaxLogFileSize;
            }
            set
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.MaxLogFileSize);
                compositeNameValueDatabasePersistence.SaveInt(identifier, value);
            }
        }

        /// <summary>
        /// The max number of log files.
        /// </summary>
        public int MaxNumberLogFiles
        {
            // Falls back to the private default of 4 when the key is unset.
            get
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.MaxNumberLogFiles);
                return compositeNameValueDatabasePersistence.GetInt(identifier) ?? DefaultMaxNumberLogFiles;
            }
            set
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.MaxNumberLogFiles);
                compositeNameValueDatabasePersistence.SaveInt(identifier, value);
            }
        }

        /// <summary>
        /// The frequency (in seconds) between syncs.
        /// </summary>
        public int SyncFrequency
        {
            get
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.SyncFrequency);
                // An unset key yields 600; a stored 0 is returned as 0, because ?? replaces only
                // null.
                return compositeNameValueDatabasePersistence.GetInt(identifier) ?? DefaultSyncFrequency;
            }
            set
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.SyncFrequency);
                compositeNameValueDatabasePersistence.SaveInt(identifier, value);
            }
        }
        /// <summary>
        /// The frequency (in seconds) between full/incremental syncs.
        /// </summary>
        public int FullIncrementSyncFrequency
        {
            get
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.FullIncrementSyncFrequency);
                // Same lookup pattern as SyncFrequency, with 86400 as the fallback.
                return compositeNameValueDatabasePersistence.GetInt(identifier) ?? DefaultFullIncrementSyncFrequency;
            }
            set
            {
                CheckObjectDisposed();
                String identifier = IdentifierConverter.GetIdentifier(AdvancedOptionType.FullIncrementSyncFrequency);
                compositeNameValueDatabasePersistence.SaveInt(identifier, value);
            }
        }
        
        /// <summary>
        /// HTTP Request timeout in seconds.
        /// </summary>
        public int HTTPTimeout
        {
            get
            {
                CheckObjectDisposed();
                // Returns the stored value as it is, or 30 when absent. A value below 15 that
                // reached the store without this setter is not raised here.
                return compositeNameValueDatabasePersistence.GetInt(HTTPTimeoutIdentifier) ?? DefaultHttpTimeoutSeconds;
            }
            set
            {
                CheckObjectDisposed();
                // Clamps before saving: 10 is stored as 15, and 45 is stored unchanged.
                compositeNameValueDatabasePersistence.SaveInt(HTTPTimeoutIdentifier, Math.Max(value, MinimumHTTPTimeoutSeconds));
            }
        }

        /// <summary>
        /// Can add cases using context menu.
        /// </summary>
        public bool CanAddCase
        {
            // Resolves in three steps: the XML source's value if it is non-null, else the
            // composite's stored flag, else false. The setter writes only through the composite,
            // so while the XML source supplies a value, that value keeps deciding the result after
            // a set.
            get
            {
                CheckObjectDisposed();
                
                bool? xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.CanAddCase;
                }
                return xmlVal ?? compositeNameValueDatabasePersistence.GetBoolean(CanAddCaseIdentifier) ?? DefaultCanAddCase;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveBoolean(CanAddCaseIdentifier, value);
            }
        }

        /// <summary>
        /// Can use side panel in Outlook 2007.
        /// </summary>
        public bool CanUseSidePanel
        {
            // Same XML, then composite, then default order as CanAddCase, with false as the last
            // fallback.
            get
            {
                CheckObjectDisposed();

                bool? xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.CanUseSidePanel;
                }
                return xmlVal ?? compositeNameValueDatabasePersistence.GetBoolean(CanUseSidePanelIdentifier) ?? DefaultCanUseSidePanel;
            }
            set
            {
                CheckObjectDisposed();

                compositeNameValueDatabasePersistence.SaveBoolean(CanUseSidePanelIdentifier, value);
            }
        }

        /// <summary>
        /// Sync recurrent events.
        /// </summary>
        public bool SyncRecurringEvents
        {
            get
            {
                CheckObjectDisposed();
                // Unlike the neighbouring flags, this one has no XML step and reads only the
                // composite, defaulting to false.
                return compositeNameValueDatabasePersistence.GetBoolean(SyncRecurringEventsIdentifier) ?? DefaultSyncRecurringEvents;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveBoolean(SyncRecurringEventsIdentifier, value);
            }
        }

        /// <summary>
        /// Can add email using email tracking.
        /// </summary>
        public bool CanAddEmail
        {
            // XML value first, then the composite flag, then false; a non-null XML value decides
            // the result regardless of what the setter saved.
            get
            {
                CheckObjectDisposed();

                bool? xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.CanAddEmail;
                }
                return xmlVal ?? compositeNameValueDatabasePersistence.GetBoolean(CanAddEmailIdentifier) ?? DefaultCanAddEmail;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveBoolean(CanAddEmailIdentifier, value);
            }
        }

        /// <summary>
        /// Can add email attachments
        /// </summary>
        public bool CanAddEmailAttachments
        {
            // Same three-step lookup as CanAddEmail, ending in false.
            get
            {
                CheckObjectDisposed();

                bool? xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.CanAddEmailAttachments;
                }
                return xmlVal ?? compositeNameValueDatabasePersistence.GetBoolean(CanAddEmailAttachmentsIdentifier) ?? DefaultCanAddEmailAttachments;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveBoolean(CanAddEmailAttachmentsIdentifier, value);
            }
        }

        /// <summary>
        /// Email attachments size limit
        /// </summary>
        public int EmailAttachmentsSizeLimit
        {
            // Takes the XML limit if present, otherwise the composite's, then replaces a missing,
            // zero or negative result with the default. A non-null XML value ends the ?? chain, so
            // an XML value of 0 becomes 5242880 even if the composite holds 1000.
            get
            {
                CheckObjectDisposed();

                int? xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.EmailAttachmentsSizeLimit;
                }
                int? sizeLimit = xmlVal ?? compositeNameValueDatabasePersistence.GetInt(EmailAttachmentsSizeLimitIdentifier);
                if(!sizeLimit.HasValue || sizeLimit.Value <= 0)
                {
                    sizeLimit = new int?(DefaultEmailAttachmentsSizeLimit);
                }
                return sizeLimit.Value;
            }
            set
            {
                CheckObjectDisposed();
                // Saves the value unchecked; a zero or negative limit saved here reads back as the
                // default.
                compositeNameValueDatabasePersistence.SaveInt(EmailAttachmentsSizeLimitIdentifier, value);
            }
        }

        /// <summary>
        /// Client Version Number
        /// </summary>
        public string ClientVersionNumber
        {
            get
            {
                CheckObjectDisposed();

                String xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.ClientVersionNumber;
                }
                // The ?? chain replaces only null, so an empty string from either source is
                // returned as it is rather than the default "0".
                return xmlVal ?? compositeNameValueDatabasePersistence.GetString(ClientVersionNumberIdentifier) ?? DefaultClientVersionNumber;
            }
            set
            {
                CheckObjectDisposed();
                // A null version is saved as an empty string.
                compositeNameValueDatabasePersistence.SaveString(ClientVersionNumberIdentifier, value ?? String.Empty);
            }
        }

        /// <summary>
        /// Upgrade notifications are on or off.
        /// </summary>
        public bool UpgradeNotificationsOn
        {
            get
            {
                CheckObjectDisposed();

                bool? xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.UpgradeNotification;
                }
                // XML value first, then the composite flag, then false.
                return xmlVal ?? compositeNameValueDatabasePersistence.GetBoolean(UpgradeNotificationIdentifier) ?? DefaultUpgradeNotification;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveBoolean(UpgradeNotificationIdentifier, value);
            }
        }

        /// <summary>
        /// Email forwarding address.
        /// </summary>
        public string AddEmailForwardingAddress
        {
            get
            {
                CheckObjectDisposed();

                String xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.AddEmailForwardingAddress;
                }
                // Returns null when neither the XML source nor the composite has a value; there is
                // no constant default.
                return xmlVal ?? compositeNameValueDatabasePersistence.GetString(AddEmailFwdAddressIdentifier) ?? null;
            }
            set
            {
                CheckObjectDisposed();

                // Null is saved as an empty string, so clearing the address stores "" instead of
                // removing the key.
                compositeNameValueDatabasePersistence.SaveString(AddEmailFwdAddressIdentifier, value ?? String.Empty);
            }
        }

        /// <summary>
        /// Record Type Id for Person Accounts
        /// </summary>
        public String PersonAccountRecordTypeId
        {
            get
            {
                CheckObjectDisposed();

                String xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.PersonAccountRecordTypeId;
                }
                // Same XML-then-composite lookup with no default, so null means neither source has
                // a value.
                return xmlVal ?? compositeNameValueDatabasePersistence.GetString(PersonAccountRecordTypeIdIdentifier);
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveString(PersonAccountRecordTypeIdIdentifier, value??String.Empty);
            }
        }

        /// <summary>
        /// URL to use when opening an entity in the Web browser
        /// </summary>
        public Uri DefaultResourceUrl
        {
            get
            {
                CheckObjectDisposed();
                // Reads only the composite. A null or empty string falls back to the default URL,
                // but a malformed stored string makes the Uri constructor throw UriFormatException
                // to the caller.
                String resourceUrlStr = compositeNameValueDatabasePersistence.GetString(DefaultResourceUrlIdentifier);
                if (String.IsNullOrEmpty(resourceUrlStr))
                {
                    resourceUrlStr = DefaultDefaultResourceUrl;
                }
                return new Uri(resourceUrlStr);
            }
            set
            {
                CheckObjectDisposed();
                // Checked before value.ToString() runs; the URI's string form is what gets stored
                // and later parsed back.
                ErrorCheck.NotNull(value, "DefaultResourceUrl");
                compositeNameValueDatabasePersistence.SaveString(DefaultResourceUrlIdentifier, value.ToString());
            }
        }

        /// <summary>
        /// Timestamp of last successful config refresh.
        /// </summary>
        public DateTime LastConfigRefresh
        {
            get
            {
                CheckObjectDisposed();
                // Returns DateTime.MinValue when no timestamp is stored; LastConfigChange and
                // LastReset use the same fallback.
                return compositeNameValueDatabasePersistence.GetDateTime(LastConfigRefreshIdentifier) ?? DateTime.MinValue;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveDateTime(LastConfigRefreshIdentifier, value);
            }
        }

        /// <summary>
        /// Timestamp of last successful config change.
        /// </summary>
        public DateTime LastConfigChange
        {
            get
            {
                CheckObjectDisposed();
                return compositeNameValueDatabasePersistence.GetDateTime(LastConfigChangeIdentifier) ?? DateTime.MinValue;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveDateTime(LastConfigChangeIdentifier, value);
            }
        }

        /// <summary>
        /// Timestamp of last successful configuration reset.
        /// </summary>
        public DateTime LastReset
        {
            get
            {
                CheckObjectDisposed();
                return compositeNameValueDatabasePersistence.GetDateTime(LastResetIdentifier) ?? DateTime.MinValue;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveDateTime(LastResetIdentifier, value);
            }
        }

        /// <summary>
        /// Gets and sets current SyncStateId
        /// </summary>
        public string SyncStateId
        {
            get
            {
                CheckObjectDisposed();
                // No fallback, so null is returned when the key is unset.
                return compositeNameValueDatabasePersistence.GetString(SyncStateIdIdentifier);
            }
            set
            {
                CheckObjectDisposed();
                // Unlike the other string setters, null is passed through to SaveString rather
                // than turned into an empty string.
                compositeNameValueDatabasePersistence.SaveString(SyncStateIdIdentifier, value);
            }
        }

        /// <summary>
        /// Gets Email to case addreses keyed by offline incoming addresses.
        /// </summary>
        public IList<IEmailToCaseRoutingAddress> EmailToCaseRoutingAddresses
        {
            get
            {
                CheckObjectDisposed();

                // Prefers the XML source's list. When there is none, a short-lived routing-address
                // database store is opened, its list is read, and the store is disposed at the end
                // of the using block. Whatever that store returns is passed back unchanged.
                IList<IEmailToCaseRoutingAddress> xmlVal = null;
                if (adminOptionPersistence != null)
                {
                    xmlVal = adminOptionPersistence.EmailToCaseRoutingAddresses;
                }
                if (xmlVal == null)
                {
                    using (EmailToCaseRoutingAddressDatabasePersistence address = new EmailToCaseRoutingAddressDatabasePersistence())
                    {
                        xmlVal = address.EmailToCaseRoutingAddresses;
                    }
                }
                return xmlVal;
            }
        }

        /// <summary>
        /// Stores the Email to case routing addresses.
        /// </summary>
        public void SetEmailToCaseRoutingAddresses(IList<IEmailToCaseRoutingAddress> addresses)
        {
            CheckObjectDisposed();

            // A null list is ignored without error.
            if (addresses == null)
            {
                return;
            }
            // Writes through a fresh routing-address store that is disposed afterwards. The
            // composite and the XML source are not updated.
            using (EmailToCaseRoutingAddressDatabasePersistence address = new EmailToCaseRoutingAddressDatabasePersistence())
            {
                address.SetEmailToCaseRoutingAddresses(addresses);
            }
        }


        public bool? GetNeedsUpgrade(Type upgradeClass)
        {
            CheckObjectDisposed();
            // A null type yields false rather than null. Otherwise the composite's nullable flag
            // is returned unchanged, so callers must handle null.
            if (upgradeClass == null)
            {
                return false;
            }
            // The key uses only Type.Name: a class Foo reads NeedsUpgrade.Foo, so types with the
            // same short name in different namespaces share one flag.
            return compositeNameValueDatabasePersistence.GetBoolean(NeedsUpgradeIdentifierPrefix + "." + upgradeClass.Name);
        }

        public void SetNeedsUpgrade(Type upgradeClass, bool needsUpgrade)
        {
            CheckObjectDisposed();

            // A null type is ignored; otherwise the flag is saved under the same key
            // GetNeedsUpgrade reads.
            if (upgradeClass == null)
            {
                return;
            }
            compositeNameValueDatabasePersistence.SaveBoolean(NeedsUpgradeIdentifierPrefix + "." + upgradeClass.Name, needsUpgrade);
        }


        /// <summary>
        /// Deletes all configuration from storage  a.k.a rollback.
        /// </summary>
        public void DeleteConfigurations()
        {
            CheckObjectDisposed();

            // All five removals share one ambient transaction. Complete is reached only if every
            // RemoveField returns, so an exception leaves the scope uncompleted and disposing it
            // rolls back the enlisted work. Only these five keys are removed, and only from the
            // database store; registry values and all other options stay in place.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                databaseNameValueDatabasePersistence.RemoveField(HTTPTimeoutIdentifier);
                databaseNameValueDatabasePersistence.RemoveField(DefaultResourceUrlIdentifier);

                databaseNameValueDatabasePersistence.RemoveField(AddEmailFwdAddressIdentifier);
                databaseNameValueDatabasePersistence.RemoveField(CanAddEmailIdentifier);
                databaseNameValueDatabasePersistence.RemoveField(PersonAccountRecordTypeIdIdentifier);

                transactionScope.Complete();
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the object
        /// </summary>
        public void Dispose()
        {
            // Closes only the database store; the registry and XML stores are not disposed here.
            // Dispose skips the disposed check, and after it every other member throws
            // ObjectDisposedException.
            if (databaseNameValueDatabasePersistence != null)
            {
                databaseNameValueDatabasePersistence.Dispose();
            }
            disposed = true;
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Guard called first by every property accessor and public method.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("TellerixAdminOptionsConfiguration");
            }
        }
    } 
    
}
