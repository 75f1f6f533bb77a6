using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Tellerix.Server.Properties;


namespace Tellerix.Server
{
	/// <summary>
	/// The exception is thrown when a record's field is not valid according 
	/// to the SObject definitions
	/// </summary>
	[Serializable()]
	public class TellerixRecordClientValidationException : TellerixSessionException
	{
		/// <summary>
		/// This is null when a message-only constructor was used. Derived exceptions reuse this
		/// field and its serialization instead of storing their own copy.
		/// </summary>
		private readonly string fieldName;

		/// <summary>
		///    Default Constructor
		/// </summary>
		public TellerixRecordClientValidationException() : base() {}

		/// <summary>
		///    Constructor creates a TellerixRecordClientValidationException with the specified message (or null for default message)
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		public TellerixRecordClientValidationException(string message) : base(message) {}

		/// <summary>
		///    Constructor creates a TellerixRecordClientValidationException with the specified message and inner exception
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		/// <param name="innerException">exception for chaining</param>
		public TellerixRecordClientValidationException(string message, Exception innerException) : base(message, innerException) {}

		/// <summary>
		///   Constructor for record error
		/// </summary>
		public TellerixRecordClientValidationException(string message, Exception ex, string fieldName) : 
			base(Tellerix.Util.Common.ExceptionMessageHelper.MessageFormat(message, 
																									Tellerix.Server.Properties.Resource.FieldNameExceptionMessageFormat, fieldName), 
			ex)
		{
			// The caller's message is combined with the field-name format. The two-argument
			// constructor below passes an empty message in its place.
			this.fieldName = fieldName;
		}

		/// <summary>
		///   Constructor for record error
		/// </summary>
		public TellerixRecordClientValidationException(Exception ex, string fieldName) : 
			base(Tellerix.Util.Common.ExceptionMessageHelper.MessageFormat(String.Empty, Tellerix.Server.Properties.Resource.FieldNameExceptionMessageFormat, fieldName), 
			ex)
		{
			this.fieldName = fieldName;
		}

		/// <summary>
		/// Constructor used for deserialization.
		/// </summary>
		protected TellerixRecordClientValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// This must use the same key as GetObjectData. TellerixRecordUnknownFieldException adds
			// no state and depends on this to round-trip the field name.
			this.fieldName = info.GetString("fieldName");
		}

		/// <summary>
		///   the name of field where the error occurred; null if no field
		/// </summary>
		public string FieldName
		{
			get { return fieldName; }
		}

		/// <summary>
		/// Get the object data to serialize the class instance.
		/// </summary>
		/// <param name="info">serialization info</param>
		/// <param name="context">streaming context</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Derived classes call this override first and then add their own keys. Those keys
			// must therefore differ from "fieldName".
			info.AddValue("fieldName", fieldName);
		}
	}

}
