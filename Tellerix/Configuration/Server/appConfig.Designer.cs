namespace Tellerix.Configuration.Server {
    using System.Xml.Serialization;
    using System;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emailSyncConfig")]
    public enum AdvancedOptionType {
        
        MaxRetries,
        
        MaxLogFileSize,
        
        MaxNumberLogFiles,
        
        SyncFrequency,
        
        FullIncrementSyncFrequency,
        
        HTTPTimeout,
        
        DefaultResourceUrl,
        
        Undefined,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emailSyncConfig")]
    public enum ClientFieldType {
        
        date,
        
        datetime,
        
        @string,
        
        @int,
        
        @double,
        
        boolean,
        
        picklist,
        
        reference,
        
        EventSensitivityType,
        
        ReminderType,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emailSyncConfig")]
    public enum ConflictResolutionType {
        
        TELLERIXWins,
        
        ClientWins,

        MostRecent,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://emailSyncConfig")]
    public enum FieldType {
        
        @string,
        
        picklist,
        
        multipicklist,
        
        combobox,
        
        reference,
        
        base64,
        
        boolean,
        
        currency,
        
        textarea,
        
        @int,

        @double,

        percent,

        phone,

        id,
        
        date,
        
        datetime,
        
        time,
        
        url,
        
        email,
        
        encryptedstring,
        
        anyType,
    }
}
