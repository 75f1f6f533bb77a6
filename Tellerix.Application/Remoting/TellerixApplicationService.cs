using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using log4net;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Configuration;
using Tellerix.Server;

namespace Tellerix.Application.Remoting
{
    /// <summary>
    /// The TellerixApplicationService provides remoting services to all EldeDex Add-In components.
    /// 
    /// When components are added to this Add-In, they will access the TellerixApplicationService using a callback object that implements
    /// the ITellerixSubscriptionCallback interface.  This object is maintained in the subscribedListeners list.
    /// 
    /// When components exit, they will call Unsubscribe, which will remove the client's callback object from the
    /// subscribedListeners list.
    /// 
    /// When configuration changes are needed, the TellerixApplicationService will call ConfigurationHasBeenUpdated on each
    /// object in the subscribedListeners list.  At that point, if configuration needs to be re-read, the component can
    /// access the new configuration from the local configuration cache.
    /// </summary>
    [ServiceBehavior(
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        InstanceContextMode = InstanceContextMode.Single
    )]
    public class TellerixApplicationService : IAddInConfiguration, IApplicationControl
    {
        /// <summary>
        /// Logging object for this class.
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// List of callback objects subscribed to this Remoting Service.  This does not represent the entire client list
        /// at any given time, it maintains a list of connections to be updated when the configuration changes.
        /// </summary>
        private static readonly List<ITellerixSubscriptionCallback> subscribedListeners = new List<ITellerixSubscriptionCallback>();

        /// <summary>
        /// Constructor.  Initializes the logger and the local TellerixSession.
        /// </summary>
        public TellerixApplicationService()
        {
            // Both the session and the listener list are static, so creating a service instance
            // forgets any session and drops every existing subscriber; components must call
            // Subscribe again to be notified.
            TellerixSession = null;
            subscribedListeners.Clear();
            logger = LoggerFactory.GetLogger(LoggerType.Addin);
            logger.Debug("Creating TellerixApplicationService");
        }

        /// <summary>
        /// Gets or sets the tellerix session.
        /// </summary>
        /// <value>The tellerix session.</value>
        public static ITellerixSession TellerixSession { get; set; }        

        /// <summary>
        /// Indicate the Configuration has been changed, and AddIn components need to update.
        /// </summary>
        public bool TheConfigurationHasBeenUpdated()
        {
            // Configuration Changes need to be communicated dynamically to Add-In Components (always enabled)

            List<ITellerixSubscriptionCallback> failedConnections = new List<ITellerixSubscriptionCallback>();
            // Only channels in the Opened state are notified. Any other state, including Created,
            // marks the subscriber for removal, so a client that is not yet open at broadcast time
            // is dropped and must subscribe again.
            foreach (ITellerixSubscriptionCallback subscriber in subscribedListeners.ToList())
            {
                // Every entry comes from GetCallbackChannel in Subscribe, and those callback
                // channels implement ICommunicationObject, so this cast holds for each listener.
                try
                {
                    CommunicationState clientState = ((ICommunicationObject)subscriber).State;
                    if (clientState == CommunicationState.Opened)
                    {
                        // Send an update to the external clients
                        subscriber.OnConfigurationUpdated(DateTime.Now);
                    }
                    else
                    {
                        // Have to remove the connection outside the loop, since
                        // we iterate through the collection, so make a list of
                        // items to remove.
                        failedConnections.Add(subscriber);
                    }
                }
                catch (Exception e) when (e is CommunicationException || e is TimeoutException)
                {
                    logger.Warn("Configuration update to a subscriber failed.", e);
                    failedConnections.Add(subscriber);
                }
            }

            // Now remove the items we don't care about.
            foreach (ITellerixSubscriptionCallback subscriber in failedConnections)
            {
                subscribedListeners.Remove(subscriber);                
            }

            // True is returned even when there are no subscribers or some were dropped; the value
            // does not report delivery.
            return true;
        }

