/*
 * Base type that OLCategoryException, OLFolderInvalidException, OLInvalidRecordTypeException and
 * OLMapiException derive from, so one catch can handle them all. It adds nothing to
 * SyncEngineBaseException.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    using Tellerix.Common;

    [Serializable]
    public class OLSessionException : SyncEngineBaseException
    {
        public OLSessionException()
        {}

        public OLSessionException(string message) : base(message)
        {}

        public OLSessionException(string message, Exception innerException)
            : base(message, innerException)
        {}

        /// <summary>
        /// Required so that subclasses' deserialization constructors can chain through this class.
        /// </summary>
        protected OLSessionException(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {}
    }
}
