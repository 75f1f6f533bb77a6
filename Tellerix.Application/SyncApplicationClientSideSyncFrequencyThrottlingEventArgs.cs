using System;

namespace Tellerix.Application
{
    /// <summary>
    /// Argument class containing the throttling threshold and the applied sync frequency (Client/Server)
    /// </summary>
    public class SyncApplicationClientSideSyncFrequencyThrottlingEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are fixed at construction, so every handler of the event sees the same
        /// threshold and frequency.
        /// </summary>
        readonly private int threshold;
        readonly private int syncFrequency;

        /// <summary>
        /// Values are stored as given, with no range check; zero or negative numbers pass through
        /// unchanged.
        /// </summary>
        public SyncApplicationClientSideSyncFrequencyThrottlingEventArgs(int threshold, int syncFrequency)
        {
            this.threshold = threshold;
            this.syncFrequency = syncFrequency;
        }

        /// <summary>
        /// Property giving access to the throttling threshold
        /// </summary>
        public int Threshold
        {
            get { return this.threshold; }
        }

        /// <summary>
        /// Property giving access to the applied sync frequency
        /// </summary>
        public int SyncFrequency
        {
            get { return this.syncFrequency; }
        } 
    }
}
