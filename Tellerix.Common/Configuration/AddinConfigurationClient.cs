/*
 * Client proxy for the add-in configuration service: each query goes to the server through
 * ExecuteServerCall, and most answers are cached in fields until UpdateConfiguration clears them.
 * A timer started in the constructor pings the subscription every ten seconds, and when a ping
 * succeeds after a failed one it calls Subscribe again so update callbacks resume. The
 * ManualResetEvent records whether the caller wants a subscription: Subscribe sets it, Unsubscribe
 * and Dispose reset it, and SubscriptionPing skips the server call while it is reset. For boolean
 * calls a null server result is read as false.
 */
namespace Tellerix.Common.Configuration {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.ServiceModel;
    using System.Threading;

    public class AddinConfigurationClient : TellerixDuplexServiceClient<IAddInConfiguration>, IAddInConfiguration {
        /// <summary>
        /// Milliseconds, as System.Timers.Timer.Interval expects, so the timer fires every ten
        /// seconds.
        /// </summary>
        private const int SubscriptionVerificationInterval = 10000;

        /// <summary>
        /// Used as a flag shared between threads rather than for waiting: callers set or reset it,
        /// and the timer thread tests it with WaitOne(0).
        /// </summary>
        private readonly ManualResetEvent theClientExpectsToBeSubscribed = new ManualResetEvent(false);
        private readonly System.Timers.Timer theSubscriptionVerificationTimer = new System.Timers.Timer();

        #region data cache
        /// <summary>
        /// For these cache fields null means not fetched yet; a fetched false is cached as well, so
        /// each boolean query reaches the server only once until the cache is cleared.
        /// </summary>
        private bool? cacheCanUseTellerixSidePanel;
        private bool? cacheCanAddEmail;
        private bool? cacheCanAddCase;
        private EmailToCaseRoutingAddressClass[] cacheEmailToCaseRoutingAddresses;
        private string cacheAddEmailForwardingAddress;
        private bool? cacheCanAddEmailAttachments;
        private int? cacheEmailAttachmentsSizeLimit;
        private string cacheSidePanelContainerLocation;
        /// <summary>
        /// MinValue stands for not fetched, since this DateTime field is not nullable.
        /// </summary>
        private DateTime cacheLastConfigRefresh = DateTime.MinValue;
        /// <summary>
        /// Starts true so a successful first ping does not trigger a resubscribe; only a success
        /// that follows a failure does.
        /// </summary>
        private bool wasLastPollConnected = true;
        #endregion

        public AddinConfigurationClient() :
            base() {
            this.InitializeTimer();
        }

        /// <summary>
        /// After this, the next call to each cached query goes back to the server;
        /// AddInConfigurationPing and the subscription calls are not cached and are unaffected.
        /// </summary>
        public void UpdateConfiguration() {
            this.cacheCanUseTellerixSidePanel = null; // sending null to a nullable type indicates hasValue = false
            this.cacheCanAddEmail = null;
            this.cacheCanAddCase = null;
            this.cacheEmailToCaseRoutingAddresses = null;
            this.cacheAddEmailForwardingAddress = null;
            this.cacheCanAddEmailAttachments = null;
            this.cacheEmailAttachmentsSizeLimit = null;
            this.cacheLastConfigRefresh = DateTime.MinValue;
            this.cacheSidePanelContainerLocation = null;
        }

        #region IAddInConfiguration Members
        public bool CanUseTellerixSidePanel() {
            if (!this.cacheCanUseTellerixSidePanel.HasValue) {
                object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisControl) { 
                    return thisControl.CanUseTellerixSidePanel(); 
                });
                // A null result is cached as false, so it is not retried until UpdateConfiguration
                // runs.
                this.cacheCanUseTellerixSidePanel = dataResult != null && (bool)dataResult;
            }

