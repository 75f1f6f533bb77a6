using System;

namespace Tellerix.Outlook
{
    /// <summary>
    /// Event args for a change in running status.
    /// </summary>
    public class OutlookRunningStatusChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Is the Outlook App running.
        /// </summary>
        private readonly bool running;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="running">Whether the Outlook app is running.</param>
        public OutlookRunningStatusChangeEventArgs(bool running)
        {
            // True means Outlook is running, false means it stopped; the value is fixed once the
            // args are built.
            this.running = running;
        }

        /// <summary>
        /// Gets the running status.
        /// </summary>
        public bool Running
        {
            get
            {
                return running;
            }
        }
    }
}
