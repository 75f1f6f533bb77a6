using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Tellerix.Server.Properties;


namespace Tellerix.Server
{
	/// <summary>
	/// The exception is thrown when a record has invalid field type
	/// </summary>
	[Serializable()]
	public class TellerixRecordInvalidFieldTypeException : TellerixRecordClientValidationException
	{
		/// <summary>
		/// Without the typed constructor, expectedType holds the enum's zero value and fieldType is
		/// null.
		/// </summary>
		private readonly Tellerix.Server.Partner.soapType expectedType;
		private readonly Type fieldType;

		/// <summary>
		///    Default Constructor
		/// </summary>
		public TellerixRecordInvalidFieldTypeException() : base() {}

		/// <summary>
		///    Constructor creates a TellerixRecordInvalidFieldTypeException with the 
		///    specified message (or null for default message)
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		public TellerixRecordInvalidFieldTypeException(string message) : base(message) {}

		/// <summary>
		///    Constructor creates a TellerixRecordInvalidFieldTypeException with the specified message and inner exception
		/// </summary>
		/// <param name="message">user-defined message for exception</param>
		/// <param name="innerException">exception for chaining</param>
		public TellerixRecordInvalidFieldTypeException(string message, Exception innerException) : 
			base(message, innerException){}

		/// <summary>
		///   Constructor
		/// </summary>
		/// <param name="ex">exception for chaining</param>
		/// <param name="fieldName">fieldname where error occurred</param>
		/// <param name="expectedType">Expected field type</param>
		/// <param name="fieldType">field type</param>
		public TellerixRecordInvalidFieldTypeException(Exception ex, string fieldName, Tellerix.Server.Partner.soapType expectedType, Type fieldType) : 
			base(Tellerix.Util.Common.ExceptionMessageHelper.MessageFormat(String.Empty, Tellerix.Server.Properties.Resource.ExpectedandActualTypeExceptionMessageFormat, expectedType, fieldType != null ? fieldType.Name : null), ex, fieldName)
		{
			// fieldType may be null. In that case the message gets null in place of a type name,
			// and the null is still stored.
			this.expectedType = expectedType;
			this.fieldType = fieldType;
		}

		/// <summary>
		/// Constructor used for deserialization.
		/// </summary>
		protected TellerixRecordInvalidFieldTypeException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The value is written as the enum and read back as Int32 and cast. The enum's numeric
			// values must therefore match between the writing and reading sides.
			this.expectedType = (Tellerix.Server.Partner.soapType)info.GetInt32("expectedType");
			// Reading the Type back requires that type to be loadable in the deserializing
			// process.
			this.fieldType = (Type)info.GetValue("fieldType", typeof(Type));
		}

		/// <summary>
		/// the expected type
		/// </summary>
		public Tellerix.Server.Partner.soapType ExpectedType
		{
			get { return expectedType; }
		}

		/// <summary>
		/// the type of the offending field
		/// </summary>
		public Type FieldType
		{
			get { return fieldType; }
		}

		/// <summary>
		/// Get the object data to serialize the class instance.
		/// </summary>
		/// <param name="info">serialization info</param>
		/// <param name="context">streaming context</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base call writes the message and fieldName first. The keys added here sit
			// alongside them and must not reuse "fieldName".
			base.GetObjectData(info, context);

			info.AddValue("expectedType", ExpectedType);
			info.AddValue("fieldType", FieldType);
		}
	}

}
