using System;
using System.Runtime.Serialization;

namespace Tellerix.Common
{
    /// <summary>An internal inconsistency of the program (not of the user's data).</summary>
    [Serializable]
    public class LogicalErrorException : Exception
    {
        public LogicalErrorException(string message)
            : base(message)
        {
        }

        protected LogicalErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
