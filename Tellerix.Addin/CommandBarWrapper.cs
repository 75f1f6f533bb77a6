using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

using Tellerix.Util.Common;

using Exception = System.Exception;

namespace Tellerix.Addin
{
    /// <summary>
    /// Wrapper class for our custom LANDANOR command bar.  This contains SF controls.
    /// </summary>
    public partial class CommandBarWrapper
    {
        /// <summary>
        /// Clicks closer than this many milliseconds to the wrapper's last run are ignored. For
        /// example, a second click 200 ms after a run completes is dropped, while one at 400 ms
        /// runs.
        /// </summary>
        private const int MinTimeBetweenButtonClicks = 333;
        private readonly CommandBar commandBar;

        private readonly IList<IControlWrapper> buttonWrappers;
        private readonly log4net.ILog logger;
        private object createLock;

        /// <summary>
        /// Public constructor for CommandBarWrapper.
        /// </summary>
        /// <param name="cmdBars">The command bars for the window this CommandBarWrapper is attached to.
        /// In an Outlook context, this refers to the window in which commands are triggered, and has
        /// nothing to do with new or reading/response views of an email.</param>
        /// <param name="barName">The name to be shown in the command bar.</param>
        /// <param name="enabled">Whether or not the command bar can execute any of its <see cref="IControlWrapper"/>
        /// commands.</param>
        public CommandBarWrapper(CommandBars cmdBars, string barName, bool enabled)
        {
            createLock = new Object();
            logger = ThisAddIn.InitializeLoggerFactory();
            // Passing true for recreate deletes any bar left over with the same name and builds a
            // fresh one. The enabled flag sets both the visibility and the enabled state.
            commandBar = CreateNewCommandBar(cmdBars, barName, enabled, enabled, true);
            buttonWrappers = new List<IControlWrapper>();
        }

