/*
 * Chooses the record matcher for an entity type: Contact, Event and Task each get their own
 * RecordMatcher subclass, built from the same sync direction, sessions, sync folders, mapping
 * persistence and logger. Any other type throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Tellerix.Common;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Server;
using Tellerix.Common.Configuration;
using Tellerix.Synchronization.Properties;
using Tellerix.Util.Common;
using Tellerix.Outlook;
using log4net;
using Tellerix.Util;


namespace Tellerix.Synchronization
{
    public static class RecordMatcherFactory
    {
        public static RecordMatcher Create(TellerixOlEntityType entityType, SyncDirection syncDirection,
            ITellerixSession tellerixSession, IOLSession outlookSession,
            IList<IOLSyncFolderConfiguration> syncFolders,
            SyncedMappingItemPersistence mappingPersistence, ILog logger,
            ISyncFilter syncFilter,
            FieldMappingRecordConverter fieldMappingRecordConverter)
        {
            switch (entityType)
            {
                case TellerixOlEntityType.Contact:
                    // The contact matcher takes neither the sync filter nor the field-mapping
                    // converter; only the event and task matchers receive them.
                    return new ContactRecordMatcher(syncDirection, tellerixSession, outlookSession,
                        syncFolders, mappingPersistence, logger);

                case TellerixOlEntityType.Event:
                    return new EventRecordMatcher(syncDirection, tellerixSession, outlookSession,
                        syncFolders, mappingPersistence, logger, syncFilter, fieldMappingRecordConverter);

                case TellerixOlEntityType.Task:
                    return new TaskRecordMatcher(syncDirection, tellerixSession, outlookSession,
                        syncFolders, mappingPersistence, logger, syncFilter, fieldMappingRecordConverter);

                default:
                    // Unlike RecordConverterFactory, which falls back to a generic converter, this
                    // factory rejects unlisted types.
                    throw new NotSupportedException("Entity is not supported.");
            }
        }
    }
}
