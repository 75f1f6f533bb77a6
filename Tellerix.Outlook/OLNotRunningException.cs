/*
 * Reports that Outlook is not running. The constructor with no arguments uses the default text
 * from the resources, and the other constructor lets the caller set the text.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class OLNotRunningException : OLSessionException
    {
        public OLNotRunningException()
            : base(Properties.Resources.OLNotRunning)
        {}

        public OLNotRunningException(string message)
            : base(message)
        {}

        protected OLNotRunningException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
