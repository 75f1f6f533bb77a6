using System;

namespace Tellerix.Configuration.Server
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emailSyncConfig")]
    public enum SyncDirection
    {
        None = 0,
        Import = 1,
        Export = 2,
        Sync = 3
    }
}
