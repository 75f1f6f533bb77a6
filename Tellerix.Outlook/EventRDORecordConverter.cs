#if CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
#endif
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using Tellerix.Common;
using Tellerix.Common.Factories;
using Tellerix.Common.Utilities;
using Tellerix.Util.Common;

namespace Tellerix.Outlook
{
	using Outlook = Microsoft.Office.Interop.Outlook;

	/// <summary>
	/// Converter between Event RDO Record and Outlook AppointmentItem
	/// </summary>
	internal class EventRDORecordConverter : RDORecordConverter
	{
		/// <summary>
		/// count of months in a year. used to calculate the recurrence interval for year patterns, as RDO only deals with months
		/// </summary>
		private const int MonthsInYear = 12;
		private const int MinutesinDay = 24*60;

		/// <summary>
		/// Private members
		/// </summary>
		private ILog logger = LoggerFactory.GetLogger(LoggerType.RdoHelper);
		private static OLPropertyInfo appointmentRecurPropInfo = OLPropertiesXmlPersistence.Instance.GetPropertyInfo(OLEntityType.Event, "APPOINTMENTRECUR");

		/// <summary>
		/// Initializes a new instance of the <see cref="EventRDORecordConverter"/> class.
		/// </summary>
		/// <param name="rdoHelper">Rdo helper.</param>		
		/// <param name="outlookPropertiesXmlPersistence">Outlook properties xml persistence.</param>
		public EventRDORecordConverter(RdoHelper rdoHelper, OLPropertiesXmlPersistence outlookPropertiesXmlPersistence)
			: base(OLEntityType.Event, rdoHelper, outlookPropertiesXmlPersistence)
		{
			this.RdoHelper.OutlookRunningStatusChanged += new System.EventHandler<OutlookRunningStatusChangeEventArgs>(OutlookRunningStatusChanged);
		}

		/// <summary>
		/// Create a record in the specified folder
		/// </summary>
		/// <param name="folder">The RDO folder in which to create the record.</param>
		/// <param name="record">The record source.</param>
		/// <returns>
		/// entryID of the created record
		/// </returns>
#if CODE_ANALYSIS
		[SuppressMessage("Microsoft.Design", "CA1031", Justification = "We want to catch any Exception here so we can roll back.")]
#endif
		public override OLRecordId CreateRecord(SolmeVan.RDOFolder folder, IOLRecord record)
		{
			ErrorCheck.NotNull(folder, "folder is null");
			ErrorCheck.NotNull(record, "record is null");
			CheckObjectDisposed();

			SolmeVan.RDOAppointmentItem newTempItem = null;
			Outlook.AppointmentItem newAppointmentItemNsItem = null;
			SolmeVan.SafeAppointmentItem newAppointmentItem = null;
			SolmeVan.RDOItems appointmentItems = folder.Items;
			SolmeVan.RDOFolder deletedItemsFolder = null;
			SolmeVan.RDOAppointmentItem newTempItemMovedToOriginalFolder = null;
			string sourceFolderStoreId = null;

			try
			{
				deletedItemsFolder = this.RdoHelper.RdoSession.GetDefaultFolder(SolmeVan.rdoDefaultFolders.olFolderDeletedItems);

				bool folderIsDeletedItemsFolder = this.RdoHelper.RdoSession.CompareEntryIDs(deletedItemsFolder.StoreID, folder.StoreID);

				if (folderIsDeletedItemsFolder)
				{
					try
					{
						newTempItem = (SolmeVan.RDOAppointmentItem)deletedItemsFolder.Items.Add(SolmeVan.rdoItemType.olAppointmentItem);
						sourceFolderStoreId = deletedItemsFolder.StoreID;
					}
					catch (Exception ex)
					{
						logger.ErrorFormat(CultureInfo.InvariantCulture, "Failed to create a temporary item in the Deleted Items folder: {0}", ex.Message);
						newTempItem = (SolmeVan.RDOAppointmentItem)appointmentItems.Add(SolmeVan.rdoItemType.olAppointmentItem);
						sourceFolderStoreId = folder.StoreID;
					}
				}
				else
				{
					newTempItem = (SolmeVan.RDOAppointmentItem)appointmentItems.Add(SolmeVan.rdoItemType.olAppointmentItem);
					sourceFolderStoreId = folder.StoreID;
				}

				// We need to force the initial save so all of the following updates actually update the same instance of the appointment object
				// rather than update and discard each time (resulting in only the last update actually being saved)
				newTempItem.Save();

				try
				{
					newAppointmentItemNsItem = (Outlook.AppointmentItem)OutlookApplication.Session.GetItemFromID(newTempItem.EntryID, sourceFolderStoreId);
				}
				catch (Exception ex)
				{
					if (folderIsDeletedItemsFolder)
					{
						logger.ErrorFormat(CultureInfo.InvariantCulture, "Failed to retrieve the temporary item in the Deleted Items folder: {0}", ex.Message);

						// I know this will fail as well but we want the error to reflect news missing rather than Deleted Items missing
						newTempItem = (SolmeVan.RDOAppointmentItem)appointmentItems.Add(SolmeVan.rdoItemType.olAppointmentItem);
						sourceFolderStoreId = folder.StoreID;
						newAppointmentItemNsItem = (Outlook.AppointmentItem)OutlookApplication.Session.GetItemFromID(newTempItem.EntryID, sourceFolderStoreId);
					}
					else
					{
						// This is unexpected so we should definitely rethrow here
						throw;
					}
				}

				newAppointmentItem = (SolmeVan.SafeAppointmentItem)RdoHelper.CreateInstance("SolmeVan.SafeAppointmentItem");
				newAppointmentItem.Item = newAppointmentItemNsItem;

				UpdateItemInOutlook(record, newAppointmentItem, true);

				newAppointmentItem.Item = null;

				// So now the event is in the temp location we need to move it to the specified folder
				if (folderIsDeletedItemsFolder)
				{
					try
					{
						newTempItemMovedToOriginalFolder = (SolmeVan.RDOAppointmentItem)newTempItem.Move(folder);
					}
					catch (COMException e)
					{
						logger.ErrorFormat(CultureInfo.InvariantCulture, "RDOMail.Move() failed - {0}", e.Message);

						// If you create an appointment on a recurring date in deleted items and move it then Outlook fails with
						// some 'There is no Item of class IPM.Appointment that matches' error so we need to retrieve the item from
						// deleted items ourself before the move and then release all references to it
						RdoHelper.Logoff();
						RdoHelper.Logon();
						newTempItem = (SolmeVan.RDOAppointmentItem)RdoHelper.GetItemFromFolder(deletedItemsFolder, OLEntityType.Event, newTempItem.GlobalAppointmentID);
						newTempItemMovedToOriginalFolder = (SolmeVan.RDOAppointmentItem)newTempItem.Move(folder);
					}

					// Bit convoluted now but the entryID actually changes once the item is moved so we need to copy it over into
					// the Record for correct completion processing
					record.EntryId = new OLRecordId(newTempItemMovedToOriginalFolder.EntryID);
					return new OLRecordId(newTempItemMovedToOriginalFolder.GlobalAppointmentID);
				}
				else
				{
					record.EntryId = new OLRecordId(newAppointmentItemNsItem.EntryID);
					return new OLRecordId(newTempItem.GlobalAppointmentID);
				}
				
			}
			catch (Exception e)
			{
				logger.ErrorFormat(CultureInfo.InvariantCulture, "EventRDORecordConverter::CreateRecord failed - {0}", e.Message);
				logger.DebugFormat(CultureInfo.InvariantCulture, "Folder store id = {0}", folder.StoreID);
				logger.DebugFormat(CultureInfo.InvariantCulture, "Folder name = {0}", folder.Name);
				logger.DebugFormat(CultureInfo.InvariantCulture, "Record display name = {0}", record.DisplayName);

				if (newTempItem != null)
				{
					logger.DebugFormat(CultureInfo.InvariantCulture, "RDO Appointment Item Entry ID = {0}", newTempItem.EntryID);

					try
					{
						newTempItem.Delete(Missing.Value);
					}
					catch (Exception)
					{
						logger.DebugFormat(CultureInfo.InvariantCulture, "Unable to delete RDO Appointment Item EntryID = {0}", newTempItem.EntryID);
					}
				}

				if (newAppointmentItemNsItem != null)
				{
					logger.DebugFormat(CultureInfo.InvariantCulture, "Appointment Item Entry ID = {0}", newAppointmentItemNsItem.EntryID);
				}

				throw;
			}
			finally
			{
				ReleaseCOMObject(ref newTempItemMovedToOriginalFolder);
				ReleaseCOMObject(ref deletedItemsFolder);
				ReleaseCOMObject(ref newAppointmentItem);
				ReleaseCOMObject(ref newAppointmentItemNsItem);
				ReleaseCOMObject(ref newTempItem);
				ReleaseCOMObject(ref appointmentItems);
			}
		}

