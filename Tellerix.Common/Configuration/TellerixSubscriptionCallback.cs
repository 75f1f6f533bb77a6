using System;

namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// Base implementation of the ITellerixSubscriptionCallback interface. Callback components 
    /// register their handlers through SetOnConfigurationUpdate.
    /// </summary>
    public class TellerixSubscriptionCallback : ITellerixSubscriptionCallback
    {
        /// <summary>
        /// Gets or sets the TheLastTimeTheConfigurationWasUpdated.
        /// </summary>
        public DateTime TheLastTimeTheConfigurationWasUpdated { get; set; }

        /// <summary>
        /// Event to handle Configuration Updates.
        /// </summary>
        private event EventHandler OnConfigurationUpdate;

        /// <summary>
        /// Set OnConfigurationUpdate event.
        /// </summary>
        /// <param name="thisHandler">Event handler to set.</param>
        public void SetOnConfigurationUpdate(EventHandler thisHandler)
        {
            lock (this)
            {
                // Removing first means a handler passed twice is still invoked once per update.
                // Removing an absent handler does nothing.
                OnConfigurationUpdate -= thisHandler;
                OnConfigurationUpdate += thisHandler;
            }
        }

        /// <summary>
        /// This method raises an OnConfigurationUpdate event to all the subscribers who set the event.
        /// OnConfigurationUpdated method is used by the configuration change to notify the change in configuration and 
        /// notifies the subscribers.
        /// </summary>
        /// <param name="timestamp">timestamp in which the onconfigurationupdated method is called</param>
        public void OnConfigurationUpdated(DateTime timestamp)
        {
            // Set before the handlers run so they read the new timestamp.
            TheLastTimeTheConfigurationWasUpdated = timestamp; 
            EventHandler handler;
            
            lock (this)
            {
                // Delegates are immutable, so this snapshot ignores later registrations, and the
                // handlers run outside the lock.
                handler = OnConfigurationUpdate;
            }

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
