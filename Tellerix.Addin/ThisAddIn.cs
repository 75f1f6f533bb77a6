namespace Tellerix.Addin
{
    using System;
    using log4net;
    using Tellerix.AddinCommon;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// The toolbar add-in's start class: Outlook sets <see cref="Application"/> and calls
    /// ThisAddIn_Startup, which adds the toolbar to every explorer window and starts the first-run
    /// wizard launcher.
    /// </summary>
    public class ThisAddIn
    {
        private ApplicationWrapper applicationWrapper;
        private FirstTimeWizardLauncher firstTimeWizardLauncher;

        public Outlook.Application Application { get; set; }

        /// <summary>
        /// Sets up logging from the add-in's log settings once per process and returns the add-in's logger.
        /// </summary>
        public static ILog InitializeLoggerFactory()
        {
            return AddinConfigurationProvider.InitializeLoggerFactory();
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            ILog logger = InitializeLoggerFactory();
            logger.Info("Toolbar add-in starting");
            applicationWrapper = new ApplicationWrapper(Application);
            firstTimeWizardLauncher = new FirstTimeWizardLauncher();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            firstTimeWizardLauncher?.Dispose();
            applicationWrapper?.Dispose();
        }
    }
}
