namespace Tellerix.Addin
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using log4net;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.AddinCommon;
    using Tellerix.Common.Configuration;
    using Tellerix.Util.Common;
    using Exception = System.Exception;

    /// <summary>
    /// This class is used to create the Add Email to Case button included in the
    /// Add Email to Cases pop up (see AddCasePopupControl), as well as for
    /// the top level button on the menu bar or ribbon when there is a single
    /// Case routing address. It encapsulates a menu item with the
    /// Add Email to Case functionality.
    /// </summary>
    /// <remarks>
    /// The event-handling architecture Outlook creates a leak in the email search
    /// scenario, and putting an IControlWrapper reference to the Add Email to Case
    /// control into the dictionary used to ensure that the button is properly enabled
    /// solves that problem.
    /// </remarks>
    [SuppressMessage(
        "Microsoft.Naming",
        "CA1711:IdentifiersShouldNotHaveIncorrectSuffix",
    Justification = "The Case suffix is consistent with other naming in the application.")]
    public class AddCaseControl : AddCaseExplorerButton, IControlWrapper
    {
        /*************************************************************************
        * External constants
        *************************************************************************/

        /// <summary>
        /// The tag value used to identify the button by name
        /// </summary>
        private const string ButtonTag = "TELLERIX_AddEmailToCase";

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

        /*************************************************************************
        * Local member variables
        *************************************************************************/

        /// <summary>
        /// The command bar button
        /// </summary>
        private CommandBarControl control;

        /// <summary>
        /// The user interface helper
        /// </summary>
        private IUIHelper userInterfaceHelper;

        /// <summary>
        /// Initializes a new instance of the AddCaseControl class.
        /// </summary>
        /// <param name="explorerWrapper">The explorer wrapper.</param>
        /// <param name="routingName">The routing name.</param>
        public AddCaseControl(ExplorerWrapper explorerWrapper, string routingName)
            : this(
                explorerWrapper,
                new AddinConfigurationProvider(),
                ThisAddIn.InitializeLoggerFactory(),
                new UIHelper(),
                routingName)
        {
            // Only this constructor sets lastTimeExecuted, and it would already be
            // DateTime.MinValue by default.
            this.lastTimeExecuted = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the AddCaseControl class.
        /// </summary>
        /// <param name="explorerWrapper">The explorer wrapper.</param>
        /// <param name="configProvider">The configuration provider.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="userInterfaceHelper">The UI helper.</param>
        /// <param name="routingName">The routing name.</param>
        public AddCaseControl(ExplorerWrapper explorerWrapper, IAddinConfigProvider configProvider, ILog logger, IUIHelper userInterfaceHelper, string routingName)
            : base(configProvider, logger, routingName)
        {
            ErrorCheck.NotNull(explorerWrapper, "explorerWrapper");
            ErrorCheck.NotNull(configProvider, "configProvider");
            ErrorCheck.NotNull(userInterfaceHelper, "userInterfaceHelper");

            this.logger.Debug("Creating Add Email-to-Case button");

            this.explorerWrapper = explorerWrapper;
            // The base constructor already stored configProvider. It is set again here after the
            // null check.
            this.configProvider = configProvider;
            this.userInterfaceHelper = userInterfaceHelper;

            this.buttonName = routingName;
            this.tooltipText = routingName;

            this.buttonStyle = MsoButtonStyle.msoButtonIconAndCaption;
            // A random GUID suffix gives each routing button a distinct tag, so several Add Email
            // to Case buttons do not collide in Outlook.
            this.uniqueButtonTag = string.Concat(ButtonTag, "_" , Guid.NewGuid());

            // Warning - if you add anything besides just Email, it will get added to the popup menu, which is probably undesired.
            OlItemType[] validForOlItemTypes = new OlItemType[] { OlItemType.olMailItem };
            // Only mail folders enable this button. Adding types here would also add the button to
            // the pop-up menu for those folders.
            this.validFor = new List<OlItemType>(validForOlItemTypes);
        }

        /// <summary>
        /// Gets or sets the command bar control.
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
                ErrorCheck.NotNull(value, "CommandBarButton");
                this.control = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AddCaseControl"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            get
            {
                // Before Outlook assigns the control, it reads as disabled and the setter does
                // nothing.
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
        /// Gets the Icon
        /// </summary>
        /// <value>The icon.</value>
        public Bitmap Icon
        {
            get { return Tellerix.Addin.Properties.Resources.AddEmailToolbarIcon; }
        }

        /// <summary>
        /// Gets the Icon Mask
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
        /// Gets or sets a value indicating whether this <see cref="AddCaseControl"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get
            {
                // An unassigned control reads as hidden, and setting Visible on it is ignored.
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
                return MsoControlType.msoControlButton;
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
                return validFor;
            }
        }

        /// <summary>
        /// When was the last time this button was executed?
        /// </summary>
        /// <value>Date and Time indicating when this button executed last time.</value>
        private DateTime lastTimeExecuted;

        /// <summary>
        /// Gets the datetime indicating the last time this button executed.
        /// </summary>
        /// <value>Date and Time indicating when this button executed last time.</value>
        public DateTime LastTimeExecuted
        {
            get
            {
                return lastTimeExecuted;
            }
        }

        /// <summary>
        /// There are no configuration items associated with an Add Email to Case button.
        /// </summary>
        public void RefreshConfiguration()
        {
        }

        /// <summary>
        /// Determines whether this instance is enabled.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool RefreshEnabled()
        {
            bool enableState = false;

            try
            {
                // The cached button for this routing name is used, not this instance. Its
                // permission check follows the same retry rules as Execute.
                AddExplorerButton explorerButton = GetExplorerButton(this.configProvider, this.logger, EmailFeature.AddEmailToCase, this.Name);
                enableState = explorerButton.CanAddEmail;
            }
            catch (SyncEngineCommunicationsException ex)
            {
                // The Sync Engine is definitely not running, so disable the button. The user will
                // have the opportunity to restart the sync process when they click on the
                // button.
                this.logger.Error("Error looking up configuration - LANDANOR not available: " + ex.ToString());
                enableState = false;
            }
            catch (SyncEngineProcessException ex)
            {
                // The Sync Engine is definitely not running, so disable the button. The user will
                // have the opportunity to restart the sync process when they click on the
                // button.
                this.logger.Error("Error looking up configuration - LANDANOR not available: " + ex.ToString());
                enableState = false;
            }

            // Permission alone is not enough: the current folder's default item type must also be
            // one listed in validFor.
            if (enableState)
            {
                // Update the enable state based on the currently selected folder in the explorer - its
                // default item type
                enableState = false;
                // This reads CurrentFolder on every refresh, so it needs a live Explorer.
                OlItemType defaultItemType = this.explorerWrapper.Explorer.CurrentFolder.DefaultItemType;
                if (this.validFor.Contains(defaultItemType))
                {
                    enableState = true;
                }
            }

            // Unlike the Enabled and Visible properties, these lines assume the control has
            // already been assigned. With no control they throw NullReferenceException.
            this.control.Enabled = enableState;
            this.control.Visible = enableState;

            return enableState;
        }

        /// <summary>
        /// Adds the email to Salesforce
        /// </summary>
        public void Execute()
        {
            // Execution goes through the shared cached button, so this control's own fields only
            // supply the routing name.
            AddExplorerButton explorerButton = GetExplorerButton(this.configProvider, this.logger, EmailFeature.AddEmailToCase, this.Name);
            if (explorerButton != null)
            {
                explorerButton.Execute(this.explorerWrapper.Explorer, this.userInterfaceHelper);

                // The timestamp is taken after Execute returns and is skipped if it throws.
                lastTimeExecuted = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the children controls (of which there are none).
        /// </summary>
        /// <value>Children controls.</value>
        public IList<IControlWrapper> Children
        {
            // A new empty list is returned each time, so anything added to it is discarded.
            get { return new List<IControlWrapper>(); }
        }
    }
}
