namespace Tellerix.Addin
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using log4net;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.Common.Configuration;

    /// <summary>
    /// Class used to represent an Explorer button that performs the AddEmail to Case
    /// operation. This is different than the other explorer buttons, since it supports
    /// many variations on a feature - the way the email is sent affects which Case
    /// routing address to use.
    /// 
    /// This class extends the base explorer button class to share the execute method.
    /// </summary>
    public class AddCaseExplorerButton : AddExplorerButton
    {
        /// <summary>
        /// The name of the routing address
        /// </summary>
        private string routingName;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddCaseExplorerButton" /> class.
        /// </summary>
        /// <param name="configProvider">The configuration provider.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="routingName">The routing name.</param>
        public AddCaseExplorerButton(IAddinConfigProvider configProvider, ILog logger, string routingName)
        {
            this.configProvider = configProvider;
            this.logger = logger;
            this.routingName = routingName;
        }

        /// <summary>
        /// Gets the email feature, which identifies the type of email.
        /// </summary>
        /// <value>The email feature.</value>
        public override EmailFeature EmailFeature
        {
            get
            {
                return EmailFeature.AddEmailToCase;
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
                // Routing addresses are matched by exact name. If a name is listed more than once,
                // the first match wins, and if it is missing the result is null.
                IEnumerable<string> addresses =
                    from x
                    in this.configProvider.Configuration.EmailToCaseRoutingAddresses()
                    where (x.name == routingName)
                    select x.emailAddress;

                return addresses.FirstOrDefault();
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
                // The lambda runs inside CanAddWithRetry, so a remoting failure while reading
                // either the permission or the address is retried. A missing routing address
                // disables the button.
                return CanAddWithRetry(() => this.configProvider.Configuration.CanAddCase() && !string.IsNullOrEmpty(this.EmailAddress));
            }
        }

        /// <summary>
        /// Executes the specified explorer.
        /// </summary>
        /// <param name="explorer">The Explorer.</param>
        /// <param name="configProvider">The configuration provider.</param>
        /// <param name="userInterfaceHelper">The UI helper.</param>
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
            // The routing name passed here is null, so GetExplorerButton throws
            // ArgumentNullException. Only the overload that takes emailName can actually run.
            AddExplorerButton button = GetExplorerButton(configProvider, logger, EmailFeature.AddEmailToCase, null);

            button.Execute(explorer, userInterfaceHelper);
        }

        /// <summary>
        /// Executes the specified explorer.
        /// </summary>
        /// <param name="explorer">The Explorer.</param>
        /// <param name="configProvider">The configuration provider.</param>
        /// <param name="userInterfaceHelper">The UI helper.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="emailName">The routing name.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031",
            Justification = "Need to catch all Outlook exceptions")]
        public static new void Execute(
            Explorer explorer,
            IAddinConfigProvider configProvider,
            IUIHelper userInterfaceHelper,
            ILog logger,
            string emailName)
        {
            AddExplorerButton button = GetExplorerButton(configProvider, logger, EmailFeature.AddEmailToCase, emailName);

            button.Execute(explorer, userInterfaceHelper);
        }
    }
}
