using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using Tellerix.Common.Configuration;
using Tellerix.Server.Partner;
using Tellerix.Util.Common;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// Object interops with the serialized syncEntity in tellerixSyncSetting.xml
    /// and chatterSyncSetting.xml
    /// </summary>
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://emailSyncConfig")]
    public class SyncEntity : ITellerixServerSyncEntityConfiguration, IDisposable
    {
        private string nameField;
        private string syncFilterField;
        private string recordTypeIdField;
        private SyncDirection syncDirectionField;
        private ConflictResolutionType conflictResolutionField;
        private FieldMapping[] fieldMappingField;
        private TellerixOlEntityType entityType;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string name
        {
            get { return this.nameField; }
            set { this.nameField = value; }
        }

        /// <summary>
        /// Gets or sets the sync filter.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified, IsNullable = true)]
        public string syncFilter
        {
            get { return this.syncFilterField; }
            set { this.syncFilterField = value; }
        }

        /// <summary>
        /// Gets or sets the record type id.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified, IsNullable = true)]
        public string recordTypeId
        {
            get { return this.recordTypeIdField; }
            set { this.recordTypeIdField = value; }
        }

        /// <summary>
        /// Gets or sets the sync direction.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public SyncDirection syncDirection
        {
            get { return this.syncDirectionField; }
            set { this.syncDirectionField = value; }
        }

        /// <summary>
        /// Gets or sets the conflict resolution.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ConflictResolutionType conflictResolution
        {
            get { return this.conflictResolutionField; }
            set { this.conflictResolutionField = value; }
        }

        /// <summary>
        /// Gets or sets the field mappings.
        /// </summary>
        [XmlElement("fieldMapping", Form = XmlSchemaForm.Unqualified)]
        public FieldMapping[] fieldMapping
        {
            get { return this.fieldMappingField; }
            set { this.fieldMappingField = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEntity"/> class.
        /// </summary>
        public SyncEntity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEntity"/> class.
        /// </summary>
        /// <param name="emailSyncEntity">Email sync entity.</param>
        internal SyncEntity(EmailSyncEntity emailSyncEntity)
        {
            ErrorCheck.NotNull(emailSyncEntity, "emailSyncEntity");
            ErrorCheck.NotEmpty(emailSyncEntity.name, "emailSyncEntity.name");

            conflictResolutionField =
               (ConflictResolutionType)
               ConvertEnumByName(
                  typeof(EmailSyncConflictResolution),
                  emailSyncEntity.conflictResolution,
                  typeof(ConflictResolutionType));
            recordTypeIdField = emailSyncEntity.recordTypeId;
            syncDirectionField =
                (SyncDirection)ConvertEnumByName(
                   typeof(EmailSyncDirection),
                   emailSyncEntity.syncDirection,
                   typeof(SyncDirection));
            nameField = emailSyncEntity.name;
            syncFilterField = emailSyncEntity.dataSetFilter;

            if (Enum.IsDefined(typeof(TellerixOlEntityType), emailSyncEntity.name))
            {
                entityType = (TellerixOlEntityType)Enum.Parse(typeof(TellerixOlEntityType), emailSyncEntity.name);
            }
            else
            {
                //Will throw..
                throw new ArgumentOutOfRangeException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Tellerix.Server.Properties.Resource.CouldNotFindEnumInDestinationTypeFormatString,
                                emailSyncEntity.name,
                                "SyncEntityType"));
            }

            if (emailSyncEntity.fieldMapping != null)
            {
                var fieldMappingList = new List<FieldMapping>(emailSyncEntity.fieldMapping.Length);

                foreach (var singleMapping in emailSyncEntity.fieldMapping)
                {
                    if (singleMapping != null)
                    {
                        var serverValuesMapping = new List<Pair<string, string>>();
                        if (singleMapping.valueMapping != null)
                        {
                            foreach (var singleValueMapping in singleMapping.valueMapping)
                            {
                                serverValuesMapping.Add(
                                    new Pair<string, string>(
                                        singleValueMapping.value, singleValueMapping.clientValue));
                            }
                        }

                        fieldMappingList.Add(
                            new FieldMapping(
                                singleMapping.name,
                                (FieldType)ConvertEnumByName(
                                    typeof(fieldType),
                                    singleMapping.type,
                                    typeof(FieldType)),
                                singleMapping.clientName,
                                (ClientFieldType)ConvertEnumByName(
                                    typeof(EmailSyncClientFieldType),
                                    singleMapping.clientType,
                                    typeof(ClientFieldType)),
                                singleMapping.usedForMatching,
                                serverValuesMapping.AsEnumerable()));
                    }
                }

                fieldMapping = fieldMappingList.ToArray();
            }
            else
            {
                fieldMapping = new FieldMapping[0];
            }
        }

        #region ITellerixServerSyncEntityConfiguration implentation

        /// <summary>
        /// Gets the DirectSync sync direction.
        /// </summary>
        /// <value>The direction.</value>
        public SyncDirection SyncDirection
        {
            get
            {
                // Disable user-left sync
                if (String.IsNullOrEmpty(this.syncFilter) && (this.entityType == TellerixOlEntityType.Account))
                {
                    return SyncDirection.None;
                }

                return this.syncDirection;
            }
        }

        /// <summary>
        /// Gets the conflict resolution type.
        /// </summary>
        /// <value>The conflict resolution type.</value>
        public ConflictResolutionType ConflictResolutionType
        {
            get { return this.conflictResolution; }
        }

        /// <summary>
        /// Gets the record type id.
        /// </summary>
        /// <value>The record type id.</value>
        public string RecordTypeId
        {
            get { return this.recordTypeId; }
        }

        /// <summary>
        /// Gets or sets the type of the sync entity.
        /// </summary>
        /// <value>The type of the sync entity.</value>
        public TellerixOlEntityType SyncEntityType
        {
            get { return this.entityType; }
            set { this.entityType = value; }
        }

        /// <summary>
        /// Gets the server tellerix filter.
        /// </summary>
        /// <value>The server tellerix filter.</value>
        public string TellerixServerSyncFilter
        {
            get { return this.syncFilter; }
        }

        /// <summary>
        /// Gets all the DirectSync field mappings.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<FieldMapping> GetFieldMappings()
        {
            return this.fieldMapping;
        }
        #endregion

        /// <summary>
        /// Nothing to dispose
        /// </summary>
        public void Dispose()
        {
        }

        private static object ConvertEnumByName(Type sourceType, object sourceValue, Type destinationType)
        {
            ErrorCheck.NotNull(sourceValue, "sourceValue");
            ErrorCheck.NotNull(sourceType, "sourceType");
            ErrorCheck.NotNull(destinationType, "destinationType");

            string sourceName = Enum.GetName(sourceType, sourceValue);

            if (string.IsNullOrEmpty(sourceName))
            {
                throw new ArgumentOutOfRangeException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Tellerix.Server.Properties.Resource.CouldNotFindEnumValueInSourceType,
                                sourceValue,
                                sourceType));
            }

            if (Enum.IsDefined(destinationType, sourceName))
            {
                return Enum.Parse(destinationType, sourceName);
            }

            //Will throw..
            throw new ArgumentOutOfRangeException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            Tellerix.Server.Properties.Resource.CouldNotFindEnumInDestinationTypeFormatString,
                            sourceValue,
                            destinationType));
        }
    }
}
