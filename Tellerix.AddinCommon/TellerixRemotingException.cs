namespace Tellerix.AddinCommon
{
    using System;
    using System.Runtime.Serialization;
    using Tellerix.Common;

    /// <summary>
    /// An exception raised during remoting.
    /// </summary>
    [Serializable]
    public class TellerixRemotingException : SyncEngineBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixRemotingException"/> class.
        /// </summary>
        public TellerixRemotingException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixRemotingException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public TellerixRemotingException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixRemotingException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public TellerixRemotingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TellerixRemotingException"/> class.
        /// This constructor is needed for serialization.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected TellerixRemotingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
