namespace Tellerix.Synchronization
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Text;
    using Tellerix.Common;
    using Tellerix.Synchronization.Properties;
    using Tellerix.Util.Common;

    /// <summary>
    /// Signifies mismatching time zones on Tellerix and Outlook.
    /// </summary>
    [Serializable]
    public class TimeZonesMismatchException : SyncEngineBaseException
    {
        /// <summary>
        /// Both zone fields stay null unless they are set by the two-string constructor or by
        /// deserialization.
        /// </summary>
        private readonly string tellerixTimeZone;
        private readonly string localTimeZone;

        /// <summary>
        /// Initializes a new instance of the TimeZonesMismatchException class.
        /// </summary>
        public TimeZonesMismatchException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the TimeZonesMismatchException class.
        /// </summary>
        /// <param name="message">Message.</param>
        public TimeZonesMismatchException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TimeZonesMismatchException class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="innerException">Inner Exception.</param>
        public TimeZonesMismatchException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TimeZonesMismatchException class.
        /// </summary>
        /// <param name="tellerixTimeZone">Tellerix Time Zone.</param>
        /// <param name="localTimeZone">Local Time Zone.</param>
        public TimeZonesMismatchException(string tellerixTimeZone, string localTimeZone) : base(ExceptionMessageHelper.MessageFormat(string.Empty, Resources.TimeZonesMismatchExceptionMessageFormat, tellerixTimeZone, localTimeZone))
        {
            // CheckIfReadyForSync passes the Salesforce region here and the Salesforce identifier
            // as localTimeZone, so both values come from the Tellerix side.
            this.tellerixTimeZone = tellerixTimeZone;
            this.localTimeZone = localTimeZone;
        }

        /// <summary>
        /// Initializes a new instance of the TimeZonesMismatchException class.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        protected TimeZonesMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            tellerixTimeZone = info.GetString("tellerixTimeZone");
            localTimeZone = info.GetString("localTimeZone");
        }

        /// <summary>
        /// Gets Tellerix Time Zone.
        /// </summary>
        public string TellerixTimeZone
        {
            get
            {
                return tellerixTimeZone;
            }
        }

        /// <summary>
        /// Gets Local Time Zone.
        /// </summary>
        public string LocalTimeZone
        {
            get
            {
                return localTimeZone;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Keys must match the names read in the deserializing constructor, or the zones are
            // lost after a round trip.
            info.AddValue("tellerixTimeZone", tellerixTimeZone);
            info.AddValue("localTimeZone", localTimeZone);
        }

        /// <summary>
        /// Unlike RecordMappingException, the prefix is always added, even when both zones are
        /// null.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The same format as the message, so the zone text appears both in the prefix and
            // again inside the base text.
            sb.Append(ExceptionMessageHelper.MessageFormat(string.Empty, Resources.TimeZonesMismatchExceptionMessageFormat, tellerixTimeZone, localTimeZone));
            sb.Append(" ");
            sb.Append(base.ToString());
            return sb.ToString();
        }
    }
}
