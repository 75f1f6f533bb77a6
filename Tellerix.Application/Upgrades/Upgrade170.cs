namespace Tellerix.Application.Upgrades
{
    using System.Globalization;
    using System.Transactions;
    using Tellerix.Configuration;
    using Tellerix.Configuration.Client;

    /// <summary>
    /// Upgrades the database for this version of the app
    /// </summary>
    public class Upgrade170 : DatabaseUpgrade
    {
        /// <summary>
        /// Initializes a new instance of the Upgrade170 class
        /// </summary>
        public Upgrade170()
        {
        }

        /// <summary>
        /// Gets the version for this upgrade
        /// </summary>
        public override string Version
        {
            get { return "1.3.170.00"; }
        }

        /// <summary>
        /// Resets the first time wizard and clears the user's previous credentials
        /// </summary>
        protected override void ExecDatabaseScripts()
        {
            // Clear the wizardShown flag so that the customer
            // will always see the wizard up.
            Logger.InfoFormat(CultureInfo.InvariantCulture, "Resetting the first time wizard to show");
            // Each setting is written inside its own TransactionScope, so the wizard reset and the
            // password clear are committed separately.
            using (ILocalUserInterfaceOptionsConfigurationSetter uiOptionsConfigSetter = new ConfigurationProvider().GetLocalUserInterfaceOptionsConfigurationSetter())
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // WizardShown set to false means the first-run wizard is shown at the next start.
                uiOptionsConfigSetter.WizardShown = false;
                transactionScope.Complete();
            }

            Logger.InfoFormat(CultureInfo.InvariantCulture, "Clearing the user's previous credentials");
            using (Tellerix.Configuration.Server.ITellerixLogOnConfigurationSetter setter = new ConfigurationProvider().GetTellerixLogOnConfigurationSetter())
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // User can enter new credentials on the next screen.
                setter.UserPassword = new System.Security.SecureString();
                transactionScope.Complete();
            }
        }
    }
}
