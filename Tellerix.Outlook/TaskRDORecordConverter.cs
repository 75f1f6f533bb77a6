using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Tellerix.Common;
using Tellerix.Util.Common;
using SolmeVan;
using Exception = System.Exception;

namespace Tellerix.Outlook
{
	/// <summary>
	/// RDO object converter for Task objects
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1709", Justification = "RDO is a valid acronym.")]
	class TaskRDORecordConverter : RDORecordConverter
	{
		#region Constructors

		/// <summary>
		/// Instantiates a new RDO object converter for Task objects
		/// </summary>
		/// <param name="rdoHelper">Helper object to convert RDO objects to Landanor records, so this class deals with high levels objects only</param>
		/// <param name="outlookPropertiesXmlPersistence">The outlook properties XML persistence.</param>
		public TaskRDORecordConverter(RdoHelper rdoHelper, OLPropertiesXmlPersistence outlookPropertiesXmlPersistence) : base(OLEntityType.Task, rdoHelper, outlookPropertiesXmlPersistence)
		{
		}

		#endregion

		#region Base overrides
		/// <summary>
		/// Creates new record in the specified folder
		/// </summary>
		/// <param name="folder">Folder where the record should be created</param>
		/// <param name="record">Record that should be copied to Outlook.  It has to implement IOLTask interface</param>
		/// <returns>Record Id</returns>
		public override OLRecordId CreateRecord(RDOFolder folder, IOLRecord record)
		{
			ErrorCheck.NotNull(folder, "folder is null");
			ErrorCheck.NotNull(record, "record is null");
			CheckObjectDisposed();

			RDOItems items = null;
			RDOMail newRdoItem = null;
			SafeTaskItem ct = null;
            TaskItem taskItem = null;
			try
			{
				// Save the Outlook item
				items = folder.Items;
				// The item is saved at once so it receives an EntryID, which the Outlook object
				// model needs to open the same item below.
				newRdoItem = (RDOMail) items.Add(rdoItemType.olTaskItem);
				newRdoItem.Save();
             
				// The item is reopened through the Outlook session with the store ID so that the
				// task wrapper can wrap an Outlook TaskItem.
				taskItem = (TaskItem)OutlookApplication.Session.GetItemFromID(newRdoItem.EntryID, folder.StoreID);

				ct = (SafeTaskItem)RdoHelper.CreateInstance("SolmeVan.SafeTaskItem");
				// COM device that is the wrapper around the Outlook item
				ct.Item = taskItem;
				// Populate the Outlook item from the record
				UpdateItemInOutlook(OutlookPropertiesXmlPersistence, record, ct);

				// The returned ID is the EntryID assigned by the save above, so it stays valid
				// across sessions.
				return new OLRecordId(newRdoItem.EntryID);
			}
			finally
			{
				// Every COM reference taken above is released here, whether the create succeeded
				// or threw.
				COMHelper.FinalReleaseComObject(ref items);
				COMHelper.FinalReleaseComObject(ref newRdoItem);
				COMHelper.FinalReleaseComObject(ref ct);
                COMHelper.FinalReleaseComObject(ref taskItem);
			}
		}


