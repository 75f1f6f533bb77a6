using System;

namespace Tellerix.Common
{
    ///<summary>
    /// Tellerix Task to Outlook task converter interface
    ///</summary>
    public interface ITask
    {
        #region Properties

        /// <summary>
        /// Tasks Due date
        /// </summary>
        DateTime DueDate { get; set; }

        /// <summary>
        /// Flag to know if due date is set
        /// </summary>
        bool IsDueDateSet { get; }

        /// <summary>
        /// Flag indicating if the task is complete
        /// </summary>
        bool IsComplete { get; set; }

        /// <summary>
        /// is reminder on?
        /// </summary>
        bool IsReminderSet { get; set; }
        
        /// <summary>
        /// Reminder date and time.  
        /// </summary>
        DateTime Reminder { get; set; }

        /// <summary>
        /// Subject of the task
        /// </summary>
        string Subject { get; set; }

        /// <summary>
        /// flag to indicate if its a recurring tasks which is not supported for v1
        /// </summary>
        bool IsRecurring { get; set; }

        /// <summary>
        /// Tasks status - equivalent to TELLERIX constant. like WAITING ON [ENUM -> TaskWaitingOn]/ CALL DECLINED [ENUM -> TaskCallDisposition]
        /// </summary>
        /// <remarks>
        /// TaskActivityStatus in OL
        /// </remarks>
        string Status { get; set; }

        /// <summary>
        /// Priority as Low, Medium or High
        /// </summary>
        string Priority { get; set; }     
        #endregion
    }
}