            return this.cacheCanUseTellerixSidePanel.HasValue && this.cacheCanUseTellerixSidePanel.Value;
        }

        public bool CanAddEmail() {
            if (!this.cacheCanAddEmail.HasValue) {
                object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisControl) { 
                    return thisControl.CanAddEmail(); 
                });
                this.cacheCanAddEmail = dataResult != null && (bool)dataResult;
            }

            return this.cacheCanAddEmail.HasValue && this.cacheCanAddEmail.Value;
        }

        public bool CanAddCase() {
            if (!this.cacheCanAddCase.HasValue) {
                object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisControl) { 
                    return thisControl.CanAddCase(); 
                });
                this.cacheCanAddCase = dataResult != null && (bool)dataResult;
            }

            return this.cacheCanAddCase.HasValue && this.cacheCanAddCase.Value;
        }

        public EmailToCaseRoutingAddressClass[] EmailToCaseRoutingAddresses() {
            // Unlike the boolean queries, a null result stays null here, so the next call asks the
            // server again.
            if (this.cacheEmailToCaseRoutingAddresses == null) {
                object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisControl) { 
                    return thisControl.EmailToCaseRoutingAddresses();
                });
                // The cast expects the call to return this array type or null.
                this.cacheEmailToCaseRoutingAddresses = (EmailToCaseRoutingAddressClass[])dataResult;
            }

            return this.cacheEmailToCaseRoutingAddresses;
        }

        public string AddEmailForwardingAddress() {
            if (this.cacheAddEmailForwardingAddress == null) {
                object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisControl) {
                    return thisControl.AddEmailForwardingAddress();
                });
                this.cacheAddEmailForwardingAddress = (string)dataResult;
            }

            return this.cacheAddEmailForwardingAddress;
        }

        public bool CanAddEmailAttachments() {
            if (!this.cacheCanAddEmailAttachments.HasValue) {
                object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisControl) {
                    return thisControl.CanAddEmailAttachments();
                });
                this.cacheCanAddEmailAttachments = dataResult != null && (bool)dataResult;
            }

            return this.cacheCanAddEmailAttachments.HasValue && this.cacheCanAddEmailAttachments.Value;
        }

        public int EmailAttachmentsSizeLimit() {
            if (!this.cacheEmailAttachmentsSizeLimit.HasValue) {
                object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisControl) { 
                    return thisControl.EmailAttachmentsSizeLimit();
                });
                // A null result leaves the cache empty, so the method returns -1 and the next call
                // asks the server again.
                this.cacheEmailAttachmentsSizeLimit = (int?)dataResult;
            }

            return this.cacheEmailAttachmentsSizeLimit.HasValue ? this.cacheEmailAttachmentsSizeLimit.Value : -1;
        }

        public DateTime LastConfigRefresh() {
            // Because MinValue doubles as the not-fetched marker, a server answer of MinValue is
            // requested again on every call.
            if (this.cacheLastConfigRefresh == DateTime.MinValue) {
                object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisControl) {
                    return thisControl.LastConfigRefresh();
                });
                this.cacheLastConfigRefresh = dataResult == null ? DateTime.MinValue : (DateTime)dataResult;
            }

            return this.cacheLastConfigRefresh;
        }

        public string SidePanelContainerLocation() {
            if (this.cacheSidePanelContainerLocation == null) {
                object dataResult = this.ExecuteServerCall(delegate (IAddInConfiguration thisControl) {
                    return thisControl.SidePanelContainerLocation();
                });
                this.cacheSidePanelContainerLocation = (string)dataResult;
            }

            return this.cacheSidePanelContainerLocation;
        }

        public bool AddInConfigurationPing() {
            // Not cached: every call reaches the server.
            object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisControl) { return thisControl.AddInConfigurationPing(); });
            return dataResult != null && (bool)dataResult;
        }

        public bool Subscribe() {
            // The flag is set before the server call, so the timer's pings start as soon as a
            // subscription is requested, whatever this call returns.
            this.theClientExpectsToBeSubscribed.Set();
            object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisService) { return thisService.Subscribe(); });
            return dataResult != null && (bool)dataResult;
        }

        public bool Unsubscribe() {
            // Reset first, so timer ticks that begin afterwards skip the ping and do not
            // resubscribe.
            this.theClientExpectsToBeSubscribed.Reset();
            object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisService) { return thisService.Unsubscribe(); });
            return dataResult != null && (bool)dataResult;
        }

        public bool TheConfigurationHasBeenUpdated() {
            object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisService) { return thisService.TheConfigurationHasBeenUpdated(); });
            return dataResult != null && (bool)dataResult;
        }

        public bool SubscriptionPing() {
            // if the client is not subscribed (set by calling Subscribe or Unsubscribe) then no connection is established
            if (!this.theClientExpectsToBeSubscribed.WaitOne(0)) {
                return false;
            }

            object dataResult = this.ExecuteServerCall(delegate(IAddInConfiguration thisService) { return thisService.SubscriptionPing(); });

            // no exceptions means that we can talk to the server
            return dataResult != null && (bool)dataResult;
        }
        #endregion IAddInConfiguration Members

        #region IDisposable Members
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
        protected override void Dispose(bool disposeIt) { // make sure to call the base class for clean up
            // Managed members are released only on the disposing path; the base class runs in both
            // cases.
            if (disposeIt) {
                // Reset before stopping the timer, so a tick that starts meanwhile skips the
                // server ping.
                this.theClientExpectsToBeSubscribed.Reset();
                this.UninitializeTimer();
                // The event and the timer are disposed only after the timer has been stopped.
                this.theClientExpectsToBeSubscribed.Dispose();
                this.theSubscriptionVerificationTimer.Dispose();
            }

            base.Dispose(disposeIt);
        }

        #endregion IDisposable Members

        #region subscription and subscription pinging
        private void InitializeTimer() {
            if (!this.theSubscriptionVerificationTimer.Enabled) {
                this.theSubscriptionVerificationTimer.Elapsed += this.OnSubscriptionVerifyTimerElapsed;
                this.theSubscriptionVerificationTimer.Interval = SubscriptionVerificationInterval;
                this.theSubscriptionVerificationTimer.Start();
            }
        }

        private void UninitializeTimer() {
            if (this.theSubscriptionVerificationTimer.Enabled) {
                this.theSubscriptionVerificationTimer.Stop();
            }
        }

        private void OnSubscriptionVerifyTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e) {
            // A false from the unsubscribed state also counts as a lost connection, so the first
            // successful ping after a later Subscribe calls Subscribe once more. Example: pings
            // fail, fail, succeed; on the success wasLastPollConnected is false, so Subscribe runs
            // once, and the next success finds it true and does nothing.
            bool thisPollSuccess = this.SubscriptionPing();

            // see if the connection has been reestablished - if so, resubscribe for configuration updates
            if (thisPollSuccess && !this.wasLastPollConnected) {
                this.Subscribe();
            }

            this.wasLastPollConnected = thisPollSuccess;
        }
        #endregion
    }
}
