using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Tellerix.Common;

namespace Tellerix.Server
{
	/// <summary>
	///   This class is thrown when a prefix that can not be mapped to an object type is encounterd
	/// </summary>
	[Serializable()]
	public class TellerixServerUnknownTypePrefixException : SyncEngineBaseException 
	{
		/// <summary>
		///    Default Constructor
		/// </summary>
		public TellerixServerUnknownTypePrefixException() : base() {}

		/// <summary>
		///    Constructor creates a TellerixServerUnknownTypePrefixException with the specified message (or null for default message)
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		public TellerixServerUnknownTypePrefixException(string message) : base(message) {}

		/// <summary>
		///    Constructor creates a TellerixServerUnknownTypePrefixException with the specified message and inner exception
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		/// <param name="innerException">exception for chaining</param>
		public TellerixServerUnknownTypePrefixException(string message, Exception innerException) : base(message, innerException) {}

		/// <summary>
		/// Constructor used for deserialization.
		/// </summary>
		protected TellerixServerUnknownTypePrefixException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
