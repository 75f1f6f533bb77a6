namespace Tellerix.Application
{
    using System;
    using Tellerix.Common;
    using Tellerix.Common.Factories;
    using Tellerix.Configuration.Server;
    using Tellerix.Localization;
    using Tellerix.Server;
    using Tellerix.Synchronization;
    using Tellerix.Util.Common;

    /// <summary>
    /// Provides utility methods for determining which association queues to interact with based
    /// on a tellerix synchronize mode.
    /// </summary>
    public class AssociationQueueInfoManager
    {
        private readonly log4net.ILog logger;

        private readonly LocalizedStringDictionary localizedLabels;

        private readonly IAssociationQueueInfo contactAssociationQueueInfo;

        private readonly IAssociationQueueInfo eventAssociationQueueInfo;

        private readonly IAssociationQueueInfo taskAssociationQueueInfo;

        private readonly Tellerix.Configuration.ConfigurationProvider configProvider;

        /// <summary> Creates a new AssociationQueueInfoManager instance with contact, event and task queues
        /// </summary>
        public AssociationQueueInfoManager()
            : this(new ContactAssociationQueueInfo(), new EventAssociationQueueInfo(), new TaskAssociationQueueInfo())
        {
        }

        /// <summary>
        /// Constructor to create a new manager instance.
        /// </summary>
        /// <param name="contactInfo">Instance of queue info for contact queue</param>
        /// <param name="eventInfo">Instance of queue info for event queue</param>
        /// <param name="taskInfo">Instance of queue info for task queue</param>
        public AssociationQueueInfoManager(IAssociationQueueInfo contactInfo, IAssociationQueueInfo eventInfo, IAssociationQueueInfo taskInfo)
        {
            // taskInfo gets no matching check, so a null task queue only fails later, when it is
            // used.
            ErrorCheck.NotNull(contactInfo, "contactInfo");
            ErrorCheck.NotNull(eventInfo, "eventInfo");

            // The localized labels are loaded once from the Notification section and reused for
            // every message this instance builds.
            this.logger = LoggerFactory.GetLogger(LoggerType.UI);
            this.configProvider = new Tellerix.Configuration.ConfigurationProvider();
            this.localizedLabels = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.SFOUISysTray);

            this.contactAssociationQueueInfo = contactInfo;
            this.eventAssociationQueueInfo = eventInfo;
            this.taskAssociationQueueInfo = taskInfo;
        }

        /// <summary>
        /// Gets the association queue information object based on entity type
        /// </summary>
        /// <param name="entityType">Specifies the association queue interface to return</param>
        /// <returns>The information for the provided entity</returns>
        public IAssociationQueueInfo GetAssociationQueueInfo(Tellerix.Common.Configuration.TellerixOlEntityType entityType)
        {
            // Only these three entity types have queues; any other value throws instead of
            // returning null.
            switch (entityType)
            {
                case Tellerix.Common.Configuration.TellerixOlEntityType.Contact:
                    return this.contactAssociationQueueInfo;
                case Tellerix.Common.Configuration.TellerixOlEntityType.Event:
                    return this.eventAssociationQueueInfo;
                case Tellerix.Common.Configuration.TellerixOlEntityType.Task:
                    return this.taskAssociationQueueInfo;
                default:
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} is not a valid SyncEntityType", entityType));
            }
        }

        /// <summary>
        /// Determines the changes pending in the association queue
        /// </summary>
        /// <param name="dateTime">Changes from the date provided will be returned. If no date is provided all changes serverside will be returned</param>
        /// <param name="persist">Flag to set if the link state should be persisted</param>
        /// <returns>The type of queue with pending changes</returns>
        public Configuration.Client.AssociationQueueLinkState DetermineAssociationQueueLinkState(DateTime? dateTime, bool persist)
        {
            // count the changes in the individual queues
            int contactQueueChanges = dateTime.HasValue ? contactAssociationQueueInfo.GetAssociationQueueChangesSince(dateTime.Value) : contactAssociationQueueInfo.AssociationQueueLength;
            // With a date, each queue reports only the changes since then. Without one, it reports
            // its full current length.
            int eventQueueChanges = dateTime.HasValue ? eventAssociationQueueInfo.GetAssociationQueueChangesSince(dateTime.Value) : eventAssociationQueueInfo.AssociationQueueLength;
            int taskQueueChanges = dateTime.HasValue ? taskAssociationQueueInfo.GetAssociationQueueChangesSince(dateTime.Value) : taskAssociationQueueInfo.AssociationQueueLength;

            // The count is read from each queue once, so all the branches below judge the same
            // snapshot even if the queues change meanwhile.
            this.logger.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "Contact AQ changes: {0}   Event AQ changes: {1}   Task AQ changes: {2}", contactQueueChanges, eventQueueChanges, taskQueueChanges);

            // decide which queue to display
            Configuration.Client.AssociationQueueLinkState linkState = Configuration.Client.AssociationQueueLinkState.None;

            // if only contact changes are found, link to the contact queue
            if (contactQueueChanges != 0 && eventQueueChanges == 0 && taskQueueChanges == 0)
            {
                // Exactly one non-empty queue gives a link to that queue. For example, counts of
                // 3, 0 and 0 give Contacts.
                linkState = Configuration.Client.AssociationQueueLinkState.ContactQueue;
            }
            else if (contactQueueChanges == 0 && eventQueueChanges != 0 && taskQueueChanges == 0)
            {
                linkState = Configuration.Client.AssociationQueueLinkState.EventQueue;
            }
            else if (contactQueueChanges == 0 && eventQueueChanges == 0 && taskQueueChanges != 0)
            {
                linkState = Configuration.Client.AssociationQueueLinkState.TaskQueue;
            }
            else if (contactQueueChanges != 0 || eventQueueChanges != 0 || taskQueueChanges != 0)
            {
                // Two or more non-empty queues give Generic. For example, counts of 3, 2 and 0
                // give Generic, not Contacts.
                linkState = Configuration.Client.AssociationQueueLinkState.MultipleQueues;
            }
            else
            {
                // All three counts are zero, so no queue is linked.
                linkState = Configuration.Client.AssociationQueueLinkState.None;
            }

            // The saved state is what GetLastKnownAssociationQueueUri reads later, so calling with
            // persist false leaves that link unchanged.
            if (persist)
            {
                // The setter is disposed at the end of the using block, so the new value is
                // assigned before disposal.
                using (Configuration.Client.ILocalUserInterfaceOptionsConfigurationSetter userInterfaceOptions = new Tellerix.Configuration.ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
                {
                    userInterfaceOptions.LastAssociationQueueLinkState = linkState;
                }
            }

            this.logger.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "The determined queue link state is [{0}]", System.Enum.GetName(typeof(Configuration.Client.AssociationQueueLinkState), linkState));
            return linkState;
        }

        /// <summary>
        /// Gets the sync complete with AQ message.
        /// </summary>
        /// <param name="associationQueueLinkState">Specifies whether the message should contain a link to the contact, event, task or generic queue</param>
        /// <param name="includeSyncCompleteMessage">True to include specific message denoting that the sync is complete</param>
        /// <returns>status message with the link</returns>
        public string GetSyncCompleteWithAQMessage(Configuration.Client.AssociationQueueLinkState associationQueueLinkState, bool includeSyncCompleteMessage)
        {
            this.logger.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "Determining sync complete message with [{0}] link state and includeSyncCompleteMessage [{1}].", System.Enum.GetName(typeof(Configuration.Client.AssociationQueueLinkState), associationQueueLinkState), includeSyncCompleteMessage);

            string messageToDisplay;

            // Each queue state has a variant with the sync-complete wording and one without. None,
            // and any unknown value, always gets the plain sync-complete message, whatever the
            // flag.
            switch (associationQueueLinkState)
            {
                case Configuration.Client.AssociationQueueLinkState.ContactQueue:
                    messageToDisplay = includeSyncCompleteMessage ? this.localizedLabels[LocalizedKey.AQContactChangeOnSyncCompleteMessage.ToString()] : this.localizedLabels[LocalizedKey.AQContactChangeMessage.ToString()];
                    break;
                case Configuration.Client.AssociationQueueLinkState.EventQueue:
                    messageToDisplay = includeSyncCompleteMessage ? this.localizedLabels[LocalizedKey.AQEventChangeOnSyncCompleteMessage.ToString()] : this.localizedLabels[LocalizedKey.AQEventChangeMessage.ToString()];
                    break;
                case Configuration.Client.AssociationQueueLinkState.TaskQueue:
                    messageToDisplay = includeSyncCompleteMessage ? this.localizedLabels[LocalizedKey.AQTaskChangeOnSyncCompleteMessage.ToString()] : this.localizedLabels[LocalizedKey.AQTaskChangeMessage.ToString()];
                    break;
                case Configuration.Client.AssociationQueueLinkState.MultipleQueues:
                    messageToDisplay = includeSyncCompleteMessage ? this.localizedLabels[LocalizedKey.AQGenericChangeOnSyncCompleteMessage.ToString()] : this.localizedLabels[LocalizedKey.AQGenericChangeMessage.ToString()];
                    break;
                case Configuration.Client.AssociationQueueLinkState.None:
                default:
                    // A missing key surfaces here as whatever the dictionary indexer does. Each
                    // key must exist in the Notification section.
                    messageToDisplay = this.localizedLabels[LocalizedKey.SyncCompleteMessage.ToString()];
                    break;
            }

            this.logger.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "The message to show is: {0}", messageToDisplay);
            return messageToDisplay;
        }

        /// <summary>
        /// Gets the last known association queue URL, which can be Contact, Event, Task or Generic depending
        /// on the last pending changes in the queue
        /// </summary>
        /// <param name="session">The current tellerix session</param>
        /// <returns>Last known association queue url</returns>
        public Uri GetLastKnownAssociationQueueUri(ITellerixSession session)
        {
            ErrorCheck.NotNull(session, "session");

            Uri url = null;
            // The stored state is adjusted by the entities currently set to sync, so a link saved
            // earlier is not trusted as is.
            using (Tellerix.Configuration.Client.ILocalUserInterfaceOptionsConfigurationSetter userInterfaceOptions = new Tellerix.Configuration.ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            {
                // if the sync entity configuration for the contact is disabled, adjust the requested association queue
                Configuration.Client.AssociationQueueLinkState linkState = this.AdjustLinkStateForSyncEntityConfiguration(userInterfaceOptions.LastAssociationQueueLinkState);

                // Contacts, Generic, None and any other value all fall to the contact queue
                // endpoint. Only Events and Tasks get their own page.
                switch (linkState)
                {
                    case Configuration.Client.AssociationQueueLinkState.EventQueue:
                        url = WebBrowserHelper.GetAssociationQueueUri(session, EventAssociationQueueInfo.AssociationQueueLinkEndpoint);
                        break;
                    case Configuration.Client.AssociationQueueLinkState.TaskQueue:
                        url = WebBrowserHelper.GetAssociationQueueUri(session, TaskAssociationQueueInfo.AssociationQueueLinkEndpoint);
                        break;
                    case Configuration.Client.AssociationQueueLinkState.MultipleQueues:
                    default:
                        url = WebBrowserHelper.GetAssociationQueueUri(session, ContactAssociationQueueInfo.AssociationQueueLinkEndpoint);
                        break;
                }
            }

            // The URL is passed through SanitizeUrl before logging instead of being written out
            // raw.
            this.logger.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "The last known AQ url is {0}", LogHelper.SanitizeUrl(url));
            return url;
        }

        /// <summary>
        /// Adjust the link state based on entity configuration. For example if
        /// contact sync is not enabled there is no point in linking to the 
        /// contact association queue
        /// </summary>
        /// <param name="linkState">The original link state</param>
        /// <returns>Updated link state based on configuration</returns>
        private Configuration.Client.AssociationQueueLinkState AdjustLinkStateForSyncEntityConfiguration(Configuration.Client.AssociationQueueLinkState linkState)
        {
            // All three flags are read up front, since the fallback below may need any of them.
            bool isContactSyncEnabled = this.IsEntitySyncing(Tellerix.Common.Configuration.TellerixOlEntityType.Contact);
            bool isEventSyncEnabled = this.IsEntitySyncing(Tellerix.Common.Configuration.TellerixOlEntityType.Event);
            bool isTaskSyncEnabled = this.IsEntitySyncing(Tellerix.Common.Configuration.TellerixOlEntityType.Task);

            // Link state is contact and contact sync is enabled
            if (linkState == Configuration.Client.AssociationQueueLinkState.ContactQueue)
            {
                if (isContactSyncEnabled)
                {
                    return Configuration.Client.AssociationQueueLinkState.ContactQueue;
                }
            }

            // Link state is event and event sync is enabled
            if (linkState == Configuration.Client.AssociationQueueLinkState.EventQueue)
            {
                if (isEventSyncEnabled)
                {
                    return Configuration.Client.AssociationQueueLinkState.EventQueue;
                }
            }

            // Link state is task and task sync is enabled
            if (linkState == Configuration.Client.AssociationQueueLinkState.TaskQueue)
            {
                if (isTaskSyncEnabled)
                {
                    return Configuration.Client.AssociationQueueLinkState.TaskQueue;
                }
            }

            // The fallback order is Contacts, then Events, then Tasks, then None. For example,
            // with contacts disabled and events enabled, a stored Tasks state whose task sync is
            // off becomes Events.
            if (!isContactSyncEnabled)
            {
                if (!isEventSyncEnabled)
                {
                    if (!isTaskSyncEnabled)
                    {
                        return Configuration.Client.AssociationQueueLinkState.None;
                    }

                    return Configuration.Client.AssociationQueueLinkState.TaskQueue;
                }

                return Configuration.Client.AssociationQueueLinkState.EventQueue;
            }

            // Generic or None is replaced here by the first enabled entity, so neither one
            // survives while contact sync is on.
            return Configuration.Client.AssociationQueueLinkState.ContactQueue;
        }

        /// <summary>
        /// Determines whether an entity specified is syncing
        /// </summary>
        /// <param name="entityType">Entity type to determine syncing status</param>
        /// <returns>True if the entity is syncing</returns>
        private bool IsEntitySyncing(Tellerix.Common.Configuration.TellerixOlEntityType entityType)
        {
            // Despite its name, this flag applies to whichever entity type is passed in.
            bool isContactSyncEnabled = false;

            // An entity type with no configuration counts as not syncing.
            if (configProvider.ContainsEntityType(entityType))
            {
                using (ITellerixSyncEntityConfiguration contactConfig = configProvider.GetTellerixSyncEntityConfiguration(entityType))
                {
                    if (contactConfig != null)
                    {
                        // Only directions that write to the server count. A one-way sync toward
                        // the mail client alone leaves this false.
                        if (contactConfig.SyncDirection == SyncDirection.Export ||
                            contactConfig.SyncDirection == SyncDirection.Sync)
                        {
                            isContactSyncEnabled = true;
                        }
                    }
                }
            }
            return isContactSyncEnabled;
        }
    }
}
