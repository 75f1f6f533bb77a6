namespace Tellerix.Outlook
{
    using System;
    using Tellerix.Common;

    /// <summary>
    /// Provides an Outlook specific strongly typed representation of a 
    /// Salesforce Event (Calendar)<see cref="IEvent"/> 
    /// </summary>
    /// <remarks>
    /// This interface merely provides semantic strong typing for Event-specific fields.  
    /// This allows the code to recognize the difference between providing an Event and 
    /// any arbitrary value store.
    /// </remarks>
    public interface IOLEvent : IEvent, IOLRecord, IFormattable
    {
        /// <summary>
        /// Gets or sets a value indicating how long before the event start time should Outlook display a reminder for the event
        /// </summary>
        int ReminderOffset { get; set; }

        /// <summary>
        /// Gets the recurrence data associated with this event
        /// </summary>
        OLEventRecurrenceData RecurrenceData { get; }

        /// <summary>
        /// Gets or sets the plain text (not RTF) body contents of the message.
        /// </summary>
        string Body { get; set; }
    }
}
