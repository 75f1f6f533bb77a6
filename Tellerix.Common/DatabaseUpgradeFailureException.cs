using System;

using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Common
{
    /// <summary>
    /// DatabaseUpgradeFailureException class hanldes any upgrade failures occured during any sync.
    /// </summary>
    [Serializable]
    public class DatabaseUpgradeFailureException : SyncEngineBaseException
    {
        /// <summary>
        /// Initializes a new instance of the DatabaseUpgradeFailureException class.
        /// </summary>
        public DatabaseUpgradeFailureException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DatabaseUpgradeFailureException class with a message describing the exception.
        /// </summary>
        /// <param name='message'>Message describing the exception raised</param>
        public DatabaseUpgradeFailureException(string message): base(message)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the DatabaseUpgradeFailureException class with a message describing the exception
        /// and any inner exceptions Raised.
        /// </summary>
        /// <param name='message'>Message describing the exception raised</param>
        /// <param name='innerException'>Inner Exception raised by the operation</param>
        public DatabaseUpgradeFailureException(string message, Exception innerException) :
            base(message, innerException)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the DatabaseUpgradeFailureException class with serialized data.
        /// </summary>
        /// 
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        protected DatabaseUpgradeFailureException(SerializationInfo info,
            StreamingContext context) :
            base(info, context)
        {            
        }
    }
}
