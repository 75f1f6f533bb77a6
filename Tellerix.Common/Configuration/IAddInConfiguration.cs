using System;
using System.ServiceModel;

namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// An interface used over service boundries.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ITellerixSubscriptionCallback))]
    public interface IAddInConfiguration
    {
        /// <summary>
        /// Get the unique email to case address.
        /// </summary>
        [OperationContract]
        string AddEmailForwardingAddress();

        /// <summary>
        /// Determins if the current user can add email.
        /// </summary>
        [OperationContract]
        bool CanAddEmail();

        /// <summary>
        /// Determins if the current user can add cases.
        /// </summary>
        [OperationContract]
        bool CanAddCase();

        /// <summary>
        /// Determins if the CanUseTellerixSidePanel is enabled.
        /// </summary>
        [OperationContract]
        bool CanUseTellerixSidePanel();

        /// <summary>
        /// Get all of the email to case forwarding addresses.
        /// </summary>
        [ServiceKnownType(typeof(EmailToCaseRoutingAddressClass))]
        [OperationContract]
        EmailToCaseRoutingAddressClass[] EmailToCaseRoutingAddresses();

        /// <summary>
        /// Determins if the current user can add email attachments.
        /// </summary>
        [OperationContract]
        bool CanAddEmailAttachments();

        /// <summary>
        /// Determins the current upload file size limit.
        /// </summary>
        [OperationContract]
        int EmailAttachmentsSizeLimit();

        /// <summary>
        /// Like every operation here, this runs inside the session the contract requires. The
        /// binding must therefore support sessions and a duplex callback, and the caller's channel
        /// must implement ITellerixSubscriptionCallback.
        /// </summary>
        [OperationContract]
        DateTime LastConfigRefresh();

        /// <summary>
        /// WCF derives the operation's action from the method name when OperationContract sets no
        /// Name. Renaming this method changes the wire contract and breaks clients built against
        /// the old name.
        /// </summary>
        [OperationContract]
        string SidePanelContainerLocation();

        /// <summary>
        /// Test the connection to the add in.
        /// </summary>
        [OperationContract]
        bool AddInConfigurationPing();

        /// <summary>
        /// Determins is the configuration has updated.
        /// </summary>
        [OperationContract]
        bool TheConfigurationHasBeenUpdated();

        /// <summary>
        /// Subscribe to receive updates from AddInSubscription.
        /// </summary>
        [OperationContract]
        bool Subscribe();

        /// <summary>
        /// Unsubscribe to receive updates from AddInSubscription.
        /// </summary>
        [OperationContract]
        bool Unsubscribe();

        /// <summary>
        /// SubscribPing to receive updates from AddInSubscription.
        /// </summary>
        [OperationContract]
        bool SubscriptionPing();
    }
}
