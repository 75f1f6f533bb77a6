namespace Tellerix.Common
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a record property is read that holds no value. The message may carry a {0}
    /// placeholder for the property name.
    /// </summary>
    [Serializable]
    public class PropertyNotSetException : RecordLevelException
    {
        public PropertyNotSetException(string message, string propertyName)
            : base(string.Format(CultureInfo.InvariantCulture, message, propertyName))
        {}

        protected PropertyNotSetException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
