namespace Tellerix.Outlook
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Reflection;
  using System.Xml;
  using System.Xml.XPath;
  using System.Xml.Serialization;
  using Tellerix.Outlook.Properties;
  using Util.Common;

  /// <summary>
  /// OLPropertiesPersistence class which loads the outlook properties from an xml configuration file.
  /// </summary>
  public sealed class OLPropertiesXmlPersistence
  {
    /// <summary>
    /// Common entity group name.
    /// </summary>
    private const string CommonEntityGroupName = "common";

    /// <summary>
    /// Event entity group name.
    /// </summary>
    private const string EventEntityGroupName = "event";

    /// <summary>
    /// Contact entity group name.
    /// </summary>
    private const string ContactEntityGroupName = "contact";

    /// <summary>
    /// Task entity group name.
    /// </summary>
    private const string TaskEntityGroupName = "task";

    /// <summary>
    /// SentItem entity group name.
    /// </summary>
    private const string SentItemsEntityGroupName = "sentitems";

    /// <summary>
    /// Singleton instance.
    /// </summary>
    private static readonly OLPropertiesXmlPersistence olPropertiesXmlPersistence = new OLPropertiesXmlPersistence();

    /// <summary>
    /// list of outlook properties.
    /// </summary>
    private IDictionary<OLEntityType, IDictionary<string, OLPropertyInfo>> outlookPropsList;

    /// <summary>
    /// common outlook properties list.
    /// </summary>
    private IDictionary<string, OLPropertyInfo> outlookCommonPropsList;

    /// <summary>
    /// Initializes a new instance of the <see cref="OLPropertiesXmlPersistence"/> class
    /// Loads props for passed in file name. 
    /// </summary>
    /// <param name="propXmlFileName">property xml file name</param>
    public OLPropertiesXmlPersistence(string propXmlFileName)
    {
      // The name is checked before File.Exists, so an empty argument fails here and never reaches
      // the file lookup.
      Tellerix.Util.Common.ErrorCheck.NotEmpty(propXmlFileName, "propXmlFileName");

      // If file does not exist, throw an exception.
      if (!File.Exists(propXmlFileName))
      {
        // File.Exists also returns false for a path that cannot be read, so a permission problem
        // is reported here as a missing file.
        throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.OLPropertiesXmlFileNotFound, propXmlFileName), propXmlFileName);
      }

      OutlookProperties outlookProperties;

      // Load copnfiguration settings for Outlook's properties. 
      using (Stream propertiesStream = new FileStream(propXmlFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        // The file is only opened for reading and shared for reading, so other readers can hold it
        // open while it is loaded.
        outlookProperties = LoadSettingsFromStream(propertiesStream, propXmlFileName);
      }

      // The lists are built only after the stream is closed, so a bad group name still releases
      // the file.
      LoadPropertiesList(outlookProperties);
    }

    /// <summary>
    /// Prevents a default instance of the <see cref="OLPropertiesXmlPersistence"/> class from being created.
    /// Loads default outlook properties
    /// </summary>
    private OLPropertiesXmlPersistence()
    {
      OutlookProperties outlookProperties;

      // This name must match the assembly's default namespace plus the resource file name, or
      // GetManifestResourceStream returns null and loading fails.
      const string embeddedResourceFilename = @"Tellerix.Outlook.OLProperties.xml";
      using (Stream propertiesStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResourceFilename))
      {
        // A null stream from a mismatched name fails inside LoadSettingsFromStream and comes back
        // as OLPropertiesInvalidException, not as a null reference error.
        outlookProperties = LoadSettingsFromStream(propertiesStream, embeddedResourceFilename);
      }

      // This constructor runs in the static field initializer, so a bad embedded file makes every
      // use of Instance fail with a TypeInitializationException.
      LoadPropertiesList(outlookProperties);
    }

    /// <summary>
    /// Gets a property info instance from singleton.
    /// </summary>
    public static OLPropertiesXmlPersistence Instance
    {
      get
      {
        return olPropertiesXmlPersistence;
      }
    }

    /// <summary>
    /// Returns the properties list for a particular entity type.  
    /// </summary>
    /// <param name="entityType">Outlook entity type</param>
    /// <returns>list of properties for a particular entity type.</returns>
    public IDictionary<string, OLPropertyInfo> GetOutlookPropertiesInfo(OLEntityType entityType)
    {
      // Every OLEntityType added in LoadPropertiesList has an entry; any other value throws
      // KeyNotFoundException.
      return this.outlookPropsList[entityType];
    }

    /// <summary>
    /// Returns a ILPropertyInfo instance for a given property name.
    /// </summary>
    /// <param name="propName">PropertyName</param>
    /// <returns>Common property info</returns>
    public OLPropertyInfo GetPropertyInfo(string propName)
    {
      OLPropertyInfo olPropertyInfo = null;
      // A name not found in the common group returns null rather than throwing; the lookup ignores
      // case.
      this.outlookCommonPropsList.TryGetValue(propName, out olPropertyInfo);
      return olPropertyInfo;
    }

    /// <summary>
    /// Returns a Outlook Property Instance for a particular entity and a property from the internal hash.
    /// </summary>
    /// <param name="entityType">Entity Type</param>
    /// <param name="propName">PropertyName</param>
    /// <returns>OutlookProperty</returns>
    public OLPropertyInfo GetPropertyInfo(OLEntityType entityType, string propName)
    {
      OLPropertyInfo olPropertyInfo = null;
      // An unknown entity type throws, but an unknown property name for a known entity returns
      // null.
      this.outlookPropsList[entityType].TryGetValue(propName, out olPropertyInfo);
      return olPropertyInfo;
    }

    /// <summary>
    /// Returns a Outlook Property Instance for a particular entity and a property from the internal hash.
    /// if the property is not there returns a PT_STRING otherwise
    /// </summary>
    /// <param name="entityType">Entity Type</param>
    /// <param name="propName">PropertyName</param>
    /// <returns>OutlookProperty or Named Preperty</returns>
    public OLPropertyInfo GetPropertyInfoOrNamedProperty(OLEntityType entityType, string propName)
    {
      OLPropertyInfo olPropertyInfo = GetPropertyInfo(entityType, propName);
      if (olPropertyInfo == null)
      {
        // Names missing from the configuration are treated as string named properties, so custom
        // fields can be written without appearing in the XML.
        olPropertyInfo = OLPropertyInfo.CreatePropertyInfoForNamedProperty(propName);
      }

      return olPropertyInfo;
    }

    /// <summary>
    /// Given a properties list sorts the list based on the order in which properties have to be updated.
    /// </summary>
    /// <param name="entityType">entity type</param>
    /// <param name="propertiesList">collection of properties names</param>
    /// <returns>sorted collection</returns>
    public IList<string> SortByUpdatingSequence(OLEntityType entityType, IEnumerable<string> propertiesList)
    {
      // The list must have items; this runs before the copy, so the caller's sequence is
      // enumerated here as well.
      Tellerix.Util.Common.ErrorCheck.ElementsNotEmpty(propertiesList, "propertiesList");

      var propsList = new List<string>(propertiesList);
      IDictionary<string, OLPropertyInfo> props = GetOutlookPropertiesInfo(entityType);
      var comparer = new UpdateSequenceComparer(props);
      // List.Sort is not stable, so names with the same sequence, or unknown names, may come back
      // in any order.
      propsList.Sort(comparer);
      return propsList;
    }

    #region Private methods

    /// <summary>
    /// Adds the given property info to the propsList against its property name.
    /// </summary>
    /// <param name="propsList">list of props</param>    
    /// <param name="propInfo">property info</param>
    private static void AddtoPropertiesList(IDictionary<string, OLPropertyInfo> propsList, OLPropertyInfo propInfo)
    {
      // Dictionary.Add throws on a duplicate, so a name that appears twice in one group, or in
      // common and an entity group, stops the load.
      propsList.Add(propInfo.PropName, propInfo);
    }

    /// <summary>
    /// Given an xml property returns an instance of OLPropertyInfo.
    /// </summary>
    /// <param name="property">xml property</param>
    /// <returns>OLPropertyInfo.</returns>
    private static OLPropertyInfo GetPropInfo(PropertyType property)
    {
      var outlookProperty = new OLPropertyInfo(
                                                property.name,
                                                property.propTag,
                                                property.propType,
                                                property.propTruncatedInMAPITable,
                                                property.propComputed,
                                                property.propMAPITag,
                                                property.sequence,
                                                property.requiredproperty,
                                                property.propOOM);

      return outlookProperty;
    }

    /// <summary>
    /// Loads configuration settings from a stream.
    /// </summary>
    /// <param name="xmlStream">Stream containing xml</param>
    /// <param name="streamSource">source of the stream</param>
    /// <returns>Config Manager instance</returns>      
    private static OutlookProperties LoadSettingsFromStream(Stream xmlStream, string streamSource)
    {
      try
      {
        using (var reader = new StreamReader(xmlStream))
        using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
        {
          var serializer = new XmlSerializer(typeof(OutlookProperties));
          // The as cast yields null when the root is not OutlookProperties, which the assert below
          // turns into an error.
          OutlookProperties outlookProperties = serializer.Deserialize(xmlReader) as OutlookProperties;

          Tellerix.Util.Common.ErrorCheck.Assert(outlookProperties.IsNotNull(), "Outlook properties are null");
          return outlookProperties;
        }
      }
      catch (Exception ex)
      {
        // Errors such as out-of-memory are rethrown unchanged; all others, including XML syntax
        // errors, are wrapped with the source name.
        if (ex.IsNonContinuableError())
        {
          throw;
        }

        string message = string.Format(CultureInfo.InvariantCulture, Resources.OLPropertiesNotLoaded, streamSource);
        throw new OLPropertiesInvalidException(message, ex);
      }
    }

    /// <summary>
    /// Loads the props list.
    /// </summary>
    /// <param name="outlookProperties">outlook properties</param>
    private void LoadPropertiesList(OutlookProperties outlookProperties)
    {
      // Keys ignore case, so "Subject" and "subject" in one group count as a duplicate.
      var commonPropsList = new SortedDictionary<string, OLPropertyInfo>(StringComparer.OrdinalIgnoreCase);
      var eventPropsList = new SortedDictionary<string, OLPropertyInfo>(StringComparer.OrdinalIgnoreCase);
      var contactPropsList = new SortedDictionary<string, OLPropertyInfo>(StringComparer.OrdinalIgnoreCase);
      var taskPropsList = new SortedDictionary<string, OLPropertyInfo>(StringComparer.OrdinalIgnoreCase);
      var sentItemsPropsList = new SortedDictionary<string, OLPropertyInfo>(StringComparer.OrdinalIgnoreCase);

      // A missing propertygroup array gives a null reference here, which the caller does not wrap.
      for (int index = 0; index < outlookProperties.propertygroup.Length; index++)
      {
        PropertyGroup propGrp = outlookProperties.propertygroup[index];
        // A group with no name or no properties is skipped rather than rejected.
        if (propGrp.name != null && propGrp.property != null)
        {
          // Group names are matched with case, so "Event" is rejected as unknown even though
          // property names ignore case.
          if (propGrp.name == CommonEntityGroupName)
          {
            foreach (PropertyType property in propGrp.property)
            {
              OLPropertyInfo propInfo = GetPropInfo(property);
              // Common properties go into all four entity lists, so an entity group may not
              // redefine a common name without a duplicate error.
              AddtoPropertiesList(commonPropsList, propInfo);
              AddtoPropertiesList(eventPropsList, propInfo);
              AddtoPropertiesList(contactPropsList, propInfo);
              AddtoPropertiesList(taskPropsList, propInfo);
              AddtoPropertiesList(sentItemsPropsList, propInfo);
            }
          }
          else if (propGrp.name == EventEntityGroupName)
          {
            foreach (PropertyType property in propGrp.property)
            {
              OLPropertyInfo propInfo = GetPropInfo(property);
              AddtoPropertiesList(eventPropsList, propInfo);
            }
          }
          else if (propGrp.name == ContactEntityGroupName)
          {
            foreach (PropertyType property in propGrp.property)
            {
              OLPropertyInfo propInfo = GetPropInfo(property);
              AddtoPropertiesList(contactPropsList, propInfo);
            }
          }
          else if (propGrp.name == TaskEntityGroupName)
          {
            foreach (PropertyType property in propGrp.property)
            {
              OLPropertyInfo propInfo = GetPropInfo(property);
              AddtoPropertiesList(taskPropsList, propInfo);
            }
          }
          else if (propGrp.name == SentItemsEntityGroupName)
          {
            foreach (PropertyType property in propGrp.property)
            {
              OLPropertyInfo propInfo = GetPropInfo(property);
              AddtoPropertiesList(sentItemsPropsList, propInfo);
            }
          }
          else
          {
            // Any unknown group name fails the whole load, not just that group.
            string message = string.Format(CultureInfo.InvariantCulture, Resources.OLPropertiesInvalidEntity);
            throw new OLPropertiesInvalidException(message);
          }
        }
      }

      var propsList = new SortedDictionary<OLEntityType, IDictionary<string, OLPropertyInfo>>();
      propsList.Add(OLEntityType.Task, new ReadOnlyDictionary<string, OLPropertyInfo>(taskPropsList));
      propsList.Add(OLEntityType.Contact, new ReadOnlyDictionary<string, OLPropertyInfo>(contactPropsList));
      propsList.Add(OLEntityType.Event, new ReadOnlyDictionary<string, OLPropertyInfo>(eventPropsList));
      propsList.Add(OLEntityType.SentItems, new ReadOnlyDictionary<string, OLPropertyInfo>(sentItemsPropsList));
      // Both maps are wrapped read-only once complete, so readers after construction never see a
      // partial or changing map.
      this.outlookPropsList = new ReadOnlyDictionary<OLEntityType, IDictionary<string, OLPropertyInfo>>(propsList);
      this.outlookCommonPropsList = new ReadOnlyDictionary<string, OLPropertyInfo>(commonPropsList);
    }
    #endregion Private methods

    #region Private classes
    /// <summary>
    /// Comparer class. Given the properties list sorts based on sequence.
    /// </summary>
    private class UpdateSequenceComparer : IComparer<string>
    {
      /// <summary>
      /// property list.
      /// </summary>
      private readonly IDictionary<string, OLPropertyInfo> propertiesList;

      /// <summary>
      /// Initializes a new instance of the <see cref="UpdateSequenceComparer"/> class
      /// </summary>
      /// <param name="propertiesList">properties list</param>
      public UpdateSequenceComparer(IDictionary<string, OLPropertyInfo> propertiesList)
      {
        Tellerix.Util.Common.ErrorCheck.NotNull(propertiesList, "propertiesList");
        this.propertiesList = propertiesList;
      }

      /// <summary>
      /// Compares two properties and returns integer based on sequence.
      /// </summary>
      /// <param name="x">property 1</param>
      /// <param name="y">property 2</param>
      /// <returns>integer</returns>
      public int Compare(string x, string y)
      {
        OLPropertyInfo oLPropertyInfo1;
        this.propertiesList.TryGetValue(x, out oLPropertyInfo1);

        OLPropertyInfo oLPropertyInfo2;
        this.propertiesList.TryGetValue(y, out oLPropertyInfo2);

        // Unknown names sort after all known names and compare equal to each other.
        if (oLPropertyInfo1 != null && oLPropertyInfo2 != null)
        {
          // Lower sequence sorts first, so a property with sequence 1 is set before one with
          // sequence 5.
          return Comparer<int>.Default.Compare(oLPropertyInfo1.Sequence, oLPropertyInfo2.Sequence);
        }

        if (oLPropertyInfo1 != null)
        {
          return -1;
        }

        return oLPropertyInfo2 != null ? 1 : 0;
      }
    }

    #endregion Private classes
  }
}
