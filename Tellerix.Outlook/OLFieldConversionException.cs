/*
 * Raised when an Outlook field value cannot be converted. It keeps the field name in its own field
 * and sends it through serialization under the key "fieldName", so that FieldName still works
 * after the exception is sent across a serialization boundary.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;
    using System.Globalization;
    using System.Security.Permissions;

    [Serializable]
    public class OLFieldConversionException : OLSessionException
    {
        private readonly string fieldName;

        /// <summary>
        /// innerException must not be null, because its Message is read while the base message is
        /// built. The format gets the field name as {0} and the inner message as {1}.
        /// </summary>
        public OLFieldConversionException(Exception innerException, string fieldName)
            : base(string.Format(CultureInfo.InvariantCulture, Properties.Resources.FieldNameExceptionMessageFormat, fieldName, innerException.Message), innerException)
        {
            this.fieldName = fieldName;
        }

        /// <summary>
        /// The value that failed to convert is added to the message.
        /// </summary>
        public OLFieldConversionException(Exception innerException, string fieldName, string value)
            : base(string.Format(CultureInfo.InvariantCulture, Properties.Resources.FieldNameExceptionMessageFormat, fieldName, innerException.Message + " [" + value + "]"), innerException)
        {
            this.fieldName = fieldName;
        }

        protected OLFieldConversionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one GetObjectData writes; if it is missing, deserialization
            // fails here.
            this.fieldName = info.GetString("fieldName");
        }

        public string FieldName
        {
            get { return fieldName; }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The base data is written first, then the field name, which the protected constructor
            // reads back.
            info.AddValue("fieldName", fieldName);
        }
    }
}
