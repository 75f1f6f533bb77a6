using System;
using Tellerix.Common.Configuration;

namespace Tellerix.Application
{
    /// <summary>
    /// Names the entity type whose folder the user wants to choose.
    /// </summary>
    public class FolderSelectionEventArgs : EventArgs
    {
        public FolderSelectionEventArgs(TellerixOlEntityType entityType)
        {
            this.EntityType = entityType;
        }

        public TellerixOlEntityType EntityType { get; private set; }
    }
}
