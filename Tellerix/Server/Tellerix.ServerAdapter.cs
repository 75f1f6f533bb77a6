using System;
using System.Collections.Generic;
using System.IO;

using Tellerix.Util.Common;

using System.Web.Services.Protocols;
using Tellerix.Common;
 
using System.Linq;
using System.Security;
using System.Security.Authentication;

namespace Tellerix.Server {
    #region Exceptions

    /// <summary>
    /// Exception thrown when errors are encountered during delete operations.
    /// </summary>
    [Serializable()]
    public class TellerixServerDeleteException : TellerixSessionException {
        
        private readonly string[] fields;
        /// <summary>
        /// Defaults to UNKNOWN_EXCEPTION, so the constructors that take no status code still report
        /// a defined partner code.
        /// </summary>
        private readonly Tellerix.Server.Partner.StatusCode statusCode = Tellerix.Server.Partner.StatusCode.UNKNOWN_EXCEPTION;

        public TellerixServerDeleteException()
            : base() { }

        public TellerixServerDeleteException(string message)
            : base(message) {
        }

        public TellerixServerDeleteException(string message, Exception innerException)
            : base(message, innerException) {
        }

        public TellerixServerDeleteException(string message, Partner.StatusCode statusCode, string[] fields)
            : base(message) {
            this.statusCode = statusCode;
            // The caller's array is kept as given, without a copy, so later changes to it show
            // through Fields.
            this.fields = fields;
        }

        public TellerixServerDeleteException(string message, SyncApi.StatusCode statusCode, string[] fields)
            : base(message) {
            // The sync status code is translated through SyncApiToPartnerStatusCodes, so
            // StatusCode always reports a partner code whichever API raised the delete error. A
            // code missing from that map throws while the exception itself is being built.
            this.statusCode = SyncApiToPartnerStatusCodes[statusCode];
            this.fields = fields;
        }

        protected TellerixServerDeleteException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {
            // This reads back what GetObjectData stored under the same keys, "statusCode" and
            // "fields". Renaming a key on one side alone breaks deserialization of the exception.
            statusCode = (Tellerix.Server.Partner.StatusCode)info.GetUInt32("statusCode");
            fields = (string[])info.GetValue("fields", typeof(string[]));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            base.GetObjectData(info, context);
            // The status code is stored under "statusCode" and the field names under "fields". The
            // serialization constructor reads these keys back, so they must stay in step with it.
            info.AddValue("statusCode", statusCode);
            info.AddValue("fields", fields);
        }

        /// <summary>
        /// Gets the partner StatusCode returned by the server.
        /// </summary>
        public Tellerix.Server.Partner.StatusCode StatusCode {
            get {
                return statusCode;
            }
        }

        /// <summary>
        /// Gets the names of the fields that caused conflicts
        /// </summary>
        public IEnumerable<string> Fields {
            get {
                // Null when no field names were supplied, so callers should check before
                // enumerating.
                return fields;
            }
        }
    }
    #endregion

    /// <summary>
    /// Class that specifies meta-data properties for TELLERIX fields.
    /// </summary>
    public sealed class FieldMetadata {
        private readonly FieldProperties properties;
        private readonly int byteLength;
        private readonly string label;
        private readonly int length;
        private readonly string name;
        private readonly PicklistMetadataEntry[] picklistValues;
        private readonly TellerixEntityType[] referenceTo;

        private readonly int digits;
        private readonly int precision;
        private readonly int scale;
        private readonly Partner.soapType soapType;
        private readonly Partner.fieldType type;

