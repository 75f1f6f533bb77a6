 using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Tellerix.Configuration.Server;
using Tellerix.Outlook;
using Tellerix.Server;
using Tellerix.Util.Common;
using Tellerix.Common;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Maps each configured field between an Outlook record and a Tellerix record, in either
    /// direction, and drives every field through the same remove-or-copy rule.
    /// </summary>
    public class FieldMappingRecordConverter
    {
        private readonly OLEntityType outlookEntityType;
        private readonly IEnumerable<FieldMapping> fieldMappings;
        private readonly TellerixEntityType tellerixEntityType;

        /// <summary>
        /// Converts records from Outlook to Tellerix or from Tellerix to Outlook (depending on client type).
        /// </summary>
        /// <param name="outlookEntityType">The Outlook Entity Type - mainly used for errors.</param>
        /// <param name="tellerixEntityType">The Tellerix Entity Type - mainly used for errors.</param>
        /// <param name="fieldMappings">The field mappings.</param>
        protected internal FieldMappingRecordConverter(OLEntityType outlookEntityType, TellerixEntityType tellerixEntityType
            , IEnumerable<FieldMapping> fieldMappings)
        {
            // The Outlook entity type is not checked here, so only the Tellerix type and the
            // mappings are guaranteed non-null.
            ErrorCheck.NotNull(tellerixEntityType, "tellerixEntityType");
            ErrorCheck.NotNull(fieldMappings, "fieldMappings");
            // Null entries are rejected up front so the conversion loops never meet a null
            // mapping.
            ErrorCheck.ElementsNotNull(fieldMappings, "fieldMappings");
            
            this.outlookEntityType = outlookEntityType;
            this.fieldMappings = fieldMappings;
            this.tellerixEntityType = tellerixEntityType;
        }

        public OLEntityType OutlookEntityType
        {
            get
            {
                return outlookEntityType;
            }
        }

        public TellerixEntityType TellerixEntityType
        {
            get
            {
                return tellerixEntityType;
            }
        }

        protected IEnumerable<FieldMapping> FieldMappings
        {
            get
            {
                return fieldMappings;
            }
        }

        #region Public Methods

        /// <summary>
        /// Converts the OL record into a Salesforce record by converting fields. Normally called before doing a create or an update.
        /// Subclasses can override this method to provide custom mapping not supported by the OL Api.
        /// COULD THROW FieldTypeNotValidForRecordException, SyncEngineException
        /// </summary>
        /// <param name="outlookRecord"></param>
        /// <returns>TellerixRecord</returns>
        public virtual ITellerixRecord ConvertToTellerixRecord(IOLRecord outlookRecord)
        {
            ErrorCheck.NotNull(outlookRecord, "sourceRecord");

            try
            {
                ITellerixRecord landanorRecord = TellerixRecordFactory.Create(TellerixEntityType);
                ConvertRecordCommon(outlookRecord, landanorRecord, false);
                return landanorRecord;
            }
            catch (Exception e)
            {
                // Engine exceptions such as picklist or field type errors pass through unchanged,
                // so callers still see the specific type.
                if (e is SyncEngineBaseException)
                    throw;

                // Any other failure is wrapped so callers only need to handle the engine's own
                // exception types.
                throw new RecordMappingException("An Error occurred in Converting To TellerixRecord", e); 
            }

        }

        /// <summary>
        /// Converts the TELLERIX record into a OL record by converting fields. Normally called before doing a create or an update.
        /// Subclasses can override this method to provide custom mapping not supported by the OL Api.
        /// COULD THROW FieldTypeNotValidForRecordException, SyncEngineException
        /// </summary>
        /// <param name="tellerixRecord">Tellerix Record to convert from</param>
        /// <returns>A new OL record constructed using the data from the TELLERIX record.</returns>
        public virtual IOLRecord ConvertToOutlookRecord(ITellerixRecord tellerixRecord)
        {
            // The reported parameter name differs from the argument's name, so error text names
            // "destinationRecord".
            ErrorCheck.NotNull(tellerixRecord, "destinationRecord");

            try
            {
                IOLRecord olRecord = OLRecordFactory.Create(OutlookEntityType);
                ConvertRecordCommon(tellerixRecord, olRecord, true);
                return olRecord;
            }
            catch (Exception e)
            {
                if (e is SyncEngineBaseException)
                    throw;

                throw new RecordMappingException("An Error occurred in Converting To Outlook Record", e);
            }

        }

        /// <summary>
        /// Updates the salesforce record from record mapping.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="recordMapping">The record mapping.</param>
        public virtual void UpdateSalesforceRecordFromRecordMapping(ITellerixRecord record, SyncedMappingItem recordMapping)
        {

        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Mappings that return true here are held back and applied after all ordinary mappings.
        /// </summary>
        protected virtual bool IsSpecialFieldMapping(FieldMapping fieldMapping)
        {
            ErrorCheck.NotNull(fieldMapping, "fieldMapping");

            return false;
        }

        /// <summary>
        /// Do NOT call this method for special fields done in Contact Converter
        /// </summary>
        /// <param name="sourceRecord"></param>
        /// <param name="destinationRecord"></param>
        /// <param name="fieldMapping"></param>
        protected virtual void CopyFieldTellerixToOutlook(IFieldValueStore sourceRecord, IFieldValueStore destinationRecord,
            FieldMapping fieldMapping)
        {
            CopyFieldValue(sourceRecord, destinationRecord, fieldMapping, true);
        }

        /// <summary>
        /// Do NOT call this method for special fields done in Contact Converter
        /// </summary>
        /// <param name="sourceRecord"></param>
        /// <param name="destinationRecord"></param>
        /// <param name="fieldMapping"></param>
        protected virtual void CopyFieldOutlookToTellerix(IFieldValueStore sourceRecord, IFieldValueStore destinationRecord,
            FieldMapping fieldMapping)
        {
            CopyFieldValue(sourceRecord, destinationRecord, fieldMapping, false);
        }

        /// <summary>
        /// Get a default picklist value to use when copying if an entry does not exist in the mapping for Outlook to Salesforce copies.
        /// This method is called when a Outlook record has a value in a picklist for which there is no mapping defined.
        /// It should return null if no default can be used, and a picklist was not found in the mapping.
        /// Return a string to specify a default picklist value to use.
        /// If null is returned a PicklistValueNotFoundInMappingException will be thrown.
        /// </summary>
        /// <param name="fieldMapping">The FieldMapping the value is copied for.</param>
        /// <returns>null or a default value to use</returns>
        protected virtual string GetDefaultPicklistValue(FieldMapping fieldMapping)
        {
            // Returning null makes an unmapped picklist value throw
            // PicklistValueNotFoundInMappingException.
            return null;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Internal method that does actual field copying.
        /// </summary>
        /// <param name="sourceRecord"></param>
        /// <param name="destinationRecord"></param>
        /// <param name="tellerixToOutlookConversion"></param>
        private void ConvertRecordCommon(IFieldValueStore sourceRecord, IFieldValueStore destinationRecord, bool tellerixToOutlookConversion)
        {
            List<FieldMapping> specialFieldMappings = new List<FieldMapping>();

            // First pass copies ordinary fields, so special mappings in the second pass can rely
            // on them already being set on the destination.
            foreach (FieldMapping fieldMapping in fieldMappings)
            {
                if (IsSpecialFieldMapping(fieldMapping))
                {
                    specialFieldMappings.Add(fieldMapping);
                }
                else
                {
                    MapFieldValue(sourceRecord, destinationRecord, fieldMapping, tellerixToOutlookConversion);
                }
            }

            //we would take a second pass to copy special field mappings
            //this pass is used to map contact's accountid to outlook by copying the companyName
            foreach (FieldMapping fieldMapping in specialFieldMappings)
            {
                // Special mappings go through the same remove-or-copy check as ordinary ones.
                MapFieldValue(sourceRecord, destinationRecord, fieldMapping, tellerixToOutlookConversion);
            }
        }

        private void MapFieldValue(IFieldValueStore sourceRecord, IFieldValueStore destinationRecord, FieldMapping fieldMapping, bool tellerixToOutlookConversion)
        {
            // determine the source and target field name
            string sourceFieldName = (!tellerixToOutlookConversion) ? fieldMapping.clientName : fieldMapping.name;
            // The clientName is the Outlook-side field name and name is the Tellerix-side one, so
            // the direction flag swaps source and target.
            string targetFieldName = (tellerixToOutlookConversion) ? fieldMapping.clientName : fieldMapping.name;

            // check whether the source field has a value otherwise marked it's target to be removed
            if ((!sourceRecord.HasField(sourceFieldName))
                || sourceRecord.IsFieldSetToBeRemoved(sourceFieldName))
            {
                // A source field that is absent or marked for removal marks the target for removal
                // instead of copying, so empty values clear the destination.
                destinationRecord.SetFieldToBeRemoved(targetFieldName);
                return;
            }
            // if the source field has a value, copy it
            if (tellerixToOutlookConversion)
            {
                CopyFieldTellerixToOutlook(sourceRecord, destinationRecord, fieldMapping);
            }
            else
            {
                CopyFieldOutlookToTellerix(sourceRecord, destinationRecord, fieldMapping);
            }            
        }

        /// <summary>
        /// COULD THROW FIELDTYPENOTVALIDFORRECORDEXCEPTION
        /// </summary>
        /// <param name="destinationRecord"></param>
        /// <param name="sourceRecord"></param>
        /// <param name="fieldMapping"></param>
        /// <param name="tellerixToOutlookConversion"></param>
        /// <returns></returns>
        private void CopyFieldValue(IFieldValueStore sourceRecord, IFieldValueStore destinationRecord, FieldMapping fieldMapping, bool tellerixToOutlookConversion)
        {
            ErrorCheck.NotNull(sourceRecord, "sourceRecord");
            ErrorCheck.NotNull(destinationRecord, "destinationRecord");
            ErrorCheck.NotNull(fieldMapping, "fieldMapping");
                      
            string sourceFieldName = (!tellerixToOutlookConversion) ? fieldMapping.clientName : fieldMapping.name;
            string targetFieldName = (tellerixToOutlookConversion) ? fieldMapping.clientName : fieldMapping.name;

            // The value is copied according to the mapping's clientType in both directions.
            switch (fieldMapping.clientType)
            {
                case ClientFieldType.@string:
                    destinationRecord.SetString(targetFieldName, sourceRecord.GetString(sourceFieldName));
                    break;
                case ClientFieldType.@int:
                case ClientFieldType.EventSensitivityType:
                    // The value is read with .Value, so a field that exists but holds null throws
                    // here and is wrapped as RecordMappingException by the public converters.
                    destinationRecord.SetInt32(targetFieldName, sourceRecord.GetInt32(sourceFieldName).Value);
                    break;

                case ClientFieldType.date:
                case ClientFieldType.datetime:
                    destinationRecord.SetDateTime(targetFieldName, sourceRecord.GetDateTime(sourceFieldName).Value);
                    break;

                case ClientFieldType.boolean:
                    destinationRecord.SetBoolean(targetFieldName, sourceRecord.GetBoolean(sourceFieldName).Value);
                    break;

                case ClientFieldType.@double:
                    destinationRecord.SetDouble(targetFieldName, sourceRecord.GetDouble(sourceFieldName).Value);
                    break;

                case ClientFieldType.picklist:
                    string pickListValue = sourceRecord.GetString(sourceFieldName);

                    // A picklist mapping with no value entries is a configuration error and fails
                    // before any value is read.
                    if (fieldMapping.valueMapping == null || fieldMapping.valueMapping.Length == 0)
                    {
                        throw new RecordMappingException("Value Mapping is Null or empty for PickList Type", fieldMapping, TellerixEntityType, OutlookEntityType);
                    }

                    //match 
                    bool matchfound = false;
                    foreach(FieldValueMapping valueMapping in fieldMapping.valueMapping){
                        string sourceFromMapping = tellerixToOutlookConversion ? valueMapping.value : valueMapping.clientValue;
                        string targetFromMapping = (!tellerixToOutlookConversion) ? valueMapping.value : valueMapping.clientValue;

                        // Matching ignores case, and the first matching entry wins when two
                        // entries share a value.
                        if (String.Compare(sourceFromMapping, pickListValue, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            matchfound = true;
                            destinationRecord.SetString(targetFieldName, targetFromMapping);
                            break;
                        }
                    }

                    if (matchfound)
                        break;
                    // With no match, an override may supply a fallback value; with the base class
                    // there is none, so it throws.
                    string defaultValue = GetDefaultPicklistValue(fieldMapping);
                    if (defaultValue == null)
                    {
                        // The last argument names the side the value came from: "Salesforce" for
                        // Tellerix-to-Outlook, otherwise "Outlook".
                        throw new PicklistValueNotFoundInMappingException(fieldMapping, TellerixEntityType, OutlookEntityType, pickListValue, tellerixToOutlookConversion ? "Salesforce" : "Outlook");
                    }
                    destinationRecord.SetString(targetFieldName, defaultValue);
                    break;
                // Custom fields are skipped here and left to subclasses or special handling.
                case ClientFieldType.reference:
                    break;
                default:
                    // Any client type not listed above fails the whole record conversion.
                    throw new FieldTypeNotValidForRecordException(fieldMapping, TellerixEntityType, OutlookEntityType, fieldMapping.clientType.ToString());
            }
        }
        #endregion

    }
}
