using System;
using System.Runtime.Serialization;

namespace Tellerix.Common
{
    /// <summary>
    /// Base class of the product's own exceptions, so that callers can tell them from system
    /// errors.
    /// </summary>
    [Serializable]
    public class SyncEngineBaseException : Exception
    {
        public SyncEngineBaseException()
        {
        }

        public SyncEngineBaseException(string message)
            : base(message)
        {
        }

        public SyncEngineBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SyncEngineBaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
