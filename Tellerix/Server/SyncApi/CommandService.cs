/*
 * Sends batches of commands to the sync API Command service: match for server-side matching, and
 * command for create, update and delete commands, each returning a result array. Both carry the
 * session header from SessionHeaderValue and go through WebServiceHelper.InvokeCommon, taking
 * element 0 of the returned array as the result. The enums are XML types in the service namespace.
 */
namespace Tellerix.Server.SyncApi
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of the sync API "Command" service: server-side match and batched create, update and
    /// delete commands with detail commands (recurrence exceptions).
    /// </summary>
    [WebServiceBinding(Name = "CommandBinding", Namespace = Ns)]
    [SoapDocumentService(SoapBindingUse.Literal, SoapParameterStyle.Wrapped)]
    [System.ComponentModel.DesignerCategory("code")]
    public class CommandService : SoapHttpClientProtocol
    {
        public const string Ns = "http://soap.sforce.com/schemas/class/syncapi/Command";

        public SessionHeader SessionHeaderValue;

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public MatchCommandResult[] match([XmlElement("commands")] BaseCommand[] commands)
        {
            return (MatchCommandResult[])WebServiceHelper.InvokeCommon(this, Invoke, "match", new object[] { commands })[0];
        }

        [SoapDocumentMethod]
        [SoapHeader("SessionHeaderValue")]
        [return: XmlElement("result")]
        public CommandDMLResult[] command([XmlElement("commands")] BaseCommand[] commands)
        {
            return (CommandDMLResult[])WebServiceHelper.InvokeCommon(this, Invoke, "command", new object[] { commands })[0];
        }
    }

    /// <summary>
    /// XmlType puts each enum in the Command namespace, so its values are read and written there
    /// and not in the partner namespace.
    /// </summary>
    [XmlType(Namespace = CommandService.Ns)]
    public enum CommandTypeEnum { CREATE_CMD, UPDATE_CMD, DELETE_CMD, MATCH_CMD }

    /// <summary>
    /// This has the same members as the partner StatusCode, but it is a separate type bound to this
    /// namespace, so results of the two services use different enums.
    /// </summary>
    [XmlType(Namespace = CommandService.Ns)]
    public enum StatusCode
    {
        UNKNOWN_EXCEPTION, DUPLICATE_RECORD_IN_TARGET, ENTITY_IS_DELETED, INSUFFICIENT_ACCESS_OR_READONLY,
        INVALID_CROSS_REFERENCE_KEY, INVALID_FIELD, ENTITY_FAILED_IFLASTMODIFIED_ON_UPDATE, LIMIT_EXCEEDED
    }

    [XmlType(Namespace = CommandService.Ns)]
    public enum LogCategory { Db, Workflow, Validation, Callout, Apex_code, Apex_profiling, All }

    [XmlType(Namespace = CommandService.Ns)]
    public enum LogCategoryLevel { Internal, Finest, Finer, Fine, Debug, Info, Warn, Error }

    [XmlType(Namespace = CommandService.Ns)]
    public enum LogType { None, Debugonly, Db, Profiling, Callout, Detail }
}