        internal FieldMetadata(Tellerix.Server.Partner.Field field) {
            ErrorCheck.NotNull<Partner.Field>(field, "field");
            
            // Each true flag on the SOAP field sets one FieldProperties bit. Flags whose presence
            // the SOAP layer tracks separately set their bit only when the value is also marked as
            // specified, so an omitted element reads as unset. For example, sortable is true but
            // sortableSpecified is false, so Sortable stays clear.
            properties = (field.autoNumber ? FieldProperties.AutoNumber : 0) |
                          (field.calculated ? FieldProperties.Calculated : 0) |
                          (field.caseSensitive ? FieldProperties.CaseSensitive : 0) |
                          (field.createable ? FieldProperties.Createable : 0) |
                          (field.custom ? FieldProperties.Custom : 0) |
                          (field.defaultedOnCreate ? FieldProperties.DefaultedOnCreate : 0) |
                          (field.dependentPicklist ? FieldProperties.DependentPicklist : 0) |
                          ((field.deprecatedAndHidden && field.deprecatedAndHidden) ? FieldProperties.DeprecatedAndHidden : 0) |
                          ((field.externalId && field.externalIdSpecified) ? FieldProperties.ExternalId : 0) |
                          (field.filterable ? FieldProperties.Filterable : 0) |
                          ((field.htmlFormatted && field.htmlFormattedSpecified) ? FieldProperties.HtmlFormatted : 0) |
                          (field.idLookup ? FieldProperties.IdLookup : 0) |
                          (field.nameField ? FieldProperties.NameField : 0) |
                          ((field.namePointing && field.namePointingSpecified) ? FieldProperties.NamePointing : 0) |
                          (field.nillable ? FieldProperties.Nillable : 0) |
                          (field.restrictedPicklist ? FieldProperties.RestrictedPicklist : 0) |
                          ((field.sortable && field.sortableSpecified) ? FieldProperties.Sortable : 0) |
                          (field.unique ? FieldProperties.Unique : 0) |
                          (field.updateable ? FieldProperties.Updateable : 0) |
                          ((field.writeRequiresMasterRead && field.writeRequiresMasterReadSpecified) ? FieldProperties.WriteRequiresMasterRead : 0);
            
            byteLength = field.byteLength;
            label = field.label;
            length = field.length;
            name = field.name;
            if (null != field.referenceTo) {
                // The array is sized from LongLength and filled in source order, so ReferenceTo
                // keeps the server's order. When the server sends no references, ReferenceTo stays
                // null rather than empty.
                referenceTo = new TellerixEntityType[field.referenceTo.LongLength];
                for (long i = 0; i < field.referenceTo.LongLength; i++) {
                    referenceTo[i] = TellerixEntityType.Create(field.referenceTo[i]);
                }
            }
            if (null != field.picklistValues) {
                // Picklist entries keep the server's order. A field with no picklist values leaves
                // PicklistValues null, so callers must check for null before enumerating.
                picklistValues = new PicklistMetadataEntry[field.picklistValues.LongLength];
                for (long i = 0; i < field.picklistValues.LongLength; i++) {
                    picklistValues[i] = new PicklistMetadataEntry(field.picklistValues[i]);
                }
            }
            digits = field.digits;
            precision = field.precision;
            scale = field.scale;
            soapType = field.soapType;
            type = field.type;
        }

        /// <summary>
        /// Gets the properties of a field.
        /// </summary>
        public FieldProperties Properties {
            get {
                return properties;
            }
        }

        /// <summary>
        /// Gets the byte length of a field.
        /// </summary>
        public int ByteLength {
            get {
                return byteLength;
            }
        }

        /// <summary>
        /// Gets the label of field, as seen in the UI.
        /// </summary>
        public string Label {
            get {
                return label;
            }
        }

        /// <summary>
        ///  Gets the length of a field.
        /// </summary>
        public int Length {
            get {
                return length;
            }
        }

        /// <summary>
        /// Gets the name of a field.
        /// </summary>
        public String Name {
            get {
                return name;
            }
        }

        /// <summary>
        /// Gets picklist values on a field.
        /// </summary>
        public IEnumerable<PicklistMetadataEntry> PicklistValues {
            get {
                // Returns the internal array itself, so a caller that casts it back to an array
                // can modify the stored values.
                return picklistValues;
            }
        }

        /// <summary>
        /// Gets types to which a field refers.
        /// </summary>
        public IEnumerable<TellerixEntityType> ReferenceTo {
            get {
                return referenceTo;
            }
        }
        public int Digits {
            get {
                return digits;
            }
        }

