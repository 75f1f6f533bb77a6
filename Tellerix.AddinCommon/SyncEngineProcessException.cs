namespace Tellerix.AddinCommon
{
    using System;
    using System.Runtime.Serialization;
    using Tellerix.Common;

    /// <summary>
    /// An exception raised by the sync engine process.
    /// </summary>
    [Serializable]
    public class SyncEngineProcessException : SyncEngineBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineProcessException"/> class.
        /// </summary>
        public SyncEngineProcessException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineProcessException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public SyncEngineProcessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineProcessException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public SyncEngineProcessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngineProcessException"/> class.
        /// This constructor is needed for serialization.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected SyncEngineProcessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
