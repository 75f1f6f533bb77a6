/*
 * Reports invalid Outlook properties. The overloads build the message in different ways: plain,
 * with the cause as the inner exception, or with the property type in parentheses after the
 * message.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;
    using System.Globalization;

    [Serializable]
    public class OLPropertiesInvalidException : OLSessionException
    {
        public OLPropertiesInvalidException(string message)
            : base(message)
        {}

        public OLPropertiesInvalidException(string message, Exception innerException)
            : base(message, innerException)
        {}

        /// <summary>
        /// The offending property type is added to the message.
        /// </summary>
        public OLPropertiesInvalidException(string message, string propertyType)
            : base(string.Format(CultureInfo.InvariantCulture, "{0} ({1})", message, propertyType))
        {}

        /// <summary>
        /// No fields are added, so base deserialization is enough.
        /// </summary>
        protected OLPropertiesInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
