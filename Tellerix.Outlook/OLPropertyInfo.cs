namespace Tellerix.Outlook
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using Tellerix.Outlook.Properties;
  using Util.Common;

  /// <summary>
  /// OLPropertyInfo class for outlook.
  /// </summary>
  public sealed class OLPropertyInfo
  {
    /// <summary>
    /// Mapi property tag prefix used to identify the type of property
    /// </summary>
    internal const string OLMapiDASLNamePrefix = "http://schemas.microsoft.com/mapi/";

    /// <summary>
    /// Defines the default sequence updating order use when one sequence number is not defind for the field on the OLFieldMetadata.config
    /// </summary>
    private const int DefaultSequenceUpdatingOrder = -1;
    #region Private Constants

    /// <summary>
    /// Mapi property tag for properties created as Named properties.
    /// </summary>
    private const string OLMapiDASLNameForNamedProps = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";

    #endregion Private Constants

    /// <summary>
    /// property name.
    /// </summary>
    private readonly string name;

    /// <summary>
    /// property tag.
    /// </summary>
    private readonly string propertyTag;

    /// <summary>
    /// Mapi property tag.
    /// </summary>
    private readonly string mapiPropertyTag;

    /// <summary>
    /// property type.
    /// </summary>
    private readonly PropertyDataType propertyType;

    /// <summary>
    /// flag to indicate whether the proeprty gets truncated to 255 char in mapi table or not
    /// </summary>
    private readonly bool propTruncatedInMapiTable;

    /// <summary>
    /// flag which indicate that the property is computed and cannot be set
    /// </summary>
    private readonly bool propComputed;

    /// <summary>
    /// Defines the sequence order in with the properties should be set on Outlook
    /// </summary>
    private readonly int sequence;

    /// <summary>
    /// Outlook Property name. This is the corresponding Outlook Object model propert name.
    /// </summary>
    private readonly string propOOM;

    /// <summary>
    /// Defines all the required properties that should be present together for this property.
    /// </summary>
    private readonly IEnumerable<string> requiredProperties;

    /// <summary>
    /// Initializes a new instance of the <see cref="OLPropertyInfo"/> class
    /// </summary>
    /// <param name="propName">property name</param>
    /// <param name="propTag">property tag</param>
    /// <param name="propType">property type</param>
    public OLPropertyInfo(string propName, string propTag, PropertyDataType propType)
    {
      // This constructor leaves sequence at 0, not DefaultSequenceUpdatingOrder, and leaves
      // MapiPropTag and RequiredProperties null.
      this.name = propName;
      this.propertyTag = propTag;
      this.propertyType = propType;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OLPropertyInfo"/> class
    /// </summary>
    /// <param name="propName">property name</param>
    /// <param name="propTag">property tag</param>
    /// <param name="propType">property type</param>
    /// <param name="propTruncatedInMapiTable">flag to indicate whether the property is truncated when retreiving through Mapi Table</param>
    /// <param name="propComputed">flag to indicate whether the property is computed and cannot be set</param>
    /// <param name="mapiPropTag">mapi property tag</param>
    /// <param name="sequence">Order in which each field on the OL should be set. The field that should set first should have a lower sequence order.</param>
    /// <param name="requiredProperties">Enumeration of the required field to set for this field.</param>
    /// <param name="propOutlookPropertyName">Outlok property name. Used to set the property on OL instance. Using this since the property tag doesn't work when trying to set the property.</param>
    public OLPropertyInfo(string propName,
                          string propTag,
                          PropertyDataType propType,
                          bool propTruncatedInMapiTable,
                          bool propComputed,
                          string mapiPropTag,
                          int sequence,
                          IEnumerable<string> requiredProperties,
                          string propOutlookPropertyName)
    {
      this.name = propName;
      this.propertyTag = propTag;
      this.propertyType = propType;
      this.propTruncatedInMapiTable = propTruncatedInMapiTable;
      this.propComputed = propComputed;
      this.mapiPropertyTag = mapiPropTag;
      this.sequence = sequence;
      this.requiredProperties = requiredProperties;
      // requiredProperties is stored as passed, so a null from the XML stays null for
      // RequiredProperties.
      this.propOOM = propOutlookPropertyName;  
    }

    /// <summary>
    /// Gets the property name.
    /// </summary>
    public string PropName
    {
      get
      {
        return this.name;
      }
    }

    /// <summary>
    /// Gets the property tag.
    /// </summary>
    public string PropTag
    {
      get
      {
        return this.propertyTag;
      }
    }

    /// <summary>
    /// Gets the Mapi property tag.
    /// </summary>
    public string MapiPropTag
    {
      get
      {
        return this.mapiPropertyTag;
      }
    }

    /// <summary>
    /// Gets the property type.
    /// </summary>
    public PropertyDataType PropType
    {
      get
      {
        return this.propertyType;
      }
    }

    /// <summary>
    /// Gets a value indicating whether is property is truncated in MAPI table.
    /// </summary>
    public bool PropTruncatedInMapiTable
    {
      get
      {
        return this.propTruncatedInMapiTable;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the property is computed and cannot be set.
    /// </summary>
    public bool PropComputed
    {
      get
      {
        return this.propComputed;
      }
    }

    /// <summary>
    /// Gets the updating sequence order
    /// </summary>
    public int Sequence
    {
      get
      {
        return this.sequence;
      }
    }

    /// <summary>
    /// Gets the list of required property names for this property to work
    /// </summary>
    public IEnumerable<string> RequiredProperties
    {
      get
      {
        return this.requiredProperties;
      }
    }

    /// <summary>
    /// Gets the corresponding Outlook Object model property name.
    /// </summary>
    public string PropOutlookPropertyName
    {
      get
      {
        return this.propOOM;
      }
    }

    /// <summary>
    /// Creates a property info for a named property
    /// </summary>
    /// <param name="propName">Name of the named prop</param>
    /// <returns>property info for named property</returns>
    public static OLPropertyInfo CreatePropertyInfoForNamedProperty(string propName)
    {
      StringBuilder namedProp = new StringBuilder(OLMapiDASLNameForNamedProps);
      namedProp.Append(propName);
      // With propName "Region" the tag is the named-property prefix followed by "Region".
      string mapiTag = namedProp.ToString();

      // PropTag is empty here, so GetRdoPropertyTag uses the MAPI tag; the sequence of -1 puts
      // these properties before any configured with 0 or above.
      return new OLPropertyInfo(
                                propName,
                                string.Empty,
                                PropertyDataType.PT_STRING,
                                false,
                                false,
                                mapiTag,
                                OLPropertyInfo.DefaultSequenceUpdatingOrder,
                                null,
                                null);
    }

    /// <summary>
    /// Determines whether the specified property name is for a user defined field
    /// </summary>
    /// <param name="propName">property name</param>
    /// <returns>returns true when the specified property name is for a user defined field</returns>
    public static bool IsUserDefinedProperty(string propName)
    {
      Tellerix.Util.Common.ErrorCheck.NotEmpty(propName, "propName is empty");
      // Only names built on the string named-property prefix count as user defined, in any letter
      // case; other schema URLs do not.
      if (propName.StartsWith(OLMapiDASLNameForNamedProps, StringComparison.OrdinalIgnoreCase))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns a string that can be embedded into RDO jet queries.
    /// </summary>
    /// <remarks>
    /// This method will (if necessary) take the Mapi property and shortens it based on RDO brackets rules.
    /// 
    /// Reference: http://msdn.microsoft.com/en-us/library/office/Bb446150.aspx#custom_properties
    /// </remarks>
    /// <returns>Shortened and escaped property name</returns>
    public string GetRdoPropertyTag()
    {
      string propertyName = this.PropTag;

      // An empty PropTag uses the MAPI tag instead; if both are null, the StartsWith call below
      // throws.
      if (String.IsNullOrEmpty(propertyName))
      {
        propertyName = this.MapiPropTag;
      }

      // Schema URLs contain slashes and braces, so they are wrapped in double quotes to be read as
      // one property name in the query.
      if (propertyName.StartsWith(OLMapiDASLNamePrefix, StringComparison.OrdinalIgnoreCase))
      {
        var builder = new StringBuilder(@"""");
        builder.Append(propertyName);
        builder.Append(@"""");
        return builder.ToString();
      }

      // Names that are not schema URLs are returned as they are, without quotes.
      return propertyName;
    }
  }
}
