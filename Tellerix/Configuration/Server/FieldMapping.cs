using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Tellerix.Util.Common;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// Maps one server field (name, type) to one Outlook field (clientName, clientType); picklist
    /// fields also map their values. The lower-case names follow the e-mail client settings file.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://emailSyncConfig")]
    public class FieldMapping
    {
        public FieldMapping()
        {
        }

        /// <param name="valueMappings">Pairs of server value (First) and client value (Second).</param>
        public FieldMapping(string name, FieldType type, string clientName, ClientFieldType clientType, bool usedForMatching,
                            IEnumerable<Pair<string, string>> valueMappings)
        {
            this.name = name;
            this.type = type;
            this.clientName = clientName;
            this.clientType = clientType;
            this.usedForMatching = usedForMatching;
            valueMapping = valueMappings == null ? null
                : valueMappings.Select(p => new FieldValueMapping { value = p.First, clientValue = p.Second }).ToArray();
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string name { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public FieldType type { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string clientName { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public ClientFieldType clientType { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public bool usedForMatching { get; set; }

        [XmlElement("valueMapping", Form = XmlSchemaForm.Unqualified)]
        public FieldValueMapping[] valueMapping { get; set; }

        public override string ToString()
        {
            return name + "<->" + clientName;
        }
    }

    /// <summary>
    /// One picklist value on the server (value) and its Outlook counterpart (clientValue).
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://emailSyncConfig")]
    public class FieldValueMapping
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string value { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string clientValue { get; set; }
    }
}
