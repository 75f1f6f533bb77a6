/*
 * Builds the sync engine for one entity type. Create reads SyncEntityType from the entity
 * configuration and creates the contact, event or task engine. It passes the Outlook session, the
 * server session, the configuration and the folder list to that engine unchanged. Any other type
 * throws NotSupportedException, so a new entity type needs its own case here.
 */
using System;
using System.Collections.Generic;
using Tellerix.Common.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Server;
using Tellerix.Outlook;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class serves as a factory class for all SyncEngine classes.
    /// </summary>
    static public class SyncEngineFactory
    {
        static public SyncEngine Create(
            IOLSession outlookSession,
            ITellerixSession tellerixSession,
            ITellerixSyncEntityConfiguration syncEntityConfig,
            IList<IOLSyncFolderConfiguration> syncFolders)
        {
            // The factory keeps no state, so each call that does not throw returns a new engine
            // instance.
            switch (syncEntityConfig.SyncEntityType)
            {
                case TellerixOlEntityType.Contact:
                {
                    return new ContactSyncEngine(outlookSession, tellerixSession, syncEntityConfig, syncFolders);
                }

                case TellerixOlEntityType.Event:
                {
                    return new EventSyncEngine(
                        outlookSession,
                        tellerixSession,
                        syncEntityConfig,
                        syncFolders);
                }

                case TellerixOlEntityType.Task:
                {
                    return new TaskSyncEngine(outlookSession, tellerixSession, syncEntityConfig, syncFolders);
                }

                default:
                {
                    throw new NotSupportedException("Unsupported sync engine type.");
                }
            }
        }
    }
}
