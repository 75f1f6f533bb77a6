/*
 * Describes how one entity type is synced: its direction, which side wins a conflict, a record
 * type id, a filter string and the field mappings. IEmailClientConfiguration.EntitySettings holds
 * a list of these.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Server
{
	public interface ITellerixServerSyncEntityConfiguration : IDisposable
	{
		SyncDirection SyncDirection {get;}

		ConflictResolutionType ConflictResolutionType {get;}

		string RecordTypeId {get;}

		TellerixOlEntityType SyncEntityType { get; }

		string TellerixServerSyncFilter { get; }

		IEnumerable<FieldMapping> GetFieldMappings();
	}
}
