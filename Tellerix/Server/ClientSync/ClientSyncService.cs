/*
 * Sends records to the server's match operation over SOAP and returns the result array. Callers
 * set SessionHeaderValue before calling match, because the SoapHeader attribute on match names
 * that field and sends its value as the session header. The call goes through
 * WebServiceHelper.InvokeCommon with the base Invoke method.
 */
namespace Tellerix.Server.ClientSync
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of the "ClientSync" service: matches records on the server (contacts by e-mail,
    /// accounts by name); an account match that is not unique becomes an association queue item
    /// for the given parent record.
    /// </summary>
    [WebServiceBinding(Name = "ClientSyncBinding", Namespace = Ns)]
    [SoapDocumentService(SoapBindingUse.Literal, SoapParameterStyle.Wrapped)]
    [System.ComponentModel.DesignerCategory("code")]
    public class ClientSyncService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The binding and SessionHeader's XmlRoot both use this value, so the header element is
        /// written in the service namespace.
        /// </summary>
        public const string Ns = "urn:clientsync.soap.tellerix";

        public SessionHeader SessionHeaderValue;

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public LandanorMatchResult[] match([XmlElement("records")] sObject[] records, [XmlElement("associationQueueParentIds")] string[] associationQueueParentIds)
        {
            // Invoke returns the response values as an object array whose first element is the
            // return value, hence the index 0 and the cast.
            return (LandanorMatchResult[])WebServiceHelper.InvokeCommon(this, Invoke, "match", new object[] { records, associationQueueParentIds })[0];
        }
    }

    [XmlRoot(Namespace = ClientSyncService.Ns, IsNullable = false)]
    public class SessionHeader : SoapHeader
    {
        public string sessionId;
    }

    public class sObject
    {
        public string type;
        [XmlElement("fieldsToNull", IsNullable = true)]
        public string[] fieldsToNull;
        [XmlElement(IsNullable = true)]
        public string Id;
        /// <summary>
        /// Field values of the record that map to no named member are kept here as raw elements.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any;
    }

    public class LandanorMatchResult
    {
        [XmlElement(IsNullable = true)]
        public string associationQueueItemId;
        [XmlElement("errors")]
        public Error[] errors;
        [XmlElement(IsNullable = true)]
        public string id;
        public bool success;
    }

    public class Error
    {
        public string message;
    }
}
