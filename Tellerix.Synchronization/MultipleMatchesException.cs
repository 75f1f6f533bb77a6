/*
 * The id-taking constructor formats the id's string form into a resource message and keeps the id
 * for the TellerixId property; the other constructors leave it at its default.
 */
namespace Tellerix.Synchronization
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using Tellerix.Common;
    using Tellerix.Server;
    using Tellerix.Synchronization.Properties;
    using Tellerix.Util.Common;

    /// <summary>
    /// Raised when more than one record matches a single Tellerix id.
    /// </summary>
    [Serializable]
    public class MultipleMatchesException : SyncEngineBaseException
    {
        /// <summary>
        /// Set only by the id constructor, and readonly, so it cannot change after construction.
        /// </summary>
        private readonly TellerixRecordId tellerixId;

        public MultipleMatchesException()
        {
        }

        public MultipleMatchesException(string message) : base(message)
        {
        }

        public MultipleMatchesException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public MultipleMatchesException(TellerixRecordId id) : base(ExceptionMessageHelper.MessageFormat(string.Empty, Resources.MultipleMatchesExceptionMessageFormat, id.ToString()))
        {
            tellerixId = id;
        }

        /// <summary>
        /// tellerixId is not restored here, so after deserialization TellerixId holds its default
        /// value.
        /// </summary>
        protected MultipleMatchesException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public TellerixRecordId TellerixId
        {
            get
            {
                return tellerixId;
            }
        }

        /// <summary>
        /// Writes only the base exception data, so the serialized output carries the message and
        /// inner exception but no id.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
