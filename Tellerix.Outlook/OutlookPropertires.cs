namespace Tellerix.Outlook
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType=true, Namespace="http://outlookProperties")]
    [XmlRootAttribute(Namespace="http://outlookProperties", IsNullable=false)]
    public partial class OutlookProperties {
        /// <remarks/>
        [XmlElementAttribute("propertygroup", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PropertyGroup[] propertygroup;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType(Namespace="http://outlookProperties")]
    public partial class PropertyGroup {
        /// <remarks/>
        [XmlElementAttribute("property", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PropertyType[] property;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string name;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlType(Namespace="http://outlookProperties")]
    public partial class PropertyType {
        /// <remarks/>
        [XmlElementAttribute("requiredproperty", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] requiredproperty;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string name;

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(-1)]
        public int sequence;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string propTag;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string propOOM;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public PropertyDataType propType;

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool propTruncatedInMAPITable;

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(false)]
        public bool propComputed;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string propMAPITag;

        /// <remarks/>
        public PropertyType() {
            sequence = -1;
            propTruncatedInMAPITable = false;
            propComputed = false;
        }
    }
}
