namespace Tellerix.Addin
{
    using System;
    using System.Runtime.Serialization;
    using Tellerix.Common;

    #region RibbonLoadException Exception
    /// <summary>
    /// Represents an exception that is thrown when the ribbon load fails
    /// </summary>
    [Serializable()]
    public class RibbonLoadException : SyncEngineBaseException
    {
        /// <summary>
        /// Default constructor.
        /// Initializes a new instance of the <see cref="RibbonLoadException"/> class.
        /// </summary>
        public RibbonLoadException() : base()
        {
        }

        /// <summary>
        /// Parameterized constructor.
        /// Initializes a new instance of the <see cref="RibbonLoadException"/> class. 
        /// </summary><param name="message">The message.</param>
        public RibbonLoadException(string message) : base(message)
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// Initializes a new instance of the <see cref="RibbonLoadException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public RibbonLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
        
        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info">The serialization info object.</param>
        /// <param name="context">The streaming context object.</param>
        protected RibbonLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
    #endregion
}
