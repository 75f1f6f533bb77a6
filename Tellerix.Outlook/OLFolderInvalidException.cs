/*
 * Exception raised when an Outlook folder is invalid. It adds no state of its own, so every
 * constructor passes straight to OLSessionException.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    [Serializable]
    public class OLFolderInvalidException : OLSessionException
    {
        public OLFolderInvalidException()
        {}

        public OLFolderInvalidException(string message)
            : base(message)
        {}

        public OLFolderInvalidException(string message, Exception innerException)
            : base(message, innerException)
        {}

        /// <summary>
        /// Nothing extra to restore, so the base handles deserialization.
        /// </summary>
        protected OLFolderInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
