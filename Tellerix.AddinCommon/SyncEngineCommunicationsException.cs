namespace Tellerix.AddinCommon
{
    using System;
    using System.Runtime.Serialization;
    using Tellerix.Common;

    /// <summary>
    /// An exception raised during process communcation
    /// </summary>
    [Serializable]
    public class SyncEngineCommunicationsException : SyncEngineBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineCommunicationsException"/> class.
        /// </summary>
        public SyncEngineCommunicationsException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineCommunicationsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public SyncEngineCommunicationsException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineCommunicationsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public SyncEngineCommunicationsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineCommunicationsException"/> class.
        /// This constructor is needed for serialization.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected SyncEngineCommunicationsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
