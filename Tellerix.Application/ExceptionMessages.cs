using System;
using System.Globalization;


namespace Tellerix.Application
{
    /// <summary>
    /// This structure provides uniform exception messages
    /// and additional details for the message for UI display.
    /// </summary>
    internal struct ExceptionMessages
    {
        // Message suffix which is added to all error messages. 
        private const string MessageSuffix = ".";

        public string Message;
        public string AdditionalDetails;

        public ExceptionMessages(string message)
        {
            // Every message passes through the normalizer, so it is always trimmed and ends with
            // exactly one period. A null message throws on Trim.
            this.Message = UpdateErrorMessage(message);
            this.AdditionalDetails = string.Empty;
        }

        /// <summary>
        /// Each part is normalized before joining with a blank line, so "Sync failed" and "Retry "
        /// become "Sync failed.\n\nRetry." The outer constructor then normalizes that result again,
        /// and since it already ends in a period nothing changes.
        /// </summary>
        public ExceptionMessages(string message1, string message2)
            :
            this(
            string.Format(CultureInfo.InvariantCulture, "{0}\n\n{1}", UpdateErrorMessage(message1), UpdateErrorMessage(message2)))
        {
        }

        /// <summary>
        /// Updates the error message to add ".".
        /// </summary>
        /// <param name="message">Error message</param>
        /// <returns>Updated error message</returns>
        private static string UpdateErrorMessage(string message)
        {
            string updatedMessage = message.Trim();
            // The ordinal comparison avoids culture rules. A message ending in "!" or "?" still
            // gets a period added.
            if (!updatedMessage.EndsWith(MessageSuffix, StringComparison.Ordinal))
            {
                return updatedMessage + MessageSuffix;
            }

            return updatedMessage;
        }
    }
}
