/*
 * Opens duplex channels to the configuration service over named pipes, with a callback object
 * through which the service reports configuration updates. InstantiateChannelFactory passes the
 * factory whatever callback InitializeCallback last built, and addresses the endpoint as the
 * bootstrap base string followed by the contract type's name. Updates arriving on the callback are
 * raised to the handlers of OnConfigurationUpdated, whose handler list is changed with
 * compare-and-swap loops instead of a lock.
 */
namespace Tellerix.Common.Configuration {
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public class TellerixDuplexServiceClient<T> : TellerixServiceClient<T, DuplexChannelFactory<T>> {
        private TellerixSubscriptionCallback theCurrentCallback;
        private EventHandler theConfigurationUpdatedEvent;

        public TellerixDuplexServiceClient() {}

        protected event EventHandler OnConfigurationUpdated {
            add {
                EventHandler previousEvent;
                EventHandler referenceEvent = this.theConfigurationUpdatedEvent;

                // interlocked exchange to allow thread-safety, but without locking for a frequently used API
                // http://msdn.microsoft.com/en-us/library/ms228964.aspx
                do {
                    previousEvent = referenceEvent;
                    EventHandler newConfigurationUpdatedEvent = (EventHandler) Delegate.Combine(previousEvent, value);
                    // The new delegate is published only if the field still holds the value read;
                    // if another thread changed it, the loop retries with the fresh value.
                    referenceEvent = System.Threading.Interlocked.CompareExchange(ref this.theConfigurationUpdatedEvent, newConfigurationUpdatedEvent, previousEvent);
                } while (referenceEvent != previousEvent);
            }
            remove {
                // interlocked exchange to allow thread-safety, but without locking for a frequently used API
                // http://msdn.microsoft.com/en-us/library/ms228964.aspx
                EventHandler previousEvent;
                EventHandler referenceEvent = this.theConfigurationUpdatedEvent;

                do {
                    previousEvent = referenceEvent;
                    // Delegate.Remove returns null once the last handler is gone, which leaves the
                    // event empty.
                    EventHandler newConfigurationUpdatedEvent = (EventHandler) Delegate.Remove(previousEvent, value);
                    referenceEvent = System.Threading.Interlocked.CompareExchange(ref this.theConfigurationUpdatedEvent, newConfigurationUpdatedEvent, previousEvent);
                } while (referenceEvent != previousEvent);
            }
        }

        /// <summary>
        /// Removing before adding means repeated calls with the same handler do not stack duplicate
        /// registrations.
        /// </summary>
        public void SetOnConfigurationUpdated(EventHandler thisHandler) {
            lock (this) {
                this.OnConfigurationUpdated -= thisHandler;
                this.OnConfigurationUpdated += thisHandler;
            }
        }

        protected override void ClearCallback() {
            // Only drops the reference; the next InitializeCallback creates a fresh callback.
            this.theCurrentCallback = null;
        }

        protected override void InitializeCallback() {
            this.theCurrentCallback = new TellerixSubscriptionCallback();
            this.theCurrentCallback.SetOnConfigurationUpdate(new EventHandler(this.OnCallbackConfigurationUpdated));
        }

        protected override void InstantiateChannelFactory() {
            NetNamedPipeBinding theBinding = new NetNamedPipeBinding();
            theBinding.OpenTimeout = new TimeSpan(0, 0, 0, 10, 0); // ten seconds
            theBinding.CloseTimeout = new TimeSpan(0, 0, 0, 10, 0); // ten seconds

            // For T = IAddInConfiguration the address ends in "IAddInConfiguration".
            this.TheFactory = new DuplexChannelFactory<T>(this.theCurrentCallback, theBinding,
                new EndpointAddress(BootstrapConfiguration.Instance.TellerixApplicationServiceBaseCommunicationsConnectionString +
                typeof(T).Name));
        }

        private void OnCallbackConfigurationUpdated(object sender, EventArgs e) {
            EventHandler ourEvent;
            lock (this) {
                // The handler list is copied to a local, so a concurrent removal cannot make it
                // null between the check and the call.
                ourEvent = this.theConfigurationUpdatedEvent;
            }

            if (ourEvent != null) {
                // Handlers see this client as sender and EventArgs.Empty, not the callback's own
                // sender and arguments.
                ourEvent(this, EventArgs.Empty);
            }
        }
    }
}
