/*
 * Exception for an Outlook record whose entity type is not what an operation needs. The
 * type-taking constructors format a message that names the required type and the supported types,
 * and keep the required type. The required type is written to serialization as an int and cast
 * back on read.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    using Tellerix.Util.Common;

    [Serializable]
    public class OLInvalidRecordTypeException : OLSessionException
    {
        /// <summary>
        /// Stays at the enum's default value when one of the message-only constructors is used.
        /// </summary>
        private readonly OLEntityType requiredEntityType;
        /// <summary>
        /// Built once per type: string.Join converts each enum value to its name, so this holds the
        /// names of Contact, Task and Event separated by ", ".
        /// </summary>
        private static readonly string SupportedTypes = string.Join(", ", OLEntityType.Contact, OLEntityType.Task, OLEntityType.Event);

        public OLInvalidRecordTypeException()
        {}

        public OLInvalidRecordTypeException(string message)
            : base(message)
        {}

        public OLInvalidRecordTypeException(string message, Exception innerException)
            : base(message, innerException)
        {}

        /// <summary>
        /// The required type and the SupportedTypes list fill the
        /// OLInvalidRecordTypeExceptionErrorMessageFormat resource.
        /// </summary>
        public OLInvalidRecordTypeException(OLEntityType requiredEntityType)
            : base(ExceptionMessageHelper.MessageFormat(
                string.Empty,
                Properties.Resources.OLInvalidRecordTypeExceptionErrorMessageFormat,
                new object[] { requiredEntityType, SupportedTypes }))
        {
            this.requiredEntityType = requiredEntityType;
        }

        /// <summary>
        /// The inner exception comes first here, the reverse of the usual message-then-inner order.
        /// </summary>
        public OLInvalidRecordTypeException(Exception ex, OLEntityType requiredEntityType)
            : base(ExceptionMessageHelper.MessageFormat(
                string.Empty,
                Properties.Resources.OLInvalidRecordTypeExceptionErrorMessageFormat,
                new object[] { requiredEntityType, SupportedTypes }),
                ex)
        {
            this.requiredEntityType = requiredEntityType;
        }

        protected OLInvalidRecordTypeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData; the int is cast back to the
            // enum.
            this.requiredEntityType = (OLEntityType) info.GetInt32("requiredEntityType");
        }

        public OLEntityType RequiredEntityType
        {
            get
            {
                return requiredEntityType;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Written as an int so the read in the protected constructor can use GetInt32.
            info.AddValue("requiredEntityType", (int) requiredEntityType);
        }
    }
}
