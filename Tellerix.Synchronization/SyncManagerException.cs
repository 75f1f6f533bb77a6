/*
 * Gives errors of the sync manager their own type under the shared base exception, so a handler
 * can catch them separately from the failures of one engine.
 */
using System;
using System.Runtime.Serialization;
using Tellerix.Common;

namespace Tellerix.Synchronization
{
    /// <summary>Errors of the sync manager itself (not of one sync engine).</summary>
    [Serializable]
    public class SyncManagerException : SyncEngineBaseException
    {
        public SyncManagerException(string message)
            : base(message)
        {
        }

        public SyncManagerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SyncManagerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
