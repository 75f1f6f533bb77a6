namespace Tellerix.Addin
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Linq;
    using log4net;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Outlook;
    using Properties;
    using Tellerix.AddinCommon;
    using Tellerix.Common.Configuration;
    using Tellerix.Localization;
    using Tellerix.Util.Common;
    using Exception = System.Exception;

    /// <summary>
    /// This class is used to create the Add Email to Cases pop up in Outlook. 
    /// The Explorer Wrapper instantiates this control only if there is more than 
    /// one Add Email to Case routing address defined.
    /// </summary>
    /// <remarks>The nomenclature may be confusing. "Add Email to Case" (as in "Case" singular) 
    /// is an address to which a customer sends an email resulting in one Case.
    /// Every customer has one Email to Case address.
    /// Every customer may have zero or more many Add Email to Cases (like "Add Emails to Cases")
    /// addresses. These addresses are typed in manually and added to the config file
    /// and may be added to the toolbar, ribbon, or context menu. For example, one
    /// customer might have Add Email to Cases addresses for a few teams. Add Email
    /// to Cases lets users manually add a particular email to a Case (or Cases) with
    /// a particular destination Email to Case address. Users send an email with an Outlook
    /// add-in button labeled Add Email to Cases. The email is received as one or more Cases,
    /// by the target Email to Case mailbox based on the Add Email to Cases address forward
    /// rule.
    /// </remarks>
    [SuppressMessage(
        "Microsoft.Naming",
        "CA1711:IdentifiersShouldNotHaveIncorrectSuffix",
        Justification = "The Cases suffix is consistent with other naming in the application.")]
    internal class AddCasePopupControl : AddEmailExplorerButton, IControlWrapper
    {
        /*************************************************************************
        * External constants
        *************************************************************************/

        /// <summary>
        /// The tag value used to identify the button by name
        /// </summary>
        private const string ButtonTag = "TELLERIX_AddEmailToCasePopupWrapper";

        /*************************************************************************
        * External member variables
        *************************************************************************/

        /// <summary>
        /// Stores the name of the button.
        /// </summary>
        private readonly string buttonName;

        /// <summary>
        /// Stores the tool tip text of the button.
        /// </summary>
        private readonly string tooltipText;

        /// <summary>
        /// Stores the enclosing explorer wrapper.
        /// </summary>
        private readonly ExplorerWrapper explorerWrapper;

        /// <summary>
        /// Stores the style of the button.
        /// </summary>
        private readonly MsoButtonStyle buttonStyle;

        /// <summary>
        /// List of Outlook item types this button is valid for
        /// </summary>
        private readonly IList<OlItemType> validFor;

        /// <summary>
        /// Stores a unique tag for the button - without this the multiple Add Email to Case
        /// buttons will not work independently.
        /// </summary>
        private readonly string uniqueButtonTag;

        private readonly IUIHelper userInterfaceHelper;

        /// <summary>
        /// The children are the per-route AddCaseControl buttons. The list is rebuilt only when the
        /// set of routing names changes.
        /// </summary>
        private readonly IList<IControlWrapper> children;

        /*************************************************************************
        * Local member variables
        *************************************************************************/

        /// <summary>
        /// The command bar control
        /// </summary>
        private CommandBarControl control;

        /// <summary>
        /// Lock object.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Initializes a new instance of the AddCasePopupControl class.
        /// </summary>
        /// <param name="explorerWrapper">The explorer wrapper.</param>
        public AddCasePopupControl(ExplorerWrapper explorerWrapper)
            : this(
                explorerWrapper,
                new AddinConfigurationProvider(),
                ThisAddIn.InitializeLoggerFactory(),
                new UIHelper())
        {
            this.lastTimeExecuted = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the AddCasePopupControl class.
        /// </summary>
        /// <param name="explorerWrapper">The explorer wrapper.</param>
        /// <param name="configProvider">The configuration provider.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="userInterfaceHelper">The UI helper.</param>
        public AddCasePopupControl(ExplorerWrapper explorerWrapper, IAddinConfigProvider configProvider, ILog logger, IUIHelper userInterfaceHelper)
            : base(configProvider, logger)
        {
            ErrorCheck.NotNull(explorerWrapper, "explorerWrapper");
            ErrorCheck.NotNull(configProvider, "configProvider");
            ErrorCheck.NotNull(userInterfaceHelper, "userInterfaceHelper");

            this.logger.Debug("Creating Add Email-to-Case button");

            this.explorerWrapper = explorerWrapper;
            this.configProvider = configProvider;
            this.userInterfaceHelper = userInterfaceHelper;

            LocalizedStringDictionary localizedStringDictionary = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORAddin);
            // The label and tip come from localized strings, unlike the child buttons, which show
            // their routing name.
            this.buttonName = localizedStringDictionary["ADDCASES_LABEL"];

            this.tooltipText = localizedStringDictionary["ADDCASES_TIP"];
            this.buttonStyle = MsoButtonStyle.msoButtonIconAndCaption;
            // The GUID suffix keeps this pop-up's tag distinct from every other button.
            this.uniqueButtonTag = string.Concat(ButtonTag, "_" , Guid.NewGuid());

            // Warning - if you add anything besides just Email, it will get added to the popup menu, which is probably undesired.
            OlItemType[] validForOlItemTypes = new OlItemType[] { OlItemType.olMailItem };
            this.validFor = new List<OlItemType>(validForOlItemTypes);
            this.children = new List<IControlWrapper>();
        }

        /// <summary>
        /// Gets or sets the command bar control of this pop up control. The control is used by Outlook
        /// to handle the rendering of the control.
        /// </summary>
        /// <value>The command bar control.</value>
        /// <exception cref="ErrorCheck.NullArgumentException">If the value is null.</exception>
        public CommandBarControl CommandBarControl
        {
            get
            {
                return this.control;
            }

            set
            {
                ErrorCheck.NotNull(value, "CommandBarControl");
                this.control = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the pop up control is Enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            get
            {
                if (this.control == null)
                {
                    return false;
                }

                return this.control.Enabled;
            }

            set
            {
                if (this.control != null)
                {
                    this.control.Enabled = value;
                }
            }
        }

        /// <summary>
        /// Gets the Icon that will be used to render the pop up control, if applicable.
        /// </summary>
        /// <value>The icon.</value>
        public Bitmap Icon
        {
            get { return Tellerix.Addin.Properties.Resources.AddEmailToolbarIcon; }
        }

        /// <summary>
        /// Gets the Icon Mask that will be used to render the pop up control, if applicable.
        /// </summary>
        /// <value>The icon mask.</value>
        public Bitmap IconMask
        {
            get { return Tellerix.Addin.Properties.Resources.AddEmailToolbarIconMask; }
        }

        /// <summary>
        /// Gets the name of the button.
        /// </summary>
        /// <value>The name of the button.</value>
        public string Name
        {
            get
            {
                return this.buttonName;
            }
        }

        /// <summary>
        /// Gets the tool tip text.
        /// </summary>
        /// <value>The tool tip text.</value>
        public string TipText
        {
            get
            {
                return this.tooltipText;
            }
        }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public string Tag
        {
            get
            {
                return this.uniqueButtonTag;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get
            {
                if (this.control == null)
                {
                    return false;
                }

                return this.control.Visible;
            }

            set
            {
                if (this.control != null)
                {
                    this.control.Visible = value;
                }
            }
        }

        /// <summary>
        /// Gets the style of the button.
        /// </summary>
        /// <value>The style of the button.</value>
        public MsoButtonStyle Style
        {
            get
            {
                return this.buttonStyle;
            }
        }

        /// <summary>
        /// Gets the control type.
        /// </summary>
        /// <value>The type.</value>
        public MsoControlType Type
        {
            get
            {
                return MsoControlType.msoControlPopup;
            }
        }

        /// <summary>
        /// Gets the valid OlItemTypes for this particular control.
        /// </summary>
        /// <value>List of OlItemType.</value>
        public IList<OlItemType> ValidFor
        {
            get
            {
                return this.validFor;
            }
        }

        /// <summary>
        /// When was the last time this button was executed?
        /// </summary>
        /// <value>Date and Time indicating when this button executed last time.</value>
        private readonly DateTime lastTimeExecuted;

        /// <summary>
        /// Gets the datetime indicating the last time this button executed.
        /// </summary>
        /// <value>Date and Time indicating when this button executed last time.</value>
        public DateTime LastTimeExecuted
        {
            get
            {
                return this.lastTimeExecuted;
            }
        }

        /// <summary>
        /// Determines whether this instance is enabled.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool RefreshEnabled()
        {
            // Until Outlook assigns the control, the pop-up reports disabled without checking
            // permissions.
            if (this.control == null)
            {
                return false;
            }

            this.logger.Debug("Determining Add Email-to-Case [popup] enabled status");

            // If there are no top level Add Email to Case buttons, the parent control
            // must be disabled since there is nothing to display in
            // the pop up.
            bool parentEnableState = false;
            try
            {
                // The parent control is enabled only if one child control is Enabled.
                foreach (IControlWrapper child in children)
                {
                    AddExplorerButton explorerButton = GetExplorerButton(this.configProvider, this.logger, EmailFeature.AddEmailToCase, child.Name);
                    // Each child is checked through the cached button for its routing name, so a
                    // child's own command bar state does not matter here.
                    parentEnableState = explorerButton.CanAddEmail;

                    if (parentEnableState)
                    {
                        break;
                    }
                }
            }
            catch (SyncEngineCommunicationsException ex)
            {
                // The Sync Engine is definitely not running, so disable the button. The user will
                // have the opportunity to restart the sync process when they click on the
                // button.
                this.logger.Error("Error looking up configuration - LANDANOR not available: " + ex.ToString());
                parentEnableState = false;
            }
            catch (SyncEngineProcessException ex)
            {
                // The Sync Engine is definitely not running, so disable the button. The user will
                // have the opportunity to restart the sync process when they click on the
                // button.
                this.logger.Error("Error looking up configuration - LANDANOR not available: " + ex.ToString());
                parentEnableState = false;
            }

            if (parentEnableState)
            {
                // Update the enable state based on the currently selected folder in the explorer - its
                // default item type
                parentEnableState = false;
                // As with a single case button, the current folder's default item type must be a
                // mail type.
                OlItemType defaultItemType = this.explorerWrapper.Explorer.CurrentFolder.DefaultItemType;
                if (this.validFor.Contains(defaultItemType))
                {
                    parentEnableState = true;
                }
            }

            this.logger.Info(
                string.Format(
                    System.Globalization.CultureInfo.InvariantCulture, 
                    "Add Email-to-Case [popup] button is {0}",
                    parentEnableState ? "enabled" : "disabled"));

            // The earlier null check means control is set here, unless another thread cleared it
            // in the meantime.
            this.control.Enabled = parentEnableState;
            this.control.Visible = parentEnableState;

            return parentEnableState;
        }

        /// <summary>
        /// Refreshes the configuration, adding or creating child Add Email to Case buttons
        /// as needed.
        /// </summary>
        /// <note>
        /// This method attempts to be conservative and avoid recreating child buttons that
        /// are already present. The reason is that once an Outlook button is created, it
        /// continues to hold open a remote object. Creating two buttons with the same name
        /// means there are two open handles to the same remote object. The net result is
        /// that both buttons remain active when one is deleted, and only one executes
        /// the first time the button is further clicked. This may be a bug with how the
        /// Outlook host handles button creation and deletion. There are actually
        /// two different shutdown paths for the host, and one removes the open handles
        /// and the other does not.
        /// </note>
        public void RefreshConfiguration()
        {
            this.InitializeChildComponents();
        }

        /// <summary>
        /// This button has no click action, itself. Other than the Explorer, Inspector, and
        /// Callback wrappers, which are top level objects, all of the other controls
        /// are children and do not support execute.
        /// </summary>
        public void Execute()
        {
        }

        /// <summary>
        /// Gets the child controls.
        /// </summary>
        /// <value>Child controls.</value>
        public IList<IControlWrapper> Children
        {
            get
            {
                return children;
            }
        }

        /// <summary>
        /// Initializes the child components.
        /// </summary>
        private void InitializeChildComponents()
        {
            try
            {
                IList<IEmailToCaseRoutingAddress> addresses = this.configProvider.Configuration.EmailToCaseRoutingAddresses();
                // Children are rebuilt only when the routing names differ. Recreating a button
                // with the same name leaves duplicate handles to the same remote object.
                if (this.ConfigurationChanged(addresses))
                {
                    // All existing children are dropped and rebuilt from the current addresses in
                    // configuration order, so entries are not reused.
                    children.Clear();

                    foreach (IEmailToCaseRoutingAddress address in addresses)
                    {
                        children.Add(new AddCaseControl(explorerWrapper, configProvider, this.logger, this.userInterfaceHelper, address.name));
                    }

                    // The explorer wrapper is told to re-register the pop-up only when the
                    // children have changed.
                    explorerWrapper.AddCaseButton(this);
                }
            }
            catch (SyncEngineCommunicationsException ex)
            {
                // This probably means the config file doesn't exist and the admin needs to log in to cache configuration
                this.logger.Error("Error initializing add case content - LANDANOR not available: " + ex.ToString());
            }
            catch (SyncEngineProcessException ex)
            {
                // This probably means the config file doesn't exist and the admin needs to log in to cache configuration
                this.logger.Error("Error initializing add case content - LANDANOR not available: " + ex.ToString());
            }
            catch (Exception ex)
            {
                // Do not throw - blocking exceptions here will prevent Add Email-to-Case from working at all, in any
                // context, since children won't be generated.
                this.logger.Error("Error initializing add case content - LANDANOR not available: " + ex.ToString());
            }
        }

        /// <summary>
        /// Determines whether the configuration changed, given a reference list of addresses
        /// from the configuration.
        /// </summary>
        /// <param name="addresses">The  addresses.</param>
        /// <returns>true if the configuration changed; otherwise false.</returns>
        private bool ConfigurationChanged(IList<IEmailToCaseRoutingAddress> addresses)
        {
            // The counts must match and every address name must be found among the children. The
            // check does not look the other way, so duplicate names can hide a changed set:
            // addresses [A, A] against children [A, B] count as unchanged.
            if (addresses.Count == children.Count)
            {
                return (from address in addresses
                        select children.Any(child => address.name.Equals(child.Name))).Any(found => !found);
            }

            // A different count always means a rebuild. For example, 2 addresses against 3
            // children rebuilds all of them.
            return true;
        }
    }
}
