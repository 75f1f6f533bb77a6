namespace Tellerix.Outlook
{
  using System;
  using System.Runtime.InteropServices;
  using System.Security.Permissions;

  using Util.Common;

  /// <summary>
  /// Captures the Mapi Errors.
  /// Ref: http://msdn.microsoft.com/en-us/library/bb446215(v=exchg.80).aspx
  /// </summary>
  public static class MapiErrors
  {
    /// <summary>
    /// Com Error - MAPI_E_INVALID_ENTRYID
    /// </summary>
    public const Int32 MapiInvalidEntryIdError = unchecked((Int32)0x80040107);

    /// <summary>
    /// Com Error - MAPI_E_NOT_FOUND
    /// </summary>
    public const Int32 MapiNotfoundIdError = unchecked((Int32)0x8004010F);

    /// <summary>
    /// Com Error - MAPI_E_OBJECT_CHANGED
    /// </summary>
    public const Int32 MapiObjectChangedError = unchecked((Int32)0x80040109);

    /// <summary>
    /// Com Error - MAPI_E_OBJECT_DELETED
    /// </summary>
    public const Int32 MapiObjectDeletedError = unchecked((Int32)0x8004010A);

    /// <summary>
    /// Com Error - MAPI_E_CALL_FAILED
    /// </summary>
    public const Int32 MapiCallFailedError = unchecked((Int32)0x80004005);

    /// <summary>
    /// Com Error - MAPI_E_BUSY
    /// </summary>
    public const Int32 MapiBusyError = unchecked((Int32)0x8004010B);

    /// <summary>
    /// Com Error - MAPI_E_NOT_ENOUGH_RESOURCES
    /// </summary>
    public const Int32 MapiNotEnoughResourcesError = unchecked((Int32)0x8004010E);

    /// <summary>
    /// Com Error - MAPI_E_NO_ACCESS
    /// </summary>
    public const Int32 MapiNoAccessError = unchecked((Int32)0x80070005); // UNCHECKED ((SCODE)0x80070005L).

    /// <summary>
    /// Com Error - MAPI_E_NOT_ENOUGH_MEMORY
    /// </summary>
    public const Int32 MapiNotEnoughMemoryError = unchecked((Int32)0x8007000E); // UNCHECKED ((SCODE)0x8007000EL).

    /// <summary>
    /// Com Error - MAPI_E_INVALID_PARAMETER
    /// </summary>
    public const Int32 MapiInvalidParameterError = unchecked((Int32)0x80070057); // UNCHECKED ((SCODE)0x80070057L).

    /// <summary>
    /// Com Error - MAPI_E_SERVER_OFFLINE 
    /// </summary>
    public const Int32 MapiServerOfflineError = unchecked((Int32)0x80040126);

    /// <summary>
    /// Com Error - MAPI_E_SERVER_NETWORK_ERROR 
    /// </summary>
    public const Int32 MapiServerNetworkError = unchecked((Int32)0x80040115);

    /// <summary>
    /// Creates one of the internal exceptions
    /// </summary>
    /// <param name="message">message</param>
    /// <param name="exception">exception</param>
    /// <param name="error">error</param>
    /// <returns>OLMapiException</returns>
    private static readonly System.Func<string, System.Exception, OLMapiError, OLMapiException> OLMapiExceptionCreator = (message, exception, error) => new OLMapiException(message, exception, error);

    /// <summary>
    /// Creates one of the internal exceptions
    /// </summary>
    /// <param name="message">message</param>
    /// <param name="exception">exception</param>
    /// <param name="error">error</param>
    /// <returns>OLMapiException</returns>
    private static readonly System.Func<string, System.Exception, OLMapiError, OLMapiException> OLCreateUpdateExceptionCreator = (message, exception, error) => new OLCreateUpdateException(message, exception, error);

    #region Public methods
    /// <summary>
    /// Analyzes the Com exception from Outlook
    /// </summary>
    /// <param name="ex">Com Exception</param>
    /// <returns>returns a corresponding exception based on the error code</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1011", Justification = "Need specific param type because we only want to analyze com exceptions")]
    public static System.Exception AnalyzeOutlookException(System.Runtime.InteropServices.COMException ex)
    {
      // Plain lookups and reads map COM failures to an OLMapiException, so a caller can catch them
      // without special create or update handling.
      return AnalyzeOutlookExceptionCore(ex, OLMapiExceptionCreator);
    }

    /// <summary>
    /// Analyzes the Com exception from Outlook for a create or update operation
    /// </summary>
    /// <param name="ex">Com Exception</param>
    /// <returns>returns a corresponding exception based on the error code</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1011", Justification = "Need specific param type because we only want to analyze com exceptions")]
    public static System.Exception AnalyzeOutlookExceptionForCreateUpdate(System.Runtime.InteropServices.COMException ex)
    {
      // Create and update paths get an OLCreateUpdateException for the same codes, so the caller
      // can tell a failed write from a failed read; the not-found codes map the same in both.
      return AnalyzeOutlookExceptionCore(ex, OLCreateUpdateExceptionCreator);
    }
    #endregion Public methods

    #region Private methods
    /// <summary>
    /// Analyzes the Com exception from Outlook
    /// </summary>
    /// <param name="ex">Com Exception</param>
    /// <param name="exceptionCreator">Exception Creator</param>
    /// <returns>returns a corresponding exception based on the error code</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1011", Justification = "Need specific param type because we only want to analyze com exceptions")]
    private static System.Exception AnalyzeOutlookExceptionCore(System.Runtime.InteropServices.COMException ex, System.Func<string, System.Exception, OLMapiError, OLMapiException> exceptionCreator)
    {
      // Only the ErrorCode is checked, so two COM errors with different messages but the same
      // HRESULT always map to the same exception type.
      switch (ex.ErrorCode)
      {
        // A bad entry ID and a missing item both become OLRecordNotFoundException and bypass the
        // creator, so create and update callers get that type too.
        case MapiInvalidEntryIdError:
          return new OLRecordNotFoundException(ex.Message, ex);

        case MapiNotfoundIdError:
          return new OLRecordNotFoundException(ex.Message, ex);

        case MapiObjectChangedError:
          return exceptionCreator.Invoke(ex.Message, ex, OLMapiError.MapiObjectChangedError);

        case MapiObjectDeletedError:
          return exceptionCreator.Invoke(ex.Message, ex, OLMapiError.MapiObjectDeletedError);

        // This value is the generic E_FAIL HRESULT, which many failing COM calls return, not only
        // MAPI ones.
        case MapiCallFailedError:
          return exceptionCreator.Invoke(ex.Message, ex, OLMapiError.MapiCallFailedError);

        case MapiBusyError:
          return exceptionCreator.Invoke(ex.Message, ex, OLMapiError.MapiBusyError);

        case MapiNotEnoughResourcesError:
          return exceptionCreator.Invoke(ex.Message, ex, OLMapiError.MapiNotEnoughResourcesError);

        // The access, memory and parameter codes use the Win32 facility (0x8007), so they match
        // the general COM HRESULTs for those errors as well.
        case MapiNoAccessError:
          return exceptionCreator.Invoke(ex.Message, ex, OLMapiError.MapiNoAccessError);

        case MapiNotEnoughMemoryError:
          return exceptionCreator.Invoke(ex.Message, ex, OLMapiError.MapiNotEnoughMemoryError);

        case MapiInvalidParameterError:
          return exceptionCreator.Invoke(ex.Message, ex, OLMapiError.MapiInvalidParameterError);

        // Codes without their own case, including the server offline and network codes declared
        // above, end up here as MapiUnknownError.
        default:
          return exceptionCreator.Invoke(ex.Message, ex, OLMapiError.MapiUnknownError);
      }
    }
    #endregion Private methods
  }
}