        /// <summary>
        /// Gets the assigned precision for the type of a field.
        /// </summary>
        public int Precision {
            get {
                return precision;
            }
        }

        /// <summary>
        /// Gets the scale of a field. This is the number of digits to the right of the decimal point.
        /// </summary>
        public int Scale {
            get {
                return scale;
            }
        }

        /// <summary>
        /// Gets the SOAP type of the data held in a field.
        /// </summary>
        public Partner.soapType SoapType {
            get {
                return soapType;
            }
        }

        /// <summary>
        /// Gets the field type.
        /// </summary>
        public Partner.fieldType FieldType {
            get {
                return type;
            }
        }

    }

    /// <summary>
    /// Class that encapsulates meta-data for picklist entries.
    /// </summary>
    public sealed class PicklistMetadataEntry {
        private readonly bool active;
        private readonly string label;
        private readonly string value;

        internal PicklistMetadataEntry(Partner.PicklistEntry picklistEntry) {
            ErrorCheck.NotNull<Partner.PicklistEntry>(picklistEntry, "picklistEntry");
            this.active = picklistEntry.active;
            this.label = picklistEntry.label;
            this.value = picklistEntry.value;
        }

        /// <summary>
        /// Indicates whether this picklist option is active.
        /// </summary>
        public bool Active {
            get {
                return active;
            }
        }

        /// <summary>
        /// Gets the label of a picklist option as seen in the UI.
        /// </summary>
        public string Label {
            get {
                return label;
            }
        }

        /// <summary>
        /// Gets the value of a picklist option.
        /// </summary>
        public string Value {
            get {
                return value;
            }
        }
    }


    #region CRUD Result classes

    /// <summary>
    /// Class that holds the results of queries submitted through the Partner WSDL.
    /// </summary>
    /// <remarks>
    /// Enumerating the collection fetches further batches of records from the server
    /// through <see cref="ITellerixSession.QueryMore"/> until the query is done.
    /// </remarks>
    internal class QueryResultCollection : IQueryResultCollection<ITellerixRecord> {
        private readonly ITellerixSession session;
        private readonly string queryString;

        private Partner.QueryResult queryResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryResultCollection"/> class.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="queryResult"></param>
        /// <param name="queryString"></param>
        internal QueryResultCollection(ITellerixSession session, Partner.QueryResult queryResult, string queryString) {
            ErrorCheck.NotNull<ITellerixSession>(session, "session");
            ErrorCheck.NotNull<Partner.QueryResult>(queryResult, "queryResult");
            // An empty query string is rejected here, because it is sent back to the server on
            // every QueryMore call.
            ErrorCheck.NotEmpty(queryString, "queryString");

            this.session = session;
            this.queryResult = queryResult;
            this.queryString = queryString;
        }

        /// <summary>
        /// Gets the number of records that matched the query criteria.
        /// </summary>
        public int Count {
            get {
                // The server reports size as a wider type, and the cast assumes it fits in an int.
                // The value is the total number of matches across all pages, not just the records
                // on the current page.
                return (int)queryResult.size;
            }
        }

        #region IEnumerable Members
        /// <summary>
        /// Returns an enumerator that iterates through the records in the class.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<ITellerixRecord> GetEnumerator() {
            // Enumeration stops at once when the first page has no record array or the reported
            // size is zero, so QueryMore is never called for an empty result.
            if (queryResult.records != null && Count > 0) {
                do {
                    foreach (Partner.sObject sObject in queryResult.records)
                        yield return TellerixRecordSObjectConverter.GetAsTellerixRecord(sObject, session, true);
                    if (!queryResult.done) {
                        // Each later page replaces the stored result, so Count then reports the
                        // size on the newest page. Enumerating again starts from whichever page
                        // was fetched last, not the first one. The original query string is passed
                        // again along with the locator.
                        queryResult = session.QueryMore(queryString, queryResult.queryLocator);
                    } else {
                        // The loop ends only when the server marks the current page as done. A
                        // page that is not done always causes one more QueryMore round trip, even
                        // if that page held no records.
                        break;
                    }
                } while (true);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        #endregion
    }
    #endregion
}
