/*
 * A plain TellerixServerException subtype. It has no row or column, and every constructor relays
 * its arguments to the matching base constructor without change.
 */
using System;
using System.Runtime.Serialization;
using Tellerix.Server.Partner;


namespace Tellerix.Server
{

	[Serializable]
    public class TellerixServerInvalidQueryLocatorException : TellerixServerException
	{
		public TellerixServerInvalidQueryLocatorException()
		{
		}

		public TellerixServerInvalidQueryLocatorException(string message) : base(message)
		{
		}

		public TellerixServerInvalidQueryLocatorException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public TellerixServerInvalidQueryLocatorException(ExceptionCode exceptionCode) : base(exceptionCode)
		{
		}

		public TellerixServerInvalidQueryLocatorException(string message, ExceptionCode exceptionCode) : base(message, exceptionCode)
		{
		}

		public TellerixServerInvalidQueryLocatorException(string message, Exception innerException, ExceptionCode exceptionCode) : base(message, innerException, exceptionCode)
		{
		}

		/// <summary>
		/// Rebuilds the exception from serialized data. Everything written is read back by the base
		/// class, since this type stores nothing of its own.
		/// </summary>
		protected TellerixServerInvalidQueryLocatorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
    }
}
