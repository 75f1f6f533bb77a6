using System.Windows.Forms;

namespace Tellerix.Application
{
    /// <summary>
    /// The main form of the run loop: never seen (Program places it off screen), it carries the
    /// product icon and ends the application when it closes.
    /// </summary>
    internal sealed class HiddenMainForm : Form
    {
        public HiddenMainForm()
        {
            this.Icon = Properties.Resources.SysTrayIconDefault;
            this.Opacity = 0;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }
    }
}
