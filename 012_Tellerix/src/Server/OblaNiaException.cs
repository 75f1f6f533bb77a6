using System;
using System.Runtime.Serialization;

using Tellerix.Common;

namespace Tellerix.Server
{
    [Serializable]
    public class OblaNiaException : SyncEngineBaseException
    {
        public OblaNiaException ()
        {
        }

        public OblaNiaException (
                string message) :
            base (message)
        {
        }

        public OblaNiaException (
                string message, 
                Exception innerException) :
            base (message, innerException)
        {
        }

        /// <summary>
        /// The runtime calls this when deserializing; removing it makes rebuilding a serialized
        /// instance fail despite the Serializable attribute.
        /// </summary>
        protected OblaNiaException (
            SerializationInfo info, 
            StreamingContext context) :
            base (info, context)
        {
        }
    }
}
