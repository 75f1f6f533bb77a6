using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Tellerix.Server.Properties;


namespace Tellerix.Server
{
	/// <summary>
	/// The exception is thrown when a record's unknown field is found
	/// </summary>
	[Serializable()]
	public class TellerixRecordUnknownFieldException : TellerixRecordClientValidationException
	{

		/// <summary>
		///    Default Constructor
		/// </summary>
		public TellerixRecordUnknownFieldException() : base() {}

		/// <summary>
		///    Constructor creates a TellerixRecordUnknownFieldException with the specified message (or null for default message)
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		public TellerixRecordUnknownFieldException(string message) : base(message) {}

		/// <summary>
		///    Constructor creates a TellerixRecordUnknownFieldException with the specified message and inner exception
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		/// <param name="innerException">exception for chaining</param>
		public TellerixRecordUnknownFieldException(string message, Exception innerException) : base(message, innerException) {}

		/// <summary>
		///   Constructor for record error
		/// </summary>
		public TellerixRecordUnknownFieldException(Exception ex, string fieldName) :
			base(ex, fieldName) {}

		/// <summary>
		/// Constructor used for deserialization.
		/// </summary>
		protected TellerixRecordUnknownFieldException(SerializationInfo info, StreamingContext context) : base(info, context)	{	}

	}

}
