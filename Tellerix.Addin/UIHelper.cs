namespace Tellerix.Addin
{
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.Localization;

    /// <summary>
    /// Shows the add-in's messages over the Outlook window.
    /// </summary>
    public interface IUIHelper
    {
        IWin32Window GetOutlookWindow(Explorer explorer);

        void ShowErrorPopupMessage(IWin32Window owner, string message);
    }

    public class UIHelper : IUIHelper
    {
        /// <summary>
        /// The explorer's window is the active one while its button is being clicked.
        /// </summary>
        public IWin32Window GetOutlookWindow(Explorer explorer)
        {
            return Form.ActiveForm;
        }

        public void ShowErrorPopupMessage(IWin32Window owner, string message)
        {
            string caption = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORInstaller)["productName"];
            MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
