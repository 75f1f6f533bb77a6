namespace Tellerix.Addin
{
    using Microsoft.Office.Core;

    public partial class CommandBarWrapper
    {
        /// <summary>
        /// Adds the wrapper's button to the bar (replacing the one with its tag when
        /// <paramref name="recreate"/>); its clicks go to ButtonClick.
        /// </summary>
        public CommandBarControl CreateNewButton(CommandBar bar, IControlWrapper controlWrapper, string assemblyName,
                                                 bool showDivider, bool visible, bool enabled, bool recreate)
        {
            lock (createLock)
            {
                CommandBarControl button = NewControl(bar, bar.Controls, controlWrapper, showDivider, recreate);
                button.Visible = visible;
                button.Enabled = enabled;
                return button;
            }
        }

        /// <summary>
        /// Adds the wrapper's popup to the bar (replacing the one with its tag when
        /// <paramref name="recreate"/>), with a button for each of its children.
        /// </summary>
        public CommandBarControl CreateNewPopup(CommandBar bar, IControlWrapper controlWrapper, string assemblyName,
                                                bool showDivider, bool hasChildren, bool enabled, bool recreate)
        {
            lock (createLock)
            {
                var popup = (CommandBarPopup)NewControl(bar, bar.Controls, controlWrapper, showDivider, recreate);
                foreach (IControlWrapper child in controlWrapper.Children)
                    NewControl(bar, popup.Controls, child, false, false);
                popup.Enabled = enabled && hasChildren;
                return popup;
            }
        }

        private CommandBarControl NewControl(CommandBar bar, CommandBarControls controls, IControlWrapper controlWrapper,
                                             bool showDivider, bool recreate)
        {
            if (recreate)
                RemoveControl(bar.FindControl(controlWrapper.Type, missing, controlWrapper.Tag, missing, true), false);

            CommandBarControl control = controls.Add(controlWrapper.Type, missing, missing, missing, true);
            control.Caption = controlWrapper.Name;
            control.Tag = controlWrapper.Tag;
            control.TooltipText = controlWrapper.TipText;
            control.BeginGroup = showDivider;
            var button = control as CommandBarButton;
            if (button != null)
            {
                button.Style = controlWrapper.Style;
                button.Click += ButtonClick;
            }

            controlWrapper.CommandBarControl = control;
            return control;
        }
    }
}
