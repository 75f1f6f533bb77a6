using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Common
{
    /// <summary>
    /// RecordLevelException will be used to keep track of the errors at each individual
    /// record to upload as well as track other information to keep track of the errors
    /// seen per entity per object.
    /// </summary>
    [Serializable]
    public class RecordLevelException : SyncEngineBaseException
    {
        /// <summary>
        /// Initializes a new instance of the RecordLevelException class.
        /// </summary>
        public RecordLevelException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RecordLevelException class.
        /// </summary>
        /// <param name='message'>Error Message</param>
        public RecordLevelException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RecordLevelException class.
        /// </summary>
        /// <param name='message'>Error Message</param>
        /// <param name='innerException'>Inner Exception</param>
        public RecordLevelException(string message, Exception innerException) :
            base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RecordLevelException class with serialized data.
        /// </summary>
        /// 
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        protected RecordLevelException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {            
        }
    }
}
