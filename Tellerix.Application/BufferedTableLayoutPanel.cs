using System.ComponentModel;
using System.Windows.Forms;

namespace Tellerix.Application
{
    /// <summary>
    /// A TableLayoutPanel that is double buffered, like BufferedFlowLayoutPanel.
    /// </summary>
    public class BufferedTableLayoutPanel : TableLayoutPanel
    {
        public BufferedTableLayoutPanel()
        {
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Creates the panel and registers it with the container, which disposes it.
        /// </summary>
        public BufferedTableLayoutPanel(IContainer container) : this()
        {
            container.Add(this);
        }
    }
}
