/*
 * Declares a second serializable exception type over SyncEngineBaseException, carrying only what
 * the base class holds, with constructors that pass their arguments straight to the base.
 */
using System;
using System.Runtime.Serialization;

using Tellerix.Common;

namespace Tellerix.Server
{
    [Serializable]
    public class TellerixSyncConnectorException : SyncEngineBaseException
    {
        public TellerixSyncConnectorException ()
        {
        }

        public TellerixSyncConnectorException (
                string message) :
            base (message)
        {
        }

        public TellerixSyncConnectorException (
                string message, 
                Exception innerException) :
            base (message, innerException)
        {
        }

        /// <summary>
        /// Used when deserializing; the base constructor reads the message and inner exception back
        /// from info.
        /// </summary>
        protected TellerixSyncConnectorException (
            SerializationInfo info, 
            StreamingContext context) :
            base (info, context)
        {
        }
    }
}
