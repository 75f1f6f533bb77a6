/*
 * Carries the kind of Tellerix-to-Outlook pattern mismatch. The kind-taking constructors format
 * the kind into the message through one resource format, optionally with an inner exception, and
 * the message-only constructors leave it at its default. Because it inherits from
 * RecordMappingException, it leaves the field mapping and both entity types unset, so
 * RecordMappingException.ToString decides through IsNull whether to print them.
 */
namespace Tellerix.Synchronization
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using Tellerix.Server;
    using Tellerix.Synchronization.Properties;
    using Tellerix.Util.Common;

    /// <summary>
    /// Raised when a Tellerix recurrence pattern cannot be mapped to Outlook; the mismatch kind is
    /// in ExceptionType.
    /// </summary>
    [Serializable]
    public class S2ORecurrencePatternMismatchException : RecordMappingException
    {
        private readonly S2ORecurrencePatternMismatchExceptionType exceptionType;

        public S2ORecurrencePatternMismatchException()
        {
        }

        public S2ORecurrencePatternMismatchException(S2ORecurrencePatternMismatchExceptionType exceptionType) : base(ExceptionMessageHelper.MessageFormat(string.Empty, Resources.S2ORecurrencePatternMismatchError, exceptionType))
        {
            this.exceptionType = exceptionType;
        }

        public S2ORecurrencePatternMismatchException(Exception innerException, S2ORecurrencePatternMismatchExceptionType exceptionType) : base(ExceptionMessageHelper.MessageFormat(string.Empty, Resources.S2ORecurrencePatternMismatchError, exceptionType), innerException)
        {
            this.exceptionType = exceptionType;
        }

        public S2ORecurrencePatternMismatchException(string message) : base(message)
        {
        }

        public S2ORecurrencePatternMismatchException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected S2ORecurrencePatternMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Read as an Int32 after the base constructor has restored the RecordMappingException
            // fields; GetObjectData stores the enum under this same key.
            exceptionType = (S2ORecurrencePatternMismatchExceptionType)info.GetInt32("exceptionType");
        }

        public S2ORecurrencePatternMismatchExceptionType ExceptionType
        {
            get
            {
                return exceptionType;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, so the three RecordMappingException keys exist when
            // the deserializing constructor chains to the base.
            base.GetObjectData(info, context);
            info.AddValue("exceptionType", exceptionType);
        }
    }
}
