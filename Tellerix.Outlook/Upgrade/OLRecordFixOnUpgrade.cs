/*
 * Repairs Outlook items after an upgrade. UpdateMessageClass works in two phases: it scans a
 * folder through the ADODB recordset returned by the session's raw query and collects ids of items
 * whose MessageClass is the all-uppercase form, then reopens each item as an RDO object through
 * the session and saves it with the mixed-case class. UpdateGlobalAppointmentId opens its own
 * Outlook Application, loads each appointment by entry id within the folder's store, and forces a
 * GlobalAppointmentID to be generated when it is empty. Both methods check for cancellation
 * between items, rethrow OperationCanceledException, log and skip most per-item failures, and
 * release the COM objects they hold in finally blocks. Field names are turned into property tags
 * through a shared static persistence instance.
 */
namespace Tellerix.Outlook.Upgrade
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using ADODB;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Win32;
    using Tellerix.Common;
    using Tellerix.Common.Factories;
    using Tellerix.Util.Common;
    using SolmeVan;

    /// <summary>
    /// Provides functionality tied to finalizing upgrade tasks
    /// </summary>
    public class OLRecordFixOnUpgrade : CancelableOperation
    {
        /// <summary>
        /// Supplies the raw folder query, the folder and item lookups and the folder validity check
        /// used by both methods.
        /// </summary>
        private readonly IOLSession outlookSession;
        /// <summary>
        /// Read by the static GetPropTag to map a field name to a property tag for a given entity
        /// type.
        /// </summary>
        private static readonly OLPropertiesXmlPersistence outlookPropertiesXmlPersistence = OLPropertiesXmlPersistence.Instance;

        private log4net.ILog logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="OLRecordFixOnUpgrade"/> class.
        /// </summary>
        /// <param name="outlookSession">The Outlook session</param>
        public OLRecordFixOnUpgrade(IOLSession outlookSession)
        {
            ErrorCheck.NotNull(outlookSession, "outlookSession");

            this.outlookSession = outlookSession;

            this.logger = LoggerFactory.GetLogger(LoggerType.Addin);
        }

        /// <summary>
        /// Updates MessageClass property for records in the specified folder with wrong MessageClass value
        /// </summary>
        /// <param name="entityType">Type of entity to fix</param>
        /// <param name="folderId">ID of the folder to process</param>
        /// <param name="storeId">ID of the store where the folder is</param>
        /// <returns>True is the Fix was successful, False otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Catch possible RDO exceptions and swallow safely.")]
        public bool UpdateMessageClass(OLEntityType entityType, OLRecordId folderId, OLRecordId storeId)
        {
            // Declared outside the try so the finally can release it on every path, including the
            // early return for an empty folder.
            Recordset dataSet = null;
            // Starts empty so that if the scan fails before the list is sized, the second phase
            // loops over nothing; a failure later in the scan leaves the ids collected up to that
            // point.
            IList<OLRecordId> recordIds = new List<OLRecordId>();

            try
            {
                // Any OperationCanceledException raised in this block is rethrown by its catch,
                // unlike other exceptions, which are logged and swallowed.
                this.CheckCanceled();

                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Querying for all records in the sync folder.");
                // Only MessageClass is requested, and a null filter means every record in the
                // folder is returned.
                dataSet = this.outlookSession.QueryFolderRaw(folderId, storeId, entityType, new string[] { "MessageClass" }, null);

                this.logger.DebugFormat("Found {0} records.", dataSet.RecordCount);
                // BOF and EOF both true means the recordset is empty, so there is nothing to fix
                // and the fix counts as successful.
                if (dataSet.BOF && dataSet.EOF)
                {
                    return true;
                }

                // For Contact this is "IPM.CONTACT" and for Event "IPM.APPOINTMENT"; any other
                // entity type throws NotSupportedException here, which the general catch logs.
                string badValue = GetMessageClassString(entityType, false);
                // RecordCount is only a capacity hint; the list still grows if more ids are added.
                recordIds = new List<OLRecordId>(dataSet.RecordCount);
                dataSet.MoveFirst();
                while (!dataSet.EOF)
                {
                    this.CheckCanceled();

                    // Every skip path must call MoveNext before continue, or the loop would read
                    // the same row forever.
                    string currentClass = GetFieldValue(dataSet, "MessageClass") as string;
                    if (string.IsNullOrEmpty(currentClass))
                    {
                        dataSet.MoveNext();
                        continue;
                    }

                    // The string == comparison is ordinal and case-sensitive, so "IPM.Contact"
                    // does not match "IPM.CONTACT" and is left alone; only the exact uppercase
                    // form is collected.
                    if (currentClass == badValue)
                    {
                        string idStr = null;
                        if (entityType == OLEntityType.Event)
                        {
                            // Events use GlobalAppointmentID for identification
                            string globalApptIdPropTag = GetPropTag(entityType, "GLOBALAPPOINTMENTID");
                            // The as cast gives null for a value that is not a string, which is
                            // handled the same as a missing id.
                            idStr = GetFieldValue(dataSet, globalApptIdPropTag) as string;
                            if (string.IsNullOrEmpty(idStr))
                            {
                                // If the GlobalAppointmentID is not set, this is not a meeting, and doesn't concern us
                                dataSet.MoveNext();
                                continue;
                            }
                        }
                        else
                        {
                            // Contacts use LongTermEntryID or EntryID for identification
                            string longTermEntryIdPropTag = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", GetPropTag(entityType, "LongTermEntryID"));
                            string entryIdPropTag = GetPropTag(entityType, "EntryID");
                            // The long-term id is tried first, with the quoted property tag as the
                            // recordset field name; the plain EntryID tag is the fallback.
                            idStr = GetFieldValue(dataSet, longTermEntryIdPropTag) as string;
                            if (string.IsNullOrEmpty(idStr))
                            {
                                idStr = GetFieldValue(dataSet, entryIdPropTag) as string;
                                if (string.IsNullOrEmpty(idStr))
                                {
                                    // If the LongTermEntryID and the EntryID are not set, this is not a Contact, and doesn't concern us
                                    dataSet.MoveNext();
                                    continue;
                                }
                            }
                        }

                        // Creation of the object that it will be use to update the info will find the proper record based on its type
                        recordIds.Add(new OLRecordId(idStr));
                    }

                    // Advances past every collected row and every non-matching class.
                    dataSet.MoveNext();
                }
            }
            catch (OLFolderInvalidException)
            {
                // A missing folder has nothing left to fix, so this returns true, unlike the false
                // returned when Outlook is not running.
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Folder not found, upgrade can't proceed.");

                return true;
            }
            catch (OLNotRunningException)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Outlook is not running, upgrade can't proceed.");

                return false;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                // After this is logged, the method continues into the update phase with whatever
                // ids were collected before the failure.
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception thrown when looking for records with bad MessageClass: {0}", ex.Message);
            }
            finally
            {
                COMHelper.FinalReleaseComObject(ref dataSet);
            }

            // This call sits outside any try, so for entity types other than Contact and Event the
            // NotSupportedException reaches the caller.
            string goodValue = GetMessageClassString(entityType, true);
            IRDOFolder currentFolder = null;
            // Set to null at the start of every iteration so the release in the general catch and
            // the null check below only see this iteration's item.
            IRDOMail itemRdo;
            try
            {
                currentFolder = this.outlookSession.GetRawFolder(folderId, storeId);

                if (currentFolder == null)
                {
                    this.logger.DebugFormat(CultureInfo.InvariantCulture, "Folder not found, upgrade can't proceed.");

                    // A null folder is handled like a missing folder and counts as success.
                    return true;
                }

                foreach (OLRecordId recordId in recordIds)
                {
                    itemRdo = null;
                    try
                    {
                        this.CheckCanceled();

                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieving record with id: {0}", recordId);
                        // For events the id is a GlobalAppointmentID and for contacts a long-term
                        // or short-term entry id; the session resolves it using the entity type.
                        itemRdo = this.outlookSession.GetRawItem(currentFolder, entityType, recordId);
                    }
                    catch (OLNotRunningException)
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Outlook is not running, upgrade for record {0} can't proceed.", recordId);

                        return false;
                    }
                    catch (OLSessionException)
                    {
                        // A session error ends the whole run with true only when the folder itself
                        // is gone; otherwise just this record is skipped.
                        if (!this.outlookSession.IsFolderValid(folderId, storeId))
                        {
                            return true;
                        }

                        // Record not found, probably a temporary error, continue
                        continue;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (System.Exception ex)
                    {
                        // The record URI did not translate into a Outlook or Microsoft Exchange item & no other error. Continue
                        COMHelper.FinalReleaseComObject(ref itemRdo);
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception thrown when retrieving record with id: {0}, Error: {1}", recordId, ex.Message);
                        continue;
                    }

                    if (itemRdo != null)
                    {
                        // Only COMException is handled here; any other exception leaves the method
                        // after the finally blocks release the item and the folder.
                        try
                        {
                            this.logger.InfoFormat(CultureInfo.InvariantCulture, "Updating MessageClass for record {0}", itemRdo.Subject);
                            // The class change is kept only once Save succeeds; a failed save is
                            // logged and the loop goes on to the next id.
                            itemRdo.MessageClass = goodValue;
                            itemRdo.Save();
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception thrown when saving record {0} with id: {1}, Error: {2}", itemRdo.Subject, recordId, ex.Message);
                        }
                        finally
                        {
                            COMHelper.FinalReleaseComObject(ref itemRdo);
                        }
                    }
                }
            }
            catch (OLFolderInvalidException)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Folder not found, upgrade can't proceed.");

                return true;
            }
            finally
            {
                // Released on every exit path, including the early returns inside the loop.
                COMHelper.FinalReleaseComObject(ref currentFolder);
            }

            // Returns true even when some items could not be retrieved or saved, because those are
            // only logged.
            return true;
        }

        /// <summary>
        /// Updates the GlobalAppointmentID for all the supplied records
        /// </summary>
        /// <param name="folder">The folder containing all the records</param>
        /// <param name="recordEntryIds">Record Ids to update</param>
        /// <param name="erroredItems">Item IDs that were not able to be updated.</param>
        /// <returns>True is the Fix was successful, False otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Catch possible RDO exceptions and swallow safely.")]
        public bool UpdateGlobalAppointmentId(IRDOFolder folder, IEnumerable<OLRecordId> recordEntryIds, out IList<OLRecordId> erroredItems)
        {
            ErrorCheck.NotNull(folder, "folder");
            ErrorCheck.NotNull(recordEntryIds, "recordEntryIds");

            this.CheckCanceled();

            // Assigned before the try so the out parameter holds a list on every return path; it
            // collects the ids that could not be given a GlobalAppointmentID.
            erroredItems = new List<OLRecordId>();

            // The folder can't already be in use by the current Outlook session, so create a new unmanaged session for this call.
            Application application = null;
            try
            {
                application = new ApplicationClass();
                foreach (OLRecordId recordEntryId in recordEntryIds)
                {
                    AppointmentItem item = null;
                    this.CheckCanceled();
                    try
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieving record with id: {0}", recordEntryId);
                        // The entry id is resolved within the folder's store; the as cast gives
                        // null for items that are not appointments, and these are recorded as
                        // errored.
                        item = application.Session.GetItemFromID(recordEntryId.ToString(), folder.StoreID) as AppointmentItem;

                        if (item == null)
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Error retrieving record with ID: {0}", recordEntryId);
                            erroredItems.Add(recordEntryId);
                            continue;
                        }

                        this.logger.InfoFormat(CultureInfo.InvariantCulture, "Updating GlobalAppointmentID for record {0} ({1})", item.EntryID, item.Subject);
                        if (string.IsNullOrEmpty(item.GlobalAppointmentID))
                        {
                            // This is not the best way to update the GlobalAppointmentID, but there is no other way, the property is read only
                            // Toggling the IsOnlineMeeting property forces a regeneration of the GlobalAppointmentID
                            this.CheckCanceled();
                            // Two toggles leave IsOnlineMeeting at its starting value, for example
                            // false becomes true and then false again, so only the regenerated id
                            // is a lasting change once Save runs.
                            item.IsOnlineMeeting = !item.IsOnlineMeeting;
                            item.IsOnlineMeeting = !item.IsOnlineMeeting;
                            item.Save();

                            // Only a null id after saving is recorded as a failure for this item.
                            if (item.GlobalAppointmentID == null)
                            {
                                this.logger.InfoFormat(CultureInfo.InvariantCulture, "Item {0} ({1}) did not generate a new GlobalAppointmentID.", item.EntryID, item.Subject);
                                erroredItems.Add(recordEntryId);
                            }
                        }
                        else
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Event {0} already has a GlobalAppointmentID", item.EntryID, item.Subject);
                        }
                    }
                    catch (OLRecordNotFoundException)
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Record {0} not found.", recordEntryId);

                        erroredItems.Add(recordEntryId);
                        continue;
                    }
                    catch (OLNotRunningException)
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Outlook is not running, GlobalAppointmentID upgrade for record {0} can't proceed.", recordEntryId);

                        return false;
                    }
                    catch (OLSessionException)
                    {
                        // If the folder no longer exists the run ends with true; any other session
                        // error ends it with false, leaving the remaining ids unprocessed.
                        if (!this.outlookSession.IsFolderValid(new OLRecordId(folder.EntryID), new OLRecordId(folder.StoreID)))
                        {
                            this.logger.DebugFormat(CultureInfo.InvariantCulture, "Folder not found, upgrade can't proceed.");

                            return true;
                        }

                        return false;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception thrown when saving record with id: {0}, Error: {1}", recordEntryId, ex.Message);

                        // A COMException may mean Outlook has exited, so the process is checked;
                        // if it is gone the run stops with false, otherwise only this id is
                        // recorded as errored.
                        using (ProcessWatcher watcher = new ProcessWatcher("Outlook", false))
                        {
                            watcher.Refresh();
                            if (!watcher.IsProcessRunning())
                            {
                                this.logger.Debug("Outlook is not running, GlobalAppointmentID upgrade can't proceed.");
                                return false;
                            }
                        }

                        erroredItems.Add(recordEntryId);
                        continue;
                    }
                    catch (System.Exception ex)
                    {
                        // The record URI did not translate into a Outlook or Microsoft Exchange item.
                        this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception thrown when retrieving record with id: {0}, Error: {1}", recordEntryId, ex.Message);

                        erroredItems.Add(recordEntryId);
                        continue;
                    }
                    finally
                    {
                        // Runs for every iteration, including continue and return paths, so each
                        // appointment is released before the next one is loaded.
                        COMHelper.FinalReleaseComObject(ref item);
                    }
                }
            }
            finally
            {
                // Releases the separate Application created for this call, even when the loop ends
                // early.
                COMHelper.FinalReleaseComObject(ref application);
            }

            // True means the loop was not stopped early; per-item failures are reported only
            // through erroredItems.
            return true;
        }

        /// <summary>
        /// Returns the expected mixed-case MessageClass when correctValue is true and the
        /// all-uppercase form otherwise; for example Event gives "IPM.Appointment" or
        /// "IPM.APPOINTMENT".
        /// </summary>
        private static string GetMessageClassString(OLEntityType entityType, bool correctValue)
        {
            switch (entityType)
            {
                case OLEntityType.Contact:
                    return correctValue ? "IPM.Contact" : "IPM.CONTACT";

                case OLEntityType.Event:
                    return correctValue ? "IPM.Appointment" : "IPM.APPOINTMENT";

                default:
                    throw new NotSupportedException("Only Contacts and Events are supported");
            }
        }

        /// <summary>
        /// Looks up the property tag for a field name; an empty name is rejected by
        /// ErrorCheck.NotEmpty and a missing property info fails the assertion.
        /// </summary>
        private static string GetPropTag(OLEntityType entityType, string fieldName)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            OLPropertyInfo info = outlookPropertiesXmlPersistence.GetPropertyInfoOrNamedProperty(entityType, fieldName);
            ErrorCheck.Assert(info != null, string.Format(CultureInfo.InvariantCulture, "Property Info is null for {0}", fieldName));
            string prop = info.PropTag;
            return prop;
        }

        /// <summary>
        /// Returns null for a null recordset, an empty field name, a field the recordset does not
        /// have (the COMException is logged) or a field with no name; otherwise the raw field
        /// value, which callers cast with as string.
        /// </summary>
        private object GetFieldValue(Recordset dataSet, string fieldName)
        {
            if (dataSet == null || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }

            Field field = null;
            try
            {
                field = dataSet.Fields[fieldName];
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Field {0} not found in recordset: {1}", fieldName, ex.Message);
                return null;
            }

            if (field == null || field.Name == null)
            {
                return null;
            }

            return field.Value;
        }
    }
}
