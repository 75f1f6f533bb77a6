namespace Tellerix.Outlook
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using Tellerix.Common;
    using Tellerix.Common.Exceptions;
    using Tellerix.Common.Utilities;
    using Tellerix.Localization;
    using Tellerix.Util.Common;
    using System.Xml;

    /// <summary>
    /// Class representing outlook records
    /// </summary>
    public class OLRecord : FieldValueStore, IOLRecord
    {
        #region constants
        /// <summary>
        /// Last modified field
        /// </summary>
        public const string FieldLastModified = "LastModificationTime";

        /// <summary>
        /// Name field
        /// </summary>
        internal const string FieldName = "Subject";

        /// <summary>
        /// CreatedDate field
        /// </summary>
        internal const string FieldCreated = "CreationTime";

        /// <summary>
        /// Categories field
        /// </summary>
        public const string FieldCategories = "Categories";

        #endregion

        #region static fields

        /// <summary>
        /// Cached so DeserializeInternalProperties can match the serialized "type" attribute, which
        /// SerializeType writes as Type.Name, against these names.
        /// </summary>
        private static readonly Type OlRecordIdType = typeof(OLRecordId);
        private static readonly Type OlEntityTypeType = typeof(OLEntityType);
        
        /// <summary>
        /// Sensitivity field
        /// exposed in RDOField enumeration (rdoContact, rdoContactItem)
        /// </summary>
        public const string FieldSensitivity = "SENSITIVITY";

        /// <summary>
        /// Body Field
        /// exposed in RDOField enumeration (rdoContact, rdoContactItem)
        /// </summary>
        public const string FieldBody = "BODY";

        /// <summary>
        /// Sensitve filed values
        /// </summary>
        public enum SensitivityLevel
        {
            /// <summary>
            /// None
            /// </summary>
            None = 0,

            /// <summary>
            /// Personal
            /// </summary>
            Personal = 1,

            /// <summary>
            /// Private
            /// </summary>
            Private = 2,

            /// <summary>
            /// Company Confidential
            /// </summary>
            CompanyConfidential = 3
        }

        /// <summary>
        /// Returned directly by GetStandardFieldNames as an IList, so callers see this same array
        /// instance. OLContact keeps its own, longer list.
        /// </summary>
        private static readonly string[] OlStandardFieldNames = new string[]
        {
            FieldName,
            FieldLastModified,
            FieldCreated,
            FieldSensitivity,
            FieldCategories
        };

        #endregion

        #region fields
        private readonly OLEntityType entityType;
        private OLRecordId id;
        private OLRecordId entryId;
        #endregion
        #region constructors
        #region OLRecord(OLEntityType)
        /// <summary>
        /// Creates an instance of OLRecord.  Used by consumers.
        /// </summary>
        /// <param name="entityType">entity that this instance represents</param>
        public OLRecord(OLEntityType entityType)
        {
            // Id stays null on this path until it is assigned or read from XML. DisplayName and
            // WriteXml both handle the null id.
            this.entityType = entityType;
        }
        #endregion

        #region OLRecord(OLRecordId, OLEntityType)
        /// <summary>
        /// Creates an instance of OlRecord. Used by OutlookClient.
        /// </summary>
        /// <param name="id">unique outlook entry id of the entity instance</param>
        /// <param name="entityType">type of entity that this instance represents</param>
        public OLRecord(OLRecordId id, OLEntityType entityType)
        {
            // Unlike the consumer constructor, this path requires a known Outlook id up front.
            ErrorCheck.NotNull(id, "id");
            ErrorCheck.NotNull(entityType, "entityType");

            this.id = id;
            this.entityType = entityType;
        }
        #endregion
        #endregion
        #region IOLRecord Members
        /// <summary>
        /// Unique outlook id of entity.
        /// </summary>
        public OLRecordId Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Gets entry id
        /// </summary>
        public OLRecordId EntryId
        {
            get
            {
                return entryId;
            }

            set
            {
                entryId = value;
            }
        }

        /// <summary>
        /// Type of entity that this instance represents.
        /// </summary>
        public OLEntityType EntityType
        {
            get { return entityType; }
        }

        /// <summary>
        /// Gets display name of record
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                // This falls back to the id text when Subject is null or empty, and to an empty
                // string when there is also no id, so it never returns null.
                string displayName = GetString(FieldName);
                if (string.IsNullOrEmpty(displayName))
                {
                    if (id != null)
                    {
                        displayName = id.ToString();
                    }
                    else
                    {
                        displayName = String.Empty;
                    }
                }

                return displayName;
            }
        }

        /// <summary>
        /// Outlook reserved field Subject
        /// </summary>
        public virtual string OutlookDisplayName
        {
            get
            {
                return GetString(FieldName);
            }

            set
            {
                // Null is rejected, but an empty Subject is accepted. DisplayName then falls back
                // to the id.
                ErrorCheck.NotNull(value, "value");
                SetString(FieldName, value);
            }
        }

        /// <summary>
        /// LastModified of entity
        /// </summary>
        public DateTime? LastModified
        {
            get
            {
                return GetDateTime(FieldLastModified);
            }
        }

        /// <summary>
        /// Creation Time of entity
        /// </summary>
        public DateTime? Created
        {
            get
            {
                return GetDateTime(FieldCreated);
            }
        }

        /// <summary>
        /// Classification of Outlook entity
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Need to throw exception when propery not found")]
        public bool IsPrivate
        {
            get
            {
                int? intValue = null;
                try
                {
                    // A stored value that is not an Int32 surfaces as a record-level error rather
                    // than a cast failure.
                    intValue = GetInt32(FieldSensitivity);
                }
                catch (InvalidCastException)
                {
                    throw new RecordLevelException(LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORErrorMessages)["PrivateFieldMissingMsg"]);
                }

                if (intValue.HasValue)
                {
                    // Any non-zero level, including Personal (1) and CompanyConfidential (3),
                    // counts as private. Only None (0) returns false.
                    if (intValue.Value == 0)
                    {
                        return false;
                    }

                    return true;
                }

                // A missing sensitivity value is an error here, whereas the Sensitivity property
                // treats it as None.
                throw new RecordLevelException(LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORErrorMessages)["PrivateFieldMissingMsg"]);
            }

            set
            {
                // Setting false clears any Personal or CompanyConfidential level to None, not just
                // Private.
                SetInt32(FieldSensitivity, value ? (int)SensitivityLevel.Private : (int)SensitivityLevel.None);
            }
        }

        /// <summary>
        /// Sensitivity level of entity
        /// </summary>
        public int Sensitivity
        {
            get
            {
                int? intValue = GetInt32(FieldSensitivity);
                if (!intValue.HasValue)
                {
                    // A missing value reads as None (0), so this getter never throws for an absent
                    // field.
                    intValue = (int)SensitivityLevel.None;
                }

                return intValue.Value;
            }

            set
            {
                // Values outside 0..3 are stored as None. For example, setting 7 stores 0.
                SetInt32(FieldSensitivity, Enum.IsDefined(typeof(SensitivityLevel), value) ? value : (int)SensitivityLevel.None);
            }
        }

        /// <summary>
        /// Gets/sets categories
        /// </summary>
        public string Categories
        {
            get
            {
                return GetString(FieldCategories);
            }

            set
            {
                ErrorCheck.NotNull(value, "value");
                SetString(FieldCategories, value);
            }
        }

        /// <summary>
        /// Returns collection of standard field names for this entity.  These are fields exluding the user-defined customer fields
        /// that are available to every entity.
        /// </summary>
        /// <returns>collection of standard fields</returns>
        public static IList<string> GetStandardFieldNames()
        {
            // return the full list.
            return OlStandardFieldNames;
        }

        /// <summary>
        /// Set OLRecordID field.
        /// </summary>
        /// <param name="fieldName">field name to set</param>
        /// <param name="value">value of OLRecordID</param>
        public void SetFieldAsOutlookRecordId(string fieldName, OLRecordId value)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            ErrorCheck.NotNull(value, "value");

            // This bypasses the typed setters so the custom types can be stored. SerializeType and
            // CopyField handle them specially.
            SetFieldValueCore(fieldName, value);
        }

        /// <summary>
        /// Set OLEntityType field.
        /// </summary>
        /// <param name="fieldName">field name to set</param>
        /// <param name="value">value of OLEntityType</param>
        public void SetFieldAsOutlookEntityType(string fieldName, OLEntityType value)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            ErrorCheck.NotNull(value, "value");

            SetFieldValueCore(fieldName, value);
        }

        /// <summary>
        /// Get OLRecordID field.
        /// Outlook File Agent may use "Where" statement with OLRecordId fields.
        /// Flex syntax parser need to get this field for comparison.
        /// </summary>
        /// <param name="fieldName">field Name</param>
        /// <returns>OLRecordID for given field.</returns>
        public OLRecordId GetFieldAsOutlookRecordId(string fieldName)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            // This cast assumes the field holds an OLRecordId or null.
            return (OLRecordId)GetFieldValueCore(fieldName);
        }

        /// <summary>
        /// Get OLEntityType field.
        /// Outlook File Agent may use "Where" statement with OLEntityType fields.
        /// Flex syntax parser need to get this field for comparison.
        /// </summary>
        /// <param name="fieldName">field Name</param>
        /// <returns>OLEntityType for given field.</returns>
        public OLEntityType? GetFieldAsOutlookEntityType(string fieldName)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");

            // The cast is to the nullable enum, so the field must hold an OLEntityType value or null.
            OLEntityType? entityType = (OLEntityType?)GetFieldValueCore(fieldName);
            return entityType;
        }
        #endregion

        /// <summary>
        /// Returns string representation of OLRecord object.
        /// </summary>
        /// <returns> string </returns>
        public override string ToString()
        {
            return this.DisplayName;
        }

        /// <summary>
        /// Serializes this instance to the provided XML writer.
        /// </summary>
        /// <param name="writer">XML write to write serialized data into</param>
        /// <param name="fields">Collection of fields that needs to be serialized
        /// pass null if all right fields are needed.</param>
        public override void WriteXml(XmlWriter writer, IEnumerable<string> fields)
        {
            ErrorCheck.NotNull(writer, "writer");

            // The element name is the entity type name. DeserializeTopLevelProperties parses it
            // back with Enum.Parse and rejects a mismatch. EncodeLocalName keeps it a valid XML
            // name.
            writer.WriteStartElement(XmlConvert.EncodeLocalName(this.EntityType.ToString()));

            writer.WriteStartAttribute("name");
            // DisplayName is written for readability only. DeserializeTopLevelProperties reads
            // back just "id" and the element name.
            writer.WriteString(this.DisplayName);
            writer.WriteEndAttribute();

            // An unsaved record has no id. The attribute is then omitted, and deserializing leaves
            // id unchanged.
            if (this.Id != null)
            {
                writer.WriteStartAttribute("id");
                writer.WriteString(this.Id.ToString());
                writer.WriteEndAttribute();
            }

            base.WriteXml(writer, fields);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Copy data from one OLRecord to another
        /// </summary>
        /// <param name="source">object to copy data from</param>
        public override void CopyFrom(IFieldValueStore source)
        {
            ErrorCheck.NotNull(source, "source");

            IOLRecord olRecord = source as IOLRecord;
            if (olRecord != null)
            {
                // Copying across entity types would mix field sets, so it is refused before any
                // state changes.
                if (olRecord.EntityType != this.EntityType)
                {
                    throw new NotSupportedException("You cannot copy between different types of OLRecords");
                }

                // Id is copied before the fields. EntryId is not copied.
                this.Id = olRecord.Id;
                base.CopyFrom(source);
            }
            else
            {
                base.CopyFrom(source);
            }
        }

        /// <summary>
        /// Serialize value type.
        /// </summary>
        /// <param name="writer">XML writer to write into</param>
        /// <param name="value">Value to serialize</param>
        protected override void SerializeType(XmlWriter writer, object value)
        {
            if ((value is OLRecordId) || (value is OLEntityType))
            {
                Type type = value.GetType();

                writer.WriteStartAttribute("type");
                // The type name lets DeserializeInternalProperties pick the matching constructor
                // or Enum.Parse on read.
                writer.WriteValue(type.Name);
                writer.WriteEndAttribute();

                // The value is stored as its ToString text. Reading it back requires
                // OLRecordId(string) and Enum.Parse to accept that text.
                writer.WriteValue(value.ToString());
            }
            else
            {
                base.SerializeType(writer, value);
            }
        }

        /// <summary>
        /// Does actual work of copying field values from one object to another
        /// </summary>
        /// <param name="source">source object</param>
        /// <param name="fieldName">fieldName to copy</param>
        /// <param name="fieldType">type of field to be copied</param>
        protected override void CopyField(IFieldValueStore source, string fieldName, Type fieldType)
        {
            ErrorCheck.NotNull(source, "source");
            ErrorCheck.NotNull(fieldName, "fieldName");
            ErrorCheck.NotNull(fieldType, "fieldType");

            IOLRecord ol = source as IOLRecord;

            if (fieldType.Equals(typeof(OLRecordId)))
            {
                if (ol == null)
                {
                    // Only an IOLRecord source exposes the typed getters needed for these custom
                    // field types.
                    throw new NotSupportedException("You cannot copy from non OL Record to OLRecord");
                }

                SetFieldAsOutlookRecordId(fieldName, ol.GetFieldAsOutlookRecordId(fieldName));
            }
            else if (fieldType.Equals(typeof(OLEntityType)))
            {
                if (ol == null)
                {
                    throw new NotSupportedException("You cannot copy from non OL Record to OLRecord");
                }

                // .Value assumes the source field is set. An empty field makes this line throw.
                SetFieldAsOutlookEntityType(fieldName, ol.GetFieldAsOutlookEntityType(fieldName).Value);
            }
            else
            {
                base.CopyField(source, fieldName, fieldType);
            }
        }

        /// <summary>
        /// Deserializes values like OLRecordID which are stored as properties 
        /// of top level elements.
        /// </summary>
        /// <param name="root">root element to deserialize</param>
        protected override void DeserializeTopLevelProperties(XmlElement root)
        {
            ErrorCheck.NotNull(root, "root");

            XmlAttribute idAttribute = root.Attributes["id"];
            if (idAttribute != null)
            {
                // The id is overwritten only when the attribute is present. Otherwise it keeps its
                // value.
                id = new OLRecordId(idAttribute.Value);
            }

            // Enum.Parse throws for an element name that is not an OLEntityType member, before the
            // mismatch check can run.
            if (entityType != (OLEntityType)Enum.Parse(typeof(OLEntityType), root.Name))
            {
                throw new FieldValueStoreDeserializationException(string.Format(CultureInfo.InvariantCulture, "Type mismatch.  Deserializing into {0} from {1}.", entityType, root.Name));
            }
        }

        /// <summary>
        /// Deserializes fields like OLRecordID which are serialized as internal fields.
        /// </summary>
        /// <param name="fieldType">type of field to deserialize into</param>
        /// <param name="fieldName">name of field to be deserialized</param>
        /// <param name="fieldValue">string field value</param>
        protected override void DeserializeInternalProperties(string fieldType, string fieldName, string fieldValue)
        {
            ErrorCheck.NotEmpty(fieldType, "fieldType");
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            ErrorCheck.NotEmpty(fieldValue, "fieldValue");

            // These are matched against Type.Name, the same text SerializeType wrote into the
            // "type" attribute.
            if (fieldType.Equals(OlRecordIdType.Name))
            {
                SetFieldAsOutlookRecordId(fieldName, new OLRecordId(fieldValue));
            }
            else if (fieldType.Equals(OlEntityTypeType.Name))
            {
                SetFieldAsOutlookEntityType(fieldName, (OLEntityType)Enum.Parse(typeof(OLEntityType), fieldValue));
            }
            else
            {
                base.DeserializeInternalProperties(fieldType, fieldName, fieldValue);
            }
        }

        /// <summary>
        /// Returns the given fieldValue.
        /// </summary>
        /// <param name="fieldName">field name</param>
        /// <param name="value">field's value</param>
        /// <returns>modified field value</returns>
        protected override object GetFieldValueHashInput(string fieldName, object value)
        {
            // Only BODY is passed through the formatter before hashing, presumably so its hash
            // matches the formatted text. All other fields hash their raw value.
            if (fieldName.Equals(FieldBody, StringComparison.OrdinalIgnoreCase))
            {
                return LandanorFieldFormatter.ConvertToTellerixField(value as string);
            }
            else
            {
                return value;
            }
        }
    }
}
