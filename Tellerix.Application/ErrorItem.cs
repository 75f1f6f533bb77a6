namespace Tellerix.Application
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;

    /// <summary> 
    /// ErrorItem caries information displayed on error form
    /// </summary>
    public sealed class ErrorItem
    {
        /// <summary> The error item id </summary>
        private readonly string errorItemId;

        /// <summary> The error item type </summary>
        private readonly ErrorType errorType;

        /// <summary> Error messages to display </summary>
        private readonly IList<string> messages;

        /// <summary> Display name for the error item </summary>
        private readonly string displayName;

        /// <summary> TELLERIX sync entity </summary>
        private readonly TellerixOlEntityType syncEntity;

        /// <summary>
        /// Underlying exceptions
        /// </summary>
        private readonly IList<Exception> exceptions;

        /// <summary>
        /// Outlook entry id
        /// </summary>
        private readonly string outlookRecordId; 

        /// <summary> Initializes a new instance of the <see cref="ErrorItem"/> class
        /// to contain an Outlook CUD operation read error.
        /// </summary>
        /// <param name="recordError">Record with error</param>
        public ErrorItem(Pair<IOLRecord, Exception> recordError)
        {
            // The record, its Id and the exception must all be present. The Id becomes the
            // collection key.
            ErrorCheck.NotNull(recordError.First, "olRecordError.First");
            ErrorCheck.NotNull(recordError.First.Id, "olRecordError.First.Id");
            ErrorCheck.NotNull(recordError.Second, "olRecordError.Second");

            this.errorItemId = recordError.First.Id.ToString();
            this.errorType = ErrorType.OutlookRead;
            this.displayName = ErrorItemDisplayHelper.DetermineOutlookDisplayName(recordError.First);
            this.syncEntity = OutlookEntityMapping.GetSyncEntityType(recordError.First.EntityType);
            this.messages = ErrorItem.GetExceptionMessageList(recordError.Second);
            this.exceptions = new List<Exception> { recordError.Second };
        }

        /// <summary> Initializes a new instance of the <see cref="ErrorItem"/> class
        /// to contain an Outlook CUD write error.
        /// </summary>
        /// <param name="tellerixUploadError">Error pair</param>
        public ErrorItem(Pair<IOLRecord, TellerixCudResult> tellerixUploadError)
        {
            ErrorCheck.NotNull(tellerixUploadError.First, "tellerixUploadError.First");
            ErrorCheck.NotNull(tellerixUploadError.First.Id, "tellerixUploadError.First.Id");
            ErrorCheck.NotNull(tellerixUploadError.Second, "tellerixUploadError.Second");

            this.errorItemId = tellerixUploadError.First.Id.ToString();
            // The error type comes from the result's operation. An operation other than create,
            // update or delete maps to ErrorType.None.
            this.errorType = ErrorItem.GetErrorType(tellerixUploadError.Second);              
            this.displayName = ErrorItemDisplayHelper.DetermineOutlookDisplayName(tellerixUploadError.First);
            this.syncEntity = OutlookEntityMapping.GetSyncEntityType(tellerixUploadError.First.EntityType);
            // The message list is built from the result's errors in the same order, so Messages
            // and Exceptions line up index by index.
            this.messages = ErrorItem.GetExceptionMessageList(tellerixUploadError.Second.GetErrors());
            this.exceptions = tellerixUploadError.Second.GetErrors();
        }

        /// <summary> Initializes a new instance of the <see cref="ErrorItem"/> class
        /// to contain a tellerix CUD operation read error.
        /// </summary>
        /// <param name="tellerixRecordError">Error pair</param>
        public ErrorItem(Pair<ITellerixRecord, Exception> tellerixRecordError)
        {
            ErrorCheck.NotNull(tellerixRecordError.First, "tellerixRecordError.First");
            ErrorCheck.NotNull(tellerixRecordError.First.Id, "tellerixRecordError.First.Id");
            ErrorCheck.NotNull(tellerixRecordError.Second, "tellerixRecordError.Second");

            this.errorItemId = tellerixRecordError.First.Id.ToString();
            this.errorType = ErrorType.TellerixRead;
            this.displayName = ErrorItemDisplayHelper.DetermineSalesforceDisplayName(tellerixRecordError.First);
            this.syncEntity = TellerixEntityMapping.GetSyncEntityType(tellerixRecordError.First.Type);
            this.messages = ErrorItem.GetExceptionMessageList(tellerixRecordError.Second);
            this.exceptions = new List<Exception> { tellerixRecordError.Second };
        }

        /// <summary> Initializes a new instance of the <see cref="ErrorItem"/> class
        /// to contain a tellerix CUD operation write error.
        /// </summary>
        /// <param name="outlookUploadError">Error pair</param>
        public ErrorItem(Pair<ITellerixRecord, OutlookCudResult> outlookUploadError)
        {
            ErrorCheck.NotNull(outlookUploadError.First, "outlookUploadError.First");
            ErrorCheck.NotNull(outlookUploadError.First.Id, "outlookUploadError.First.Id");
            ErrorCheck.NotNull(outlookUploadError.Second, "outlookUploadError.Second");

            this.errorItemId = outlookUploadError.First.Id.ToString();
            this.errorType = ErrorItem.GetErrorType(outlookUploadError.Second);  
            this.displayName = ErrorItemDisplayHelper.DetermineSalesforceDisplayName(outlookUploadError.First);
            this.syncEntity = TellerixEntityMapping.GetSyncEntityType(outlookUploadError.First.Type);
            this.messages = ErrorItem.GetExceptionMessageList(outlookUploadError.Second.GetErrors());
            this.exceptions = outlookUploadError.Second.GetErrors();
        }

        /// <summary> Initializes a new instance of the <see cref="ErrorItem"/> class
        /// to contain a full sync failure error.
        /// </summary>
        /// <param name="entityType">Entity Type</param>
        /// <param name="exception">Exception</param>
        public ErrorItem(TellerixOlEntityType entityType, Exception exception)
        {
            ErrorCheck.NotNull(exception, "exception");

            // The entity type name is the key, so only one full-sync failure per entity can be
            // held in an ErrorCollection.
            this.errorItemId = entityType.ToString();
            this.errorType = ErrorType.FullSyncFailure;                     
            this.displayName = string.Empty;
            this.syncEntity = entityType;
            this.messages = ErrorItem.GetExceptionMessageList(exception);
            this.exceptions = new List<Exception> { exception };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorItem"/> class to represent a match error
        /// </summary>
        /// <param name="matchError">Error pair</param>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public ErrorItem(Pair<Pair<IOLRecord, ITellerixRecord>, Exception> matchError)
        {
            // Only the outer pair is checked. Null inner records or ids throw a null reference
            // exception on the lines below.
            ErrorCheck.NotNull(matchError, "matchError");

            // The key is the two ids joined without a separator. For example, ids "A1" and "B2"
            // give "A1B2".
            this.errorItemId = matchError.First.First.Id.ToString() + matchError.First.Second.Id.ToString();
            this.errorType = ErrorType.Match;
            this.displayName = ErrorItemDisplayHelper.DetermineOutlookDisplayName(matchError.First.First);
            this.syncEntity = OutlookEntityMapping.GetSyncEntityType(matchError.First.First.EntityType);
            this.messages = ErrorItem.GetExceptionMessageList(matchError.Second);
            this.exceptions = new List<Exception> { matchError.Second };
            // This keeps the mail-client id apart from the combined key, so consumers can still
            // find the local record.
            this.outlookRecordId = matchError.First.First.Id.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorItem"/> class to represent a suspicious delete
        /// </summary>
        /// <param name="suspiciousDelete">The record that was suspiciously deleted</param>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Alternative is to define own Pair Non-Generic Pair which is not any different")]
        public ErrorItem(IOLRecord suspiciousDelete)
        {
            // A suspicious delete carries no exception, so Messages and Exceptions stay null for
            // this kind of item.
            ErrorCheck.NotNull(suspiciousDelete, "suspiciousDelete");

            this.errorItemId = suspiciousDelete.Id.ToString();
            this.errorType = ErrorType.SuspiciousDelete;
            this.displayName = ErrorItemDisplayHelper.DetermineOutlookDisplayName(suspiciousDelete);
            this.syncEntity = OutlookEntityMapping.GetSyncEntityType(suspiciousDelete.EntityType);
            // The key and the mail-client record id are the same string here.
            this.outlookRecordId = this.errorItemId;
        }

        /// <summary>
        /// Gets error item id
        /// </summary>
        public string ErrorItemId
        {
            get 
            {
                return errorItemId; 
            }
        }

        /// <summary>
        /// Gets error type
        /// </summary>
        public ErrorType ErrorType
        {
            get 
            {
                return errorType; 
            }
        }

        /// <summary>
        /// Gets list of error messages
        /// </summary>
        public IList<string> Messages
        {
            get 
            {
                return messages; 
            }
        }

        /// <summary>
        /// Gets sync entity type
        /// </summary>
        public TellerixOlEntityType SyncEntity
        {
            get 
            {
                return syncEntity; 
            }
        }

        /// <summary>
        /// Gets display name
        /// </summary>
        public string DisplayName
        {
            get 
            {
                return displayName; 
            }
        }

        /// <summary> Gets Exceptions associated with this error item
        /// </summary>
        public IList<Exception> Exceptions
        {
            get 
            {
                return exceptions; 
            }
        }

        /// <summary>
        /// Gets OutlookRecordId
        /// </summary>
        public string OutlookRecordId
        {
            get
            {
                return outlookRecordId;
            }
        }    

        /// <summary> 
        /// Get exception message 
        /// </summary>
        /// <param name="ex">Exception to convert to message</param>
        /// <returns>Exception message</returns>
        private static string GetExceptionMessage(Exception ex)
        {
            ExceptionMessages errorMessages = ExceptionMessageConverter.GetExceptionErrorMessages(ex);

            return errorMessages.Message;
        }

        /// <summary>
        /// Extracts message from exceptions
        /// </summary>
        /// <param name="exceptions">List of exceptions to extract messages from</param>
        /// <returns>List of messages</returns>
        private static IList<string> GetExceptionMessageList(IList<Exception> exceptions)
        {
            // The capacity is sized to the input. An empty list gives an empty read-only list.
            List<string> messageList = new List<string>(exceptions.Count);

            foreach (Exception ex in exceptions)
            {
                messageList.Add(ErrorItem.GetExceptionMessage(ex));
            }

            // The list is returned read-only, so callers cannot change an item's messages.
            return messageList.AsReadOnly();
        }

        /// <summary>
        /// Extracts message from exceptions
        /// </summary>
        /// <param name="exception">Exceptions to extract message from</param>
        /// <returns>List of messages</returns>
        private static IList<string> GetExceptionMessageList(Exception exception)
        {
            // A single exception becomes a one-element read-only list.
            return new List<string> { ErrorItem.GetExceptionMessage(exception) }.AsReadOnly();
        }

        /// <summary> 
        /// Get ErrorType from tellerixCudError
        /// </summary>
        /// <param name="tellerixCudError">tellerixCudError</param>
        /// <returns>ErrorType</returns>
        private static ErrorType GetErrorType(TellerixCudResult tellerixCudError)
        {
            ErrorType retCode = ErrorType.None;

            switch (tellerixCudError.OperationType)
            {
                case Tellerix.Common.OperationType.Create:
                    retCode = ErrorType.TellerixCreate;
                    break;
                case Tellerix.Common.OperationType.Update:
                    retCode = ErrorType.TellerixUpdate;
                    break;
                case Tellerix.Common.OperationType.Delete:
                    retCode = ErrorType.TellerixDelete;
                    break;
            }

            return retCode;
        }

        /// <summary> 
        /// Get ErrorType from outlookCudError
        /// </summary>
        /// <param name="outlookCudError">outlookCudError</param>
        /// <returns>ErrorType</returns>
        private static ErrorType GetErrorType(OutlookCudResult outlookCudError)
        {
            ErrorType retCode = ErrorType.None;

            switch (outlookCudError.OperationType)
            {
                case Tellerix.Common.OperationType.Create:
                    retCode = ErrorType.OutlookCreate;
                    break;
                case Tellerix.Common.OperationType.Update:
                    retCode = ErrorType.OutlookUpdate;
                    break;
                case Tellerix.Common.OperationType.Delete:
                    retCode = ErrorType.OutlookDelete;
                    break;
            }

            return retCode;
        }
    }
}
