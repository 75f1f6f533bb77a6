/*
 * Adds no fields to TellerixServerApiQueryException. Each constructor passes its message, inner
 * exception, exception code, row and column through unchanged. The position therefore defaults to
 * 0 whenever an overload without an exception code is chosen.
 */
using System;
using System.Runtime.Serialization;
using Tellerix.Server.Partner;


namespace Tellerix.Server
{

    [Serializable]
    public class TellerixServerMalformedSearchException : TellerixServerApiQueryException
    {
        public TellerixServerMalformedSearchException()
        {
        }

        public TellerixServerMalformedSearchException(string message)
            : base(message)
        {
        }

        public TellerixServerMalformedSearchException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public TellerixServerMalformedSearchException(ExceptionCode exceptionCode, int row, int column)
            : base(exceptionCode, row, column)
        {
        }

        public TellerixServerMalformedSearchException(string message, ExceptionCode exceptionCode, int row, int column) : base(message, exceptionCode, row, column)
        {
        }

        public TellerixServerMalformedSearchException(string message, Exception innerException, ExceptionCode exceptionCode, int row, int column) : base(message, innerException, exceptionCode, row, column)
        {
        }

        /// <summary>
        /// Hands the serialization data to the base constructor. That constructor reads the "row"
        /// and "column" entries written by its GetObjectData.
        /// </summary>
        protected TellerixServerMalformedSearchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
