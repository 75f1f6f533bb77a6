namespace Tellerix.Synchronization
{
    using System;
    using System.Runtime.Serialization;
    using Tellerix.Common;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Server;

    /// <summary>Generic exceptions</summary>
    [Serializable]
    public class SyncEngineException : SyncEngineBaseException
    {
        #region Constructors

        /// <overloads>Constructors.</overloads>
        /// <summary>Constructor for the class SyncEngineException.
        /// </summary>
        public SyncEngineException()
        {
        }

        /// <summary>Constructor for the class SyncEngineException.</summary>
        /// <param name="message">A message that gives information about this exception</param>
        public SyncEngineException(string message)
            : base(message)
        {
        }

        /// <summary>Constructor for the class SyncEngineException.</summary>
        /// <param name="message">A message that gives information about this exception</param>
        /// <param name="innerException">The actual exception that might have been generated.</param>
        public SyncEngineException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// A convenience constructor for including a text parameter in the message.
        /// </summary>
        /// <param name="message">A message that gives information about this exception</param>
        /// <param name="text">The original record value.</param>
        public SyncEngineException(string message, string text)
            : base(string.Format(System.Globalization.CultureInfo.InvariantCulture, message, text))
        {
        }

        #endregion

        #region Serialization support

        /// <summary>Constructor for deserializing this class.</summary>
        /// <param name="info">Holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">Contains information about the source or destination.</param>
        protected SyncEngineException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

    }    //  End class SyncEngineException

    /// <summary>Exception to represent all errors in mapping and converting records.</summary>
    [Serializable]
    public class FieldTypeNotValidForRecordException : RecordMappingException
    {
        #region Constructors

        /// <overloads>Constructors.</overloads>
        /// <summary>Constructor for the class FieldTypeNotValidForRecordException.
        /// </summary>
        public FieldTypeNotValidForRecordException()
        {
        }

        /// <summary>Constructor for the class FieldTypeNotValidForRecordException.</summary>
        /// <param name="message">A message that gives information about this exception</param>
        public FieldTypeNotValidForRecordException(string message)
            : base(message)
        {
        }

        /// <summary>Constructor for the class FieldTypeNotValidForRecordException.</summary>
        /// <param name="message">A message that gives information about this exception</param>
        /// <param name="innerException">The actual exception that might have been generated.</param>
        public FieldTypeNotValidForRecordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <overloads>Constructors.</overloads>
        /// <summary>Constructor for the class FieldTypeNotValidForRecordException.
        /// <para>This constructor constructs the default message.</para>
        /// </summary>
        /// <param name="fieldMapping">The mapping that provoked the exception.</param>
        /// <param name="tellerixEntityType">An enum indicating the tellerix entity type being mapped.</param>
        /// <param name="outlookEntityType">An enum indicating the tellerix Outlook entity type being mapped.</param>
        /// <param name="fieldType">FieldType.</param>
        public FieldTypeNotValidForRecordException(FieldMapping fieldMapping, TellerixEntityType tellerixEntityType,
                                         OLEntityType outlookEntityType, string fieldType)
            : base(Util.Common.ExceptionMessageHelper.MessageFormat(String.Empty,
                                        Properties.Resources.FieldTypeNotValidForRecordExceptionMessageFormat,
                                        fieldType),
                    fieldMapping, tellerixEntityType, outlookEntityType)
        {
            // The field type is kept separately from the formatted message so a handler can read
            // it without parsing the text.
            this.fieldType = fieldType;
        }

        #endregion

        #region Serialization support

        /// <summary>Constructor for deserializing this class.</summary>
        /// <param name="info">Holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">Contains information about the source or destination.</param>
        protected FieldTypeNotValidForRecordException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key read here must match the one written in GetObjectData, or deserialization
            // will fail.
            this.fieldType = info.GetString("fieldType");
        }

        #endregion
        
        #region FieldType member

        private readonly string fieldType;

        /// <summary>
        /// Get the FieldType.
        /// </summary>
        public string FieldType
        {
            get { return fieldType; }
        }

        #endregion
        
        #region SerializationInfo helpers

        /// <summary>
        /// Override Get Object Data, To put private variables into message  
        ///     Parameters
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, 
                                                    SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The base data is written first, then this class adds its own field under the key
            // that the deserializing constructor reads.
            info.AddValue("fieldType", fieldType);
        }

        #endregion
        
    }  //  class FieldTypeNotValidForRecordException

    /// <summary>Exception to represent that the picklist value is not found in the mapping.</summary>
    [Serializable]
    public class PicklistValueNotFoundInMappingException : RecordMappingException
    {
        #region Constructors

        /// <overloads>Constructors.</overloads>
        /// <summary>Constructor for the class PicklistValueNotFoundInMappingException.
        /// </summary>
        public PicklistValueNotFoundInMappingException()
        {
        }

        /// <summary>Constructor for the class PicklistValueNotFoundInMappingException.</summary>
        /// <param name="message">A message that gives information about this exception</param>
        public PicklistValueNotFoundInMappingException(string message)
            : base(message)
        {
        }

        /// <summary>Constructor for the class PicklistValueNotFoundInMappingException.</summary>
        /// <param name="message">A message that gives information about this exception</param>
        /// <param name="innerException">The actual exception that might have been generated.</param>
        public PicklistValueNotFoundInMappingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <overloads>Constructors.</overloads>
        /// <summary>Constructor for the class PicklistValueNotFoundInMappingException.
        /// <para>This constructor constructs the default message.</para>
        /// </summary>
        /// <param name="fieldMapping">The mapping that provoked the exception.</param>
        /// <param name="tellerixEntityType">An enum indicating the tellerix entity type being mapped.</param>
        /// <param name="outlookEntityType">An enum indicating the tellerix Outlook entity type being mapped.</param>
        /// <param name="pickListValue">Picklist Value.</param>
        /// <param name="source">Source (TELLERIX or Outlook).</param>
        public PicklistValueNotFoundInMappingException(FieldMapping fieldMapping, TellerixEntityType tellerixEntityType, OLEntityType outlookEntityType, string pickListValue, string source)
            :
            base(Util.Common.ExceptionMessageHelper.MessageFormat(String.Empty,
                                        Properties.Resources.PicklistValueNotFoundInMappingExceptionMessageFormat,
                                        pickListValue, source),
                    fieldMapping, tellerixEntityType, outlookEntityType)
        {
            // Both values are kept alongside the formatted message so they can be read directly,
            // and they are included in serialization.
            this.pickListValue = pickListValue;
            this.source = source;
        }

        #endregion

        #region Serialization support

        /// <summary>Constructor for deserializing this class.</summary>
        /// <param name="info">Holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">Contains information about the source or destination.</param>
        protected PicklistValueNotFoundInMappingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These keys must match the ones written in GetObjectData.
            this.pickListValue = info.GetString("pickListValue");
            this.source = info.GetString("source");
        }

        #endregion

        #region PickListValue, Source member

        private readonly string pickListValue;

        /// <summary>
        /// Get the PickList Value.
        /// </summary>
        public string PickListValue
        {
            get { return pickListValue; }
        }

        private readonly string source;

        /// <summary>
        /// Get the Record Source.
        /// </summary>
        public string RecordSource
        {
            get { return source; }
        }

        #endregion

        #region SerializationInfo helpers

        /// <summary>
        /// Override Get Object Data, To put private variables into message  
        ///     Parameters
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand,
                                                    SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Both fields are added after the base data, under the keys that the deserializing
            // constructor reads.
            info.AddValue("pickListValue", pickListValue);
            info.AddValue("source", source);
        }

        #endregion
        
    }  //  class PicklistValueNotFoundInMappingException
}
