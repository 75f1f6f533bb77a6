using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Tellerix.Server.Properties;


namespace Tellerix.Server
{
	/// <summary>
	///   This class is thrown when converting a SObject field fails
	/// </summary>
	[Serializable()]
	public class SObjectFieldConversionException : TellerixSessionException
	{
		/// <summary>
		/// Both stay null unless the field-specific constructor or deserialization sets them. The
		/// message-only constructors leave them empty.
		/// </summary>
		private readonly string fieldName;
		private readonly string fieldValue;

		/// <summary>
		///    Default Constructor
		/// </summary>
		public SObjectFieldConversionException() : base() {}

		/// <summary>
		///    Constructor
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		public SObjectFieldConversionException(String message) : base(message) {}

		/// <summary>
		///    Constructor with inner exception
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		/// <param name="innerException">exception for chaining</param>
		public SObjectFieldConversionException(String message, Exception innerException) : base(message, innerException) {}

		/// <summary>
		///    Element specifc exception
		/// </summary>
		/// <param name="ex">exception for chaining</param>
		/// <param name="fieldName">field name where error occurred</param>
		/// <param name="fieldValue">field value where error occurred</param>
		public SObjectFieldConversionException(Exception ex, String fieldName, String fieldValue) :
			base(Tellerix.Util.Common.ExceptionMessageHelper.MessageFormat(String.Empty, Tellerix.Server.Properties.Resource.FieldNameAndTypeExceptionMessageFormat, fieldName, fieldValue), ex)
		{
			// The message is built from an empty caller message plus the field name and value. The
			// value is therefore visible in Message as well as in FieldValue.
			this.fieldName = fieldName;
			this.fieldValue = fieldValue;
		}

		/// <summary>
		/// Constructor used for deserialization.
		/// </summary>
		protected SObjectFieldConversionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// These keys must match the ones written in GetObjectData. A null stored there reads
			// back as null.
			fieldName = info.GetString("fieldName");
			fieldValue = info.GetString("fieldValue");
		}

		/// <summary>
		///   the name of field where the error occurred
		/// </summary>
		public string FieldName
		{
			get {return fieldName;}
		}

		/// <summary>
		///   field value where the error occurred
		/// </summary>
		public string FieldValue
		{
			get {return fieldValue;}
		}

		/// <summary>
		/// Get the object data to serialize the class instance.
		/// </summary>
		/// <param name="info">serialization info</param>
		/// <param name="context">streaming context</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base call must stay first so that the message, inner exception and stack trace
			// are serialized together with the field details.
			base.GetObjectData(info, context);

			info.AddValue("fieldName", fieldName);
			info.AddValue("fieldValue", fieldValue);
		}
	}

}
