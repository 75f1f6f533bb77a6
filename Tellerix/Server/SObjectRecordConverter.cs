/*
 * Translates records between the in-memory ITellerixRecord form and the XML-field sObject used on
 * the wire, in both directions. Each field's SoapType from the session's cached metadata decides
 * how its value is written as text or parsed back. A field missing from that metadata is rejected
 * unless a subclass marks it as an ignored dummy. Outgoing conversion builds one XmlElement per
 * non-empty field and lists empty ones in fieldsToNull, and incoming conversion reverses that. The
 * contact subclass overrides the two protected hooks to skip AccountId and ReportsToId for person
 * accounts and to pass over IsPersonAccount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Tellerix.Common;
using Tellerix.Server.Partner;
using Tellerix.Util.Common;

namespace Tellerix.Server {

    /// <summary>
    /// Converts between ITellerixRecord and the web-service sObject using the session's cached field
    /// metadata, whose SoapType picks the text encoding of each field. Subclasses adjust which
    /// fields are sent through the two protected hooks.
    /// </summary>
    internal class SObjectRecordConverter {

        /// <summary>
        /// Produces the Partner sObject by asking GetAsSObjectCommon for typeof(sObject), which
        /// matches neither the ClientSync nor the SyncApi test and so reaches the final branch.
        /// operationType may be null only when objectWillBeAppliedToSalesforce is false.
        /// </summary>
        public virtual sObject GetAsSObject(ITellerixRecord record, ITellerixSession tellerixSession, bool objectWillBeAppliedToSalesforce, OperationType? operationType) {
            return GetAsSObjectCommon(record, tellerixSession, objectWillBeAppliedToSalesforce, operationType, typeof(sObject)) as sObject;
        }

        /// <summary>
        /// Builds a record from an incoming sObject: Id and type are required, each XML child
        /// becomes a typed field through its metadata SoapType, and fieldsToNull names are marked
        /// for removal. stronglyTyped chooses between a plain TellerixRecord and one built by
        /// TellerixRecordFactory.Create.
        /// </summary>
        public virtual ITellerixRecord GetAsTellerixRecord(sObject record, ITellerixSession tellerixSession, bool stronglyTyped) {
            // null checks
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(tellerixSession, "tellerixSession");
            ErrorCheck.NotNull(record.Id, "record.Id");
            ErrorCheck.NotNull(record.type, "record.type");

            // get entity type set 
            TellerixEntityType entityType = TellerixEntityType.Create(record.type);

            // get metadata information for this entity type
            SObjectMetadata metadata = tellerixSession.Cache.GetSObjectMetadata(entityType);

            // metadata check
            ErrorCheck.Assert(metadata != null, "metadata returned is null");
            // Guards against the cache handing back metadata for another entity, which would match
            // field names against the wrong field list.
            ErrorCheck.Assert( metadata.Name != null && metadata.Name == entityType, "metadata returned is of wrong type");

            // create record
            ITellerixRecord tellerixRecord = !stronglyTyped ? new TellerixRecord(new TellerixRecordId(record.Id), entityType) : TellerixRecordFactory.Create(new TellerixRecordId(record.Id), entityType);

            //
            // process the fields
            //

            if (record.Any != null)
            {
                // The element's LocalName is used as the field name, so a namespace prefix on the
                // element does not affect the lookup.
                foreach (XmlElement e in record.Any)
                {
                    // get field name
                    string fieldName = e.LocalName;

                    // metadata check
                    if (!metadata.Fields.ContainsKey(fieldName))
                    {
                        // An element with no metadata entry stops the whole conversion; this throw
                        // sits outside the try below, so it is not wrapped as a conversion error.
                        throw new TellerixRecordUnknownFieldException(null, fieldName);
                    }

                    // set the fields based on the SF type in SObject
                    string fieldValue = e.InnerText;

                    // Any parse failure, such as a FormatException from XmlConvert on text like
                    // abc for an xsd:int field, is rewrapped with the field name and the raw text.
                    try
                    {
                        // An empty element has InnerText "", which the ID, boolean, number and
                        // date cases skip but the string and base64 cases store as an empty value.
                        AddSoapTypeFieldToTellerixRecord(fieldName, fieldValue, tellerixRecord, metadata.Fields[fieldName].SoapType);
                    }
                    catch (Exception ex)
                    {
                        throw new SObjectFieldConversionException(ex, fieldName, fieldValue);
                    }
                }

            }  // end processing Any

            //
            // process fields to null
            // 

            if(record.fieldsToNull != null)
            {
                // These names are passed on without a metadata check, unlike the elements in Any.
                foreach(string f in record.fieldsToNull)
                {
                    tellerixRecord.SetFieldToBeRemoved(f);
                }
            }

            // Runs after the field loop so an id element that arrived in Any does not remain as an
            // ordinary field; the record's Id is already set from record.Id.
            tellerixRecord.RemoveField("id"); //spaces stripped and converted to lowercase to match sobject.remove()

            // return record
            return tellerixRecord;
        }

        /// <summary>
        /// Builds the outgoing sObject for one of three generated classes chosen by
        /// tellerixObjectType; all three get the same Id, type, Any and fieldsToNull, with Id left
        /// null when the record has no id yet.
        /// </summary>
        public virtual object GetAsSObjectCommon(ITellerixRecord record, ITellerixSession tellerixSession, bool objectWillBeAppliedToSalesforce, OperationType? operationType, Type tellerixObjectType)
        {
            // null checks
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(tellerixSession, "tellerixSession");
            ErrorCheck.NotNull(record.Type, "record.Type");

            // get metadata information for this entity type
            SObjectMetadata metadata = tellerixSession.Cache.GetSObjectMetadata(record.Type);

            // metadata check
            ErrorCheck.Assert(metadata != null, "metadata returned is null");
            ErrorCheck.Assert(metadata.Name != null && metadata.Name == record.Type, "metadata returned is of wrong type");

            // create document to create elements out of
            XmlDocument doc = new XmlDocument();

            // get all the fields
            List<XmlElement> fields = new List<XmlElement>();
            // Fields whose encoded value comes back null are sent by name here instead of as
            // elements.
            List<string> fieldsToNull = new List<string>();

            foreach (string fieldName in record.GetFields())
            {
                // make sure that this field is known
                FieldMetadata fm;
                // TryGetValue leaves fm null for an unknown name, so one check covers both a
                // missing entry and a null entry.
                metadata.Fields.TryGetValue(fieldName, out fm);
                // The dummy-field hook is consulted only when metadata lacks the field; a field
                // that exists in metadata is converted even if the hook would call it a dummy.
                if (fm == null)
                {
                    // check if we have an ignored field. If so we don't throw
                    if (IsIgnoredDummyFieldForSObjectConversion(record, fieldName))
                    {
                        continue;
                    }
                    else
                    {
                        throw new TellerixRecordUnknownFieldException(null, fieldName);
                    }
                }

                // check if we are doing a create or update
                if (objectWillBeAppliedToSalesforce)
                {
                    // throw away fields that can't be set
                    if (!IsFieldSettableForSOperation(record, fieldName, fm, operationType.Value))
                    {
                        // Unsettable fields are dropped outright, so they appear in neither Any
                        // nor fieldsToNull. operationType.Value requires a non-null operationType
                        // whenever objectWillBeAppliedToSalesforce is true, otherwise it throws
                        // InvalidOperationException.
                        continue;
                    }
                }

                // set the fields based on the SF type in SObject
                try
                {
                    // Only InvalidCastException from the typed getters is rewrapped below; the
                    // NotSupportedException for anyType and NotImplementedException for unknown
                    // types propagate as they are.
                    string fieldValue = GetFieldAsSoapTypeFromTellerixRecord(fieldName, record, metadata.Fields[fieldName].SoapType);

                    // Null means empty under each SoapType's rule: a missing ID, byte array or
                    // nullable value, or a null or empty string, so a string field set to "" is
                    // sent in fieldsToNull.
                    if (fieldValue == null) // field is empty
                    {
                        // this is a field to null        
                        fieldsToNull.Add(fieldName);
                    }
                    else
                    {
                        // normal field - add this to the list of fields to be updated with a value
                        XmlElement myElement = doc.CreateElement(fieldName);
                        // InnerText stores the value as a text node, so markup characters such as
                        // < are escaped on serialization instead of being parsed as XML.
                        myElement.InnerText = fieldValue;

                        fields.Add(myElement);
                    }

                }
                catch (InvalidCastException ex)
                {
                    // provide more context while rethrowing the exception
                    throw new TellerixRecordInvalidFieldTypeException(ex, fieldName, metadata.Fields[fieldName].SoapType, record.GetFieldType(fieldName));
                }
            }

            // create the SObject with this array of fields
            if(tellerixObjectType == typeof(Server.ClientSync.sObject))
            {
                // Each branch fills the same four members; only the generated class differs.
                return new Server.ClientSync.sObject()
                {
                    Id = (record.Id.IsNotNull()) ? record.Id.ToString() : null,
                    type = record.Type.ToString(),
                    Any = fields.ToArray(),
                    fieldsToNull = fieldsToNull.ToArray()
                };
            }

            if (tellerixObjectType == typeof(Server.SyncApi.sObject))
            {
                return new Server.SyncApi.sObject()
                {
                    Id = (record.Id.IsNotNull()) ? record.Id.ToString() : null,
                    type = record.Type.ToString(),
                    Any = fields.ToArray(),
                    fieldsToNull = fieldsToNull.ToArray()
                };
            }

            // Reached for the Partner sObject and for any other type passed in.
            return new sObject()
            {
                Id = (record.Id.IsNotNull()) ? record.Id.ToString() : null,
                type = record.Type.ToString(),
                Any = fields.ToArray(),
                fieldsToNull = fieldsToNull.ToArray()
            };
        }

        #region Protected Methods
        /// <summary>
        ///     Determines whether it is okay to set a value to the field. Only fields which return true from this method will
        ///     be turned into an XML field and sent to TELLERIX. This is only called when objectWillBeAppliedToSalesforce is set to true.
        /// </summary>
        protected virtual bool IsFieldSettableForSOperation(ITellerixRecord record, string fieldName, FieldMetadata fieldData, OperationType operationType)
        {
            // don't try to add not createable and not updateable fields
            if (operationType == OperationType.Create &&
                (fieldData.Properties & FieldProperties.Createable) != FieldProperties.Createable)
            {
                // A field lacking the Createable flag is skipped on create; for example a field
                // flagged Updateable only is dropped on create but kept on update.
                return false;
            }

            if (operationType == OperationType.Update &&
                (fieldData.Properties & FieldProperties.Updateable) != FieldProperties.Updateable)
            {
                return false;
            }

            // Any operation other than Create and Update passes every field, as does a field
            // carrying the matching flag.
            return true;
        }

        /// <summary>
        /// Determines if the field is an ignored dummy field which is used internally but should not sent
        /// to the tellerix server. For example, the IsPersonAccount field on Contact is a dummy field
        /// only used by the client side cache. The tellerix server uses a couple of other fields to determine
        /// if this is indeed a personed account but there is not direct correspondence with this particular field.
        /// </summary>
        protected virtual bool IsIgnoredDummyFieldForSObjectConversion(ITellerixRecord record, string fieldName)
        {
            // The base converter treats no field as a dummy, so any field missing from metadata
            // throws in GetAsSObjectCommon.
            return false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Encodes one record field as the text XML Schema expects for its SoapType, or returns
        /// null for an empty value so the caller can list it in fieldsToNull. Numbers and booleans
        /// go through XmlConvert, so output does not depend on culture: 1.5 is written as 1.5 and
        /// true as true, never with a locale comma.
        /// </summary>
        private static string GetFieldAsSoapTypeFromTellerixRecord(string fieldName, ITellerixRecord record, soapType fieldSoapType)
        {
            switch(fieldSoapType)
            {
                case soapType.tnsID:
                    {
                        TellerixRecordId value = record.GetFieldAsTellerixRecordId(fieldName); 
                        return (value.IsNotNull()) ? value.ToString() : (string)null;
                    }
                    
                case soapType.xsdbase64Binary:
                    {
                        byte[] value = record.GetBytes(fieldName);
                        // An empty byte array encodes to an empty string, which is not null and so
                        // is sent as an empty element rather than in fieldsToNull.
                        return (value.IsNotNull()) ? Convert.ToBase64String(value) : (string)null;
                    }

                case soapType.xsdboolean:
                    {
                        bool? value = record.GetBoolean(fieldName);
                        return (value.HasValue) ? XmlConvert.ToString(value.Value) : (string)null;
                    }

                case soapType.xsddouble:
                    {
                        double? value = record.GetDouble(fieldName);
                        return (value.HasValue) ? XmlConvert.ToString(value.Value) : (string)null;
                    }

            	case soapType.xsdint:
                    {
                        int? value = record.GetInt32(fieldName);
                        return (value.HasValue) ? XmlConvert.ToString(value.Value) : (string)null;
                    }

            	case soapType.xsdstring:
                    {
                        string value = record.GetString(fieldName);
                        // Empty text is folded into null here, which is what turns "" into a
                        // fieldsToNull entry.
                        return ((string.IsNullOrEmpty(value))) ? (string)null : value;
                    }

            	case soapType.xsddate:
                    {
                        DateTime? value = record.GetDateTime(fieldName);
                        // Only the calendar date is kept; time of day and Kind are discarded, and
                        // the invariant culture keeps the output independent of the thread
                        // culture.
                        return (value.HasValue) ? value.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : (string)null;
                    }

            	case soapType.xsdtime:
                    {
                        DateTime? value = record.GetDateTime(fieldName);
                        // Round-trip mode writes the full date and time with a Z or offset suffix
                        // taken from the value's Kind, and no suffix for Unspecified.
                        return (value.HasValue) ? XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.RoundtripKind) : (string)null;
                    }

            	case soapType.xsddateTime:
                    {
                        DateTime? value = record.GetDateTime(fieldName);
                        // The value goes through DateTimeHelper.ToUniversalTimeNotCached before
                        // round-trip formatting, so the suffix written follows the Kind that call
                        // returns.
                        return (value.HasValue) ? XmlConvert.ToString(DateTimeHelper.ToUniversalTimeNotCached(value.Value), XmlDateTimeSerializationMode.RoundtripKind) : (string)null;
                    }

                case soapType.xsdanyType:
                    {
                        // anyType has no single typed getter to map to, so it is rejected in both
                        // directions.
                        throw new NotSupportedException(Server.Properties.Resource.DoesNotSupportAnyTypeSoapType);
                    }

                default:
                    {
                        // Any SoapType not listed above reaches here, with its name formatted into
                        // the message.
                        throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture , Server.Properties.Resource.UnknownSoapType, fieldSoapType ));
                    }
            }
        }

        /// <summary>
        /// Exact patterns tried first for xsd:date input: a date followed by a zone offset, or a
        /// full date-time with an offset; other text falls back to round-trip parsing.
        /// </summary>
        static readonly string[] DateFormats = new string[]
            {
                "yyyy-MM-ddzzzzzz",
                "yyyy-MM-ddTHH:mm:ssz"
            };

        /// <summary>
        /// Exact patterns tried first for xsd:time input: a time with optional fraction and offset,
        /// a bare time, or a full date-time. A time-only match gets the current date as its date
        /// part, as exact parsing does when no date is given.
        /// </summary>
        static readonly string[] TimeFormats = new string[]
            {
                "HH:mm:ss.Fzzzzzz",
                "HH:mm:ss",
                "yyyy-MM-ddTHH:mm:ssz"
            };

        /// <summary>
        /// Parses one field's wire text by SoapType and stores it in the record; empty text leaves
        /// the field unset for ID, boolean, number and date types, while string and base64 store
        /// even an empty value.
        /// </summary>
        private static void AddSoapTypeFieldToTellerixRecord(string fieldName, string value, ITellerixRecord record, soapType fieldSoapType)
        {
            switch (fieldSoapType)
            {
                case soapType.tnsID:
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            record.SetFieldAsTellerixRecordId(fieldName, new TellerixRecordId(value));
                        }
                        break;
                    }

                case soapType.xsdbase64Binary:
                    {
                        if (value != null)
                        {
                            // Empty text yields an empty byte array; malformed base64 throws
                            // FormatException, which the caller wraps.
                            record.SetBytes(fieldName, Convert.FromBase64String(value));
                        }
                        break;
                    }

                case soapType.xsdboolean:
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            // XmlConvert.ToBoolean accepts true, false, 1 and 0 with surrounding
                            // whitespace, and throws on other text such as True.
                            record.SetBoolean(fieldName, XmlConvert.ToBoolean(value));
                        }
                        break;
                    }

                case soapType.xsddouble:
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            // XmlConvert reads INF, -INF and NaN as well as invariant decimals
                            // like 1.5.
                            record.SetDouble(fieldName, XmlConvert.ToDouble(value));
                        }
                        break;
                    }

                case soapType.xsdint:
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Text outside the Int32 range throws OverflowException, which the
                            // caller wraps as a conversion error.
                            record.SetInt32(fieldName, XmlConvert.ToInt32(value));
                        }
                        break;
                    }

                case soapType.xsdstring:
                    {
                        if (value != null)
                        {
                            record.SetString(fieldName, value);
                        }
                        break;
                    }

                case soapType.xsddate:
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            try
                            {
                                // SpecifyKind only relabels the parsed value as Utc; it does not
                                // shift the clock value, so any adjustment already made while
                                // parsing an offset remains.
                                record.SetDateTime(fieldName, DateTime.SpecifyKind(XmlConvert.ToDateTime(value, DateFormats), DateTimeKind.Utc));
                            }
                            catch (FormatException)
                            {
                                // Fallback for text the exact patterns reject, such as a bare date
                                // with no offset; the result is relabeled Utc the same way.
                                record.SetDateTime(fieldName, DateTime.SpecifyKind(XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind), DateTimeKind.Utc));
                            }
                        }
                        break;
                    }

                case soapType.xsdtime:
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Compact RC 5.5.0 sends 12:00:00.000-08:00 which is a dateTime and not a time.
                            try
                            {
                                // Unlike the date case, the parsed value keeps whatever Kind
                                // parsing gives it.
                                record.SetDateTime(fieldName, XmlConvert.ToDateTime(value, TimeFormats));
                            }
                            catch (FormatException)
                            {
                                record.SetDateTime(fieldName, XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind));
                            }
                        }
                        break;
                    }

                case soapType.xsddateTime:
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Round-trip parsing keeps a Z value as Utc, turns an offset value
                            // into Local time, and leaves a value without suffix Unspecified.
                            record.SetDateTime(fieldName, XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind));
                        }
                        break;
                    }

                

                case soapType.xsdanyType:
                    {
                        throw new NotSupportedException(Server.Properties.Resource.DoesNotSupportAnyTypeSoapType);
                    }

                default:
                    {
                        throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture , Server.Properties.Resource.UnknownSoapType, fieldSoapType));
                    }

            }

        }

        #endregion

    }

    /// <summary>
    /// Used for Contact records only; layers person-account rules over the base
    /// Createable/Updateable filter.
    /// </summary>
    internal class ContactSObjectRecordConverter : SObjectRecordConverter
    {
        protected override bool IsFieldSettableForSOperation(ITellerixRecord record, string fieldName, FieldMetadata fieldData, OperationType operationType)
        {
            ITellerixContact contact = record as ITellerixContact;
            // Requires an ITellerixContact, since the rules below read IsPersonAccount from the
            // record.
            ErrorCheck.Assert(contact != null, " Non contact passed to Contact class");

            //ignore accountId for person accounts
            if (fieldName.ToUpperInvariant().Equals("ACCOUNTID"))
            {
                // AccountId, in any letter case, is skipped for a person account on both create
                // and update.
                if (contact.IsPersonAccount)
                {
                    return false;
                }
            }

            //ignore reportsto on update only
            if (operationType == OperationType.Update && contact.IsPersonAccount && fieldName.ToUpperInvariant().Equals("REPORTSTOID"))
            {
                // ReportsToId is skipped only on update; on create it still goes through the base
                // flag check.
                return false;
            }
            // Reaching here means the person-account rules did not exclude the field; the flag
            // check still can.
            return base.IsFieldSettableForSOperation(record, fieldName, fieldData, operationType);
        }

        protected override bool IsIgnoredDummyFieldForSObjectConversion(ITellerixRecord record, string fieldName)
        {
            // IsPersonAccount in any letter case is skipped when metadata lacks it, so this
            // client-side flag does not make outgoing conversion throw.
            if (fieldName.ToUpperInvariant().Equals("ISPERSONACCOUNT"))
            {
                return true;
            }
            return base.IsIgnoredDummyFieldForSObjectConversion(record, fieldName);
        }
    }
}
