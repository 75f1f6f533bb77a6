/*
 * Exception type for Redemption failures that derives directly from Exception rather than
 * OLSessionException, so handlers that catch OLSessionException do not catch it.
 */
namespace Tellerix.Outlook.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    using Util.Common;

    [Serializable]
    public class RedemptionException : Exception
    {
        public RedemptionException()
        {
        }

        public RedemptionException(string message) : base(message)
        {
        }

        public RedemptionException(string message, Exception ex) : base(message, ex)
        {
        }

        /// <summary>
        /// Deserialization constructor; with no extra fields, the base restores message and inner
        /// exception.
        /// </summary>
        protected RedemptionException(SerializationInfo sinfo, StreamingContext scontext) : base(sinfo, scontext)
        {
        }
    }
}
