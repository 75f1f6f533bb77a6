using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Tellerix.Common;
using Tellerix.Common.Exceptions;
using Tellerix.Util.Common;
using Tellerix.Common.Utilities;

namespace Tellerix.Server
{
    /// <summary>
    /// An object based represesntation of an object in Tellerix Server.
    /// </summary>
    public class TellerixRecord : FieldValueStore, ITellerixRecord
    {
        /// <summary>
        /// Id field name
        /// </summary>
        public const string IdFieldName = "id";

        /// <summary>
        /// OwnerId field name.
        /// </summary>
        public const string FieldOwnerId = "OwnerId";

        /// <summary>
        /// SystemModstamp field name
        /// </summary>
        public const string FieldSystemModstamp = "SystemModstamp";

        /// <summary>
        /// IsDeleted field
        /// </summary>
        public const string FieldIsDeleted = "IsDeleted";

        internal const string FieldName = "Name";
        internal const string FieldLastModified = "LastModifiedDate";
        internal const string FieldCreated = "CreatedDate";
        internal const string FieldDescription = "DESCRIPTION";

        /// <summary>
        /// Cached so deserialization can compare the serialized "type" attribute against the class
        /// names written by SerializeType.
        /// </summary>
        private static readonly Type TellerixRecordIdType = typeof(TellerixRecordId);
        private static readonly Type TellerixEntityTypeType = typeof(TellerixEntityType);

        private readonly TellerixEntityType type;

        private TellerixRecordId id;

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixRecord"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public TellerixRecord(TellerixEntityType type)
        {
            ErrorCheck.NotNull(type, "type");
            this.type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixRecord"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public TellerixRecord(TellerixRecordId id)
        {
            ErrorCheck.NotNull(id, IdFieldName);
            this.id = id;
            this.type = id.GetTellerixEntityType();
        }

        internal TellerixRecord(TellerixRecordId id, TellerixEntityType type)
        {
            ErrorCheck.NotNull(id, IdFieldName);
            ErrorCheck.NotNull(type, "type");
            this.id = id;
            this.type = type;
        }

        /// <summary>
        /// Access the field to store the serverId(record id)
        /// </summary>
        public TellerixRecordId Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public TellerixEntityType Type
        {
            get { return this.type; }
        }

        #region Common properties in TellerixRecord

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public virtual string DisplayName
        {
            get
            {
                // Falls back to the record id and then to an empty string, so DisplayName never
                // returns null; this matters because WriteXml writes it as the name attribute.
                string name = this.GetString(FieldName);

                //assign the name if name is null 
                if (string.IsNullOrEmpty(name))
                {
                    if (this.id != null)
                    {
                        name = this.id.ToString();
                    }
                    else
                    {
                        name = string.Empty;
                    }
                }

                return name;
            }

            set
            {
                // A blank value is still accepted here, but SetFieldValueCore trims it and marks
                // the Name field for removal.
                ErrorCheck.NotNull(value, "DisplayName");
                this.SetString(FieldName, value);
            }
        }

        /// <summary>
        /// Gets or sets the last modified.
        /// </summary>
        /// <value>The last modified.</value>
        public DateTime? LastModified
        {
            get
            {
                return this.GetDateTime(FieldLastModified);
            }

            set
            {
                // Null is rejected, so LastModified cannot be cleared through this setter.
                ErrorCheck.NotNull(value, "LastModified");
                this.SetDateTime(FieldLastModified, value.Value);
            }
        }

        /// <summary>
        /// Value used to maintain incremental sync. SystemModstamp is the field that does this in most server objects.
        /// </summary>
        /// <value>SystemModstamp</value>
        public DateTime? SystemModstamp
        {
            get
            {
                return this.GetDateTime(FieldSystemModstamp);
            }
        }

        /// <summary>
        /// Gets or sets the owner id.
        /// </summary>
        /// <value>The owner id.</value>
        public TellerixRecordId OwnerId
        {
            get
            {
                return this.GetFieldAsTellerixRecordId(FieldOwnerId);
            }

            set
            {
                ErrorCheck.NotNull(value, FieldOwnerId);
                this.SetFieldAsTellerixRecordId(FieldOwnerId, value);
            }
        }

        /// <summary>
        /// Gets the created.
        /// </summary>
        /// <value>The created.</value>
        public DateTime? Created
        {
            get
            {
                return this.GetDateTime(FieldCreated);
            }
        }
        #endregion

        /// <summary> 
        /// Sets a field using a TellerixRecordId
        /// </summary>
        public void SetFieldAsTellerixRecordId(string fieldName, TellerixRecordId value)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            ErrorCheck.NotNull(value, "value");

            this.SetFieldValueCore(fieldName, (object)value);
        }

