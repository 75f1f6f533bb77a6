using System;
using System.Globalization;
using Tellerix.Util.Common;

namespace Tellerix.Application
{
    /// <summary>
    /// Contains helper methods for the presenter.
    /// </summary>
    internal static class PresenterHelper
    {
        /// <summary>
        /// Returns the error message from the given exception
        /// </summary>
        /// <param name="ex">exception <see cref="Exception"/></param>
        /// <returns>error message from exception</returns>
        public static string GetErrorMessage(Exception ex)
        {
            // Both helpers reject a null exception before converting it into messages.
            ErrorCheck.NotNull(ex, "ex");

            ExceptionMessages exceptionMessages = ExceptionMessageConverter.GetExceptionErrorMessages(ex);
            return exceptionMessages.Message;
        }

        /// <summary>
        /// Returns error message appended with additional details
        /// </summary>
        /// <param name="ex">exception</param>
        /// <returns>a string representing the message with the details</returns>
        public static string GetErrorMessageWithAdditionalDetails(Exception ex)
        {
            ErrorCheck.NotNull(ex, "ex");

            ExceptionMessages exceptionMessages = ExceptionMessageConverter.GetExceptionErrorMessages(ex);
            // Joins the two parts with one space. When AdditionalDetails is empty, the result ends
            // in a trailing space.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", exceptionMessages.Message,
                                 exceptionMessages.AdditionalDetails);
        }
    }
}
