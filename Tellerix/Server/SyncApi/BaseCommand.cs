namespace Tellerix.Server.SyncApi {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://soap.sforce.com/schemas/class/syncapi/Command")]
    public class BaseCommand {
        
        private string clientGuidField;
        
        private System.Nullable<CommandTypeEnum> commandTypeField;
        
        private bool commandTypeFieldSpecified;
        
        private BaseCommand[] detailCommandsField;
        
        private System.Nullable<System.DateTime> ifModifiedSinceDateTimeField;
        
        private bool ifModifiedSinceDateTimeFieldSpecified;
        
        private System.Nullable<System.DateTime> originalInstanceDateTimeField;
        
        private bool originalInstanceDateTimeFieldSpecified;
        
        private sObject primarySObjectField;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string clientGuid {
            get {
                return this.clientGuidField;
            }
            set {
                this.clientGuidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<CommandTypeEnum> commandType {
            get {
                return this.commandTypeField;
            }
            set {
                this.commandTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool commandTypeSpecified {
            get {
                return this.commandTypeFieldSpecified;
            }
            set {
                this.commandTypeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("detailCommands", IsNullable=true)]
        public BaseCommand[] detailCommands {
            get {
                return this.detailCommandsField;
            }
            set {
                this.detailCommandsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> ifModifiedSinceDateTime {
            get {
                return this.ifModifiedSinceDateTimeField;
            }
            set {
                this.ifModifiedSinceDateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ifModifiedSinceDateTimeSpecified {
            get {
                return this.ifModifiedSinceDateTimeFieldSpecified;
            }
            set {
                this.ifModifiedSinceDateTimeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> originalInstanceDateTime {
            get {
                return this.originalInstanceDateTimeField;
            }
            set {
                this.originalInstanceDateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool originalInstanceDateTimeSpecified {
            get {
                return this.originalInstanceDateTimeFieldSpecified;
            }
            set {
                this.originalInstanceDateTimeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public sObject primarySObject {
            get {
                return this.primarySObjectField;
            }
            set {
                this.primarySObjectField = value;
            }
        }
    }
}
