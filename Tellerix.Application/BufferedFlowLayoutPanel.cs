using System.ComponentModel;
using System.Windows.Forms;

namespace Tellerix.Application
{
    /// <summary>
    /// This extends the FlowLayoutPanel by overriding the DoubleBuffered Property,
    /// which is set to true by default in this class.
    /// 
    /// In the designer, the DoubleBuffered property is not exposed, so you
    /// can't set it.
    /// </summary>
    public class BufferedFlowLayoutPanel : FlowLayoutPanel
    {
        /// <summary>
        /// Constructor for the BufferedFlowLayoutPanel
        /// with no parameters
        /// </summary>
        public BufferedFlowLayoutPanel()
        {
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Create a new instance of a BufferedFlowLayoutPanel
        /// using a container for the panel 
        /// </summary>
        /// <param name="container">the container</param>
        public BufferedFlowLayoutPanel(IContainer container)
        {
            // Registering with the container ties the panel's disposal to the container's
            // lifetime.
            container.Add(this);

            // Double buffering is also set here because this overload does not chain to the
            // parameterless constructor, so without it a panel created through a designer
            // container would flicker.
            this.DoubleBuffered = true;
        }
    }
}
