/*
 * Shared contract of every server record: id, entity type, display name, owner and three nullable
 * timestamps. On top of IFieldValueStore it adds typed helpers that set and get a named field as a
 * TellerixRecordId or a TellerixEntityType.
 */
using System;
using Tellerix.Common;
using Tellerix.Common.Configuration;

namespace Tellerix.Server
{
    public interface ITellerixRecord :  IFieldValueStore, IFormattable
    {
        TellerixRecordId Id { get; set; }

        TellerixEntityType Type { get;}
        string DisplayName { get; }

        DateTime? LastModified { get; set; }

        DateTime? SystemModstamp { get; }

        DateTime? Created { get; }

        TellerixRecordId OwnerId { get; set; }

		  void SetFieldAsTellerixRecordId(string fieldName, TellerixRecordId value);
		  void SetFieldAsTellerixEntityType(string fieldName, TellerixEntityType value);

        TellerixRecordId GetFieldAsTellerixRecordId(string fieldName);
        TellerixEntityType GetFieldAsTellerixEntityType(string fieldName);
    }
}
