using System.Drawing;
using System.Windows.Forms;

namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// Saved size and placement of a window, stored as five integer settings.
    /// </summary>
    public class WindowsLocation
    {
        /// <summary>
        /// The X,Y coordinate of the window
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// the width and height of the window
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// whether the window is maxmized or minimized or normal.
        /// </summary>
        public FormWindowState WindowState { get; set; }
    }
}
