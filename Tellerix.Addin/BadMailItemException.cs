namespace Tellerix.Addin
{
    using System;
    using System.Runtime.Serialization;
    using Tellerix.Common;
    #region BadMailItemException Exception
    /// <summary>
    /// Represents an exception that is thrown when the mail item from Outlook cannot be used
    /// </summary>
    [Serializable()]
    public class BadMailItemException : SyncEngineBaseException
    {
        /// <summary>
        /// Default constructor.
        /// Initializes a new instance of the <see cref="BadMailItemException"/> class.
        /// </summary>
        public BadMailItemException() : base()
        {
        }

        /// <summary>
        /// Parameterized constructor.
        /// Initializes a new instance of the <see cref="BadMailItemException"/> class. 
        /// </summary><param name="message">The message.</param>
        public BadMailItemException(string message) : base(message)
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// Initializes a new instance of the <see cref="BadMailItemException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public BadMailItemException(string message, Exception innerException) : base(message, innerException)
        {
        }
        
        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info">The serialization info object.</param>
        /// <param name="context">The streaming context object.</param>
        protected BadMailItemException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
    #endregion
}
