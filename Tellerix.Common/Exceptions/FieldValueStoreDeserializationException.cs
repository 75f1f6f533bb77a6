using System;

using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Common.Exceptions
{
    /// <summary>
    /// FieldValueStoreDeserializationException class hanldes any deserialize exceptions encountered while trying
    /// to deserialize the field value store.
    /// </summary>
    [Serializable]
    public class FieldValueStoreDeserializationException : SyncEngineBaseException
    {
        /// <summary>
        /// Initializes a new instance of the FieldValueStoreDeserializationException class.
        /// </summary>
        public FieldValueStoreDeserializationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FieldValueStoreDeserializationException class with a message describing the exception.
        /// </summary>
        /// <param name='message'>Message describing the exception raised</param>
        public FieldValueStoreDeserializationException(string message)
            : base(message)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the FieldValueStoreDeserializationException class with a message describing the exception
        /// and any inner exceptions Raised.
        /// </summary>
        /// <param name='message'>Message describing the exception raised</param>
        /// <param name='innerException'>Inner Exception raised by the operation</param>
        public FieldValueStoreDeserializationException(string message, Exception innerException) :
            base(message, innerException)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the FieldValueStoreDeserializationException class with serialized data.
        /// </summary>
        /// 
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        protected FieldValueStoreDeserializationException(SerializationInfo info,
            StreamingContext context) :
            base(info, context)
        {            
        }
    }
}
