/*
 * Reports an Outlook item that cannot be found, with or without a cause. OLSession.Retrieve throws
 * it when a single id returns no record.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class OLRecordNotFoundException : OLSessionException
    {
        public OLRecordNotFoundException(string message)
            : base(message)
        {}

        public OLRecordNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {}

        protected OLRecordNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
