/*
 * MAPI failure exceptions that carry an OLMapiError code alongside the message. The constructors
 * that take an error pass the caller's message, the OutlookError resource and the code to
 * ExceptionMessageHelper.MessageFormat, and keep the code. The code is written under the key
 * "Error" and read back under the same key. OLCreateUpdateException is the create/update variant,
 * and it forwards every constructor to this class.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    using Tellerix.Util.Common;

    [Serializable]
    public class OLMapiException : OLSessionException
    {
        /// <summary>
        /// Left at the enum's default value by constructors that take no OLMapiError.
        /// </summary>
        private readonly OLMapiError error;

        public OLMapiException()
        {}

        public OLMapiException(string message)
            : base(message)
        {}

        public OLMapiException(string message, Exception innerException)
            : base(message, innerException)
        {}

        /// <summary>
        /// The resulting message comes from MessageFormat, given the caller's message, the
        /// OutlookError resource and the error code.
        /// </summary>
        public OLMapiException(string message, OLMapiError error)
            : base(
                    ExceptionMessageHelper.MessageFormat(
                            message,
                            global::Tellerix.Outlook.Properties.Resources.OutlookError,
                            new object[] { error }))
        {
            this.error = error;
        }

        /// <summary>
        /// Same as the constructor above, with an inner exception added.
        /// </summary>
        public OLMapiException(string message, Exception innerException, OLMapiError error)
            : base(
                    ExceptionMessageHelper.MessageFormat(
                            message,
                            global::Tellerix.Outlook.Properties.Resources.OutlookError,
                            new object[] { error }),
                    innerException)
        {
            this.error = error;
        }

        protected OLMapiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the key "Error" written in GetObjectData; renaming it on either side breaks
            // deserialization.
            this.error = (OLMapiError)info.GetInt32("Error");
        }

        public OLMapiError Error
        {
            get
            {
                return error;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Error", error);
        }
    }

    /// <summary>
    /// Create/update failure that adds no state, so the OLMapiException base both formats its
    /// message and carries Error through serialization.
    /// </summary>
    [Serializable]
    public class OLCreateUpdateException : OLMapiException
    {
        public OLCreateUpdateException()
        {}

        public OLCreateUpdateException(string message)
                : base(message)
        {}

        public OLCreateUpdateException(string message, Exception innerException)
            : base(message, innerException)
        {}

        public OLCreateUpdateException(string message, OLMapiError error)
                : base(message, error)
        {}

        public OLCreateUpdateException(string message, Exception innerException, OLMapiError error)
                : base(message, innerException, error)
        {}

        /// <summary>
        /// The base constructor restores Error.
        /// </summary>
        protected OLCreateUpdateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
