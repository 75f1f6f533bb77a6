namespace Tellerix.Outlook
{
    /// <summary>
    /// Error code for MapiErrorEvent. The value correspond to the Mapi Logging
    /// </summary>
    public enum OLMapiError
    {
        /// <summary>
        /// Unknow error
        /// </summary>
        MapiUnknownError = 0,

        /// <summary>
        /// Error on Outlook entry id
        /// </summary>
        MapiInvalidEntryIdError = 1,

        /// <summary>
        /// Error on mapi object changed
        /// </summary>
        MapiObjectChangedError = 3,

        /// <summary>
        /// Error on mapi object deleted
        /// </summary>
        MapiObjectDeletedError = 4,

        /// <summary>
        /// Error on mapi call failed
        /// </summary>
        MapiCallFailedError = 5,

        /// <summary>
        /// Error on mapi busy
        /// </summary>
        MapiBusyError = 6,

        /// <summary>
        /// Error on mapi not enough resources
        /// </summary>
        MapiNotEnoughResourcesError = 7,

        /// <summary>
        /// Error on mapi no access
        /// </summary>
        MapiNoAccessError = 8,

        /// <summary>
        /// Error on mapi not enough memory
        /// </summary>
        MapiNotEnoughMemoryError = 9,

        /// <summary>
        /// Error on mapi invalid parameter
        /// </summary>
        MapiInvalidParameterError = 10
    }
}