        /// <summary>
        /// Subscription request sent from an AddIn component.
        /// </summary>

        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
        public bool Subscribe()
        {
            try
            {
                // OperationContext.Current exists only during a WCF operation. Any failure to
                // obtain the channel is caught below and reported as false, with the client left
                // unregistered.
                ITellerixSubscriptionCallback client = OperationContext.Current.GetCallbackChannel<ITellerixSubscriptionCallback>();

                // Allow components to reconnect/re-subscribe w/o causing an exception
                if (!subscribedListeners.Contains(client))
                {
                    subscribedListeners.Add(client);
                }

                // Update the client's config at the instant of subscription to ensure
                // that new clients and newly restarted clients are current.
                // (We need to make sure that they aren't currently running.)
                if (TellerixSession != null)
                {
                    // The immediate push is made only when a session is set and the channel is
                    // already Opened. A client that is not open yet stays in the list, and it is
                    // removed at the next broadcast if it is still not Opened.
                    CommunicationState clientState = ((ICommunicationObject)client).State;
                    if (clientState == CommunicationState.Opened)
                    {
                        client.OnConfigurationUpdated(DateTime.Now);
                    }
                    else
                    {
                        logger.Info("WARNING: not able to update our newly-connected client (Communications may not have initialized yet).");
                    }                    
                }

                // True means the client is registered, not that it received an update.
                return true;
            }
            catch (Exception e)
            {
                logger.Error("Subscribe failed.", e);
                return false;
            }
        }

        /// <summary>
        /// Unsubscription request sent from an AddIn component.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
        public bool Unsubscribe()
        {
            try
            {
                ITellerixSubscriptionCallback client = OperationContext.Current.GetCallbackChannel<ITellerixSubscriptionCallback>();
                // Unsubscribing a client that was never registered is not an error and still
                // returns true.
                if (subscribedListeners.Contains(client))
                {
                    subscribedListeners.Remove(client);
                }
                return true;
            }
            catch (Exception e)
            {
                logger.Error("Unsubscribe failed.", e);
                return false;
            }
        }

        /// <summary>
        /// Validate connectivity
        /// </summary>
        public bool SubscriptionPing()
        {
            // The result carries no data. Only the completed round trip matters to the caller.
            return true;
        }

        /// <summary>
        /// Each admin option query opens its own configuration object and disposes it before
        /// returning, so no configuration object outlives a call.
        /// </summary>
        public bool CanAddEmail()
        {
            // Open the global configuration
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Server.ITellerixAdminOptionsConfiguration cfg = provider.GetTellerixAdminOptionsConfiguration())
            {
                bool canAdd = cfg.CanAddEmail;
                this.logger.Debug("Received Remoting call for CanAddEmail: " + canAdd.ToString());
                return canAdd;
            }
        }

