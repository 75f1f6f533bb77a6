using System.Diagnostics.CodeAnalysis;

using log4net;
using Microsoft.Office.Interop.Outlook;
using Tellerix.AddinCommon;

namespace Tellerix.Addin
{
    /// <summary>
    /// Wrapper class for <see cref="Microsoft.Office.Interop.Outlook.Explorer"/> that adds our PelneNo (LANDANOR)
    /// customizations to the UI, such as the toolbar.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506", Justification = "Still being worked out most of the methods in here")]
    public partial class ExplorerWrapper
    {
        /// <summary>
        /// The id is unique only within one Outlook instance.
        /// </summary>
        private int wrapperId;

        private ILog logger;

        /// <summary>
        /// The Outlook explorer this object is representing.  Take care of cleaning up the underlying COM object!
        /// </summary>
        private Explorer explorer;

        /// <summary>
        /// Reference to the <see cref="ApplicationWrapper"/> parent of this <see cref="ExplorerWrapper"/>.
        /// </summary>
        private IApplicationWrapper applicationWrapper;


        private CommandBarWrapper commandBarWrapper;
        /// <summary>
        /// Valid just reports that cleanup has not run yet. It does not check the Outlook explorer
        /// itself.
        /// </summary>
        private bool cleanedUp = false;


        /// <summary>
        /// Default constructor, calls the complex constructor, mostly for testing purposes.
        /// </summary>
        public ExplorerWrapper(Explorer explorer, int id, IApplicationWrapper applicationWrapper) :
            this(explorer, id, applicationWrapper, null)
        {
        }

        /// <summary>
        /// Unique id for this explorer in the context of this Outlook instance. 
        /// </summary>
        public int Id
        {
            get
            {
                return wrapperId;
            }
        }

        /// <summary>
        /// Is the underlying explorer still valid and usable.
        /// </summary>
        public bool Valid
        {
            get
            {
                return !cleanedUp;
            }
        }

        /// <summary>
        /// Underlying <see cref="Microsoft.Office.Interop.Outlook.Explorer"/>.
        /// </summary>
        public Explorer Explorer
        {
            get
            {
                return explorer;
            }
        }

        /// <summary>
        /// Method to refresh the state of the UI (control state such as enabled/visible).  This method could be called
        /// in response to <see cref="Outlook.SyncEngineConfigurationTarget"/> refreshing settings.
        /// </summary>
        /// <param name="configurationChanged">
        /// Set this to true if it's the caller's belief that the configuration provided by
        /// <see cref="Tellerix.Common.Configuration.IAddinConfigProvider"/>
        /// changed and items such as visibility of buttons should be refreshed.
        /// </param>
        public void RefreshUI(bool configurationChanged)
        {
            commandBarWrapper.RefreshUI(configurationChanged);
        }

        /// <summary>
        /// Method to add a case button to the Explorer's UI.
        /// </summary>
        /// <param name="wrapper">The control to add.</param>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly",
            MessageId = "addCaseButton",
           Justification = "Bug in Microsoft's FxCop rules, the suggested constructor doesn't exist.")]
        public void AddCaseButton(IControlWrapper wrapper)
        {
            // Case buttons are added disabled and with a divider. Refreshing right away then sets
            // their real state from the configuration and the current folder.
            commandBarWrapper.AddControl(wrapper, true, false);
            RefreshUI(false);
        }

        /// <summary>
        /// This event happens when you change folders, and provides some UI refresh for the UI to be consistent.
        /// </summary>
        private void OnFolderSwitch()
        {
            // A folder change refreshes state without reloading configuration, so the buttons
            // follow the new folder's item type.
            commandBarWrapper.RefreshUI(false);
        }

        private void SetupButtons()
        {
            AddEmailControl addEmailWrapper = new AddEmailControl(this);

            // The email button is added without a refresh. Its state is set by the refresh that
            // AddCaseButton runs just after, which covers all wrappers.
            commandBarWrapper.AddControl(addEmailWrapper, false, false);

            AddCasePopupControl addCaseButton = new AddCasePopupControl(this);
            // The configuration is loaded before the button is added, because adding it triggers a
            // refresh that calls RefreshEnabled.
            addCaseButton.RefreshConfiguration();
            AddCaseButton(addCaseButton);
        }
    }
}
