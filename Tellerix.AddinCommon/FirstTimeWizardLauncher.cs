namespace Tellerix.AddinCommon
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.Common.Factories;
    using Tellerix.Util.Common;

    /// <summary>
    /// Launches the first time wizard
    /// </summary>
    public class FirstTimeWizardLauncher : IDisposable
    {
        /// <summary>
        /// Error source for the COM Exception, which can be thrown when Outlook is unavailable.
        /// </summary>
        private const string ErrorComExceptionLibrarySource = "mscorlib";

        /// <summary>
        /// Error code used with the COM Exception when Outlook is not yet available.
        /// </summary>
        private const int ErrorComExceptionOperationUnavailable = -2147221021;

        /// <summary>
        /// The timer interval between checks whether Outlook and OutlookControl are available
        /// </summary>
        private const short TimerInterval = 5000;

        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// Timer object
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        /// True if this object has been disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// True if the callback has ever launched the wizard
        /// </summary>
        private bool launchedOnce;

        /// <summary>
        /// Lock for thread safety in the callback.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="FirstTimeWizardLauncher"/> class.
        /// </summary>
        public FirstTimeWizardLauncher()
        {
            this.logger = LoggerFactory.GetLogger(LoggerType.Addin);
            this.logger.Debug("Creating FirstTimeWizardLauncher");
            // The first check runs immediately, and further checks follow every 5 seconds until
            // the wizard has been requested once.
            this.timer = new Timer(this.LaunchWizardCallback, null, 0, FirstTimeWizardLauncher.TimerInterval);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        /// <param name="bothTypes">If true, the method is called from Dispose.</param>
        protected virtual void Dispose(bool bothTypes)
        {
            if (bothTypes)
            {
                this.timer.Dispose();
            }

            // This flag is set even when only finalizing, so callbacks already queued will exit
            // early.
            this.disposed = true;
        }
        
        /// <summary>
        /// The method invoked whenever the timer goes off.
        /// </summary>
        /// <param name="stateInfo">State info</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031", Justification = "Need to catch all exceptions from Outlook or Remoting")]
        private void LaunchWizardCallback(object stateInfo)
        {
            // This check is made without the lock, so one callback that was already scheduled can
            // still run during disposal.
            if (this.disposed)
            {
                return;
            }

            // The lock stops overlapping timer ticks from launching the wizard twice when a remote
            // call takes longer than the interval.
            Monitor.Enter(this.lockObject);
            try
            {
                Application application = null;
                try
                {
                    if (!this.launchedOnce)
                    {
                        // Bind to Application only if we haven't launched the wizard.
                        application = Marshal.GetActiveObject("Outlook.Application") as Application;
                        if (application.IsNotNull())
                        {
                            this.logger.Info("Launching First Time Wizard (if required)");
                            ApplicationControlClient client = new ApplicationControlClient();
                            bool wizardLaunchedUi = client.LaunchFirstTimeWizard();
                            this.logger.InfoFormat("Wizard Launched:{0}", wizardLaunchedUi);

                            // The flag is set after the call returns whatever the result, so the
                            // wizard is requested at most once per launcher.
                            this.launchedOnce = true;

                            // Clean up
                            this.timer.Dispose();
                        }
                    }
                }
                catch (COMException comException)
                {
                    // This error code and source mean only that Outlook is not running yet. Any
                    // other COM failure is logged separately but is still retried on the next
                    // tick.
                    if (comException.ErrorCode == FirstTimeWizardLauncher.ErrorComExceptionOperationUnavailable && comException.Source == FirstTimeWizardLauncher.ErrorComExceptionLibrarySource)
                    {
                        this.logger.Debug("Outlook COM interface not yet available.");
                    }
                    else
                    {
                        this.logger.DebugFormat("Error when getting Outlook Application: {0}", comException);
                    }
                }
                catch (System.Exception ex)
                {
                    this.logger.DebugFormat("Error in Launching First time Wizard: {0}", ex);
                }
                finally
                {
                    // The reference is released on every path so that the add-in does not keep
                    // Outlook alive.
                    COMHelper.ReleaseComObject(ref application);
                }
            }
            finally
            {
                Monitor.Exit(this.lockObject);
            }
        }
    }
}
