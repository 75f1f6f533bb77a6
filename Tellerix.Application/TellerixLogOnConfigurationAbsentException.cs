using System;
using System.Runtime.Serialization;

namespace Tellerix.Application
{
    /// <summary>No sign-in is stored yet, so the server session cannot log on.</summary>
    [Serializable]
    public class TellerixLogOnConfigurationAbsentException : Exception
    {
        public TellerixLogOnConfigurationAbsentException()
            : base("No server sign-in is stored.")
        {
        }

        protected TellerixLogOnConfigurationAbsentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
