/*
 * Declares lookups keyed by entity type for sync direction, conflict resolution, record type id,
 * field mappings and sync filter.
 */
using System.Collections.Generic;

namespace Tellerix.Common.Configuration
{
	internal interface ISyncEntityConfigurationPersistence
	{
		/// <summary>
		/// The nullable return lets an implementation report that no direction is stored for the
		/// entity type.
		/// </summary>
		Tellerix.Configuration.Server.SyncDirection?
			GetSyncDirection( TellerixOlEntityType syncEntityType );

        Tellerix.Configuration.Server.ConflictResolutionType?
			GetConflictResolutionOption( TellerixOlEntityType syncEntityType );

		string GetRecordTypeId( TellerixOlEntityType syncEntityType );

		IEnumerable<Tellerix.Configuration.Server.FieldMapping> GetFieldMappings( TellerixOlEntityType syncEntityType );

		bool ContainsEntityType( TellerixOlEntityType syncEntityType );

		string GetSyncFilter( TellerixOlEntityType syncEntityType );
	}

}
