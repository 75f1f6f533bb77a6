/*
 * A query exception subtype with no state of its own. Every constructor forwards its arguments
 * unchanged to TellerixServerApiQueryException, so the row and column live there. They stay 0 for
 * the overloads without an exception code.
 */
using System;
using System.Runtime.Serialization;
using Tellerix.Server.Partner;


namespace Tellerix.Server
{

    [Serializable]
    public class TellerixServerInvalidFieldException : TellerixServerApiQueryException
    {
        public TellerixServerInvalidFieldException()
        {
        }

        public TellerixServerInvalidFieldException(string message)
            : base(message)
        {
        }

        public TellerixServerInvalidFieldException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public TellerixServerInvalidFieldException(ExceptionCode exceptionCode, int row, int column)
            : base(exceptionCode, row, column)
        {
        }

        public TellerixServerInvalidFieldException(string message, ExceptionCode exceptionCode, int row, int column) : base(message, exceptionCode, row, column)
        {
        }

        public TellerixServerInvalidFieldException(string message, Exception innerException, ExceptionCode exceptionCode, int row, int column) : base(message, innerException, exceptionCode, row, column)
        {
        }

        /// <summary>
        /// The base constructor restores row and column from the "row" and "column" entries. This
        /// class writes no extra keys, so it has nothing more to read.
        /// </summary>
        protected TellerixServerInvalidFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
