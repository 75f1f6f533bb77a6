/*
 * The constructors that take a mismatch kind build the message from one resource format, with the
 * kind as its argument, and keep the kind. The message-only constructors leave ExceptionType at
 * its default. Because the type derives from RecordMappingException, these constructors never set
 * its field mapping or entity types, and those stay at their defaults.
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
    /// Raised when an Outlook recurrence pattern cannot be mapped to Tellerix; the mismatch kind is
    /// in ExceptionType.
    /// </summary>
    [Serializable]
    public class O2SRecurrencePatternMismatchException : RecordMappingException
    {
        private readonly O2SRecurrencePatternMismatchExceptionType exceptionType;

        public O2SRecurrencePatternMismatchException()
        {
        }

        public O2SRecurrencePatternMismatchException(O2SRecurrencePatternMismatchExceptionType exceptionType) : base(ExceptionMessageHelper.MessageFormat(string.Empty, Resources.O2SRecurrencePatternMismatchError, exceptionType))
        {
            this.exceptionType = exceptionType;
        }

        public O2SRecurrencePatternMismatchException(Exception innerException, O2SRecurrencePatternMismatchExceptionType exceptionType) : base(ExceptionMessageHelper.MessageFormat(string.Empty, Resources.O2SRecurrencePatternMismatchError, exceptionType), innerException)
        {
            this.exceptionType = exceptionType;
        }

        public O2SRecurrencePatternMismatchException(string message) : base(message)
        {
        }

        public O2SRecurrencePatternMismatchException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The base constructor restores the RecordMappingException fields first; the kind is then
        /// read as an Int32 under the same key that GetObjectData uses.
        /// </summary>
        protected O2SRecurrencePatternMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            exceptionType = (O2SRecurrencePatternMismatchExceptionType)info.GetInt32("exceptionType");
        }

        public O2SRecurrencePatternMismatchExceptionType ExceptionType
        {
            get
            {
                return exceptionType;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // This base call must stay. The deserializing constructor chains to
            // RecordMappingException, which reads fieldMapping and the entity types and would fail
            // if those keys were not written.
            base.GetObjectData(info, context);
            info.AddValue("exceptionType", exceptionType);
        }
    }
}
