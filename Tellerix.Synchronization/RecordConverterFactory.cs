/*
 * Chooses the record converter for an entity type: Contact, Event and Task each get their own
 * FieldMappingRecordConverter subclass, and every other type gets the base converter, built from
 * the Outlook and server types that entity maps to. The field mappings are passed unchanged to
 * whichever converter is built, and no entity type is rejected here.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;
using Tellerix.Common;
using Tellerix.Common.Configuration;
using log4net;
using Tellerix.Util.Common;
using Tellerix.Server;

namespace Tellerix.Synchronization
{
    public static class RecordConverterFactory
    {
        public static FieldMappingRecordConverter Create(TellerixOlEntityType entityType,
                                                         IEnumerable<Tellerix.Configuration.Server.FieldMapping> fieldMappings)
        {
            switch (entityType)
            {
                case TellerixOlEntityType.Contact:

                    return new ContactRecordConverter(fieldMappings);

                case TellerixOlEntityType.Event:

                    return new EventRecordConverter(fieldMappings);

                case TellerixOlEntityType.Task:

                    return new TaskRecordConverter(fieldMappings);
            }

            // Other types fall through to here, so the generic converter is built from the Outlook
            // and Tellerix types mapped for that entity.
            var olType = Tellerix.Outlook.OutlookEntityMapping.GetOutlookEntityType(entityType);
            var tellerixType = TellerixEntityMapping.GetTellerixEntityType(entityType);

            return new FieldMappingRecordConverter(olType, tellerixType, fieldMappings);
        }
    }
}
