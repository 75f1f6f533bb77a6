using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Tellerix.AddinCommon;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Exception = System.Exception;

namespace AddInWebPanel
{
    /// <summary>
    /// The side panel add-in's start class: one <see cref="AddInWebPanelExplorer"/> per explorer
    /// window, each showing the tray application's side panel container page.
    /// </summary>
    public class TellerixPaneAddIn
    {
        private readonly List<AddInWebPanelExplorer> panels = new List<AddInWebPanelExplorer>();
        private AddinConfigurationProvider configProvider;
        private ILog logger;

        /// <summary>Set by the host before start-up.</summary>
        public Application Application { get; set; }

        /// <summary>Set by the host before start-up.</summary>
        public CustomTaskPaneCollection CustomTaskPanes { get; set; }

        internal IAddInConfiguration Configuration
        {
            get { return configProvider.Configuration; }
        }

        /// <summary>
        /// The container page's address from the tray application; null or empty while it cannot
        /// be reached (the panel then shows its offline page).
        /// </summary>
        internal string SidePanelContainerLocation()
        {
            return Configuration.SidePanelContainerLocation();
        }

        public void UnregisterExplorer(AddInWebPanelExplorer panel)
        {
            lock (panels)
            {
                panels.Remove(panel);
            }
        }

        private void TellerixPaneAddIn_Startup(object sender, EventArgs e)
        {
            configProvider = new AddinConfigurationProvider();
            logger = LoggerFactory.GetLogger(LoggerType.AddinWebPanel);
            configProvider.SetOnConfigurationUpdated(OnConfigurationUpdated);
            Application.Explorers.NewExplorer += AddPanel;
            foreach (Explorer explorer in Application.Explorers)
            {
                AddPanel(explorer);
            }
        }

        private void TellerixPaneAddIn_Shutdown(object sender, EventArgs e)
        {
            List<AddInWebPanelExplorer> open;
            lock (panels)
            {
                open = panels.ToList();
                panels.Clear();
            }
            foreach (var panel in open)
            {
                panel.Dispose();
            }
            configProvider.Dispose();
        }

        private void AddPanel(Explorer explorer)
        {
            try
            {
                var panel = new AddInWebPanelExplorer(this, explorer, logger, SidePanelContainerLocation());
                lock (panels)
                {
                    panels.Add(panel);
                }
                panel.DoTellerixPaneShow();
            }
            catch (Exception ex)
            {
                logger.Error("Error setting up the side panel for an explorer.", ex);
            }
        }

        /// <summary>
        /// The provider has cleared its cache: each panel gets the container address again and
        /// loads it at the next selection.
        /// </summary>
        private void OnConfigurationUpdated(object sender, EventArgs e)
        {
            string location = SidePanelContainerLocation();
            lock (panels)
            {
                foreach (var panel in panels)
                {
                    panel.ContainerUrl = location;
                }
            }
        }
    }
}
