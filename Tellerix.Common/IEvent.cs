using System;

namespace Tellerix.Common
{
    ///<summary>
    /// Tellerix Event to Outlook Appointment converter interface
    ///</summary>
    public interface IEvent
    {

        #region Properties

        ///<summary>
        /// Flag indicating if the event is of all day type
        ///</summary>
        bool IsAllDay { get; set; }

        ///<summary>
        /// flag indicating if the event is private type
        ///</summary>
        bool IsPrivate { get; set; }
                
        ///<summary>
        /// Local date and time for event start.
        ///</summary>
        DateTime StartDate { get; set; }

        ///<summary>
        /// Duration (in minutes)
        ///</summary>
        int Duration { get; set; }

        ///<summary>
        /// True if this event has reminders defined
        ///</summary>
        bool IsReminderSet { get; set; }

        ///<summary>
        /// Subject of this event
        ///</summary>
        string Subject{ get; set;}

        /// <summary>
        /// Event type
        /// </summary>
        EventType EventType { get; set; }

        #endregion
    }
}
