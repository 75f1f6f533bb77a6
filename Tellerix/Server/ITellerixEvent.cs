/*
 * Event record made of the shared record contract and IEvent, plus reminder and recurrence
 * members.
 */
using System;
using Tellerix.Common;

namespace Tellerix.Server
{
    public interface ITellerixEvent : ITellerixRecord, IFieldValueStore, IFormattable,IEvent
    {
        #region event specific properties

        int ReminderOffset { get; }

        TellerixEventRecurrenceData RecurrenceData { get; }

        bool IsException { get; set;}

        DateTime OriginalInstanceDateTime { get; set;}
		
        TellerixRecordId RecurrenceActivityId { get; set;}
		  #endregion
		  
		  #region Methods
		  
		  /// <summary>
		  /// ReminderOffset is get-only here, so this bool-returning method is the only member of
		  /// the interface that takes a reminder value.
		  /// </summary>
		  bool ApplyReminderOffset(int reminder, bool isAllDayEvent);
		  
		  #endregion
    }
}
