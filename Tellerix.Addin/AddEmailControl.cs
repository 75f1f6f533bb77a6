using System;
using System.Collections.Generic;
using System.Globalization;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

using Tellerix.AddinCommon;
using Tellerix.Localization;
using Tellerix.Common.Configuration;
using Tellerix.Util.Common;

using Exception = System.Exception;

namespace Tellerix.Addin
{
    /// <summary>
    /// Adds a tool bar button to add outbound email to PelneNo.
    /// </summary>
    public class AddEmailControl : AddEmailExplorerButton, IControlWrapper
    {
        private const string ButtonTag = "TELLERIX_AddEmail";

        private readonly string buttonName;
        private readonly string tooltipText;
        private readonly ExplorerWrapper explorerWrapper;
        private readonly MsoButtonStyle buttonStyle;
        private readonly IList<OlItemType> validFor;
        private readonly string uniqueButtonTag;
        private CommandBarControl control;

        private IUIHelper userInterfaceHelper;

        public AddEmailControl(ExplorerWrapper explorerWrapper) :
            this(explorerWrapper, new AddinConfigurationProvider(), ThisAddIn.InitializeLoggerFactory(), new UIHelper())
        {
        }
        /// <summary>
        /// Starts at DateTime.MinValue so the first click is never inside the double-click window
        /// in CommandBarWrapper.ButtonClick.
        /// </summary>
        private DateTime lastTimeExecuted = DateTime.MinValue;
        /// <summary>
        /// All three dependencies are checked for null before any state is set, so a failed check
        /// leaves no partly built control.
        /// </summary>
        public AddEmailControl(ExplorerWrapper explorerWrapper, IAddinConfigProvider configProvider,
                                        log4net.ILog logger, IUIHelper userInterfaceHelper) : base(configProvider, logger)
        {

            ErrorCheck.NotNull(explorerWrapper, "explorerWrapper");
            ErrorCheck.NotNull(configProvider, "configProvider");
            ErrorCheck.NotNull(userInterfaceHelper, "userInterfaceHelper");

            logger.Debug("Creating Add Email button");

            this.explorerWrapper = explorerWrapper;
            this.configProvider = configProvider;
            this.userInterfaceHelper = userInterfaceHelper;

            LocalizedStringDictionary strings = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORAddin);

            buttonName = AddExplorerButton.FormatMenuItemTextWin(strings["ADDEMAILS_LABEL"]);
            tooltipText = strings["ADDEMAILS_TIP"];
            buttonStyle = MsoButtonStyle.msoButtonIconAndCaption;
            // The random suffix makes each instance's tag unique, so a click on one explorer
            // window's button is routed to that window's wrapper rather than to a same-named
            // button in another window.
            uniqueButtonTag = ButtonTag + '_' + Guid.NewGuid();

            // Only folders whose default item type is mail show this button; RefreshEnabled
            // compares the current folder against this list.
            OlItemType[] itemTypes = { OlItemType.olMailItem };

            validFor = new List<OlItemType>(itemTypes);
       }

        /// <summary>
        /// Underlying button in the command bar.
        /// </summary>
        public CommandBarControl CommandBarControl
        {
            get
            {
                return control;
            }
            set
            {
                // The setter rejects null, but the field starts out null until the command bar
                // assigns a control, so the other members must still allow for null.
                ErrorCheck.NotNull(value, "CommandBarControl");
                control = value;
            }
        }

