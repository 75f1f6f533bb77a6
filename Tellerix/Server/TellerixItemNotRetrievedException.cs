/*
 * Declares a serializable exception type derived from SyncEngineBaseException that adds no state
 * of its own; each constructor forwards its arguments unchanged to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;

using Tellerix.Common;

namespace Tellerix.Server
{
    [Serializable]
    public class TellerixItemNotRetrievedException : SyncEngineBaseException
    {
        public TellerixItemNotRetrievedException ()
        {
        }

        public TellerixItemNotRetrievedException (
                string message) :
            base (message)
        {
        }

        public TellerixItemNotRetrievedException (
                string message, 
                Exception innerException) :
            base (message, innerException)
        {
        }

        /// <summary>
        /// The serialization runtime calls this to rebuild a serialized instance, and all stored
        /// state is restored by the base class.
        /// </summary>
        protected TellerixItemNotRetrievedException (
            SerializationInfo info, 
            StreamingContext context) :
            base (info, context)
        {
        }
    }
}
