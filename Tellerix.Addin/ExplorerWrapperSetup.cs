namespace Tellerix.Addin
{
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.Util.Common;

    public partial class ExplorerWrapper
    {
        private const string CommandBarName = "Tellerix";

        /// <summary>
        /// Adds the toolbar (a new one unless <paramref name="commandBarWrapper"/> is given) and its
        /// buttons to the explorer, and follows its folder switches until it closes.
        /// </summary>
        public ExplorerWrapper(Explorer explorer, int id, IApplicationWrapper applicationWrapper, CommandBarWrapper commandBarWrapper)
        {
            ErrorCheck.NotNull(explorer, "explorer");
            logger = ThisAddIn.InitializeLoggerFactory();
            this.explorer = explorer;
            wrapperId = id;
            this.applicationWrapper = applicationWrapper;
            this.commandBarWrapper = commandBarWrapper ?? new CommandBarWrapper(explorer.CommandBars, CommandBarName, true);
            explorer.FolderSwitch += OnFolderSwitch;
            explorer.Close += OnClose;
            SetupButtons();
        }

        private void OnClose()
        {
            logger.DebugFormat("Explorer {0} closed", wrapperId);
            explorer.FolderSwitch -= OnFolderSwitch;
            explorer.Close -= OnClose;
            cleanedUp = true;
            applicationWrapper?.RemoveExplorer(this);
            COMHelper.ReleaseComObject(ref explorer);
        }
    }
}
