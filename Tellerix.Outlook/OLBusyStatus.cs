namespace Tellerix.Outlook
{
    /// <summary>
    /// Outlook busy status values of an event. None lies past the highest Outlook value
    /// (see OLEvent.InvalidOLBusyStatus) and marks a status Outlook does not have.
    /// </summary>
    public enum OLBusyStatus
    {
        Free = 0,
        Tentative = 1,
        Busy = 2,
        OutOfOffice = 3,
        None = 4
    }
}