		/// <summary>
		/// Do Update the record.
		/// </summary>
		/// <param name="folderEntryId">The folder entry id.</param>
		/// <param name="storeEntryId">The store entry id.</param>
		/// <param name="record">The record to be updated in Outlook.</param>
		/// <param name="modifiedSince">The modified since.</param>
		/// <param name="forceUpdate">if set to <c>true</c> [force update].</param>
		public override void DoUpdate(string folderEntryId, string storeEntryId, IOLRecord record, DateTime? modifiedSince, bool forceUpdate)
		{
			Outlook.AppointmentItem appointmentNsItem = null;
			SolmeVan.SafeAppointmentItem appointmentItem = null;
			SolmeVan.IRDOFolder folder = null;
			SolmeVan.RDOAppointmentItem rdoAppointmentItem = null;
			
			try
			{
				folder = this.RdoHelper.GetFolderFromId(folderEntryId, storeEntryId);
				rdoAppointmentItem = (SolmeVan.RDOAppointmentItem)this.RdoHelper.GetItemFromFolder(folder, record.EntityType, record.Id.ToString());
				appointmentNsItem = (Microsoft.Office.Interop.Outlook.AppointmentItem)this.OutlookApplication.Session.GetItemFromID(rdoAppointmentItem.EntryID, storeEntryId);

				if (!forceUpdate)
				{
					DateTime itemLastModified = (appointmentNsItem.LastModificationTime);
					if (itemLastModified.ToUniversalTime() > ((DateTime)(modifiedSince)).ToUniversalTime())
					{
						throw new OLRecordModifiedException("Item has been modified", record.Id.ToString());
					};
				}

				appointmentItem = (SolmeVan.SafeAppointmentItem)RdoHelper.CreateInstance("SolmeVan.SafeAppointmentItem");
				appointmentItem.Item = appointmentNsItem;

				UpdateItemInOutlook(record, appointmentItem, false);

				appointmentItem.Item = null;
			}
			finally
			{
				ReleaseCOMObject<SolmeVan.IRDOFolder>(ref folder);
				ReleaseCOMObject<SolmeVan.RDOAppointmentItem>(ref rdoAppointmentItem);
				ReleaseCOMObject<SolmeVan.SafeAppointmentItem>(ref appointmentItem);
				ReleaseCOMObject<Microsoft.Office.Interop.Outlook.AppointmentItem>(ref appointmentNsItem);
			}
		}

		#region Private methods

		/// <summary>
		/// Dispose the managed and unmanaged resources.
		/// </summary>
		/// <param name="bothTypes">if set to <c>true</c> [both types].</param>
		protected override void Dispose(bool bothTypes)
		{
			this.OutlookApplication = null;
			base.Dispose(bothTypes);
		}

		private static DateTime AdjustTimeforAllDayDuringWrite(DateTime timeToAdjust)
		{
			return DateTime.SpecifyKind(DateTimeHelper.ToUniversalTimeNotCached(timeToAdjust), DateTimeKind.Local);
		}

        private static DateTime AdjustTimeforAllDayDuringWriteforSettingUTC(DateTime timeToAdjust)
        {
            return DateTimeHelper.ToUniversalTimeNotCached(DateTime.SpecifyKind(timeToAdjust, DateTimeKind.Local));
        }

        /// <summary>
		/// when reading the all day event timings from outlook, -
		/// Start time is local time zone - need to conver to uct when reading
		/// End time is not - need to keep as it is when reading
		/// </summary>
		/// <param name="timeToAdjust"></param>
		/// <returns></returns>
		private static DateTime AdjustTimeforAllDayDuringRead(DateTime timeToAdjust)
		{
			return DateTime.SpecifyKind(DateTimeHelper.ToLocalTimeNotCached(timeToAdjust), DateTimeKind.Utc);
		}

		private static void ReleaseCOMObject<T>(ref T comObject) where T : class
		{
			COMHelper.FinalReleaseComObject<T>(comObject);
		}

		/// <summary>
		/// need to change and revert a property to make appointment item dirty - else we get repeated errors saying another agent editing this record
		/// I also found that this causing some other random changes (first instance alone getting updated on Delete) so used this appropriately as well.
		/// </summary>
		/// <param name="outlookEventItem"></param>
		private static void MarkAppointmentItemDirty(Outlook.AppointmentItem outlookEventItem)
		{
			if (outlookEventItem.Saved)
			{
				var temp = outlookEventItem.IsOnlineMeeting;
				outlookEventItem.IsOnlineMeeting = !temp;
				outlookEventItem.IsOnlineMeeting = temp;
			}
		}