        /// <summary>
        /// Determines if the button is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Before a control is assigned, the button reports itself as disabled and hidden
                // instead of throwing.
                return control != null ? control.Enabled : false;
            }
            set
            {
                if (control != null)
                    control.Enabled = value;
            }
        }

        /// <summary>
        /// Image for the button.
        /// </summary>
        public System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.AddEmailToolbarIcon;
            }
        }

        /// <summary>
        /// Mask for the button image.
        /// </summary>
        public System.Drawing.Bitmap IconMask
        {
            get
            {
                return Properties.Resources.AddEmailToolbarIconMask;
            }
        }

            /// <summary>
        /// Name of the button.
        /// </summary>
        public string Name
        {
            get
            {
                return buttonName;
            }
        }

        /// <summary>
        /// The button's tooltip text.
        /// </summary>
        public string TipText
        {
            get
            {
                return tooltipText;
            }
        }

        /// <summary>
        /// Tag used to discover the CommandBarControl button.
        /// </summary>
        public string Tag
        {
            get
            {
                return uniqueButtonTag;
            }
        }

        /// <summary>
        /// Determines if the button is visible in the command bar.
        /// </summary>
        public bool Visible
        {
            get
            {
                return control != null ? control.Visible : false;
            }
            set
            {
                if (control != null)
                    control.Visible = value;
            }
        }

        /// <summary>
        /// Style to render the button in.
        /// </summary>
        public MsoButtonStyle Style
        {
            get
            {
                return buttonStyle;
            }
        }

        /// <summary>
        /// The <see cref="MsoControlType"/> of the control.
        /// </summary>
        public MsoControlType Type
        {
            get
            {
                return MsoControlType.msoControlButton;
            }
        }


        /// <summary>
        /// List of <see cref="OlItemType"/> types the button is valid for.
        /// </summary>
        public IList<OlItemType> ValidFor
        {
            get
            {
                return validFor;
            }
        }

        /// <summary>
        /// Read by CommandBarWrapper.ButtonClick to drop a second click arriving within 333 ms of
        /// the last run.
        /// </summary>
        public DateTime LastTimeExecuted
        {
            get { return this.lastTimeExecuted; }
        }

        /// <summary>
        /// Method for the class to reload the configuration from <see cref="IAddinConfigProvider"/>.
        /// </summary>
        public void RefreshConfiguration()
        {
        }

        /// <summary>
        /// Implementation of refresh state for the control.  This is needed to determine if the button is <see cref="Enabled"/>
        /// and/or <see cref="Visible"/>.
        /// </summary>
        /// <returns>True if control is enabled, false otherwise.</returns>
        public bool RefreshEnabled()
        {
            logger.Debug("Determining Add Email Enabled status");

            bool canAddEmail = false;

            try
            {
                // A fresh explorer button is fetched on every refresh, so a change in what the
                // service allows shows up on the next refresh without a reload.
                AddExplorerButton button = GetExplorerButton(configProvider, logger, EmailFeature.AddEmailToSalesforce, null);
                canAddEmail = button.CanAddEmail;
            }
            catch (SyncEngineCommunicationsException ex)
            {
                // When the service cannot be reached, the button is hidden instead of the failure
                // reaching the refresh loop.
                logger.Error("Error looking up configuration - LANDANOR not available: " + ex.ToString());
                canAddEmail = false;
            }

            // The folder check runs only when the service allows the feature. The button shows
            // only when both the service and the folder type allow it.
            if (canAddEmail)
            {
                canAddEmail = false;
                OlItemType folderType = explorerWrapper.Explorer.CurrentFolder.DefaultItemType;
                if (validFor.Contains(folderType))
                {
                    canAddEmail = true;
                }
            }

            logger.Info(String.Format(CultureInfo.InvariantCulture, "Add Email button is {0}",
                                canAddEmail ? "enabled" : "disabled"));

            // Enabled and Visible are always set to the same value, so a disabled button is never
            // left on the bar. This line assumes a control has already been assigned.
            control.Enabled = canAddEmail;
            control.Visible = canAddEmail;

            return canAddEmail;
        }

        /// <summary>
        /// <see cref="IControlWrapper"/> implementation for execution of the control.
        /// </summary>
        public void Execute()
        {
            AddExplorerButton button = GetExplorerButton(configProvider, logger, EmailFeature.AddEmailToSalesforce, null);
            button.Execute(explorerWrapper.Explorer, userInterfaceHelper);
            // The time is recorded only after Execute returns. If the button throws, the time is
            // not updated, and the next click is not held back.
            this.lastTimeExecuted = DateTime.Now;
        }

        /// <summary>
        /// Children of this button.
        /// </summary>
        public IList<IControlWrapper> Children
        {
            get
            {
                // A new empty list is returned on every call, so adding to it has no effect on the
                // button.
                return new List<IControlWrapper>();
            }
        }
    }
}
