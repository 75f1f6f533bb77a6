/*
 * A query exception subtype with no members of its own. The constructors forward to
 * TellerixServerApiQueryException, which stores the row and column. Only the overloads that take
 * an exception code set them; the rest leave them at 0.
 */
using System;
using System.Runtime.Serialization;
using Tellerix.Server.Partner;


namespace Tellerix.Server
{

    [Serializable]
    public class TellerixServerMalformedQueryException : TellerixServerApiQueryException
    {
        public TellerixServerMalformedQueryException()
        {
        }

        public TellerixServerMalformedQueryException(string message)
            : base(message)
        {
        }

        public TellerixServerMalformedQueryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public TellerixServerMalformedQueryException(ExceptionCode exceptionCode, int row, int column)
            : base(exceptionCode, row, column)
        {
        }

        public TellerixServerMalformedQueryException(string message, ExceptionCode exceptionCode, int row, int column) : base(message, exceptionCode, row, column)
        {
        }

        public TellerixServerMalformedQueryException(string message, Exception innerException, ExceptionCode exceptionCode, int row, int column) : base(message, innerException, exceptionCode, row, column)
        {
        }

        /// <summary>
        /// Restores the exception through the base chain, where the "row" and "column" entries are
        /// read. This type adds no further keys.
        /// </summary>
        protected TellerixServerMalformedQueryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
