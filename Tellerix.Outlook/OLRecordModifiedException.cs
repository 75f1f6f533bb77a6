/*
 * Reports an Outlook item that was changed and could not be written as asked. One overload keeps
 * the cause as the inner exception, and the other puts the item's entry id in parentheses after
 * the message.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;
    using System.Globalization;

    [Serializable]
    public class OLRecordModifiedException : OLSessionException
    {
        public OLRecordModifiedException(string message, Exception innerException)
            : base(message, innerException)
        {}

        /// <summary>
        /// The id of the modified item is added to the message.
        /// </summary>
        public OLRecordModifiedException(string message, string entryId)
            : base(string.Format(CultureInfo.InvariantCulture, "{0} ({1})", message, entryId))
        {}

        /// <summary>
        /// No fields are added, so base deserialization is enough.
        /// </summary>
        protected OLRecordModifiedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