        public bool CanAddCase()
        {
            // Open the global configuration
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Server.ITellerixAdminOptionsConfiguration cfg = provider.GetTellerixAdminOptionsConfiguration())
            {
                bool canAdd = cfg.CanAddCase;
                this.logger.Debug("Received Remoting call for CanAddCase: " + canAdd.ToString());
                return canAdd;
            }
        }

        public bool CanUseTellerixSidePanel()
        {
            // Open the global configuration
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Server.ITellerixAdminOptionsConfiguration cfg = provider.GetTellerixAdminOptionsConfiguration())
            {
                bool canUse = cfg.CanUseSidePanel;
                this.logger.Debug("Received Remoting call for CanUseTellerixSidePanel: " + canUse.ToString());
                return canUse;
            }
        }

        public EmailToCaseRoutingAddressClass[] EmailToCaseRoutingAddresses()
        {
            logger.Debug("Received Remoting call for EmailToCaseRoutingAddresses");

            // Open the global configuration
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Server.ITellerixAdminOptionsConfiguration cfg = provider.GetTellerixAdminOptionsConfiguration())
            {
                // A missing configuration or a missing address list yields an empty array, never
                // null, so callers can enumerate the result without checking.
                if ((cfg == null) || (cfg.EmailToCaseRoutingAddresses == null))
                {
                    return new EmailToCaseRoutingAddressClass[0];
                }
                else
                {
                    // The entries are wrapped and turned into an array before the using block
                    // disposes cfg.
                    List<EmailToCaseRoutingAddressClass> addrList = new List<EmailToCaseRoutingAddressClass>();
                    foreach (IEmailToCaseRoutingAddress thisAddr in cfg.EmailToCaseRoutingAddresses)
                    {
                        addrList.Add(new EmailToCaseRoutingAddressClass(thisAddr));
                    }
                    return addrList.ToArray();
                }
            }
        }

        public string AddEmailForwardingAddress()
        {
            logger.Debug("Received Remoting call for AddEmailForwardingAddress");

            // Open the global configuration
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Server.ITellerixAdminOptionsConfiguration cfg = provider.GetTellerixAdminOptionsConfiguration())
            {
                return cfg.AddEmailForwardingAddress;
            }
        }

        public bool CanAddEmailAttachments()
        {
            logger.Debug("Received Remoting call for CanAddEmailAttachments");

            // Open the global configuration
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Server.ITellerixAdminOptionsConfiguration cfg = provider.GetTellerixAdminOptionsConfiguration())
            {
                return cfg.CanAddEmailAttachments;
            }
        }        

        public int EmailAttachmentsSizeLimit()
        {
            logger.Debug("Received Remoting call for EmailAttachmentsSizeLimit");

            // Open the global configuration
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Server.ITellerixAdminOptionsConfiguration cfg = provider.GetTellerixAdminOptionsConfiguration())
            {
                return cfg.EmailAttachmentsSizeLimit;
            }
        }

        public DateTime LastConfigRefresh()
        {
            logger.Debug("Received Remoting call for LastConfigRefresh");

            // Open the global configuration
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Server.ITellerixAdminOptionsConfiguration cfg = provider.GetTellerixAdminOptionsConfiguration())
            {
                return cfg.LastConfigRefresh;
            }
        }

       /// <summary>
       /// This value is shared by all instances. It stays empty until
       /// SetDefaultSidePanelContainerLocation is called, and whatever is passed there, null
       /// included, is returned as is.
       /// </summary>
       private static string theDefaultSidePanelContainerLocation = string.Empty;

       public static void SetDefaultSidePanelContainerLocation(string thisSidePanelContainerLocation)
       {
           theDefaultSidePanelContainerLocation = thisSidePanelContainerLocation;
       }
       
       public string SidePanelContainerLocation()
        {
            // TellerixSession is set when the master is running via the Remoting instantiation.
            // Otherwise we want to resort to the static (default) value for when
            // this is instantiated locally within the interop.exe
            if (TellerixSession != null) 
            {
                // When a session is set, the URL is built from it on every call and the static
                // default is ignored.
                return WebBrowserHelper.GetSidePanelContainerUrl(TellerixSession).ToString();
            }
            // Otherwise, use the static default value.
            return theDefaultSidePanelContainerLocation;
        }    

        /// <summary>
        /// Validate connectivity
        /// </summary>
        public bool AddInConfigurationPing()
        {
            return true;
        }

        /// <summary>
        /// Launches the settings wizard if it has not been shown yet.
        /// </summary>
        public bool LaunchFirstTimeWizard()
        {
            logger.Debug("Received Remoting call for LaunchFirstTimeWizard");

            //Open the user preferences configuration
            bool launched = false;
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Client.ILocalUserInterfaceOptionsConfigurationSetter client = provider.GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                // WizardShown is set only after ShowSettings returns, and only when the tray view
                // exists. A call made before the tray form is created leaves the flag false, so a
                // later call can still launch the wizard.
                if (client.WizardShown == false)
                {
                    ISysTrayView view = Program.SysTrayView;
                    if (view != null)
                    {
                        logger.Debug("Launching Setting Wizard");
                        view.ShowSettings();
                        client.WizardShown = true;
                        launched = true;
                    }
                    else
                    {
                        logger.Debug("System Tray form is still null");
                    }
                }
                else
                {
                    logger.Debug("Not launching Setting Wizard as already shown once");
                }
            }

            return launched;
        }

        /// <summary>
        /// This call only sets the email fix-needed flag in the message-class configuration. It
        /// always returns true.
        /// </summary>
        public bool StartLandanorSendAndAddWatch()
        {
            logger.Debug("Received Remoting call for StartLandanorSendAndAddWatch");

            bool success = true;
            ConfigurationProvider provider = new ConfigurationProvider();
            using (Tellerix.Configuration.Client.MessageClassConfig config = provider.GetMessageClassConfig())
            {
                config.SetFixNeeded(TellerixOlEntityType.SentItem, true);
            }

            return success;
        }
    }
}
