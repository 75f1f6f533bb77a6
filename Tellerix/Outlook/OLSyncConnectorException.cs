/*
 * Exception type for the Outlook sync connector; each constructor hands its arguments unchanged to
 * the matching SyncEngineBaseException constructor.
 */
using System;
using Tellerix.Common;

namespace Tellerix.Outlook
{
    /// <summary>
    /// OLSyncConnector Exception Class
    /// </summary>
    [Serializable]
    public class OLSyncConnectorException : SyncEngineBaseException
    {
        public OLSyncConnectorException()
        {
        }

        public OLSyncConnectorException(string message) : base(message)
        {
        }

        public OLSyncConnectorException(string message, Exception innerException): base( message, innerException ) 
        {
        }

        /// <summary>
        /// Runtime serialization calls this when rebuilding a serialized instance of this
        /// [Serializable] type.
        /// </summary>
        protected OLSyncConnectorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base( info, context ) 
        {
        }
    }
}
