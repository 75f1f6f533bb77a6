using System;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Enum representing the different states of synchronization.
    /// </summary>
    public enum SyncEngineStatus
    {
        /// <summary>
        /// A state indicating that synchronization has never been executed, or that all of its information
        /// was reset:  it is in a clean state and can execute synchronization.
        /// </summary>
        NotStarted,

        /// <summary>
        /// A state indicating that syncronization is retrieving and processing the outlook changes.
        /// </summary>
        GettingOutlookChanges,

        /// <summary>
        /// A state indicating that syncronization is retrieving and processing the Salesforce changes.
        /// </summary>
        GettingSalesforceChanges,

        /// <summary>
        /// A state indicating that syncronization is matching Outlook changes with Salesforce changes.
        /// </summary>
        Matching,

        /// <summary>
        /// A state indicating that synchronization is performing conflict detection.
        /// </summary>
        DoingConflictDetection,

        /// <summary>
        /// A state indicating that syncronization is applying Outlook changes to Salesforce.
        /// </summary>
        ApplyingOutlookChanges,

        /// <summary>
        /// A state indicating that syncronization is applying Salesforce changes to Outlook.
        /// </summary>
        ApplyingSalesforceChanges,

        /// <summary>
        /// A state indicating that synchronization is complete and there are no more changes to process.
        /// </summary>
        Finished,

        /// <summary>
        /// A state indicating that synchronization has encountered errors.
        /// </summary>
        Errored,
        
        /// <summary>
        /// A state indicating that synchronization is being canceled by the user
        /// </summary>
        Canceling,

        /// <summary>
        /// A state indicating that synchronization was canceled by the user
        /// </summary>
        Canceled,
        
        /// <summary>
        /// A state indicating that synchronization encountered non-transient warnings and suspended operation
        /// </summary>
        Warning
    }
}
