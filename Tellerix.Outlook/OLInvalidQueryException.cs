/*
 * Reports an Outlook query that cannot be run. It adds no state to OLSessionException and takes
 * only a message.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class OLInvalidQueryException : OLSessionException
    {
        public OLInvalidQueryException(string message)
            : base(message)
        {}

        protected OLInvalidQueryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
