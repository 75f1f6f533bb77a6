using Tellerix.Configuration.Server;
using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// Indicates if the Quick Association wizard should auto-open if there are data in one or more association queues
    /// </summary>
    public enum AssociationQueueLinkState
    {
        /// <summary>
        /// Auto association suppressed
        /// </summary>
        None = 0,
        /// <summary>
        /// Auto association is for the contact queue
        /// </summary>
        ContactQueue = 1,
        /// <summary>
        /// Auto association is for the event queue
        /// </summary>
        EventQueue = 2,
        /// <summary>
        /// Auto association for the contact, event and task queues
        /// </summary>
        MultipleQueues = 3,
        /// <summary>
        /// Auto association for the task queue
        /// </summary>
        TaskQueue = 4
    }
}