		/// <summary>
		/// Updates an existing record
		/// </summary>
		/// <param name="folderEntryId">Entry ID of the folder</param>
		/// <param name="storeEntryId">Entry ID of the Store. See Outlook reference for more information.</param>
		/// <param name="record">Record that has to be copied to Outlook.  It has to implement IOLTask interface</param>
		/// <param name="modifiedSince">The date and time that the item was last modified</param>
		/// <param name="forceUpdate">Determines whether to verify that the item has been modified since the last read operation</param>
		///<exception cref="OLRecordModifiedException">
		///	<list type="bullet">
		///		<item>if record has been updated since its last read from Outlook (and forceUpdate is false)</item>
		///		<item>if record has been updated by Microsoft Outlook after the Item object is instantiated but before this method is called</item>
		///	</list>
		///	</exception>
		///<exception cref="OLRecordNotFoundException">Thrown when record with the specified Id cannot be found</exception>
		public override void DoUpdate(string folderEntryId, string storeEntryId, IOLRecord record, DateTime? modifiedSince, bool forceUpdate)
		{
			SafeTaskItem ct = null;
            TaskItem taskItem = null;
			try
			{
				// A missing item surfaces here as a COMException and is mapped to
				// OLRecordNotFoundException in the catch below.
				taskItem = (TaskItem)OutlookApplication.Session.GetItemFromID(record.Id.ToString(), storeEntryId);

				// The check compares times in UTC, so local time zone changes cannot hide a newer
				// edit. When forceUpdate is false, modifiedSince must have a value, or .Value
				// throws InvalidOperationException.
				if (!forceUpdate)
				{
					// An item edited in Outlook after the caller's last read is not overwritten;
					// the caller must read again or force the update.
					if (taskItem.LastModificationTime.ToUniversalTime() > modifiedSince.Value.ToUniversalTime())
					{
						throw new OLRecordModifiedException("Item has been modified", record.Id.ToString());
					}
				}

				ct = (SafeTaskItem)RdoHelper.CreateInstance("SolmeVan.SafeTaskItem");
				ct.Item = taskItem;

				UpdateItemInOutlook(OutlookPropertiesXmlPersistence, record, ct);
			}
			catch(COMException ex)
			{
				//A missing item results in the error code -2147221233 (MAPI_E_NOT_FOUND).
				if(ex.ErrorCode == -2147221233)
				{
					throw new OLRecordNotFoundException(ex.Message, ex);
				}
				
				// Any other COM failure is rethrown unchanged, keeping its stack trace.
				throw;
			}
			finally
			{
				// Only the wrapper is released here; taskItem is not released in this method.
				COMHelper.FinalReleaseComObject(ref ct);
			}			
		}
		#endregion

		#region Implementation

		/// <summary>
		/// Converts object from Outlook (numeric) notation to string
		/// </summary>
		/// <param name="taskStatus">Value to convert.  Outlook enumeration OlTaskStatus or corresponding RDO enum would be good input</param>
		/// <returns>String</returns>
		internal static string ConvertOutlookStatusToString(rdoTaskStatus taskStatus)
		{
			rdoTaskStatus taskStatus2 = taskStatus;

			switch (taskStatus2)
			{
				case rdoTaskStatus.olTaskComplete:
					return "Completed";
				case rdoTaskStatus.olTaskDeferred:
					return "Deferred";
				case rdoTaskStatus.olTaskInProgress:
					return "In Progress";
				case rdoTaskStatus.olTaskNotStarted:
					return "Not Started";
				case rdoTaskStatus.olTaskWaiting:
					return "Waiting on someone else";
			}

			// An unknown status value falls back to "Not Started" instead of throwing.
			return "Not Started";
		}

        //This method takes RDO task status instead of OL task status and returns the corresponding string value.
        /// <summary>
        /// Removes the numeric representation of RDOtask status and converts it to the string equivalent.
        /// </summary>
        /// <param name="record">task record that has the numeric representation of RDO Task status.</param>
        internal static void ResetOutlookStatusAsString(IOLTask record)
        {
            // A missing or null STATUS leaves the record as it is.
            int? status = record.GetInt32("STATUS");

            if (!status.HasValue || status.IsNull())
            {
                return;
            }

            // The numeric field is replaced by its text, so the record holds the same status words
            // that ConvertStringToOutlookStatus reads back, for example 2 becomes "Completed".
            string oldstatusString = ConvertOutlookStatusToString((rdoTaskStatus)status.Value);

            //remove old value
            record.RemoveField("STATUS");

            //set new value - we don't want to alter TELLERIX value so we read it as string, for example, "Completed" instead of simply olTaskComplete (=2)
            record.SetString("STATUS", oldstatusString);
        }
        /// <summary>
        /// Converts object from Tellerix string notation to Outlook (numeric) notation
        /// </summary>
        /// <param name="taskStatus">Task Status to convert.  One of: "Completed", "Not Started", "Waiting on someone else", "Deferred" ("In Progress")</param>
        /// <returns>Numeric value, see description of OlTaskStatus enumeration</returns>
        internal static OlTaskStatus ConvertStringToOutlookStatus(string taskStatus)
        {
            switch (taskStatus)
            {
                case "Completed":
                    return OlTaskStatus.olTaskComplete;
                case "Deferred":
                    return OlTaskStatus.olTaskDeferred;
                case "In Progress":
                    return OlTaskStatus.olTaskInProgress;
                case "Not Started":
                    return OlTaskStatus.olTaskNotStarted;
                case "Waiting on someone else":
                    return OlTaskStatus.olTaskWaiting;
            }

            // Unknown or null text maps to Not Started, so a bad CRM value never fails the update.
            return OlTaskStatus.olTaskNotStarted;
        }

