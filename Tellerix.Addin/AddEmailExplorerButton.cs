namespace Tellerix.Addin
{
    using System.Diagnostics.CodeAnalysis;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.Common.Configuration;

    /// <summary>
    /// Class used to represent an Explorer button that performs the AddEmail to
    /// Salesforce operation. This class extends the base explorer button class to 
    /// share the execute method.
    /// </summary>
    public class AddEmailExplorerButton : AddExplorerButton
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddEmailExplorerButton"/> class.
        /// </summary>
        /// <param name="configProvider">The configuration provider.</param>
        /// <param name="logger">The logger.</param>
        public AddEmailExplorerButton(IAddinConfigProvider configProvider, ILog logger)
        {
            this.configProvider = configProvider;
            this.logger = logger;
        }

        /// <summary>
        /// Gets the email feature, which identifies the type of email.
        /// </summary>
        /// <value>The email feature.</value>
        public override EmailFeature EmailFeature
        {
            get
            {
                return EmailFeature.AddEmailToSalesforce;
            }
        }

        /// <summary>
        /// Gets the email address used to add the email. This email will be forwarded
        /// to the end user's Salesforce email.
        /// </summary>
        /// <value>The email address.</value>
        public override string EmailAddress
        {
            get
            {
                // With no configuration loaded, the address is empty and CanAddEmail therefore
                // reports false.
                if (this.configProvider.Configuration == null)
                {
                    return string.Empty;
                }
                else
                {
                    return this.configProvider.Configuration.AddEmailForwardingAddress();
                }
            }
        }

        /// <summary>
        /// Gets the value indicating whether the email button can be used to add email
        /// to Salesforce. The button may not be able to be used given the admin configuration,
        /// the permission of the use, or the service status.
        /// </summary>
        /// <value><c>true</c> if the button can be used; otherwise, <c>false</c>.</value>
        public override bool CanAddEmail
        {
            get
            {
                // The checks short-circuit in order, so a null Configuration is caught before any
                // member is read. The button is also off whenever the side panel is enabled.
                return CanAddWithRetry(() => this.configProvider.Configuration != null
                    && this.configProvider.Configuration.CanAddEmail() 
                    && !this.configProvider.Configuration.CanUseTellerixSidePanel()
                    && !string.IsNullOrEmpty(this.EmailAddress));
            }
        }

        /// <summary>
        /// Executes the specified explorer.
        /// </summary>
        /// <param name="explorer">The explorer.</param>
        /// <param name="configProvider">The configuration provider.</param>
        /// <param name="userInterfaceHelper">The UI helper for showing alerts.</param>
        /// <param name="logger">The logger.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031",
            Justification = "Need to catch all Outlook exceptions")]
        public static new void Execute(
            Explorer explorer,
            IAddinConfigProvider configProvider,
            IUIHelper userInterfaceHelper,
            ILog logger)
        {
            // The Add Email feature ignores the routing name, so null is accepted here.
            AddExplorerButton button = GetExplorerButton(configProvider, logger, EmailFeature.AddEmailToSalesforce, null);

            button.Execute(explorer, userInterfaceHelper);
        }
    }
}
