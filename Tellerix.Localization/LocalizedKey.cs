namespace Tellerix.Localization
{
    /// <summary>
    /// Label keys looked up by name (ToString) in the localized sections.
    /// </summary>
    public enum LocalizedKey
    {
        AQContactChangeMessage,
        AQContactChangeOnSyncCompleteMessage,
        AQEventChangeMessage,
        AQEventChangeOnSyncCompleteMessage,
        AQGenericChangeMessage,
        AQGenericChangeOnSyncCompleteMessage,
        AQTaskChangeMessage,
        AQTaskChangeOnSyncCompleteMessage,
        ContactFullName,
        NoContactName,
        NoEventDescription,
        NoTaskDescription,
        SyncCompleteMessage
    }
}