		/// <summary>
		/// Adjust the Start and End times by adding the UTC time zone offset value.
		/// If during the read and Sync, convert it to local from UTC.
		/// </summary>
		/// <param name="record">The Record.</param>
		/// <param name="propName">Name of the prop.</param>
		#if CODE_ANALYSIS
		[SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Need this as instance method as we might use 'this' later")]
		#endif
		private void AdjustStartEndTimeforAllDayEventOnRead(IOLRecord record, string propName)
		{
			// Dont worry about the TimeZone. its outlook's error.
			// offset user's timezone - end result should give only UTC time
			var initialTime = record.GetDateTime(propName);
			if (initialTime.HasValue)
			{
				var adjustedTime = AdjustTimeforAllDayDuringRead(initialTime.Value);
				record.SetDateTime(propName, adjustedTime);
			}
		}

		private bool AdjustStartEndTimeForAllDayOnWrite(IOLRecord record, SolmeVan.SafeAppointmentItem item, string propName)
		{
			var initialTime = record.GetDateTime(propName);
			bool updated;

			if (initialTime.HasValue)
			{
				DateTime utcTime = AdjustTimeforAllDayDuringWriteforSettingUTC(initialTime.Value.Date);

				try
				{
					record.SetDateTime(propName, utcTime);
					RdoHelper.UpdatePropertyInAppointmentSafeItem(record, item, propName);
					updated = true;
				}
				finally
				{
					record.SetDateTime(propName, initialTime.Value);
				}
			}
			else
			{
				return false;
			}
			return updated;
		}

		/// <summary>
		/// Update a record to outlook storage.
		/// </summary>
		/// <param name="record">Record</param>
		/// <param name="item">The item.</param>
		/// <param name="isCreate">if set to <c>true</c> for create.</param>
		private void UpdateItemInOutlook(IOLRecord record, SolmeVan.SafeAppointmentItem item, bool isCreate)
		{
			var @event = record as IOLEvent;
			if (@event == null)
			{
				throw new ArgumentException("record is not of type event", "record");
			}

			var fieldNameList =
				OutlookPropertiesXmlPersistence.SortByUpdatingSequence(record.EntityType, record.GetFields());
            UpdateItemInOutlookCore(@event, item, fieldNameList, isCreate);
		}

		/// <summary>
		/// Updates the item in outlook in batch mode
		/// Use this for Sync.
		/// </summary>
		/// <param name="eventRecord">The event record.</param>
		/// <param name="item">The item.</param>
		/// <param name="propNameList">The prop name list.</param>
		/// <param name="isCreate">if set to <c>true</c> [is create].</param>
		/// <exception cref="OLRecordModifiedException">Exception indicating the record was modified.</exception>
		private void UpdateItemInOutlookCore(IOLEvent eventRecord, SolmeVan.SafeAppointmentItem item, IList<string> propNameList, 
            bool isCreate)
		{
            var outlookEventItem = item.Item as Outlook.AppointmentItem;

			UpdateItemFromRecord(eventRecord, item, propNameList, isCreate);

			MarkAppointmentItemDirty(outlookEventItem);

			// I've found that saving the appointment before updating any custom properties can help prevent these exceptions
			// the appointment will be orphaned if we're creating it though so if the save works but setting the custom
			// properties fails we need to delete the appointment
			bool saved = false;

			try
			{
                if (outlookEventItem.EntryID == null)
                {
                    outlookEventItem.Save();
                    saved = true;
                }

				UpdateNullProperties(eventRecord, item, propNameList);
				MarkAppointmentItemDirty(outlookEventItem);
				outlookEventItem.Save();
			}
			catch (COMException e)
			{
				if (saved)
				{
					outlookEventItem.Delete();
				}

				// The following error code is what will be returned if creating a record on more than one machine at the same time
				// although not for the first sync (which always seems to be successful)
				if (e.ErrorCode == -2147221239)
				{
					throw new OLRecordModifiedException(e.Message, outlookEventItem.EntryID);				
				}

				throw;
			}
		}

		/// <summary>
		/// Updates the all day flag.
		/// Foolproof method to update all day event - tries to use Outlook Object Model directly to update allday and then
		/// checks if the change happened and performs additional setting, if Outlook OOM fails
		/// </summary>
		/// <param name="record">The record.</param>
		/// <param name="item">The item.</param>
		/// <param name="outlookEventItem">The outlook event item.</param>
		/// <param name="allDayEvent">if set to <c>true</c> [all day event].</param>
		private void UpdateAllDayFlag(IOLEvent record, SolmeVan.SafeAppointmentItem item,
			Outlook.AppointmentItem outlookEventItem, bool allDayEvent)
		{
			if (!outlookEventItem.IsRecurring)
			{
				RdoHelper.UpdatePropertyInAppointmentSafeItem(record, item, "ALLDAYEVENT");
				return;
			}

			// if recurring, we cannot use Outlook Object Model directly - use HrSetOneProp with the appropriate tag
		    RdoHelper.UpdatePropertyinAppointmentSafeItemUsingMapi(item, "ALLDAYEVENT", allDayEvent);
		}

		/// <summary>
		/// Handles the OutlookRunningStatusChanged event of the rdoHelper object.
		/// We need to handle this in two places because the helper is shared between the converter and provider
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Tellerix.Outlook.OutlookRunningStatusChangeEventArgs"/> instance containing the event data.</param>
		private void OutlookRunningStatusChanged(object sender, OutlookRunningStatusChangeEventArgs e)
		{
			if (!e.Running)
			{
				this.OutlookApplication = null;
			}
		}

		/// <summary>
		/// Update Outlook object from Record object.
		/// </summary>
		/// <param name="eventRecord">The source - an OLEventRecord</param>
		/// <param name="item">Target item</param>
		/// <param name="propNameList">List of fields in the source that has changed and needs to be updated for sure. If this parameter is null then fields from destination
		/// will be used to find out the values in the source and updated to destination.</param>
		/// <param name="isCreate">if set to <c>true</c> for creating new item.</param>
		private void UpdateItemFromRecord(IOLEvent eventRecord, SolmeVan.SafeAppointmentItem item,
			IEnumerable<string> propNameList, bool isCreate)
		{
            var outlookEventItem = item.Item as Outlook.AppointmentItem;

			// Happens more often for AllDay Events, so first way, we dug up from Outlook, was to find out whether its all day event or not.
			// But somehow while creating at times, all day event doesn't get updated and it goes as normal event.
			// Eventhough we feel, its an Outlook issue, since sometime its working, we haven't reported it to Outlook, but sending it to CPE and Outlook team as feedback.
			var isAllDayEvent = eventRecord.IsAllDay;
			UpdateAllDayFlag(eventRecord, item, outlookEventItem, isAllDayEvent);

			UpdateRecurrenceInOutlookEvent(eventRecord, item, isCreate);

			// Need to re-update allday flag, when updating during toggle (always)
			// For other cases too doesn't hurt.
			UpdateAllDayFlag(eventRecord, item, outlookEventItem, isAllDayEvent);

			foreach (var propName in propNameList)
			{
				if (!IsRecurrenceField(propName))
				{
					switch (propName.ToUpperInvariant())
					{
						// Already updated separately. Don't update again
						case "ALLDAYEVENT":
							continue;

						// Use HrSetOneProperty to set the body, this preserves links in the email
						case "BODY":
							var currentBody = eventRecord.GetString(propName);
							if ((currentBody == item.Body) ||
								(currentBody == LandanorFieldFormatter.ConvertToTellerixField(item.Body)))
							{
								continue;
							}

							// 0x1000001F is olItemBody property id in interop, 0x1000 == PROPERTY_TYPE_STRING (indicating to use Unicode, in win32 they define STRING as ANSI FYI)
							// olItemBody == 0x1000001F
							// 0x1000001f sets MAPI_ID
							// 0x0000001f sets PROP_TAG
							item.set_Fields(0x1000001F, currentBody);
							continue;

						case "DURATION":
							if (outlookEventItem.IsRecurring)
							{
								// Duration will be explicitly set as it is necessary to set of recurrence pattern during creation.
								continue;
							}
							RdoHelper.UpdatePropertyInAppointmentSafeItem(eventRecord, item, propName);
							continue;

						case "START":
						case "END":

							#region AllDay -  set adjusting the UTC time offset

							// ONLY non recurring... everywhere
							// Recurring Start and End are not displayed right if transferred as UTCs.
							// I have read somewhere that when recurring events are saved
							// they are saved with hard coded timezone unrelated to actual
							// user saving it.

							if (outlookEventItem.IsRecurring)
							{
								continue;
							}

							var timeAlreadyUpdated = false;

							if (isAllDayEvent)
							{
								timeAlreadyUpdated = AdjustStartEndTimeForAllDayOnWrite(eventRecord, item, propName);
							}

							if (timeAlreadyUpdated)
							{
								continue;
							}

							#endregion

							// standard properties have to be the last to update, else they mess up all day timings
							RdoHelper.UpdatePropertyInAppointmentSafeItem(eventRecord, item, propName);

							continue;

						case "REMINDERMINUTESBEFORESTART":

							// Don't worry if you fail to update the reminder property, if its reminder not set.
							if (!eventRecord.IsReminderSet)
							{
								continue;
							}

							RdoHelper.UpdatePropertyInAppointmentSafeItem(eventRecord, item, propName);

							continue;

						default:
							RdoHelper.UpdatePropertyInAppointmentSafeItem(eventRecord, item, propName);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Update the NULL properties values.
		/// </summary>
		/// <param name="record">Record</param>
		/// <param name="item">Appointment item</param>
		/// <param name="propNameList">List of changed properties</param>
		private void UpdateNullProperties(IOLRecord record, SolmeVan.SafeAppointmentItem item, IEnumerable<string> propNameList)
		{
			// olItemBody == 0x1000001F
			//http://support.microsoft.com/kb/308252

			foreach (var propName in propNameList)
			{
				bool isSetToNull;

				if (!IsRecurrenceField(propName))
				{
                    isSetToNull = !record.HasField(propName) || record.IsFieldSetToBeRemoved(propName);
                    
                    if (isSetToNull)
                    {
                        switch (propName.ToUpperInvariant())
                        {
                            // We cannot use SetOneProp to null the body for the same reason as we cannot use it to set the body.
                            // All day properties are also always non-null so we can ignore here
                            case "ALLDAYEVENT":
                            case "BODY":
                                continue;
                            
                            default:
                                RdoHelper.UpdatePropertyInAppointmentSafeItem(record, item, propName);
                                break;
                        }
                    }
				}
			}
		}


		/// <summary>
		/// Checks for all day event flag and compares the date difference.  
		/// All day event is 1 AM notion alone and all others under this perception is significant.
		/// We don't entertain anything like AM or PM here.
		/// </summary>
		/// <param name="record">Record</param>
		private void CheckAndUpdateAllDayFields(IOLRecord record)
		{
			var isAllDayEvent = record.GetBoolean("ALLDAYEVENT") ?? false;
			if (isAllDayEvent)
			{
				isAllDayEvent = false;
				var durationInMinutes = record.GetInt32("DURATION");

				if (durationInMinutes.HasValue && ((durationInMinutes.Value % MinutesinDay) == 0))
				{
					var startTime = record.GetDateTime("START");
					if (startTime.HasValue)
					{
						var start = DateTimeHelper.ToLocalTimeNotCached(startTime.Value);
						if (start.Hour == 0 && start.Minute == 0)
						{
							isAllDayEvent = true;
						}
					}
				}
				else if (!durationInMinutes.HasValue)
				{
					// Set it to one day - New All day!
					record.SetInt32("DURATION", MinutesinDay);
					isAllDayEvent = true;
				}

				if (!isAllDayEvent)
				{
					// if not all day id, but still flagged as all day, remove the flag
					// To fix the case where a 24 hour all day event is converted to normal event by
					// setting IsAllDay propert via InteropOutlook.AppointmentItem.
					record.SetBoolean("ALLDAYEVENT", false);
				}
				else
				{
					AdjustStartEndTimeforAllDayEventOnRead(record, "START");
					AdjustStartEndTimeforAllDayEventOnRead(record, "END");
				}
			}
		}

		private static bool IsRecurrenceField(string fieldName)
		{
			return OLEventRecurrenceData.RecurrenceFields.IndexOf(fieldName.ToUpperInvariant()) != -1;
		}

		/// <summary>
		/// Set the Outlook recurrence pattern
		/// </summary>
		/// <param name="eventRecord">IOLEvent</param>
		/// <param name="item">Outlook item</param>
		/// <param name="isCreate">Is this called during create?</param>
		private static void UpdateRecurrenceInOutlookEvent(IOLEvent eventRecord, SolmeVan.SafeAppointmentItem item, bool isCreate)
		{
			var outlookEventItem = item.Item as Outlook.AppointmentItem;

			// First copy recurrence fields into individual outlook objects for each pattern
			if (eventRecord.EventType == Common.EventType.PatternMaster)
			{
				var pattern = outlookEventItem.GetRecurrencePattern();
                try
                {
                    var recurrence = eventRecord.RecurrenceData;
                    switch (recurrence.RecurrenceType)
                    {
                        case OLPatternType.RecursDaily:
                            var daily = recurrence.DailyData;
                            ErrorCheck.Assert(daily != null, "DailyData is null for Daily Recurrence");
                            CopyBasicPatternDataToRecurrenceData(eventRecord, pattern, daily, Outlook.OlRecurrenceType.olRecursDaily);
                            CopyPatternStartTimeToRecurrenceData(daily, outlookEventItem, pattern, eventRecord.IsAllDay);
                            CopyPatternEndKindToRecurrenceData(daily, pattern, isCreate);
                            break;

                        case OLPatternType.RecursWeekly:
                            var weekly = recurrence.WeeklyData;
                            ErrorCheck.Assert(weekly != null, "WeeklyData is null for Weekly Recurrence");
                            CopyBasicPatternDataToRecurrenceData(eventRecord, pattern, weekly, Outlook.OlRecurrenceType.olRecursWeekly);

                            if (((int)pattern.DayOfWeekMask != (int)weekly.RecurrenceDayOfWeekMask))
                            {
                                pattern.DayOfWeekMask = (Outlook.OlDaysOfWeek)weekly.RecurrenceDayOfWeekMask;
                            }

                            CopyPatternStartTimeToRecurrenceData(weekly, outlookEventItem, pattern, eventRecord.IsAllDay);
                            CopyPatternEndKindToRecurrenceData(weekly, pattern, isCreate);
                            break;

                        case OLPatternType.RecursWeekdays:
                            var weekday = recurrence.WeekdaysData;
                            ErrorCheck.Assert(weekday != null, "Data is null for Weekdaily Recurrence");
                            if (pattern.RecurrenceType != Outlook.OlRecurrenceType.olRecursWeekly)
                            {
                                pattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursWeekly;
                            }
                            if (pattern.Duration != eventRecord.Duration)
                            {
                                pattern.Duration = eventRecord.Duration;
                            }
                            if ((int)pattern.DayOfWeekMask != (int)weekday.RecurrenceDayOfWeekMask)
                            {
                                pattern.DayOfWeekMask = (Outlook.OlDaysOfWeek)weekday.RecurrenceDayOfWeekMask;
                            }
                            CopyPatternStartTimeToRecurrenceData(weekday, outlookEventItem, pattern, eventRecord.IsAllDay);
                            CopyPatternEndKindToRecurrenceData(weekday, pattern, isCreate);
                            break;

                        case OLPatternType.RecursMonthly:

                            var monthly = recurrence.MonthlyAbsoluteData;
                            ErrorCheck.Assert(monthly != null, "MonthlyData is null for Monthly absolute Recurrence");
                            CopyBasicPatternDataToRecurrenceData(eventRecord, pattern, monthly,
                                Outlook.OlRecurrenceType.olRecursMonthly);

                            if (isCreate || (pattern.DayOfMonth != monthly.RecurrenceDayOfMonth))
                            {
                                // Looks like we allow a monthly pattern to be created on the 31st of the month
                                // OL will allow this (as of OL2003 at least) but actually creates the pattern on the 1st
                                // of the *next* month, instead of the 31st (or 30th, or 28th) of the current month.
                                // Therefore if the month of the pattern start has fewer days than the day of the month,
                                // the pattern start is moved to the beginning of its year.
                                pattern.Interval = 1;
                                var calendar = CultureInfo.InvariantCulture.Calendar;
                                if (calendar.GetDaysInMonth(pattern.PatternStartDate.Year, pattern.PatternStartDate.Month, 1) < monthly.RecurrenceDayOfMonth)
                                {
                                    pattern.PatternStartDate = new DateTime(pattern.PatternStartDate.Year, 1, 1);
                                }

                                pattern.DayOfMonth = monthly.RecurrenceDayOfMonth;
                            }

                            if (pattern.Interval != monthly.RecurrenceInterval)
                            {
                                pattern.Interval = monthly.RecurrenceInterval;
                            }
                            CopyPatternStartTimeToRecurrenceData(monthly, outlookEventItem, pattern, eventRecord.IsAllDay);
                            CopyPatternEndKindToRecurrenceData(monthly, pattern, isCreate);
                            break;

                        case OLPatternType.RecursMonthlyNth:
                            var monthlyNth = recurrence.MonthlyRelativeData;
                            ErrorCheck.Assert(monthlyNth != null, "monthlyNthData is null for Monthly relative Recurrence");
                            CopyBasicPatternDataToRecurrenceData(eventRecord, pattern, monthlyNth,
                                Outlook.OlRecurrenceType.olRecursMonthNth);
                            CopyPatternStartTimeToRecurrenceData(monthlyNth, outlookEventItem, pattern, eventRecord.IsAllDay);
                            if (pattern.Instance != (int)monthlyNth.RecurrenceDayOfWeekIndex)
                            {
                                pattern.Instance = (int)monthlyNth.RecurrenceDayOfWeekIndex;
                            }
                            if ((int)pattern.DayOfWeekMask != (int)monthlyNth.RecurrenceDayOfWeekMask)
                            {
                                pattern.DayOfWeekMask = (Outlook.OlDaysOfWeek)monthlyNth.RecurrenceDayOfWeekMask;
                            }
                            CopyPatternEndKindToRecurrenceData(monthlyNth, pattern, isCreate);
                            break;

                        case OLPatternType.RecursYearly:
                            var yearly = recurrence.YearlyAbsoluteData;
                            ErrorCheck.Assert(yearly != null, "YearlyData is null for Yearly Recurrence");
                            CopyBasicPatternDataToRecurrenceData(eventRecord, pattern, yearly,
                                Outlook.OlRecurrenceType.olRecursYearly);
                            CopyPatternStartTimeToRecurrenceData(yearly, outlookEventItem, pattern, eventRecord.IsAllDay);
                            if (pattern.DayOfMonth != yearly.RecurrenceDayOfMonth)
                            {
                                pattern.DayOfMonth = yearly.RecurrenceDayOfMonth;
                            }
                            if (pattern.MonthOfYear != yearly.RecurrenceMonthOfYear)
                            {
                                pattern.MonthOfYear = yearly.RecurrenceMonthOfYear;
                            }
                            CopyPatternEndKindToRecurrenceData(yearly, pattern, isCreate);
                            break;

                        case OLPatternType.RecursYearlyNth:
                            var yearlyNth = recurrence.YearlyRelativeData;
                            ErrorCheck.Assert(yearlyNth != null, "YearlyData is null for Yearly Recurrence");
                            CopyBasicPatternDataToRecurrenceData(eventRecord, pattern, yearlyNth,
                                Outlook.OlRecurrenceType.olRecursYearNth);
                            CopyPatternStartTimeToRecurrenceData(yearlyNth, outlookEventItem, pattern, eventRecord.IsAllDay);
                            if ((int)pattern.DayOfWeekMask != (int)yearlyNth.RecurrenceDayOfWeekMask)
                            {
                                pattern.DayOfWeekMask = (Outlook.OlDaysOfWeek)yearlyNth.RecurrenceDayOfWeekMask;
                            }
                            if (pattern.Instance != (int)yearlyNth.RecurrenceDayOfWeekIndex)
                            {
                                pattern.Instance = (int)yearlyNth.RecurrenceDayOfWeekIndex;
                            }
                            if (pattern.MonthOfYear != yearlyNth.RecurrenceMonthOfYear)
                            {
                                pattern.MonthOfYear = yearlyNth.RecurrenceMonthOfYear;
                            }
                            CopyPatternEndKindToRecurrenceData(yearlyNth, pattern, isCreate);
                            break;

                        default:
                            throw new NotSupportedException("Not Supported Recurrence");
                    }

                    outlookEventItem.Save();

                    // Weekly pattern (and therefore WeekDaily pattern) - Outlook is horrible here.  There is a bug in
                    // the OOM (or is this a bug in the MAPI API?) whereby the first save fails but the second time 
                    // and thereafter the save works fine.  I have no clue as to how to resolve this so, as a workaround,
                    // I'm doing an initial save and then an update run with MAPI to both set the recurrence mask and to write
                    // APPOINTMENTRECUR, the same format that OOM will write to when OOM is available (unlike WeekDaily which
                    // directly manipulates the stream).
                    if (recurrence.RecurrenceType == OLPatternType.RecursWeekdays)
                    {
                        SolmeVan.MAPIUtils mapiUtils = null;
                        try
                        {
                            mapiUtils = (SolmeVan.MAPIUtils)RdoHelper.CreateInstance("SolmeVan.MAPIUtils");
                            var array = (object[])mapiUtils.HrGetOneProp(outlookEventItem, -2147221246);
                            array[4] = 10;
                            array[5] = 32;
                            mapiUtils.HrSetOneProp(outlookEventItem, -2147287037, 1, true);
                            mapiUtils.HrSetOneProp(outlookEventItem, -2147221246, array, true);
                        }
                        finally
                        {
                            COMHelper.FinalReleaseComObject(ref mapiUtils);
                        }
                    }

                    CopyExceptionsToRecurrenceData(eventRecord, recurrence, pattern);
                }
                finally
                {
                    COMHelper.FinalReleaseComObject(ref pattern);
                }
			}
			else if (outlookEventItem.IsRecurring)
			{
				// remove later data also from appointment
				// just flag, to bypass first
				outlookEventItem.ClearRecurrencePattern();
			}
		}

		/// <summary>
		/// Maps the RDO end kind of a recurrence pattern to the record end kind
		/// </summary>
		/// <param name="rdoEndKind">RDO end kind</param>
		/// <returns>The record end kind</returns>
		private static OLPatternEndKind GetOLPatternEndKind(SolmeVan.rdoRecurrenceEndKind rdoEndKind)
		{
			switch (rdoEndKind)
			{
				case SolmeVan.rdoRecurrenceEndKind.olEndAfterOccurrences:
					return OLPatternEndKind.EndAfterOccurrences;
				case SolmeVan.rdoRecurrenceEndKind.olEndByDate:
					return OLPatternEndKind.EndByDate;
				case SolmeVan.rdoRecurrenceEndKind.olNoEndDate:
					return OLPatternEndKind.NoEndDate;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Copy rdo recurrence data source to destination
		/// </summary>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		/// <param name="startTime"></param>
        private static void CopyFromRdoRecurrenceData(SolmeVan.RDORecurrencePattern source, OLPatternBase destination, DateTime startTime)
		{
			destination.RecurrenceStartDateTime = startTime;
            destination.RecurrenceEndKind = GetOLPatternEndKind((SolmeVan.rdoRecurrenceEndKind)source.PatternEndKind);

			switch (destination.RecurrenceEndKind)
			{
				case OLPatternEndKind.EndByDate:
					// WARNING: RDO returns the date of the END in the source timezone
					// as NoUTC date. We're assuming all Outlook dates are using that
					// as a baseline, but be warned that this isn't
					// true for Exchange 2007 and in THEORY copying an Recurring appointment
					// onto Exchange 2003 will result in the wrong date!
					destination.RecurrenceEndDateOnly = DateTime.SpecifyKind(((SolmeVan.RDORecurrencePattern)source).PatternEndDate, DateTimeKind.Utc); 
					break;
				case OLPatternEndKind.EndAfterOccurrences:
					destination.RecurrenceEndAfterOccurrences = source.Occurrences;
					break;
			}
		}

		/// <summary>
		/// copys the recurrence field values among different instance types
		/// </summary>
		/// <param name="eventRecord"></param>
		/// <param name="pattern"></param>
		/// <param name="outlookPatternBase"></param>
		/// <param name="recurrenceType"></param>
		private static void CopyBasicPatternDataToRecurrenceData(IOLEvent eventRecord, Outlook.RecurrencePattern pattern,
			OLPatternBase outlookPatternBase, Outlook.OlRecurrenceType recurrenceType)
		{
			if (pattern.RecurrenceType != recurrenceType)
			{
				var fixed2400End = pattern.NoEndDate;

				pattern.RecurrenceType = recurrenceType;
			}
			if (pattern.Duration != eventRecord.Duration)
			{
				pattern.Duration = eventRecord.Duration;
			}

			if (recurrenceType == Outlook.OlRecurrenceType.olRecursYearly ||
				recurrenceType == Outlook.OlRecurrenceType.olRecursYearNth)
			{
				if (pattern.Interval != (outlookPatternBase.RecurrenceInterval * MonthsInYear))
				{
					pattern.Interval = (outlookPatternBase.RecurrenceInterval * MonthsInYear);
				}
			}
			else
			{
				if (pattern.Interval != outlookPatternBase.RecurrenceInterval)
				{
					pattern.Interval = outlookPatternBase.RecurrenceInterval;
				}
			}
		}

		private static void CopyPatternStartTimeToRecurrenceData(OLPatternBase source, Outlook.AppointmentItem eventItem, Outlook.RecurrencePattern destination, bool allDayEvent)
		{
			DateTime newPatternStartTime =
				allDayEvent
				? AdjustTimeforAllDayDuringWrite(source.RecurrenceStartDateTime)
				: DateTimeHelper.ToLocalTimeNotCached(source.RecurrenceStartDateTime);
			
			if (destination.PatternStartDate != newPatternStartTime.Date)
			{
			    destination.PatternStartDate = newPatternStartTime.Date;
			}

			if (!destination.StartTime.TimeOfDay.Equals(newPatternStartTime.TimeOfDay))
			{
				// Workaround all day event resetting the time in outlook OOM to 00:00:00 hours which causes an overlap and
				// outlook is basically unusable in the classic sense of the word "use". To work around this issue we do the
				// following - if some part of the time is the same then set to the new time, save, adjust, and then save again.
				if (destination.StartTime.Hour == newPatternStartTime.Hour)
				{
					destination.StartTime = newPatternStartTime;
					destination.StartTime = destination.StartTime.AddHours(1);
					eventItem.Save();
					destination.StartTime = destination.StartTime.AddHours(-1);
					eventItem.Save();
				}
				else
				{
					destination.StartTime = newPatternStartTime;
				}
			}
		}

		private static void CopyPatternEndKindToRecurrenceData(OLPatternBase source, Outlook.RecurrencePattern destination, bool isCreate)
		{
			switch (source.RecurrenceEndKind)
			{
				case OLPatternEndKind.NoEndDate:
					if (destination.NoEndDate == false)
					{
						destination.NoEndDate = true;
					}
					break;
				// WARNING: RDO returns the date of the END in the source timezone
				// as NoUTC date. We're assuming all Outlook dates are using that
				// as a baseline, but be warned that this isn't
				// true for Exchange 2007 and in THEORY copying an Recurring appointment
				// onto Exchange 2003 will result in the wrong date!
				case OLPatternEndKind.EndByDate:
					if (isCreate || (destination.NoEndDate == false))
					{
                        if (destination.PatternEndDate != source.RecurrenceEndDateOnly.Value.Date)
                        {
                            destination.PatternEndDate = source.RecurrenceEndDateOnly.Value.Date;
                        }
					}
					break;
				case OLPatternEndKind.EndAfterOccurrences:
					if (destination.Occurrences != source.RecurrenceEndAfterOccurrences)
					{
						destination.Occurrences = source.RecurrenceEndAfterOccurrences;
					}
					break;
			}
		}

		private static void buildOIDToModifyExceptionsDict(Outlook.RecurrencePattern recurrencePattern, out IDictionary<DateTime, Outlook.AppointmentItem> dictOfOccurrences)
		{
			var exceptions = recurrencePattern.Exceptions;

			dictOfOccurrences = new Dictionary<DateTime, Outlook.AppointmentItem>();

			foreach (Outlook.Exception exceptionItem in exceptions)
			{
				if (!exceptionItem.Deleted)
				{
					dictOfOccurrences.Add(exceptionItem.OriginalDate.Date, exceptionItem.AppointmentItem);
				}
			}
		}

		/// <summary>
		/// Copy recurrence exceptions from IOLEventRecord object to RDORecurrencePattern
		/// </summary>
		/// <param name="eventRecord"></param>
		/// <param name="src"></param>
		/// <param name="dest"></param>
		private static void CopyExceptionsToRecurrenceData(IOLEvent eventRecord, OLEventRecurrenceData src,
			Outlook.RecurrencePattern dest)
		{
			Outlook.AppointmentItem occurrenceOutlook = null;
			IDictionary<DateTime, Outlook.AppointmentItem> dictOfOccurrences = null;

			foreach (var deleteDate in src.DeletedOccurrences)
			{
				try
				{
					// GetOccurrence takes in a DateTime object of all day and local date times (when all day, use the time only
					// local version, otherwise we get confused when we query a local date time for deletion that's in UTC as
					// the correct deleted occurrence cannot be found.
					// A timed deleted occurrence is a UTC time: its local date is the occurrence's date.
					occurrenceOutlook = dest.GetOccurrence((eventRecord.IsAllDay ? deleteDate : deleteDate.ToLocalTime()).Date.Add(src.RecurrenceBaseData.RecurrenceStartDateTime.ToLocalTime().TimeOfDay));

					// Occurence found.  Set delete flag 
					// Otherwise must have been a perfectly matched instance
					if (occurrenceOutlook != null)
					{
						occurrenceOutlook.Delete();
					}
				}
				catch (COMException)
				{
					// No occurrence on that date: it is deleted already.
				}
				finally
				{
					COMHelper.ReleaseComObject(ref occurrenceOutlook);
				}
			}

			foreach (var pair in src.ModifiedOccurrences.OrderByDescending(pair => pair.Key))
			{
				var deletedOriginalDate = pair.Key;

				try
				{
					// This code attempts to find the previous exception so that we get the previous deletions and modifications correct if 
					// this exception relates to a previous exception in the serial (as the EventOccurrenceStoreIndex we write during read 
					// will change as the most recent exception - the one passed into this method - will be re-assigned the resource ID
					// of the original date the exception occurred on. This is also the only way that I've found to remove the OOM bug where
					// setting the timezone on RDOExceptionItem internally to RDO will cause OOM to lose track of the item when removing the
					// exception from the entire series).
					try
					{
						if (eventRecord.IsAllDay)
						{
							occurrenceOutlook = dest.GetOccurrence(deletedOriginalDate);
						}
						else
						{
							// Need to take into account the Recurring time component of the date time as we can get multiple exceptions on the
							// same day for a given month/day recurrence pattern
							// This code block finds an appointment item, if that appointment is not found, then an exception is
							// thrown, which is caught.  Once we are in the catch block, then we set the occurrenceOutlook.
							occurrenceOutlook = dest.GetOccurrence(deletedOriginalDate.Add(src.RecurrenceBaseData.RecurrenceStartDateTime.ToLocalTime().TimeOfDay));
						}
					}
					catch (Exception)
					{
						// The error we get here if the exception represents an item that's been deleted is :
						// There is no item of class IPM.Appointment that matches this recurrence - we need to go through all items and find the appointment item when this error happens

						// But if its deleted, then its first eleminated in the iteration loop. So this case can happen?? Only if exception happened due to some other reason

						// The lookup of the existing exceptions is built only when GetOccurrence fails.

						if (dictOfOccurrences == null)
						{
							buildOIDToModifyExceptionsDict(dest, out dictOfOccurrences);
						}

						// Eliminate building override every time
						if (dictOfOccurrences != null)
						{
							dictOfOccurrences.TryGetValue(deletedOriginalDate.Date, out occurrenceOutlook);
						}
					}

					if (occurrenceOutlook != null)
					{
						// Copy subject and all day event flag
						var changed = false;
						var incoming = src.ModifiedOccurrences[deletedOriginalDate];
						if (occurrenceOutlook.Subject != incoming.Subject)
						{
							occurrenceOutlook.Subject = incoming.Subject;
							changed = true;
						}

						if (occurrenceOutlook.AllDayEvent != incoming.IsAllDay)
						{
							occurrenceOutlook.AllDayEvent = incoming.IsAllDay;
							changed = true;
						}

						// Copy start and end time
						// I really hate code like this, but if we need to swap to the local timezone all day events are planted in the next occurrence's slot
						// if we pass in local time - see above comments re deleted events which came first (this must really alert you to the flakiness of our
						// solution!!
						var start = incoming.IsAllDay ? incoming.StartDate.Date.ToUniversalTime() : incoming.StartDate.ToLocalTime();

						if (occurrenceOutlook.Start != start)
						{
							occurrenceOutlook.Start = start;
							changed = true;
						}
						
						if (occurrenceOutlook.Duration != incoming.Duration)
						{
							occurrenceOutlook.Duration = incoming.Duration;
							changed = true;
						}

						// Copy ReminderSet
						if (occurrenceOutlook.ReminderSet != incoming.IsReminderSet)
						{
							occurrenceOutlook.ReminderSet = incoming.IsReminderSet;
							changed = true;
						}

						// Copy body
						if ((occurrenceOutlook.Body != incoming.Body) &&
							(occurrenceOutlook.Body != LandanorFieldFormatter.ConvertToTellerixField(incoming.Body)))
						{
							occurrenceOutlook.Body = incoming.Body;
							changed = true;
						}

						// Copy ReminderMinutesBeforeStart
						if (occurrenceOutlook.ReminderSet && (occurrenceOutlook.ReminderMinutesBeforeStart != incoming.ReminderOffset))
						{
							occurrenceOutlook.ReminderMinutesBeforeStart = incoming.ReminderOffset;
							changed = true;
						}

						// Copy Busy Status
						var busyStatus = (Outlook.OlBusyStatus)incoming.GetInt32("BUSYSTATUS").Value;
						if (occurrenceOutlook.BusyStatus != busyStatus)
						{
							occurrenceOutlook.BusyStatus = busyStatus;
							changed = true;
						}

						if (changed)
						{
							// Save exception changes
							occurrenceOutlook.Save();
						}
					}
				}
				finally
				{
					COMHelper.ReleaseComObject(ref occurrenceOutlook);
				}
			}
		}

		/// <summary>
		/// Read the month of year and the pattern end date of the recurrence using the Outlook Object Model
		/// </summary>
		/// <param name="record">The event record</param>
		/// <param name="storeEntryId">The store entry id</param>
		/// <param name="monthofYear">Month of year of the recurrence pattern</param>
		/// <param name="patternEndDate">End date of the recurrence pattern</param>
		private void ReadDataUsingOOM(IOLEvent record, string storeEntryId, out int monthofYear, out DateTime patternEndDate)
		{
			Outlook.AppointmentItem appointmentItem = null;
			Outlook.RecurrencePattern pattern = null;

			try
			{
				OLRecordId itemId = record.EntryId;
				if (itemId == null)
				{
					itemId = record.Id;
				}

				if (itemId != null)
				{
					appointmentItem = (Outlook.AppointmentItem)OutlookApplication.Session.GetItemFromID(itemId.ToString(), storeEntryId);
					pattern = appointmentItem.GetRecurrencePattern();
					monthofYear = pattern.MonthOfYear;
					patternEndDate = DateTime.SpecifyKind(pattern.PatternEndDate, DateTimeKind.Utc);
				}
				else
				{
					monthofYear = 0;
					patternEndDate = DateTime.MaxValue;
				}
			}
			finally
			{
				ReleaseCOMObject(ref pattern);
				ReleaseCOMObject(ref appointmentItem);
			}
		}

		/// <summary>
		/// Extract recurrence data from RDO*
		/// </summary>
		/// <param name="rdoAppointmentItem">RDO appointment item</param>
		/// <param name="outlookEventMaster">Output plugin record (master)</param>
		/// <param name="mappedFields">List of mapped fields to use when copying exceptions</param>
		/// <param name="startTime">Start time of the master item - taken from record</param>
		private void ExtractRecurrenceDataFromRdoItem(SolmeVan.IRDOAppointmentItem rdoAppointmentItem, IOLEvent outlookEventMaster,
			IEnumerable<string> mappedFields, DateTime startTime)
		{
			ErrorCheck.NotNull(rdoAppointmentItem, "appointmentItem");
			ErrorCheck.NotEmpty(mappedFields, "mappedFields");
			ErrorCheck.Assert(rdoAppointmentItem.RecurrenceState == SolmeVan.rdoRecurrenceState.olApptMaster, "appointmentItem is not a pattern master");

			// All Day recurring events ----------------------------------------------------------------------------
			// http://support.microsoft.com/kb/304713/en-us
			OLEventRecurrenceData recordRecurrenceData = outlookEventMaster.RecurrenceData;
			SolmeVan.RDORecurrencePattern rdoRecurrence = rdoAppointmentItem.GetRecurrencePattern();
			try
			{
				var type = rdoRecurrence.RecurrenceType;
				switch (type)
				{
					case SolmeVan.rdoRecurrenceType.olRecursDaily:
						{
							var every = (OLDaysOfWeek)rdoRecurrence.DayOfWeekMask;

							if (every == OLDaysOfWeek.EveryWeekday)
							{
								var rdoWeekdailyData = new OLPatternWeekdailyData();
								rdoWeekdailyData.RecurrenceInterval = rdoRecurrence.Interval;
								rdoWeekdailyData.RecurrenceDayOfWeekMask = every;
								CopyFromRdoRecurrenceData(rdoRecurrence, rdoWeekdailyData, startTime);
								recordRecurrenceData.WeekdaysData = rdoWeekdailyData;
							}
							else
							{
								var rdoDailyData = new OLPatternDailyData();
								rdoDailyData.RecurrenceInterval = rdoRecurrence.Interval;
								CopyFromRdoRecurrenceData(rdoRecurrence, rdoDailyData, startTime);
								recordRecurrenceData.DailyData = rdoDailyData;
							}
						}
						break;

					case SolmeVan.rdoRecurrenceType.olRecursWeekly:
						{
							var rdoWeeklyData = new OLPatternWeeklyData();
							rdoWeeklyData.RecurrenceInterval = rdoRecurrence.Interval;
							rdoWeeklyData.RecurrenceDayOfWeekMask = (OLDaysOfWeek)rdoRecurrence.DayOfWeekMask;
							CopyFromRdoRecurrenceData(rdoRecurrence, rdoWeeklyData, startTime);
							recordRecurrenceData.WeeklyData = rdoWeeklyData;
						}
						break;

					case SolmeVan.rdoRecurrenceType.olRecursMonthly:
						{
							var rdoMonthDayData = new OLPatternMonthlyAbsoluteData();
							rdoMonthDayData.RecurrenceInterval = rdoRecurrence.Interval;
							rdoMonthDayData.RecurrenceDayOfMonth = rdoRecurrence.DayOfMonth;
							CopyFromRdoRecurrenceData(rdoRecurrence, rdoMonthDayData, startTime);
							recordRecurrenceData.MonthlyAbsoluteData = rdoMonthDayData;
						}
						break;

					case SolmeVan.rdoRecurrenceType.olRecursMonthNth:
						{
							var rdoMonthNthData = new OLPatternMonthlyRelativeData();
							rdoMonthNthData.RecurrenceInterval = rdoRecurrence.Interval;
							rdoMonthNthData.RecurrenceDayOfWeekIndex = (OLDayOfWeekIndex)rdoRecurrence.Instance;
							rdoMonthNthData.RecurrenceDayOfWeekMask = (OLDaysOfWeek)rdoRecurrence.DayOfWeekMask;
							CopyFromRdoRecurrenceData(rdoRecurrence, rdoMonthNthData, startTime);
							recordRecurrenceData.MonthlyRelativeData = rdoMonthNthData;
						}
						break;

					case SolmeVan.rdoRecurrenceType.olRecursYearly:
						{
							var rdoMonthDayData = new OLPatternYearlyAbsoluteData();
							CopyFromRdoRecurrenceData(rdoRecurrence, rdoMonthDayData, startTime);
							rdoMonthDayData.RecurrenceInterval = rdoRecurrence.Interval;
                            rdoMonthDayData.RecurrenceMonthOfYear = rdoRecurrence.MonthOfYear;
							rdoMonthDayData.RecurrenceDayOfMonth = rdoRecurrence.DayOfMonth;
							recordRecurrenceData.YearlyAbsoluteData = rdoMonthDayData;
						}
						break;

					case SolmeVan.rdoRecurrenceType.olRecursYearNth:
						{
							var rdoMonthNthData = new OLPatternYearlyRelativeData();
							CopyFromRdoRecurrenceData(rdoRecurrence, rdoMonthNthData, startTime);
							rdoMonthNthData.RecurrenceInterval = rdoRecurrence.Interval;
							rdoMonthNthData.RecurrenceMonthOfYear = rdoRecurrence.MonthOfYear;
							rdoMonthNthData.RecurrenceDayOfWeekMask = (OLDaysOfWeek)rdoRecurrence.DayOfWeekMask;
							rdoMonthNthData.RecurrenceDayOfWeekIndex = (OLDayOfWeekIndex)rdoRecurrence.Instance;
							recordRecurrenceData.YearlyRelativeData = rdoMonthNthData;
						}
						break;
				}

				if (outlookEventMaster.GetString("APPOINTMENTRECUR") == null)
				{
					var recurData = rdoAppointmentItem.Fields[appointmentRecurPropInfo.MapiPropTag] as object[];
					if (recurData != null)
					{
						var sb = new StringBuilder();
						foreach (var recur in recurData)
						{
							sb.Append(recur.ToString());
						}
						outlookEventMaster.SetString("APPOINTMENTRECUR", sb.ToString());
					}
				}
                ExtractRecurrenceExceptionsFromRDORecurrencePattern(recordRecurrenceData, rdoRecurrence, mappedFields, outlookEventMaster.IsAllDay);
            }
            finally
			{
				COMHelper.FinalReleaseComObject(ref rdoRecurrence);
			}
		}

		/// <summary>
		/// Extract recurrence exceptions from RDORecurrencePattern
		/// </summary> 
		/// <param name="rdoRecurrence">RDORecurrencePattern</param>
		/// <param name="recordRecurrenceData">Output recurring event</param>
		/// <param name="mappedFields">List of mapped fields</param>
		/// <param name="isAllDay">Whether the event is an all-day recurring event or not</param>
		private void ExtractRecurrenceExceptionsFromRDORecurrencePattern(OLEventRecurrenceData recordRecurrenceData, 
            SolmeVan.RDORecurrencePattern rdoRecurrence, IEnumerable<string> mappedFields, bool isAllDay)
		{
			// Copy modified and deleted occurrences
			SolmeVan.RDOExceptions exceptions = rdoRecurrence.Exceptions;

			int exceptionsInFuture = 0;

			int maxOccurrences = recordRecurrenceData.RecurrenceBaseData.MaxOccurrences;
            
			if (exceptions != null)
			{
				try
				{
					// Establish the time component of the recurring appointment.  For all the different
					// types of exception the recurrence pattern for the overall event is used as the source
					// of that time

					DateTime reccurStart = rdoRecurrence.StartTime;

					foreach (SolmeVan.RDOException exceptionItem in exceptions)
					{
						try
						{
							if (exceptionsInFuture >= maxOccurrences)
							{
								break;
							}

							var originalDate = exceptionItem.OriginalDate;

							if (exceptionItem.Deleted)
							{
								if (!isAllDay)
								{
									// By default, the deleted date will have midnight as the time part, the
									// recurring pattern of the overall event should be used to set the time part.
									var deletedDateWithCorrectTime =
										originalDate.AddHours(reccurStart.Hour).AddMinutes(reccurStart.Minute);
									recordRecurrenceData.DeletedOccurrences.Add(deletedDateWithCorrectTime.ToUniversalTime());
								}
								else
								{
									// All day event so deleted date should only contain date part, no time part.
									recordRecurrenceData.DeletedOccurrences.Add(originalDate);
								}
							}
							else
							{
								SolmeVan.RDOMail content = exceptionItem.Item;
								var recordContent =
									(IOLEvent)this.RdoHelper.CreateOLRecordFromRDOItem(OLEntityType.Event, content, mappedFields);
								recordContent.EventType = EventType.PatternOccurrence;
								CheckAndUpdateAllDayFields(recordContent);

								if (!recordRecurrenceData.ModifiedOccurrences.ContainsKey(originalDate))
								{
									recordRecurrenceData.ModifiedOccurrences.Add(originalDate, recordContent);
								}
							}

							if (originalDate > DateTime.Today.Date)
							{
								exceptionsInFuture++;
							}
						}
						finally
						{
							COMHelper.FinalReleaseComObject(exceptionItem);
						}
					}
				}
				finally
				{
					COMHelper.FinalReleaseComObject(ref exceptions);
				}
			}
		}
		#endregion

		protected override void PostReadRecordProcessing(SolmeVan.IRDOFolder folder, IOLRecord record, IEnumerable<string> mappedFields, OLRecordId storeEntryId, ref SolmeVan.IRDOMail rdoItem)
		{
			base.PostReadRecordProcessing(folder, record, mappedFields, storeEntryId, ref rdoItem);

			this.CheckAndUpdateAllDayFields(record);

			// We will never need to sync this back out to Outlook - this is an Exchange object store shortcut
			record.RemoveField("GLOBALAPPOINTMENTID");

			// Extract Recurrence data
			var record2 = record as IOLEvent;
			if (record2 != null)
			{
				var isRecur = record2.GetBoolean("ISRECURRING");
				if (isRecur.GetValueOrDefault())
				{
					this.OpenRDOItemIfRequired(folder, record, storeEntryId, ref rdoItem);
					var rdoApptItem = rdoItem as SolmeVan.IRDOAppointmentItem;
					if (rdoApptItem != null)
					{
                        ExtractRecurrenceDataFromRdoItem(rdoApptItem, record2, mappedFields, record2.StartDate);
					}
				}
			}
		}
	}
}
