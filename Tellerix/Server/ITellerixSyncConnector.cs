/*
 * Declares a contract for a connector that serves changed records of one entity type and accepts
 * acknowledgements, history changes and private-event table updates in return; implementers must
 * also support disposal and cancellation.
 */
using System;
using System.Collections.Generic;
using Tellerix.Common;
using Tellerix.Util.Common;



namespace Tellerix.Server
{

	/// <summary>
	/// Passed to UpdateRecordsHistory to tag which side the history entries belong to.
	/// </summary>
	public enum Source{ Outlook, Salesforce, Match }
	
	public interface ITellerixSyncConnector : IDisposable, ICancelableOperation

	{
		TellerixEntityType EntityType
		{
			get;
		}
		ChangedDataResult<ITellerixRecord> GetChangedData(bool checkActualDeletes);
		void AcknowledgeChangedData(IList<ITellerixRecord> createdItems, IList<ITellerixRecord> updatedItems, IList<ITellerixRecord> deletedItems);
		void RemoveCreatesFromPrivateEventsTable(IList<ITellerixRecord> createdItems);
		IList<ITellerixRecord> AddPrivateEventUpdatesToTable(IList<ITellerixRecord> updatedItems);
		void UpdateRecordsHistory(IList<ITellerixRecord> createdUpdatedItems, Source source);
		void ForceUpdate(IList<TellerixRecordId> recordIds);
		void ResetHistory();
		void RemoveHistoryItems(IList<TellerixRecordId> itemsToDelete);
	}
}
