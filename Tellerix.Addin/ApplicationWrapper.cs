namespace Tellerix.Addin
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// The Outlook application as the explorer wrappers see it.
    /// </summary>
    public interface IApplicationWrapper
    {
        void RemoveExplorer(ExplorerWrapper explorerWrapper);
    }

    /// <summary>
    /// Keeps one <see cref="ExplorerWrapper"/> per explorer window: those open at start and each new one.
    /// </summary>
    public sealed class ApplicationWrapper : IApplicationWrapper, IDisposable
    {
        private readonly Explorers explorers;
        private readonly List<ExplorerWrapper> explorerWrappers = new List<ExplorerWrapper>();
        private int lastId;

        public ApplicationWrapper(Application application)
        {
            explorers = application.Explorers;
            foreach (Explorer explorer in explorers)
                AddExplorer(explorer);
            explorers.NewExplorer += AddExplorer;
        }

        public void RemoveExplorer(ExplorerWrapper explorerWrapper)
        {
            explorerWrappers.Remove(explorerWrapper);
        }

        public void Dispose()
        {
            explorers.NewExplorer -= AddExplorer;
            explorerWrappers.Clear();
        }

        private void AddExplorer(Explorer explorer)
        {
            explorerWrappers.Add(new ExplorerWrapper(explorer, ++lastId, this));
        }
    }
}