        /// <summary>
        /// Converts object from Outlook (numeric) notation to string
        /// </summary>
        /// <param name="taskPriority">Value to convert.  Outlook enumeration OlImportance</param>
        /// <returns>String</returns>
        internal static string ConvertOutlookPriorityToString(int taskPriority)
        {
            switch (taskPriority)
            {
                case (int)OlImportance.olImportanceLow:
                    return "Low";
                case (int)OlImportance.olImportanceNormal:
                    return "Normal";
                case (int)OlImportance.olImportanceHigh:
                    return "High";
            }

            // Any value other than Low, Normal or High reads as "Normal".
            return "Normal";
        }

        /// <summary>
        /// Removes the numeric representation of TaskImportance and converts it to the string equivalent.
        /// </summary>
       /// <param name="record">task record that has the numeric representation of TaskImportance.</param>
        internal static void ResetOutlookPriorityAsString(IOLTask record)
        {
            int? importance = record.GetInt32("IMPORTANCE");
            if (!importance.HasValue || importance.IsNull())
            {
                return;
            }

            // For example olImportanceHigh becomes "High"; the field is removed first and then
            // written back as text.
            string oldPriorityString = ConvertOutlookPriorityToString(importance.Value);

            //remove old value
            record.RemoveField("IMPORTANCE");

            //set new value - we don't want to alter TELLERIX value so we read it as string, for example, "Low" instead of simply OlImportance.olImportanceLow
            record.SetString("IMPORTANCE", oldPriorityString);
        }

		/// <summary>
		///Parses string property value into the 'Importance' values as used by Outlook
		/// </summary>
		/// <param name="taskPriority">"High", "Low","Normal"</param>
		/// <returns>OlImportance value</returns>
		internal static OlImportance  ConvertStringToOutlookPriority(string taskPriority)
		{
			switch(taskPriority)
			{
				case "Low":
					return OlImportance.olImportanceLow;           
				case "Normal":
					return OlImportance.olImportanceNormal;
				case "High":
					return OlImportance.olImportanceHigh;
			}

			// Unknown or null priority text maps to Normal.
			return OlImportance.olImportanceNormal;
		}

		/// <summary>
		/// After the base read, status and priority are turned into text and a missing due date is
		/// set to the Outlook "none" value, so read records match what the update path expects.
		/// </summary>
		protected override void PostReadRecordProcessing(IRDOFolder folder, IOLRecord record, IEnumerable<string> mappedFields, OLRecordId storeEntryId, ref IRDOMail rdoItem)
		{
			base.PostReadRecordProcessing(folder, record, mappedFields, storeEntryId, ref rdoItem);
			var outlookTask = record as IOLTask;
			// Only task records may reach this converter; the Reset methods below assume IOLTask.
			ErrorCheck.Assert(outlookTask != null, "TaskRDORecordConverter got non-task record!");
			ResetOutlookPriorityAsString(outlookTask);
			ResetOutlookStatusAsString(outlookTask);
			ResetDueDateIfNone(outlookTask);
		}

		
	
		/// <summary>
		/// Sets the due date of the outlook task to the Outlook "none" date when no due date is set.
		/// </summary>
		/// <param name="outlookTask">The outlook task.</param>
		static void ResetDueDateIfNone(IOLTask outlookTask)
		{
			if (!outlookTask.IsDueDateSet)
			{
				outlookTask.DueDate = RdoHelper.OutlookNoneDateFieldValue;
			}
		}

