/*
 * Like the other plain server exceptions, it carries no fields. Each constructor hands its
 * message, inner exception or exception code directly to TellerixServerException.
 */
using System;
using System.Runtime.Serialization;
using Tellerix.Server.Partner;


namespace Tellerix.Server
{

	[Serializable]
    public class TellerixServerInvalidNewPasswordException : TellerixServerException
	{
		public TellerixServerInvalidNewPasswordException()
		{
		}

		public TellerixServerInvalidNewPasswordException(string message) : base(message)
		{
		}

		public TellerixServerInvalidNewPasswordException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public TellerixServerInvalidNewPasswordException(ExceptionCode exceptionCode) : base(exceptionCode)
		{
		}

		public TellerixServerInvalidNewPasswordException(string message, ExceptionCode exceptionCode) : base(message, exceptionCode)
		{
		}

		public TellerixServerInvalidNewPasswordException(string message, Exception innerException, ExceptionCode exceptionCode) : base(message, innerException, exceptionCode)
		{
		}

		/// <summary>
		/// Required for deserialization. Because this type adds no fields, reading the base data
		/// restores everything it holds.
		/// </summary>
		protected TellerixServerInvalidNewPasswordException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
    }
}
