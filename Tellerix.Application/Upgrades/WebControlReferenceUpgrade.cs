using System;
using System.Globalization;
using System.Windows.Forms;
using Tellerix.Util.Common;
using log4net;
using Tellerix.Common.Factories;
using Microsoft.Win32;
using System.Threading;

namespace Tellerix.Application.Upgrades
{
    public class WebControlReferenceUpgrade :
        CancelableOperation, IUpgrade
    {
        #region Constructors, Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public WebControlReferenceUpgrade()
        {
            this.Logger =
                LoggerFactory.GetLogger(LoggerType.SyncEngine);

            this.needToRun = true;
        }

        #endregion

        #region Properties
        //this string is where a DWORD should go at the below key/value location
        //the DWORD will be the value of what version the web control needs to emulate
        //in order to get a certain HTML standard to execute,
        //which with IE10 defaults to mimicking IE9 which doesn't provide the standards
        //we want
        public const string KeyName = "HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";
        public const string ValueName = "OUTLOOK.EXE";
        private const int MissingEmulationVersionValue = -1;

        private bool needToRun;

        /// <summary>
        /// The logger for this class.
        /// </summary>
        private ILog Logger { get; set; }

        #endregion

        #region Public IUpgrade Members

        public void Run(SyncApplication syncApplication,
            Tellerix.Synchronization.SyncManager syncManager)
        {
            if (this.UpgradeStartedEvent != null)
            {
                this.UpgradeStartedEvent(this, System.EventArgs.Empty);
            }

            // The WebBrowser control needs an STA thread, so the work runs on its own thread even
            // when Run is called from an MTA thread.
            Thread runTread = new Thread(new ThreadStart(RunImpl));
            runTread.SetApartmentState(ApartmentState.STA);
            runTread.Start();

            //don't continue until this thread is finished, which won't take long
            runTread.Join();
            
            // Cleared even when RunImpl failed, because its errors are only logged, so this step
            // never blocks sync a second time in the same instance.
            needToRun = false;

            if (this.UpgradeFinishedEvent != null)
            {
                this.UpgradeFinishedEvent(this, System.EventArgs.Empty);
            }
        }

        //gets/sets the value that tells which browser version the tellerix web control
        //embeds inside itself, if any
        private void RunImpl()
        {
            try
            {
                int desiredBrowserEmulationVersion;

                int currentBrowserEmulationVersion = MissingEmulationVersionValue;

                // This will return null if the key doesn't exist, or the
                // default given in the third param below if the value doesn't
                object value = Microsoft.Win32.Registry.GetValue(KeyName, ValueName,
                    MissingEmulationVersionValue);

                if (value != null)
                {
                    // This cast throws if the stored value is not a DWORD; the catch below logs
                    // that and the value is not rewritten.
                    currentBrowserEmulationVersion = (int)value;
                }

                //version of the browser
                Version WebControlVersion = (new System.Windows.Forms.WebBrowser().Version);

                //update the new emulation version id to match the version of the current browser
                switch (WebControlVersion.Major)
                {
                    case 10:
                        desiredBrowserEmulationVersion = 10001;
                        break;
                    case 9:
                        desiredBrowserEmulationVersion = 9999;
                        break;
                    case 8:
                        desiredBrowserEmulationVersion = 8888;
                        break;
                    case 7:
                        desiredBrowserEmulationVersion = 7000;
                        break;
                    // Majors not listed map to -1, and no value is written for them.
                    default:
                        desiredBrowserEmulationVersion = MissingEmulationVersionValue;
                        break;      
                }

                //only write the value if it differs from the desired one
                if (desiredBrowserEmulationVersion != MissingEmulationVersionValue &&
                    currentBrowserEmulationVersion != desiredBrowserEmulationVersion)
                {
                    Microsoft.Win32.Registry.SetValue(KeyName,
                        ValueName, desiredBrowserEmulationVersion);
                }                
            }
            catch (Exception ex)
            {
                this.Logger.DebugFormat(
                    CultureInfo.InvariantCulture,
                    "Failed to set the web control emulation version {0}",
                    ex.Message);
            }
        }

        public UpgradePrecedence UpgradePrecedence
        {
            // PreSync means syncing is blocked until this step has run.
            get { return UpgradePrecedence.PreSync; }
        }

        public string Version
        {
            get
            {
                // The trailing "00" parses as 0, so this compares equal to 1.7.100.0.
                return "1.7.100.00";
            }
        }

        public bool NeedUpgrade
        {
            get
            {
                return needToRun;
            }
        }

        public bool MajorUpgrade
        {
            get {return false; }
        }

        #endregion

        #region Public IHookable Members

        /// <summary>
        /// Called when the upgrades have started.
        /// </summary>
        public event System.EventHandler<System.EventArgs> UpgradeStartedEvent;

        /// <summary>
        /// Called when the upgrades have finished.
        /// </summary>
        public event System.EventHandler<System.EventArgs> UpgradeFinishedEvent;

        #endregion
    }
}
