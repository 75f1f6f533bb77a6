namespace Tellerix.Common.Configuration
{
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// A routing address as the server describes it and as the e-mail client settings file holds
    /// it; the lower-case names follow those documents.
    /// </summary>
    [XmlType(Namespace = "http://emailSyncConfig")]
    public class EmailToCaseRoutingAddress : IEmailToCaseRoutingAddress
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string name { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string emailAddress { get; set; }

        [XmlElement("fromAddressFilter", Form = XmlSchemaForm.Unqualified)]
        public string[] fromAddressFilter { get; set; }
    }
}
