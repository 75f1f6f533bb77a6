/*
 * A direct subtype of TellerixServerException with no row or column. Each constructor relays its
 * message, inner exception or exception code to the base unchanged.
 */
using System;
using System.Runtime.Serialization;
using Tellerix.Server.Partner;


namespace Tellerix.Server
{

	[Serializable]
    public class TellerixServerUnexpectedErrorException : TellerixServerException
	{
		public TellerixServerUnexpectedErrorException()
		{
		}

		public TellerixServerUnexpectedErrorException(string message) : base(message)
		{
		}

		public TellerixServerUnexpectedErrorException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public TellerixServerUnexpectedErrorException(ExceptionCode exceptionCode) : base(exceptionCode)
		{
		}

		public TellerixServerUnexpectedErrorException(string message, ExceptionCode exceptionCode) : base(message, exceptionCode)
		{
		}

		public TellerixServerUnexpectedErrorException(string message, Exception innerException, ExceptionCode exceptionCode) : base(message, innerException, exceptionCode)
		{
		}

		/// <summary>
		/// Required for deserialization. Since this class defines no fields, the base class
		/// restores everything that was written.
		/// </summary>
		protected TellerixServerUnexpectedErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
    }
}
