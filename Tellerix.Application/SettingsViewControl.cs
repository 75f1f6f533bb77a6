using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Tellerix.Application
{
    /// <summary>
    /// Base class for setting pages. This class implements common functionalities
    /// </summary>
    public class SettingsViewControl : UserControl
    {
        private IButtonControl acceptButton;
        private IButtonControl backButton;
        private IButtonControl cancelButton;

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsViewControl()
        {
            // Double buffering reduces flicker when derived pages redraw.
            DoubleBuffered = true;
        }

        /// <summary>
        /// The IButtonControl that corresponds to the accept actions in the page. If there is an
        /// IButtonControl associated with the accept button, then we will forward the accept (enter)
        /// key press events to the IButtonControl
        /// </summary>
        [Browsable(true)]
        public IButtonControl AcceptButton
        {
            // The accept, cancel and back properties can each be null. A null value means the
            // matching key is not consumed by this page.
            get { return acceptButton; }
            set { acceptButton = value; }
        }

        /// <summary>
        /// The IButtonControl that corresponds to the cancel action in the page. If there is an
        /// IButtonControl associated with cancel, then we will forward the cancel (escape)
        /// key press events to the IButtonControl
        /// </summary>
        [Browsable(true)]
        public IButtonControl CancelButton
        {
            get { return cancelButton; }
            set { cancelButton = value; }
        }

        /// <summary>
        /// The IButtonControl that corresponds to the back action in the page. If there is an
        /// IButtonControl associated with back, then we will forward the back event to the
        /// IButtonControl
        /// </summary>
        [Browsable(true)]
        public IButtonControl BackButton
        {
            get { return backButton; }
            set { backButton = value; }
        }

        /// <summary>
        /// Runs the action on the thread that owns the page and waits for it, since presenters
        /// also update the pages from background workers.
        /// </summary>
        internal void InvokeOnUIThread(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        internal virtual bool OnAcceptEvent()
        {
            // Returning true marks the key as handled, even when the click is skipped. False lets
            // the key reach other controls when no accept button is set.
            if (acceptButton != null)
            {
                //
                // See http://msdn2.microsoft.com/en-us/library/f7cy08x2.aspx for more details on
                // the IButtonControl interface
                //
                if (acceptButton is Control)
                {
                    // Only an IButtonControl that is also a Control is clicked. Any other
                    // implementation still swallows the key without acting on it.
                    acceptButton.PerformClick();
                }

                // If we do not do this, then the event will be propagated to subsequent controls.
                return true;
            }
            else
            {
                return false;
            }
        }

        internal virtual bool OnBackEvent()
        {
            // Unlike accept, back and cancel click any assigned IButtonControl without checking
            // that it is a Control.
            if (backButton != null)
            {
                //
                // See http://msdn2.microsoft.com/en-us/library/f7cy08x2.aspx for more details on
                // the IButtonControl interface
                //
                backButton.PerformClick();

                // If we do not do this, then the event will be propagated to subsequent controls.
                return true;
            }
            else
            {
                return false;
            }
        }

        internal virtual bool OnCancelEvent()
        {
            // A null cancel button returns false, so the escape key continues to other controls.
            if (cancelButton != null)
            {
                //
                // See http://msdn2.microsoft.com/en-us/library/f7cy08x2.aspx for more details on
                // the IButtonControl interface
                //
                cancelButton.PerformClick();

                // If we do not do this, then the event will be propagated to subsequent controls.
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