        /// <summary> 
        /// Sets a field using a TellerixEntityType
        /// </summary>
        public void SetFieldAsTellerixEntityType(string fieldName, TellerixEntityType value)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            ErrorCheck.NotNull(value, "value");

            this.SetFieldValueCore(fieldName, (object)value);
        }

        /// <summary>
        /// Gets a field as a Tellerix RecordId
        /// </summary>
        public TellerixRecordId GetFieldAsTellerixRecordId(string fieldName)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");

            // Direct cast: the stored value must be a TellerixRecordId or null, otherwise this
            // throws InvalidCastException.
            return (TellerixRecordId)this.GetFieldValueCore(fieldName);
        }

        /// <summary>
        /// Gets a field as a Tellerix EntityType
        /// </summary>
        public TellerixEntityType GetFieldAsTellerixEntityType(string fieldName)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");

            return (TellerixEntityType)this.GetFieldValueCore(fieldName);
        }

        /// <summary>
        /// Returns the display name of this record.
        /// </summary>
        public override string ToString()
        {
            return this.DisplayName;
        }

        #region IPublicField Members

        /// <summary>
        /// Writes the public fields into xml.
        /// </summary>
        /// <param name="writer">The xml writer.</param>
        /// <param name="fields">The public fields to write.</param>
        public override void WriteXml(XmlWriter writer, IEnumerable<string> fields)
        {
            ErrorCheck.NotNull(writer, "writer");

            //Serialize out the record in predictable format.
            writer.WriteStartElement(XmlConvert.EncodeLocalName(this.Type.ToString()));
            // The name attribute is always written, even for a record with no Name and no id, in
            // which case it is empty.
            writer.WriteStartAttribute("name");
            writer.WriteString(this.DisplayName);
            writer.WriteEndAttribute();

            // The id attribute is written only for records that have an id;
            // DeserializeTopLevelProperties treats it as optional on the way back.
            if (this.Id != null)
            {
                writer.WriteStartAttribute(IdFieldName);
                writer.WriteString(this.Id.ToString());
                writer.WriteEndAttribute();
            }

            // Field elements are written inside the type element, after its attributes, because
            // attributes must precede child content.
            base.WriteXml(writer, fields);

            writer.WriteEndElement();
        }
        #endregion

        #region IFieldValueStore Members

        /// <summary>
        /// Copies all the fields from the source stores into current store.
        /// </summary>
        /// <param name="source">The source store.</param>
        public override void CopyFrom(IFieldValueStore source)
        {
            var record = source as ITellerixRecord;

            if (record != null)
            {
                // Copying between records of different entity types is refused so that an id of
                // one type never lands on another type.
                if (record.Type != this.Type)
                {
                    throw new NotSupportedException("You cannot copy between differnt types of TellerixRecords");
                }

                // The id is copied before the fields; it lives outside the field store, so
                // base.CopyFrom alone would leave it unchanged.
                this.Id = record.Id;

                base.CopyFrom(source);
            }
            else
            {
                base.CopyFrom(source);
            }
        }
        #endregion

        /// <summary>
        /// Serializes the type.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        protected override void SerializeType(XmlWriter writer, object value)
        {
            // These two types have no base serializer support; the class name goes into the "type"
            // attribute so DeserializeInternalProperties can rebuild them from the ToString text.
            if (value is TellerixRecordId || value is TellerixEntityType)
            {
                // Specifying name of the class as the type and serializing the string value for now
                Type serializableType = value.GetType();
                writer.WriteStartAttribute("type");
                writer.WriteValue(serializableType.Name);
                writer.WriteEndAttribute();
                writer.WriteValue(value.ToString());
            }
            else
            {
                base.SerializeType(writer, value);
            }
        }

        /// <summary>
        /// Copies the field.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="fieldType">Type of the field.</param>
        protected override void CopyField(IFieldValueStore source, string fieldName, Type fieldType)
        {
            ErrorCheck.NotNull(source, "source");
            ErrorCheck.NotNull(fieldName, "fieldName");
            ErrorCheck.NotNull(fieldType, "fieldType");

            var sourceStore = source as ITellerixRecord;

            // Only a Tellerix record can supply values of these two types, so copying them from any
            // other store throws.
            if (fieldType.Equals(typeof(TellerixRecordId)))
            {
                // Only a Tellerix Record can provide a TellerixRecordId
                if (sourceStore == null)
                {
                    throw new NotSupportedException("You cannot copy from non Tellerix Record to Tellerix Record");
                }

                this.SetFieldAsTellerixRecordId(fieldName, sourceStore.GetFieldAsTellerixRecordId(fieldName));
            }
            else if (fieldType.Equals(typeof(TellerixEntityType)))
            {
                // Only a Tellerix Record can provide a TellerixEntityType
                if (sourceStore == null)
                {
                    throw new NotSupportedException("You cannot copy from non Tellerix Record to Tellerix Record");
                }

                this.SetFieldAsTellerixEntityType(fieldName, sourceStore.GetFieldAsTellerixEntityType(fieldName));
            }
            else
            {
                base.CopyField(source, fieldName, fieldType);
            }
        }

        /// <summary>
        /// Sets the value of the field to the internal store.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value to be set.</param>
        protected override void SetFieldValueCore(string fieldName, object value)
        {
            // Strings are trimmed before storing, and an empty or whitespace-only string removes
            // the field instead of storing it; for example "  Acme " is stored as "Acme", and "
            // " removes the field.
            if (value != null && System.Type.GetTypeCode(value.GetType()) == TypeCode.String)
            {
                string valueAsString = ((string)value).Trim();

                if (string.IsNullOrEmpty(valueAsString))
                {
                    this.SetFieldToBeRemoved(fieldName);

                    return;
                }
                else
                {
                    base.SetFieldValueCore(fieldName, valueAsString);
                    return;
                }
            }

            base.SetFieldValueCore(fieldName, value);
        }

        /// <summary>
        /// Deserialize the type infromation of the Current fielvaluestore stream.
        /// </summary>
        /// <param name="root">The root element on XML node.</param>
        protected override void DeserializeTopLevelProperties(XmlElement root)
        {
            ErrorCheck.NotNull(root, "root");
            // The id attribute is optional, so a record serialized without an id deserializes with
            // its current id unchanged.
            XmlAttribute idAttribute = root.Attributes[IdFieldName];
            if (idAttribute != null)
            {
                this.id = new TellerixRecordId(idAttribute.Value);
            }

            // The root element name must match this record's entity type; reading an Account
            // element into a Contact throws.
            if (this.type != new TellerixEntityType(root.Name))
            {
                throw new FieldValueStoreDeserializationException(
                            string.Format(CultureInfo.InvariantCulture, "Type mismatch.  Deserializing into {0} from {1}.", this.type, root.Name));
            }
        }

        /// <summary>
        /// Deserialize the type information on to the correct type after deserializing the same on IStream.
        /// </summary>
        /// <param name="fieldType">
        /// Map (mail message store) type of the field to be deserialized.  This will be NULL if the type
        /// has not been specified.
        /// </param>
        /// <param name="fieldName">Name of the field to be deserialized.</param>
        /// <param name="fieldValue">
        /// String representation of the field value to be deserialized.  Note that this 
        /// requires to be converted before being saved in a TELLERIX Progerty store.
        /// </param>
        protected override void DeserializeInternalProperties(string fieldType, string fieldName, string fieldValue)
        {
            // All three arguments must be non-empty, so a field without a type attribute or value
            // fails here before reaching the base class.
            ErrorCheck.NotEmpty(fieldType, "fieldType");
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            ErrorCheck.NotEmpty(fieldValue, "fieldValue");

            if (fieldType.Equals(TellerixRecordIdType.Name))
            {
                this.SetFieldAsTellerixRecordId(fieldName, new TellerixRecordId(fieldValue));
            }
            else if (fieldType.Equals(TellerixEntityTypeType.Name))
            {
                this.SetFieldAsTellerixEntityType(fieldName, new TellerixEntityType(fieldValue));
            }
            else
            {
                base.DeserializeInternalProperties(fieldType, fieldName, fieldValue);
            }
        }

        /// <summary>
        /// Gets the field value hash input.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected override object GetFieldValueHashInput(string fieldName, object value)
        {
            // The description field is normalized before hashing, so two descriptions that the
            // formatter converts to the same text hash alike. The name match ignores case.
            if (fieldName.Equals(FieldDescription, StringComparison.OrdinalIgnoreCase))
            {
                return LandanorFieldFormatter.ConvertToTellerixField(value as string);
            }

            return value;
        }
    }
}
