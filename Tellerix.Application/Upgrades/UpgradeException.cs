/*
 * Reports a failed start-up upgrade. The public constructor always takes the underlying failure as
 * the inner exception, and the protected constructor rebuilds the exception when it is
 * deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Tellerix.Application.Upgrades
{
    /// <summary>A start-up upgrade failed.</summary>
    [Serializable]
    public class UpgradeException : Exception
    {
        public UpgradeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UpgradeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
