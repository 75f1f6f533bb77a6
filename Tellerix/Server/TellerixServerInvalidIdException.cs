/*
 * A server exception subtype without a row or column. Each constructor passes its message, inner
 * exception and exception code straight to TellerixServerException and adds nothing.
 */
using System;
using System.Runtime.Serialization;
using Tellerix.Server.Partner;


namespace Tellerix.Server
{

	[Serializable]
    public class TellerixServerInvalidIdException : TellerixServerException
	{
		public TellerixServerInvalidIdException()
		{
		}

		public TellerixServerInvalidIdException(string message) : base(message)
		{
		}

		public TellerixServerInvalidIdException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public TellerixServerInvalidIdException(ExceptionCode exceptionCode) : base(exceptionCode)
		{
		}

		public TellerixServerInvalidIdException(string message, ExceptionCode exceptionCode) : base(message, exceptionCode)
		{
		}

		public TellerixServerInvalidIdException(string message, Exception innerException, ExceptionCode exceptionCode) : base(message, innerException, exceptionCode)
		{
		}

		/// <summary>
		/// Lets the serialization formatters rebuild the exception. All stored data is read back by
		/// the base class.
		/// </summary>
		protected TellerixServerInvalidIdException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
    }
}
