/*
 * Loads an EmailClientConfiguration from an XML file once, in the constructor, and then answers
 * read-only queries against it. General options come straight from its fields. Advanced options
 * are found by name, and entity settings are found by a case-insensitive entity name match. Entity
 * lookups return null when the entity is not configured, which lets callers tell "absent" apart
 * from a configured value.
 */
namespace Tellerix.Configuration.Server
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Xml;
  using System.Xml.Serialization;

  using Tellerix.Common.Configuration;
  using Tellerix.Configuration.Properties;
  using Tellerix.Util.Common;

  public sealed class EmailClientConfigXmlPersistence
    : ISyncEntityConfigurationPersistence, ITellerixAdvancedOptionsPersistence, ITellerixGeneralOptionsPersistence
  {
    /// <summary>
    /// This is set once by LoadSettingsFromStream, and every getter reads from it.
    /// </summary>
    private EmailClientConfiguration configSettings;

    public EmailClientConfigXmlPersistence(string configXmlFileName)
    {
      ErrorCheck.NotEmpty(configXmlFileName, "configXmlFileName");

      // The up-front check gives the caller a FileNotFoundException that carries the path, instead
      // of the wrapped error raised during loading.
      if (!File.Exists(configXmlFileName))
      {
        throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, Resource.ConfigXmlFileNotFound, configXmlFileName), configXmlFileName);
      }

      // Load it.
      using (
        Stream stream = new FileStream(configXmlFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        // FileShare.Read lets other readers open the file at the same time while writers are kept
        // out.
        this.LoadSettingsFromStream(stream, configXmlFileName);
      }
    }

    public string PersonAccountRecordTypeId
    {
      get
      {
        return this.configSettings.personAccountRecordTypeId;
      }
    }

    public bool? CanUseSidePanel
    {
      get
      {
        return this.configSettings.sidePanel;
      }
    }

    public bool? CanAddEmail
    {
      get
      {
        return this.configSettings.addEmail;
      }
    }

    public bool? CanAddCase
    {
      get
      {
        return this.configSettings.addCase;
      }
    }

    public IList<IEmailToCaseRoutingAddress> EmailToCaseRoutingAddresses
    {
      get
      {
        return this.configSettings.emailToCaseRoutingAddress;
      }
    }

    public string AddEmailForwardingAddress
    {
      get
      {
        return this.configSettings.addEmailForwardingAddress;
      }
    }

    public bool? CanAddEmailAttachments
    {
      get
      {
        return this.configSettings.addEmailAttachment;
      }
    }

    public int? EmailAttachmentsSizeLimit
    {
      get
      {
        return this.configSettings.attachmentSizeLimit;
      }
    }

    public string ClientVersionNumber
    {
      get
      {
        return this.configSettings.clientVersionNumber;
      }
    }

    public bool? UpgradeNotification
    {
      get
      {
        return this.configSettings.upgradeNotification;
      }
    }

    /// <summary>
    /// This is a linear search that compares each setting's name, as a string, with the enum
    /// member's name. The first match wins, and the method returns null when the list is absent or
    /// nothing matches.
    /// </summary>
    public string GetAdvancedOptionValueAsString(AdvancedOptionType type)
    {
      if (this.configSettings.advancedSetting == null)
      {
        return null;
      }

      var name = type.ToString();
      string value = null;

      foreach (var setting in this.configSettings.advancedSetting)
      {
        if (setting.name.ToString() == name)
        {
          value = setting.value;
          break;
        }
      }

      return value;
    }

    public SyncDirection? GetSyncDirection(TellerixOlEntityType syncEntityType)
    {
      var entity = this.GetEntityType(syncEntityType);
      if (entity != null)
      {
        return entity.syncDirection;
      }

      return null;
    }

    public ConflictResolutionType? GetConflictResolutionOption(TellerixOlEntityType syncEntityType)
    {
      var entity = this.GetEntityType(syncEntityType);
      if (entity != null)
      {
        return entity.conflictResolution;
      }

      return null;
    }

    public string GetRecordTypeId(TellerixOlEntityType syncEntityType)
    {
      string recordType = null;
      var entity = this.GetEntityType(syncEntityType);

      if (entity != null)
      {
        recordType = entity.recordTypeId;
      }

      return recordType;
    }

    /// <summary>
    /// This returns null, not an empty sequence, when the entity is not configured.
    /// </summary>
    public IEnumerable<FieldMapping> GetFieldMappings(TellerixOlEntityType syncEntityType)
    {
      FieldMapping[] mappings = null;
      var entity = this.GetEntityType(syncEntityType);

      if (entity != null)
      {
        mappings = entity.fieldMapping;
      }

      return mappings;
    }

    public bool ContainsEntityType(TellerixOlEntityType syncEntityType)
    {
      return this.GetEntityType(syncEntityType) != null;
    }

    public string GetSyncFilter(TellerixOlEntityType syncEntityType)
    {
      var entity = this.GetEntityType(syncEntityType);
      if (entity != null)
      {
        return entity.syncFilter;
      }

      return null;
    }

    /// <summary>
    /// The match compares the entity's name with the enum's name, ignoring case, under the current
    /// UI culture, so "contact" matches Contact. The first match wins, and the method returns null
    /// when there are no entity settings or no match.
    /// </summary>
    private SyncEntity GetEntityType(TellerixOlEntityType syncEntityType)
    {
      SyncEntity entityMatched = null;
      var lookupType = syncEntityType.ToString();

      if (this.configSettings.entitySetting != null)
      {
        foreach (var entity in this.configSettings.entitySetting)
        {
          if (string.Compare(entity.name, lookupType, true, CultureInfo.CurrentUICulture) == 0)
          {
            entityMatched = entity;
            break;
          }
        }
      }

      return entityMatched;
    }

    private void LoadSettingsFromStream(Stream xmlStream, string streamSource)
    {
      try
      {
        // Disposing the StreamReader also closes the stream that the constructor passed in.
        using (var reader = new StreamReader(xmlStream))
        {
          var deserializer = new XmlSerializer(typeof(EmailClientConfiguration));

          // With DTD processing prohibited and no resolver, DTDs and external references in the
          // file are neither fetched nor expanded.
          var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
          using (var xmlReader = XmlReader.Create(reader, settings))
          {
            this.configSettings = deserializer.Deserialize(xmlReader) as EmailClientConfiguration;
          }
        }
      }
      catch (Exception exception)
      {
        // Any load failure, whether malformed XML or a shape the serializer rejects, is rethrown
        // as ConfigurationInvalidException. The message names the source, and the original
        // exception is kept as the inner exception.
        var message = string.Format(CultureInfo.InvariantCulture, Resource.CouldNotLoadConfigXml, streamSource);

        throw new ConfigurationInvalidException(message, exception, "EmailClientAdminConfiguration", string.Empty);
      }
    }
  }
}
