/*
 * A subtype of the query exception that keeps its position data in the base class. Each
 * constructor passes its arguments through unchanged. Row and column are therefore 0 unless an
 * overload with an exception code is used.
 */
using System;
using System.Runtime.Serialization;
using Tellerix.Server.Partner;


namespace Tellerix.Server
{
    [Serializable]
    public class TellerixServerInvalidSObjectException : TellerixServerApiQueryException
    {
        public TellerixServerInvalidSObjectException()
        {
        }

        public TellerixServerInvalidSObjectException(string message)
            : base(message)
        {
        }

        public TellerixServerInvalidSObjectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public TellerixServerInvalidSObjectException(ExceptionCode exceptionCode, int row, int column)
            : base(exceptionCode, row, column)
        {
        }

        public TellerixServerInvalidSObjectException(string message, ExceptionCode exceptionCode, int row, int column) : base(message, exceptionCode, row, column)
        {
        }

        public TellerixServerInvalidSObjectException(string message, Exception innerException, ExceptionCode exceptionCode, int row, int column) : base(message, innerException, exceptionCode, row, column)
        {
        }

        /// <summary>
        /// Deserialization goes through the base constructor, which reads "row" and "column". No
        /// extra entries are written for this type.
        /// </summary>
        protected TellerixServerInvalidSObjectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
