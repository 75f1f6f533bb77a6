/*
 * Holds the adapter's message texts as constants; the ones with placeholders are meant for
 * string.Format.
 */
namespace Tellerix.Server.Properties
{
    /// <summary>
    /// Messages of the server adapter.
    /// </summary>
    internal static class Resource
    {
        /// <summary>
        /// {0} is the value and {1} the target type; the sibling below names the source type
        /// instead.
        /// </summary>
        internal const string CouldNotFindEnumInDestinationTypeFormatString = "The value {0} has no counterpart in {1}.";
        internal const string CouldNotFindEnumValueInSourceType = "The value {0} is not defined in {1}.";
        internal const string DoesNotSupportAnyTypeSoapType = "Fields of SOAP type anyType are not supported.";
        internal const string ExceptionCodeExceptionMessageFormat = "Server error {0}.";
        internal const string ExpectedandActualTypeExceptionMessageFormat = "Expected a value of SOAP type {0}, found {1}.";
        /// <summary>
        /// {0} takes the field name and {1} the raw value, shown in quotes.
        /// </summary>
        internal const string FieldNameAndTypeExceptionMessageFormat = "Field {0} could not be converted from the value '{1}'.";
        internal const string FieldNameExceptionMessageFormat = "Field {0}.";
        internal const string IdLengthIsNotOfValidLength = "A record id must be 18 characters long.";
        internal const string PropertyNotSet = "The property is not set.";
        internal const string SyncEntityTypeUnexpected = "Unexpected sync entity type {0}.";
        internal const string TellerixEntityTypeUnexpected = "Unexpected server entity type {0}.";
        internal const string UnknownSoapType = "Unknown SOAP type {0}.";
    }
}
