/*
 * Wraps the partner SOAP API: login, user and server info, describe calls, paged queries,
 * retrieve, create, update, delete and offline sync with its acknowledgement, each sent through
 * the private Call method. Every operation except login carries the SessionHeader held in
 * SessionHeaderValue, so a caller fills that field with a session id before using them. The data
 * classes below are the XML shapes the serializer reads and writes. Their member names and
 * attributes define the element names, so renaming one changes the wire format.
 */
namespace Tellerix.Server.Partner
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of the partner web service. Calls go through WebServiceHelper, which logs on again
    /// once when the server answers INVALID_SESSION_ID.
    /// </summary>
    [WebServiceBinding(Name = "Soap", Namespace = Ns)]
    [SoapDocumentService(SoapBindingUse.Literal, SoapParameterStyle.Wrapped)]
    [System.ComponentModel.DesignerCategory("code")]
    public class PartnerService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Namespace of the binding and of the session header element.
        /// </summary>
        public const string Ns = "urn:partner.soap.sforce.com";

        /// <summary>
        /// Every operation marked with SoapHeader("SessionHeaderValue") reads this field; the
        /// attribute refers to it by name.
        /// </summary>
        public SessionHeader SessionHeaderValue;

        /// <summary>
        /// Passes the base Invoke method to the helper and returns its object array; callers cast
        /// element 0, the operation's return value.
        /// </summary>
        object[] Call(string method, params object[] args)
        {
            return WebServiceHelper.InvokeCommon(this, Invoke, method, args);
        }

        [SoapDocumentMethod]
        [return: XmlElement("result")]
        public LoginResult login(string username, string password) { return (LoginResult)Call("login", username, password)[0]; }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        public void logout() { Call("logout"); }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public GetUserInfoResult getUserInfo() { return (GetUserInfoResult)Call("getUserInfo")[0]; }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public GetServerTimestampResult getServerTimestamp() { return (GetServerTimestampResult)Call("getServerTimestamp")[0]; }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public DescribeSObjectResult[] describeSObjects([XmlElement("sObjectType")] string[] sObjectType) { return (DescribeSObjectResult[])Call("describeSObjects", new object[] { sObjectType })[0]; }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public DescribeMobileResult describeMobile() { return (DescribeMobileResult)Call("describeMobile")[0]; }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public QueryResult query(string queryString) { return (QueryResult)Call("query", queryString)[0]; }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public QueryResult queryAll(string queryString) { return (QueryResult)Call("queryAll", queryString)[0]; }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public QueryResult queryMore(string queryLocator) { return (QueryResult)Call("queryMore", queryLocator)[0]; }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result", IsNullable = true)]
        public sObject[] retrieve(string fieldList, string sObjectType, [XmlElement("ids")] string[] ids) { return (sObject[])Call("retrieve", fieldList, sObjectType, ids)[0]; }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public SaveResult[] create([XmlElement("sObjects")] sObject[] sObjects) { return (SaveResult[])Call("create", new object[] { sObjects })[0]; }

        /// <summary>
        /// A record outside the optional modifiedSince/modifiedBefore bounds is left unchanged
        /// and reported as an error.
        /// </summary>
        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public SaveResult[] update([XmlElement("sObjects")] sObject[] sObjects, [XmlElement(IsNullable = true)] DateTime? modifiedSince, [XmlElement(IsNullable = true)] DateTime? modifiedBefore)
        {
            // Null bounds are boxed as null and sent as nil elements through IsNullable.
            return (SaveResult[])Call("update", sObjects, modifiedSince, modifiedBefore)[0];
        }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public DeleteResult[] delete([XmlElement("ids")] string[] ids, [XmlElement(IsNullable = true)] DateTime? modifiedSince, [XmlElement(IsNullable = true)] DateTime? modifiedBefore)
        {
            // Here the ids array is one of three arguments, so it needs no wrapping.
            return (DeleteResult[])Call("delete", ids, modifiedSince, modifiedBefore)[0];
        }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public SyncOfflineDataResult syncOfflineData(bool reset, string syncStateId, bool fullIncrementalSync, bool manuallyInitiatedSync, [XmlElement("syncEntities")] string[] syncEntities)
        {
            return (SyncOfflineDataResult)Call("syncOfflineData", reset, syncStateId, fullIncrementalSync, manuallyInitiatedSync, syncEntities)[0];
        }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        public void ackSyncOfflineData(string token, string syncStateId) { Call("ackSyncOfflineData", token, syncStateId); }
    }

    /// <summary>
    /// Serialized as the header element in the partner namespace; sessionId is its only content.
    /// </summary>
    [XmlRoot(Namespace = PartnerService.Ns, IsNullable = false)]
    public class SessionHeader : SoapHeader
    {
        public string sessionId;
    }

    public class LoginResult
    {
        public string serverUrl;
        public string sessionId;
        public string userId;
    }

    public class GetUserInfoResult
    {
        public string organizationId;
        public string userId;
        public string userName;
        public string userTimeZone;
    }

    public class GetServerTimestampResult
    {
        public DateTime timestamp;
    }

    /// <summary>
    /// Field values of the record that map to no named member are kept as raw elements in Any.
    /// </summary>
    public class sObject
    {
        public string type;
        [XmlElement("fieldsToNull", IsNullable = true)]
        public string[] fieldsToNull;
        [XmlElement(IsNullable = true)]
        public string Id;
        [XmlAnyElement]
        public XmlElement[] Any;
    }

    /// <summary>
    /// When done is false, queryLocator names the rest of the result for queryMore.
    /// </summary>
    public class QueryResult
    {
        public bool done;
        [XmlElement(IsNullable = true)]
        public string queryLocator;
        [XmlElement("records")]
        public sObject[] records;
        public int size;
    }

    public class SyncOfflineDataResult
    {
        public DateTime lastConfigChange;
        public DateTime lastFullQuery;
        public DateTime lastQuery;
        public DateTime lastReset;
        [XmlElement("removed")]
        public string[] removed;
        public DateTime timestamp;
        public string token;
        public QueryResult updates;
    }

    public class Error
    {
        [XmlElement("fields")]
        public string[] fields;
        public string message;
        /// <summary>
        /// XmlSerializer rejects a statusCode value not listed in the StatusCode enum, so the whole
        /// response then fails to deserialize.
        /// </summary>
        public StatusCode statusCode;
    }

    public class SaveResult
    {
        [XmlElement("errors")]
        public Error[] errors;
        [XmlElement(IsNullable = true)]
        public string id;
        public bool success;
    }

    /// <summary>
    /// Adds no members; delete results have the same shape as save results.
    /// </summary>
    public class DeleteResult : SaveResult
    {
    }

    public class PicklistEntry
    {
        public bool active;
        public string label;
        public string value;
    }

    public class DescribeMobileSObject
    {
        public DescribeSObjectResult sobject;
    }

    /// <summary>
    /// These types have no members, so the serializer maps no content for them.
    /// </summary>
    public class DescribeMobileSettings { }

    public class DescribeMobileView { }

    public class DescribeMobileViewDispColumn { }

    public class DescribeMobileViewFilter { }

    public class DescribeMobileViewSortOrder { }

    public class DescribeTabSetResult { }

    public class EmailSyncFieldMapping
    {
        public string clientName;
        public EmailSyncClientFieldType clientType;
        public string name;
        public fieldType type;
        public bool usedForMatching;
        [XmlElement("valueMapping")]
        public EmailSyncValueMapping[] valueMapping;
    }

    public class EmailSyncValueMapping
    {
        public string clientValue;
        public string value;
    }

    /// <summary>
    /// The @ prefix lets keywords serve as member names; XmlSerializer writes them without it, as
    /// string, int and double.
    /// </summary>
    public enum EmailSyncClientFieldType { date, datetime, @string, @int, @double, boolean, picklist, reference, EventSensitivityType, ReminderType }

    public enum EmailSyncConflictResolution { TELLERIXWins, ClientWins }

    public enum EmailSyncDirection { None, Import, Export, Sync }

    public enum EmailSyncMatchPreference { Email, Name }

    /// <summary>
    /// With no XmlEnum attributes, each member serializes under its own name exactly as written.
    /// </summary>
    public enum soapType { tnsID, xsdbase64Binary, xsdboolean, xsddouble, xsdint, xsdstring, xsddate, xsddateTime, xsdtime, xsdanyType }

    public enum fieldType { @string, picklist, multipicklist, combobox, reference, base64, boolean, currency, textarea, @int, @double, percent, phone, id, date, datetime, time, url, email, encryptedstring, anyType }

    public enum StatusCode
    {
        UNKNOWN_EXCEPTION, DUPLICATE_RECORD_IN_TARGET, ENTITY_IS_DELETED, INSUFFICIENT_ACCESS_OR_READONLY,
        INVALID_CROSS_REFERENCE_KEY, INVALID_FIELD, ENTITY_FAILED_IFLASTMODIFIED_ON_UPDATE, LIMIT_EXCEEDED
    }

    public enum ExceptionCode
    {
        UNKNOWN_EXCEPTION, API_CLIENT_NOT_ON_APPROVED_LIST, API_DISABLED_FOR_ORG, INSUFFICIENT_ACCESS, INVALID_IP_ADDRESS,
        INVALID_LOGIN, INVALID_LOGIN_HOURS, INVALID_OPERATION_WITH_EXPIRED_PASSWORD, INVALID_SESSION_ID, PASSWORD_LOCKOUT,
        REQUEST_LIMIT_EXCEEDED, INVALID_QUERY_LOCATOR, MALFORMED_QUERY, INVALID_FIELD, INVALID_TYPE, INVALID_ID_FIELD
    }
}