        /// <summary>
        /// Enabled state of this command bar.  If at least one contained button is
        /// enabled, this should be enabled.  If all contained buttons are disabled, then
        /// this should probably be disabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return commandBar.Enabled;
            }
        }

        /// <summary>
        /// The underlying <see cref="Microsoft.Office.Core.CommandBar"/>.
        /// </summary>
        public CommandBar CommandBar
        {
            get
            {
                return commandBar;
            }
        }

        /// <summary>
        /// All the <see cref="IControlWrapper"/> objects that are contained within this command bar.
        /// </summary>
        public IList<IControlWrapper> ButtonWrappers
        {
            get
            {
                return buttonWrappers;
            }
        }

        /// <summary>
        /// Workhorse method for creation of a command bar.  If a command bar with the same name already exists,
        /// it is either deleted and recreated or reused, depending on <paramref name="recreate"/>.
        /// </summary>
        /// <param name="cmdBars">The <see cref="CommandBars"/> object to create the command bar in.</param>
        /// <param name="barName">The name of the command bar to create.</param>
        /// <param name="visible">Controls whether the command bar should be visible when created.</param>
        /// <param name="enabled">Controls whether the command bar should be enabled when created.</param>
        /// <param name="recreate">If true, delete command bars that exist with the same name, and forces recreation.</param>
        /// <returns>The created or reused command bar.</returns>
        public CommandBar CreateNewCommandBar(CommandBars cmdBars, string barName, bool visible, bool enabled,
                                                    bool recreate)
        {
            logger.DebugFormat("Creating new command bar {0}", barName);
            CommandBar newCmdBar = null;

            // Only the first bar with a matching name is deleted or reused, because both branches
            // stop the loop.
            foreach (CommandBar cmdBar in cmdBars)
            {
                if (cmdBar.Name == barName)
                {
                    if (recreate)
                    {
                        logger.Debug("CommandBar with that name already exists: deleting the existing one");
                        cmdBar.Delete();
                        break;
                    }
                    else
                    {
                        logger.Debug("CommandBar with that name already exists");
                        newCmdBar = cmdBar;
                        break;
                    }
                }
            }

            // This line is reached both when no bar matched and after a matching bar was deleted,
            // so either way a new bar is added at the top.
            if (newCmdBar == null)
            {
                logger.DebugFormat("Adding new command bar [{0}] to CommmandBars collection", barName);
                newCmdBar = cmdBars.Add(barName, MsoBarPosition.msoBarTop, missing, true);
            }

            if (newCmdBar != null)
            {
                newCmdBar.Enabled = enabled;
                newCmdBar.Visible = visible;
            }
            return newCmdBar;
        }

        /// <summary>
        /// Add a <see cref="IControlWrapper"/> to this command bar.
        /// </summary>
        /// <param name="controlWrapper">Control to add.</param>
        /// <param name="showDivider">
        ///     Should the control have a seperator (divider drawn to separate it from other controls, used to
        ///     distinguish controls which execute within the Salesforce tool from controls which interact with Outlook)</param>
        /// <param name="enabled">Is the button enabled to start?</param>
        /// <returns>
        ///     A CommandBarControl object representing the <see cref="IControlWrapper"/> added
        ///     to the command bar.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031",
            Justification = "Need to catch all Outlook exceptions")]
        public virtual CommandBarControl AddControl(IControlWrapper controlWrapper, bool showDivider, bool enabled)
        {
            ErrorCheck.NotNull(controlWrapper, "buttonWrapper");

            logger.DebugFormat("AddControl for [{0}] called on {1},", controlWrapper.Name,
                               System.Threading.Thread.CurrentThread.Name);

            CommandBarControl control = null;
            try
            {
                // A wrapper is added to the list only once, so refreshes and click lookups do not
                // see it twice even if AddControl is called again for it.
                if (!buttonWrappers.Contains(controlWrapper))
                    buttonWrappers.Add(controlWrapper);

                // Control types other than a button or a popup are still tracked in the list, but
                // no control is created for them, and null is returned.
                if (controlWrapper.Type.Equals(MsoControlType.msoControlButton))
                {
                    control = CreateNewButton(commandBar, controlWrapper,
                                              System.Reflection.Assembly.GetExecutingAssembly().GetName().Name,
                                              showDivider,
                                              enabled, enabled,
                                              true);
                }
                else if (controlWrapper.Type.Equals(MsoControlType.msoControlPopup))
                {
                    control = CreateNewPopup(commandBar, controlWrapper,
                                             System.Reflection.Assembly.GetExecutingAssembly().GetName().Name,
                                             showDivider, controlWrapper.Children.Count > 0,
                                             enabled, true);
                }

            }
            catch (Exception ex)
            {
                logger.ErrorFormat(CultureInfo.InvariantCulture, "Error handling setting up new CommandBarControl: {0}", ex.ToString());
            }

            return control;
        }

        // The missing object is used in many Outlook methods as a placeholder when there are optional parameters
        // that you don't want to provide a 'value' for. Because it never changes value, it can be assigned to a
        // static value once.
        private static readonly object missing = System.Reflection.Missing.Value;

        /// <summary>
        /// Method to refresh state in the underlying command bar, such as enabled and visible state of buttons.
        /// </summary>
        /// <param name="configurationChanged">
        /// Set this to true if it's the caller's belief that the configuration provided by
        /// <see cref="Tellerix.Common.Configuration.IAddinConfigProvider"/>
        /// changed and items such as visibility of buttons should be refreshed.
        /// </param>
        /// <returns>True if the command bar is enabled, false otherwise</returns>
        public virtual bool RefreshUI(bool configurationChanged)
        {
            bool enabled = false;

            logger.DebugFormat("Refreshing CommandBar UI {0}", System.Threading.Thread.CurrentThread.Name);

            if (configurationChanged)
            {
                // All configurations are reloaded before any enabled state is worked out, so each
                // refresh below uses the new settings.
                foreach (IControlWrapper wrapper in buttonWrappers)
                    wrapper.RefreshConfiguration();
            }

            foreach (IControlWrapper wrapper in buttonWrappers)
            {
                // Children are refreshed before their parent. Because the bar counts as enabled if
                // any child or wrapper is enabled, calls are never cut short and every control
                // gets its own state set.
                foreach (IControlWrapper child in wrapper.Children)
                {
                    if (child.RefreshEnabled())
                        enabled = true;
                }

                if (wrapper.RefreshEnabled())
                    enabled = true;
            }

            logger.DebugFormat("CommandBar.Enabled is determined to be: {0}", enabled);

            // A bar with no enabled buttons is hidden as well as disabled.
            commandBar.Enabled = enabled;
            commandBar.Visible = enabled;

            return enabled;
        }

        /// <summary>
        /// This is where you actually to handle a button click event.
        /// </summary>
        /// <param name="control">The control object representing the button that was clicked.</param>
        /// <param name="cancelDefault">Can you use this to cancel default processing by this button, but there isn't really
        /// a way to prevent Salesforce custom behaviors, so it is not often used.</param>
        [SuppressMessage("Microsoft.Design", "CA1031",
            Justification = "Need to catch all Outlook exceptions")]
        private void ButtonClick(CommandBarButton control, ref bool cancelDefault)
        {
            logger.DebugFormat("Toolbar button has been clicked: {0}", control.Caption);

            try
            {
                IControlWrapper buttonWrapper = GetWrapperForTag(control.Tag);
                if (buttonWrapper != null)
                {
                    // The gap is measured from the end of the wrapper's last run, because
                    // LastTimeExecuted is set after Execute returns.
                    TimeSpan difference = new TimeSpan(DateTime.Now.Ticks - buttonWrapper.LastTimeExecuted.Ticks);
                    if (difference.TotalMilliseconds > MinTimeBetweenButtonClicks)
                    {
                        buttonWrapper.Execute();
                    }
                    else
                    {
                        // Milliseconds is only the millisecond part of the gap, not the whole gap.
                        // That makes no difference here, since the gap is under 333 ms.
                        logger.InfoFormat(CultureInfo.InvariantCulture, "Button click event was just raised {0} milliseconds ago, ignoring this repeated one (possibly due to involuntary double click).", difference.Milliseconds);
                    }
                    // The return skips the "could not find" error below. That error is logged both
                    // when no wrapper matches and after a caught exception.
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat(CultureInfo.InvariantCulture, "Error handling button click event:{0}", ex.ToString());
            }

            logger.Error("Could not find buttonWrapper for clicked button.");
        }

        /// <summary>
        /// Top-level wrappers are searched first, then each wrapper's children, and the first tag
        /// that matches wins.
        /// </summary>
        private IControlWrapper GetWrapperForTag(string tag)
        {
            foreach (IControlWrapper wrapper in buttonWrappers)
            {
                if (wrapper.Tag == tag)
                    return wrapper;
                else
                {
                    foreach (IControlWrapper child in wrapper.Children.Where(child => child.Tag == tag))
                        return child;
                }
            }
            return null;
        }

        private CommandBarControl RemoveControl(CommandBarControl control, bool childrenOnly)
        {
            if (control == null)
                return control;

            // this selects the control but does not activate it
            control.accSelect(16, System.Reflection.Missing.Value);

            // The children are numbered from 1, which is why the index is shifted by one.
            for (int i = control.accChildCount - 1; i >= 0; i--)
            {
                CommandBarControl child = control[i + 1] as CommandBarControl;
                if (child != null)
                    Remove(child);
            }

            if (!childrenOnly)
            {
                return Remove(control);
            }

            return control;
        }

        private CommandBarControl Remove(CommandBarControl control)
        {
            // tag is tracked incase Remove hoses the control
            string tag = control.Tag;
            logger.InfoFormat("Attempting to remove control {0} from the toolbar", tag);

            try
            {
                control.Delete(false);
            }
            catch (Exception)
            {
                logger.ErrorFormat("Failed to remove {0} from the toolbar", tag);
            }
            finally
            {
                // The COM reference is released whether or not Delete succeeded.
                Tellerix.Util.Common.COMHelper.ReleaseComObject(ref control);
            }

            return control;
        }
    }
}
