/*
 * Owns the add-in's configuration client and keeps its cache in step with the server. Construction
 * sets up logging, creates the caching client, registers for configuration-updated notifications
 * on a subscription client, subscribes, and starts a one-minute timer. A notification empties the
 * client's cache and then passes the event on to handlers registered through
 * SetOnConfigurationUpdated. Each timer tick pings the configuration service while the
 * subscription is connected. Dispose stops the timer before unsubscribing and disposing both
 * clients.
 */
#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Timers;
using Tellerix.Common.Configuration;
using Tellerix.Common.Exceptions;
using Tellerix.Common.Factories;
using log4net;
using System.IO;
using Tellerix.Util;

namespace Tellerix.AddinCommon
{
    /// <summary>
    /// Provides Addin Configuration to callers who don't wanna stumble around for the bootstrap configuration - which we assume is up by the time
    /// these guys need to bootstrap!
    /// </summary>
    public sealed class AddinConfigurationProvider : IAddinConfigProvider, IDisposable
    {
        private const int interfaceVerificationInterval = 60000; // 1 minute
        private ILog logger;
        
        private AddinConfigurationClient addinConfig;
        private TellerixSubscriptionServiceClient subscriptionClient;
        /// <summary>
        /// Created along with the provider; InitializeTimer only wires and starts it.
        /// </summary>
        private Timer theInterfaceVerificationTimer = new Timer();

        public AddinConfigurationProvider()
        {
            logger = InitializeLoggerFactory();

            addinConfig = new AddinConfigurationClient();

            subscriptionClient = new TellerixSubscriptionServiceClient();
            // The handler is attached before Subscribe, so it is already in place once the
            // subscription is active.
            subscriptionClient.SetOnConfigurationUpdated(SubscriptionClient_OnConfigurationUpdated);
            subscriptionClient.Subscribe();

            InitializeTimer();
            
        }

        internal static ILog InitializeLoggerFactory()
        {
            // The logger factory is shared, so only the first caller configures it; later calls
            // just fetch the add-in logger.
            if (!LoggerFactory.Initialized)
            {
                // The log settings path is resolved relative to this assembly's folder;
                // UnescapeDataString turns escapes such as %20 back into spaces so such folder
                // names resolve.
                UriBuilder uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string dir = Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
                LoggerFactory.Initialize(Path.Combine(dir, BootstrapConfiguration.Instance.AddinLogSettingFilePath), BootstrapConfiguration.Instance.UserBaseDirectory);
            }

            return LoggerFactory.GetLogger(LoggerType.Addin);
        }

        #region Public Members

        /// <summary>
        /// This event is fired when configuration has changed.
        /// </summary>
        private event EventHandler OnConfigurationUpdated;

        /// <summary>
        /// returns the current cached configuration
        /// </summary>
        public IAddInConfiguration Configuration
        {
            // Returns the same client every time, so callers share its cache and see every refresh
            // made through this provider.
            get { return addinConfig; }
        }

        /// <summary>
        /// Grab a whole new set of configuration values. Assume that configuration has changed.
        /// </summary>
        public void RefreshConfiguration()
        {
            // Only empties the cache; new values are fetched on the next read of each setting.
            addinConfig.UpdateConfiguration();
        }

        public void SetOnConfigurationUpdated(EventHandler thisHandler)
        {
            lock(this)
            {
                // Removing before adding means a handler passed in twice is still invoked once per
                // update.
                OnConfigurationUpdated -= thisHandler;
                OnConfigurationUpdated += thisHandler;
            }
        }

        #endregion


        #region Private Stuff

        /// <summary>
        /// Called when we get a new configuration.
        /// </summary>
        private void SubscriptionClient_OnConfigurationUpdated(object sender, EventArgs e)
        {
            // The cache is cleared before handlers run, so a handler that reads Configuration gets
            // fresh server values.
            RefreshConfiguration();
            EventHandler e2;
            lock (this)
            {
                // The handler list is copied under the lock and invoked outside it, so handlers
                // run without the lock held and a registration made meanwhile applies from the
                // next update.
                e2 = OnConfigurationUpdated;
            }
            if (e2 != null)
            {
                e2(sender, e);
            }
        }

        /// <summary>
        /// Initialize the Timer to detect interface invalid errors.
        /// </summary>
        private void InitializeTimer()
        {
            // The Enabled check stops a second call from attaching the Elapsed handler again.
            if (!theInterfaceVerificationTimer.Enabled)
            {
                theInterfaceVerificationTimer.Elapsed += new ElapsedEventHandler(OnInterfaceVerifyTimerElapsed);
                theInterfaceVerificationTimer.Interval = interfaceVerificationInterval;
                theInterfaceVerificationTimer.Start();
            }
        }

        /// <summary>
        /// Uninitialize Timer related data
        /// </summary>
        private void UninitializeTimer()
        {
            if (theInterfaceVerificationTimer.Enabled)
            {
                theInterfaceVerificationTimer.Stop();
            }
        }

        /// <summary>
        /// Callback for when we get bad interface!
        /// </summary>
        private void OnInterfaceVerifyTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (subscriptionClient != null)
            {
                // The ping result is discarded; making the call is the point.
                if (subscriptionClient.IsConnected)
                {
                    if (addinConfig != null)
                    {
                        addinConfig.AddInConfigurationPing();
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members

        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
        private void Dispose(Boolean disposeIt)
        {
            if (disposeIt)
            {
              
                if (subscriptionClient != null)
                {
                    try
                    {
                        // Unsubscribe failures are logged and swallowed so disposal carries on,
                        // and the finally disposes the subscription client either way.
                        subscriptionClient.Unsubscribe();
                    }
                    catch
                    {
                        logger.Warn("Got an error unsubscribing on Dispose.");
                    }
                    finally
                    {
                        subscriptionClient.Dispose();
                    }
                }
                if (addinConfig != null)
                {
                    addinConfig.Dispose();
                }
                
            }

        }

        public void Dispose()
        {
            // The timer is stopped first, so no further ticks ping clients that are being
            // disposed.
            UninitializeTimer();

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