		/// <summary>
		/// Updates the item in Outlook
		/// </summary>
		/// <param name="outlookPropertiesXmlPersistence">Instance of <see cref="OLPropertiesXmlPersistence" /> class</param>
		/// <param name="record">Record</param>
		/// <param name="item">Object to write into</param>
		private void UpdateItemInOutlook(OLPropertiesXmlPersistence outlookPropertiesXmlPersistence, IOLRecord record, SafeTaskItem item)
		{
			// Fields are written through the RDO and wrapper objects first; the Outlook save below
			// then commits the item.
			UpdateItemFromRecord(outlookPropertiesXmlPersistence, record, item);

            TaskItem taskItem = null;

			try
			{
                taskItem = (TaskItem)item.Item;
                taskItem.Save();
			}
			catch (COMException ex)
			{
				// This COM error code is reported as OLRecordModifiedException, the same type
				// DoUpdate uses for a conflicting edit.
				if(ex.ErrorCode == -2147221239)
				{
					throw new OLRecordModifiedException(ex.Message, record.Id.ToString());
				}
				throw;
			}
		}

		
		
		/// <summary>
		/// Updates the Outlook task object from data in the record.
		/// </summary>
		/// <param name="outlookPropertiesXmlPersistence">The outlook properties XML persistence.</param>
		/// <param name="record">The record.</param>
		/// <param name="item">The item.</param>
		private void UpdateItemFromRecord(OLPropertiesXmlPersistence outlookPropertiesXmlPersistence, IOLRecord record, SafeTaskItem item)
		{
			ErrorCheck.NotNull(outlookPropertiesXmlPersistence, "outlookPropertiesXmlPersistence is null");
			ErrorCheck.NotNull(record, "record is null");
			ErrorCheck.NotNull(item, "item is null");

			IOLTask outlookTask = record as IOLTask;
			TaskItem safeTaskItem = item.Item as TaskItem;
			RDOMail rdoTaskItem = null;
			try
			{
				// The same item is opened through RDO so that most fields can be written as plain
				// MAPI properties.
				rdoTaskItem = RdoHelper.RdoSession.GetRDOObjectFromOutlookObject(safeTaskItem, true) as RDOMail;
				ErrorCheck.Assert(rdoTaskItem != null, "TaskRDORecordConverter was unable to retrieve the RDO item for a record!");
				ErrorCheck.Assert(outlookTask != null, "TaskRDORecordConverter got a non-task record!");
				ErrorCheck.Assert(safeTaskItem != null, "TaskRDORecordConverter got a non-task record!");
				// Fields are applied in the order set by the properties XML, since some properties
				// depend on others being set first.
				IEnumerable<string> sortedFields = outlookPropertiesXmlPersistence.SortByUpdatingSequence(record.EntityType, record.GetFields());
				foreach (string fieldName in sortedFields)
				{
					string fieldNameUpper = fieldName.ToUpperInvariant();
					OLPropertyInfo outlookPropInfo = outlookPropertiesXmlPersistence.GetPropertyInfo(OLEntityType.Task, fieldName);
					switch (fieldNameUpper)
					{
						case "STATUS":
							// Status and priority are written from the typed task values converted
							// to Outlook numbers, not from the raw field text.
							RdoHelper.UpdatePropertyInTaskSafeItemDirectly(item, outlookPropInfo, TypeCode.Int32, (int)ConvertStringToOutlookStatus(outlookTask.Status));
							break;
						case "IMPORTANCE":
							RdoHelper.UpdatePropertyInTaskSafeItemDirectly(item, outlookPropInfo, TypeCode.Int32, (int)ConvertStringToOutlookPriority(outlookTask.Priority));
							break;
						case "BODY":
							string body = record.GetString(fieldName);
							// An unchanged body, or one equal after CRM formatting, is skipped, so
							// the item is not marked modified without need.
							if (body == item.Body || body == Common.Utilities.LandanorFieldFormatter.ConvertToTellerixField(item.Body))
							{
								break;
							}
							// PR_BODY (Unicode)
							item.set_Fields(0x1000001F, body);
							break;
						case "SENSITIVITY":
                            // Sensitivity is written through the safe item wrapper, not through
                            // the RDO item.
                            RdoHelper.UpdatePropertyInTaskSafeItem(record, item, fieldName);
							break;
						default:
							// Any field not named above is written through the RDO item.
							RdoHelper.UpdatePropertyInRDOItem(record, rdoTaskItem, fieldName);
							break;
					}
				}
				// The RDO item must be saved so the property writes in the loop are stored before
				// the Outlook save in UpdateItemInOutlook.
				rdoTaskItem.Save();
			}
			finally
			{
				COMHelper.FinalReleaseComObject(ref rdoTaskItem);
			}
		}
		#endregion
	}
}
