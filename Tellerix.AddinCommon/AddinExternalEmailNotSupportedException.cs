namespace Tellerix.AddinCommon
{
    using System;
    using System.Runtime.Serialization;
    using Tellerix.Common;

    /// <summary>
    /// An exception raised when use of external emails is not supported
    /// </summary>
    [Serializable]
    public class AddinExternalEmailNotSupportedException : SyncEngineBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddinExternalEmailNotSupportedException"/> class.
        /// </summary>
        public AddinExternalEmailNotSupportedException() 
            : base()
        {    
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddinExternalEmailNotSupportedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public AddinExternalEmailNotSupportedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddinExternalEmailNotSupportedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public AddinExternalEmailNotSupportedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddinExternalEmailNotSupportedException"/> class.
        /// This constructor is needed for serialization.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected AddinExternalEmailNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
