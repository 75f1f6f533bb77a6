/*
 * Wraps one SolmeVan RDO session so the rest of the program can read, query, create, update and
 * delete Outlook contacts, events, tasks and sent items, addressed by folder and store entry IDs.
 * The query and create/update/delete methods first call CheckObjectDisposed and
 * CheckOutlookRunning. CheckOutlookRunning confirms the Outlook process through a ProcessWatcher
 * and logs the session on, switching to Outlook's current profile when several exist. Reads build
 * SELECT text from property tags held by the OLPropertiesXmlPersistence singleton, run it against
 * a folder's MAPITable and return ADODB recordsets; single items are found by EntryID or, for
 * events, by global appointment id. Writes go through per-entity record converters, and
 * single-property updates try a cached reflection setter before falling back to raw MAPI tags. The
 * session object is also the lock for logon and logoff, and the watcher's change event drives
 * logoff, relogon and OutlookRunningStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Permissions;
using System.Threading;
using System.Reflection;
using log4net;

using Tellerix.Common;
using Tellerix.Common.Factories;
using Tellerix.Outlook.Properties;
using Tellerix.Util.Common;


using ADODB;

namespace Tellerix.Outlook
{
    /// <summary>
    /// Owns the RDO session, the process watcher and three record converters, all released in
    /// Dispose; Dispose also logs the session off, and CheckObjectDisposed blocks later use only in
    /// the methods that call it.
    /// </summary>
    internal class RdoHelper : IDisposable
    {
        #region Static and Constant Data

        /// <summary>
        /// Upper bound for readable dates: AddFieldValueToOLRecord drops any date whose day falls
        /// on or after this value and treats it as Outlook's "no date". This covers fields that
        /// report this value as well as the later none sentinel below.
        /// </summary>
        public static readonly DateTime OutlookNoDateCutoffFieldValue = new DateTime(4500, 8, 31, 0, 0, 0, 0, DateTimeKind.Utc);

        // "1/1/4501 12:00:00 AM" = "none" date value. this works with Outlook local timezone(UTC to local offset is daylight saving aware so it is dynamic)
        private static readonly DateTime OutlookNoneDateUtc = new DateTime(4501, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Keys for CreateInstance; each one maps to a single RedemptionLoader factory method
        /// there, and any other string yields null.
        /// </summary>
        public const string RDOSessionProgId = "SolmeVan.RDOSession";
        public const string MAPIUtilsProgId = "SolmeVan.MAPIUtils";
        public const string SafeAppointmenItemProgId = "SolmeVan.SafeAppointmentItem";
        public const string SafeTaskItemProgId = "SolmeVan.SafeTaskItem";
        public const string SafeContactItemProgId = "SolmeVan.SafeContactItem";

        // Root message classes for identification of entiy types of MessageClass property
        private static readonly string ContactRootMessageClass = "IPM.Contact".ToUpperInvariant();
        private static readonly string EventRootMessageClass = "IPM.Appointment".ToUpperInvariant();
        private static readonly string TaskRootMessageClass = "IPM.Task".ToUpperInvariant();
        /// <summary>
        /// Column name for the message class. It is used in the generated WHERE clauses and is also
        /// the marker that BuildSQLQueryForItemPropsSearch looks for in caller filters, with a
        /// case-sensitive Contains.
        /// </summary>
        private const string OLItemMsgClass = "MessageClass";

        /// <summary>
        /// Access flags passed as the third argument of GetFolderFromID: CreateRecords opens its
        /// target folder with MapiModify and GetFolderFromId uses MapiBestAccess, while the query
        /// methods pass 0.
        /// </summary>
        public const int MapiModify = 1;
        public const int MapiBestAccess = 16;   // ReadWrite only

        /// <summary>
        /// Static initializers run in textual order, so this singleton must stay declared above the
        /// two OLPropertyInfo fields that read from it; moved below them, it would still be null
        /// when they are initialized.
        /// </summary>
        private static readonly OLPropertiesXmlPersistence OutlookPropertiesXmlPersistence = OLPropertiesXmlPersistence.Instance;

        /// <summary>
        /// Identifier property for events: items in calendar folders are matched on their global
        /// appointment id instead of EntryID (see GetIdentifierForEntityType, GetItemFromFolder and
        /// OpenRDOItem).
        /// </summary>
        private static readonly OLPropertyInfo GlobalAppointmentIdPropertyInfo = OutlookPropertiesXmlPersistence.GetPropertyInfoOrNamedProperty(OLEntityType.Event, "GLOBALAPPOINTMENTID");

        private static readonly OLPropertyInfo EntryIdPropertyInfo = OutlookPropertiesXmlPersistence.GetPropertyInfo("EntryID");

        /// <summary>
        /// Attempt limit handed to CallHelper.Retry for item and folder lookups.
        /// </summary>
        private const int ForceUpdateMaxRetries = 3;
        /// <summary>
        /// Outer attempt count in UpdateRecords and DeleteRecords; only forced operations, those
        /// without an expected timestamp, go past the first attempt.
        /// </summary>
        private const int OpenObjectRetries = 3;
        /// <summary>
        /// Compared case-insensitively, unlike the three uppercased roots above, so any IPM.Note
        /// subclass maps to SentItems.
        /// </summary>
        private const string SentItemsRootMessageClass = "IPM.Note";
        #endregion

        #region Instance Data
        /// <summary>
        /// Single RDO session used by every instance method; it is also the lock object that
        /// serialises Logon, Logoff and LogOnWithCurrentProfile.
        /// </summary>
        private readonly SolmeVan.IRDOSession rdoSession;
        private readonly ILog logger;
        /// <summary>
        /// Set by Dispose and checked by CheckObjectDisposed.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Per-entity converters that do the actual create, update and recordset conversion;
        /// GetRecordConverter chooses among them and Dispose disposes them.
        /// </summary>
        private readonly ContactRDORecordConverter contactRDORecordConverter;
        private readonly EventRDORecordConverter eventRDORecordConverter;
        private readonly TaskRDORecordConverter taskRDORecordConverter;
        /// <summary>
        /// Tracks the Outlook process for CheckOutlookRunning, OutlookRunning and TraceOutlookInfo.
        /// When the helper is built with checkOutlookRunning, the watcher's ProcessChanged event
        /// drives relogon.
        /// </summary>
        private readonly ProcessWatcher outlookProcessWatcher;
        /// <summary>
        /// True once the session's profile is confirmed to equal Outlook's current profile. Logoff
        /// and a failed logon reset it, so the next Logon compares again.
        /// </summary>
        private bool checkedForProfile;
        /// <summary>
        /// Setter caches for the RDO item interfaces, used by SetValueThroughReflection when an
        /// RDOMail is updated.
        /// </summary>
        private readonly RDOReflectionInfo<SolmeVan.IRDOContactItem> contactReflectionInfo = new RDOReflectionInfo<SolmeVan.IRDOContactItem>();
        private readonly RDOReflectionInfo<SolmeVan.IRDOAppointmentItem> eventReflectionInfo = new RDOReflectionInfo<SolmeVan.IRDOAppointmentItem>();
        private readonly RDOReflectionInfo<SolmeVan.IRDOTaskItem> taskReflectionInfo = new RDOReflectionInfo<SolmeVan.IRDOTaskItem>();
        /// <summary>
        /// Setter caches for the Outlook interop item interfaces, used with the Item object of the
        /// Safe*Item wrappers.
        /// </summary>
        private readonly RDOReflectionInfo<Microsoft.Office.Interop.Outlook._AppointmentItem> eventOutlookAppointmentReflectionInfo = new RDOReflectionInfo<Microsoft.Office.Interop.Outlook._AppointmentItem>();
        private readonly RDOReflectionInfo<Microsoft.Office.Interop.Outlook._TaskItem> taskOutlookReflectionInfo = new RDOReflectionInfo<Microsoft.Office.Interop.Outlook._TaskItem>();
        private readonly RDOReflectionInfo<Microsoft.Office.Interop.Outlook._ContactItem> contactOutlookReflectionInfo = new RDOReflectionInfo<Microsoft.Office.Interop.Outlook._ContactItem>();

        #endregion

        #region Reflection wrapper class

        /// <summary>
        /// Case-insensitive cache of a COM interface's writable properties, so a property named in
        /// the XML definitions can be set by reflection. SetValue returns false whenever it cannot
        /// set the value, and callers then write the raw MAPI property instead.
        /// </summary>
        private class RDOReflectionInfo<T> where T : class
        {
            private readonly IDictionary<string, PropertyInfo> propertiesMap = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            
            public RDOReflectionInfo()
            {
                // Only writable properties are kept. If two property names differ only by case,
                // the later one in the returned array replaces the earlier one under the
                // case-insensitive comparer.
                var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                foreach (var propInfo in properties)
                {
                    if (propInfo.CanWrite)
                    {
                        propertiesMap[propInfo.Name] = propInfo;
                    }
                }
            }

            /// <summary>
            /// Returns true when the value was written or was already equal. Returns false for an
            /// empty name, an item that is not a T, a property missing from the map, or a null
            /// value for a non-string type.
            /// </summary>
            public bool SetValue (object item, string propertyName, TypeCode typeCode, object value)
            {
                if (string.IsNullOrEmpty(propertyName))
                {
                    return false;
                }

                var rdoItem = item as T;
                if (rdoItem != null)
                {
                    PropertyInfo rdoPropInfo;
                    propertiesMap.TryGetValue(propertyName, out rdoPropInfo);

                    if (rdoPropInfo != null && rdoPropInfo.CanWrite)
                    {
                        // A null value can only be expressed for strings, as an empty string; for
                        // other types the caller has to clear the property another way, which here
                        // is the MAPI fallback.
                        if (value == null)
                        {
                            switch(typeCode)
                            {
                                case TypeCode.String:
                                    rdoPropInfo.SetValue(rdoItem, string.Empty, null);
                                    return true;
                                default:
                                    return false; // Could not set value through reflection
                            }
                        }
                        
                        // Reads the current value first so an unchanged property is not written
                        // back; setting Subject to "A" when it already holds "A" returns true
                        // without calling the setter.
                        var curValue = rdoPropInfo.GetValue(rdoItem, null);

                        if ((curValue != null) && curValue.Equals(value))
                        {
                            return true; // Value is already the same, skip setting the value and return success
                        }

                        // No conversion is done here; a value of a mismatched type makes
                        // reflection throw, and UpdatePropertyInItemCommon wraps that in
                        // OLFieldConversionException.
                        rdoPropInfo.SetValue(rdoItem, value, null);
                        return true;
                    }
                }
                return false; // Not a target type, don't update
            }
        }
        #endregion

        /// <summary>
        /// Creates a helper without process-change monitoring; the chained constructor then
        /// requires Outlook to be running and logged on, or it throws OLNotRunningException.
        /// </summary>
        public RdoHelper() : this(false)
        {
            // No Impl
        }

        /// <summary>
        /// Creates the RDO session and the three converters, which receive this instance. It then
        /// either subscribes to Outlook process changes and runs the change handler once, or checks
        /// at once with CheckOutlookRunning, which throws if Outlook is not running or logon fails.
        /// The handler swallows continuable errors, and nothing can have subscribed to
        /// OutlookRunningStatusChanged yet, so that first call only has the logon as its effect.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public RdoHelper (bool checkOutlookRunning)
        {
            logger = LoggerFactory.GetLogger(LoggerType.RdoHelper);            
            logger.Debug("Creating rdo session");
            rdoSession = (SolmeVan.RDOSession) CreateInstance(RDOSessionProgId);
            contactRDORecordConverter = new ContactRDORecordConverter(this, OutlookPropertiesXmlPersistence);
            eventRDORecordConverter = new EventRDORecordConverter(this, OutlookPropertiesXmlPersistence);
            taskRDORecordConverter = new TaskRDORecordConverter(this, OutlookPropertiesXmlPersistence);

            if (checkOutlookRunning)
            {
                outlookProcessWatcher = new ProcessWatcher("Outlook", true);
                outlookProcessWatcher.ProcessChanged += OutlookProcessChanged;

                // Fire the event to cause the initial logon
                OutlookProcessChanged(null, EventArgs.Empty);
            }
            else
            {
                // Even without monitoring, the watcher is still needed for the IsProcessRunning
                // checks made by later calls.
                outlookProcessWatcher = new ProcessWatcher("Outlook", false);
                CheckOutlookRunning();                
            }
        }

        /// <summary>
        /// Raised by OutlookProcessChanged with whether Outlook is running and the session could
        /// log on.
        /// </summary>
        public event EventHandler<OutlookRunningStatusChangeEventArgs> OutlookRunningStatusChanged;

        /// <summary>
        /// Returns the 4501 none sentinel to callers outside this class.
        /// </summary>
        public static DateTime OutlookNoneDateFieldValue
        {
            get 
            { 
                return OutlookNoneDateUtc;
            }
        }

        /// <summary>
        /// Logon is only attempted when the process is seen running, so the result is true only
        /// when both the process check and Logon succeed.
        /// </summary>
        internal bool OutlookRunning
        {
            get { return outlookProcessWatcher.IsProcessRunning() && Logon(); }
        }

        internal string ProfileName
        {
            get { return rdoSession.ProfileName; }
        }

        /// <summary>
        /// Every read of this property checks for Outlook and logs on first, so it can throw
        /// OLNotRunningException.
        /// </summary>
        internal SolmeVan.IRDOSession RdoSession
        {
            get
            {
                CheckOutlookRunning();

                return rdoSession;
            }
        }

        /// <summary>
        /// Maps a prog-id constant to the matching RedemptionLoader factory. The result is typed
        /// object, so callers cast it to the RDO interface they expect; an unrecognised id returns
        /// null instead of throwing.
        /// </summary>
        public static object CreateInstance(string type)
        {
            switch (type)
            {
                case SafeAppointmenItemProgId:
                    return RedemptionLoader.CreateSafeAppointmentItem();
                case MAPIUtilsProgId:
                    return RedemptionLoader.CreateMapiUtils();
                case RDOSessionProgId:
                    return RedemptionLoader.CreateRdoSession();
                case SafeTaskItemProgId:
                    return RedemptionLoader.CreateSafeTaskItem();
                case SafeContactItemProgId:
                    return RedemptionLoader.CreateSafeContactItem();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Classifies a message class by case-insensitive prefix: "IPM.Appointment.Custom" gives
        /// Event, "ipm.note.smime" gives SentItems and "IPM.Post" gives null. ErrorCheck rejects a
        /// null argument.
        /// </summary>
        public static OLEntityType? GetEntityTypeFromMessageClass(string msgClass)
        {
            ErrorCheck.NotNull(msgClass, "msgClass");

            var msgClassUpper = msgClass.ToUpperInvariant();

            if (msgClassUpper.StartsWith(ContactRootMessageClass, StringComparison.Ordinal))
            {
                return OLEntityType.Contact;
            }

            if (msgClassUpper.StartsWith(EventRootMessageClass, StringComparison.Ordinal))
            {
                return OLEntityType.Event;
            }

            if (msgClassUpper.StartsWith(TaskRootMessageClass, StringComparison.Ordinal))
            {
                return OLEntityType.Task;
            }

            // Sent items and all sub-message classes of IPM.Note
            if (msgClassUpper.StartsWith(SentItemsRootMessageClass, StringComparison.OrdinalIgnoreCase))
            {
                return OLEntityType.SentItems;
            }

            return null;
        }

        /// <summary>
        /// Inverse of GetEntityTypeFromMessageClass for contact, task and event only; SentItems,
        /// Deleted and any other value give null.
        /// </summary>
        public static string GetMessageClassFromEntityType(OLEntityType entityType)
        {
            string msgClass = null;
            switch (entityType)
            {
                case OLEntityType.Contact:
                    msgClass = "IPM.Contact";
                    break;
                case OLEntityType.Task:
                    msgClass = "IPM.Task";
                    break;
                case OLEntityType.Event:
                    msgClass = "IPM.Appointment";
                    break;
            }

            return msgClass;
        }

        /// <summary>
        /// Chooses the column that identifies items of a type: GlobalAppointmentId for events,
        /// EntryID for everything else.
        /// </summary>
        internal static OLPropertyInfo GetIdentifierForEntityType(OLEntityType entityType)
        {
            OLPropertyInfo identifierProperty;

            switch (entityType)
            {
                case OLEntityType.Event:
                    identifierProperty = GlobalAppointmentIdPropertyInfo;
                    break;
                default:
                    identifierProperty = EntryIdPropertyInfo;
                    break;
            }

            return identifierProperty;
        }

        /// <summary>
        /// Translates to the RDO item-type enum; Deleted and any other unlisted value throw
        /// NotImplementedException.
        /// </summary>
        public static SolmeVan.rdoItemType GetRDOEntityTypeFromOLEntityType(OLEntityType entityType)
        {
            switch (entityType)
            {
                case OLEntityType.Contact:
                    return SolmeVan.rdoItemType.olContactItem;
                case OLEntityType.Event:
                    return SolmeVan.rdoItemType.olAppointmentItem;
                case OLEntityType.Task:
                    return SolmeVan.rdoItemType.olTaskItem;
                case OLEntityType.SentItems:
                    return SolmeVan.rdoItemType.olNoteItem;
                default:
                    throw new NotImplementedException("Unknown OLEntityType");
            }
        }

        /// <summary>
        /// Looks for a running Outlook instance in the running object table and returns true only
        /// if it has at least one explorer or inspector window. A process with no windows, no
        /// registered instance or any continuable error yields false.
        /// </summary>
        public static  bool IsOutlookActuallyRunningWithUI()
        {
            Microsoft.Office.Interop.Outlook.Application outlookApp = null;
            try
            {
                outlookApp = Marshal.GetActiveObject("Outlook.Application") as Microsoft.Office.Interop.Outlook.Application;
                return outlookApp != null && (outlookApp.Explorers.Count > 0 || outlookApp.Inspectors.Count > 0);
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                return false;
            }
            finally
            {
                // The finally releases the Application reference on every exit path.
                COMHelper.FinalReleaseComObject(ref outlookApp);
            }
        }

        /// <summary>
        /// Fetches the requested columns for the items whose identifier column equals any value in
        /// idsList, as an ADODB recordset from the folder's MAPI table. The folder's default
        /// message class must map to entityType, or OLInvalidQueryException is thrown, and COM
        /// errors are converted by MapiErrors.AnalyzeOutlookException. The caller gets the
        /// recordset; the folder and its Items collection are released here.
        /// </summary>
        public Recordset GetOutlookItemsDataForIds(string folderEntryId, string storeEntryId, OLEntityType entityType,
            OLPropertyInfo identifierProperty, IEnumerable<string> idsList, IEnumerable<string> fieldList)
        {
            ErrorCheck.NotEmpty(folderEntryId, "folderEntryId");
            ErrorCheck.NotEmpty(storeEntryId, "storeEntryId");
            ErrorCheck.NotNull(entityType, "entityType");
            ErrorCheck.NotNull(identifierProperty, "identifierProperty");
            ErrorCheck.NotEmpty(idsList, "idList");
            ErrorCheck.NotEmpty(fieldList, "fieldList");

            CheckObjectDisposed();
            CheckOutlookRunning();
            try
            {
                SolmeVan.RDOItems folderItems = null;

                try
                {
                    SolmeVan.RDOFolder folder = rdoSession.GetFolderFromID(folderEntryId, storeEntryId, 0);

                    try
                    {
                        // Prevents, for example, contact columns being queried in a calendar: a
                        // folder whose DefaultMessageClass is IPM.Appointment yields Event, so
                        // asking it for Contact throws.
                        var actualEntityType = GetEntityTypeFromMessageClass(folder.DefaultMessageClass);

                        if (!actualEntityType.HasValue || (actualEntityType != entityType))
                        {
                            throw new OLInvalidQueryException(string.Format(CultureInfo.InvariantCulture,
                                "Asking for Type {0} in folder of Type {1}", entityType, folder.DefaultMessageClass));
                        }

                        // The identifier is written as an RDO property tag so it can be used
                        // directly as a column name in the SQL text.
                        string identifierField = identifierProperty.GetRdoPropertyTag();
                        string searchString = BuildSQLQueryForItemSearchWithIds(entityType, identifierField, idsList,
                            fieldList);

                        logger.DebugFormat(CultureInfo.InvariantCulture, "Running the following query against Outlook: {0}",
                            searchString);
                        // Kept in its own variable so the finally can release the Items collection
                        // apart from the folder.
                        folderItems = folder.Items;
                        // The recordset is produced before the finally runs, so folderItems and
                        // folder are released only after ExecSQL has returned.
                        return (Recordset)folderItems.MAPITable.ExecSQL(searchString);
                    }
                    finally
                    {
                        COMHelper.FinalReleaseComObject(ref folderItems);
                        COMHelper.FinalReleaseComObject(ref folder);
                    }
                }
                catch (COMException ex)
                {
                    throw MapiErrors.AnalyzeOutlookException(ex);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Convenience overload that picks the identifier column with GetIdentifierForEntityType,
        /// so event ids are read as global appointment ids and all others as entry ids.
        /// </summary>
        public Recordset GetOutlookItemsDataForIds(string folderEntryId, string storeEntryId, OLEntityType entityType, IEnumerable<string> idsList
            , IEnumerable<string> fieldList)
        {
            ErrorCheck.NotEmpty(folderEntryId, "folderEntryId");
            ErrorCheck.NotEmpty(storeEntryId, "storeEntryId");
            ErrorCheck.NotNull(entityType, "entityType");
            ErrorCheck.NotEmpty(idsList, "idList");
            ErrorCheck.NotEmpty(fieldList, "fieldList");

            var identifierProperty = GetIdentifierForEntityType(entityType);

            return GetOutlookItemsDataForIds(folderEntryId, storeEntryId, entityType,
                identifierProperty , idsList, fieldList);
        }

        /// <summary>
        /// Builds an IOLRecord of entityType from an open RDO item. The Id is the item's EntryID,
        /// and each mapped field is read from the item and stored through AddFieldValueToOLRecord.
        /// A field that reads as null under both tags is left out of the record rather than set to
        /// null.
        /// </summary>
        public IOLRecord CreateOLRecordFromRDOItem(OLEntityType entityType, SolmeVan.RDOMail rdoItem, IEnumerable<string> mappedFields)
        {
            ErrorCheck.NotNull(rdoItem, "rdoItem");
            ErrorCheck.NotEmpty(mappedFields, "mappedFields");

            CheckObjectDisposed();
            CheckOutlookRunning();

            IOLRecord olRecord = null;

            // OLRecordFactory creates an empty record of the right kind before any field is
            // filled.
            olRecord = OLRecordFactory.Create(entityType);

            // Add the Id field first
            olRecord.Id = new OLRecordId(rdoItem.EntryID);

            // Store for easier formatted dumping
            var mappedFieldValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            OLPropertyInfo propInfo;
            string propertyTag;
            object mapiFieldValue;
            foreach (string mappedField in mappedFields)
            {
                propInfo = OutlookPropertiesXmlPersistence.GetPropertyInfoOrNamedProperty(entityType, mappedField);
                propertyTag = propInfo.GetRdoPropertyTag();
                // get_Fields is first given the RDO-form tag; the definition's plain MapiPropTag
                // is the fallback below.
                mapiFieldValue = rdoItem.get_Fields(propertyTag);

                // we might be trying to read a field with invalid property tag, just to be safe, try with the tag in the OLPropertyInfo object
                if (mapiFieldValue == null)
                {
                    mapiFieldValue = rdoItem.get_Fields(propInfo.MapiPropTag);
                }

                if (mapiFieldValue != null)
                {
                    mappedFieldValues.Add(mappedField, mapiFieldValue);
                    // Conversion follows the definition's PropType, not the runtime type of the
                    // value; an unsupported type throws OLPropertiesInvalidException and aborts
                    // the whole record.
                    AddFieldValueToOLRecord(olRecord, propInfo, mappedField, mapiFieldValue);
                }
                else
                {
                    logger.DebugFormat(CultureInfo.InvariantCulture, "value for the field \"{0}\" is null", mappedField);
                }
            }

            return olRecord;
        }

        /// <summary>
        /// Stores one raw MAPI value into clientRecord, converting by the property's declared MAPI
        /// type. Binary arrays become uppercase hex, multi-valued strings become comma-joined text,
        /// dates become UTC and are dropped at or beyond the cutoff, integers go through
        /// FieldValueStore.ChangeNumericType, and booleans and doubles are unboxed directly.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1800", Justification="They are different switch case statements")]
        internal static void AddFieldValueToOLRecord(IOLRecord clientRecord, OLPropertyInfo propInfo, string fieldName, object value)
        {
            switch (propInfo.PropType)
            {
                case PropertyDataType.PT_BINARY:
                    // Binary values normally arrive as an object array of bytes; any other value
                    // is cast to string as it is.
                    var arr = value as object[];
                    if (arr == null)
                    {
                        clientRecord.SetString(fieldName, (string)value);
                    }
                    else
                    {
                        // Two hex digits per byte, so {0x0A, 0xFF} becomes "0AFF"; the builder's
                        // capacity is sized for that.
                        var sb = new StringBuilder(arr.Length * 2);

                        foreach (var b in arr)
                        {
                            sb.AppendFormat("{0:X2}", (byte)b);
                        }

                        clientRecord.SetString(fieldName, sb.ToString());
                    }

                    break;

                case PropertyDataType.PT_MV_UNICODE:
                    // {"Work", "Home"} becomes "Work,Home"; an empty array gives an empty string
                    // because the trailing-comma removal is then skipped.
                    var varr = value as object[];
                    if (varr == null)
                    {
                        clientRecord.SetString(fieldName, (string)value);
                    }
                    else
                    {
                        var mvsb = new StringBuilder();

                        foreach (var unicodeStr in varr)
                        {
                            mvsb.AppendFormat("{0},", unicodeStr.ToString());
                        }
                        if (mvsb.Length > 0)
                        {
                            // Drops the comma appended after the last element.
                            mvsb.Remove(mvsb.Length - 1, 1);
                        }
                        clientRecord.SetString(fieldName, mvsb.ToString());
                    }
                    break;

                case PropertyDataType.PT_STRING:
                    clientRecord.SetString(fieldName, (string)value);
                    break;
                case PropertyDataType.PT_SYSTIME_LOCAL:
                case PropertyDataType.PT_SYSTIME_UTC:
                case PropertyDataType.PT_SYSTIME_DATE:
                    {
                        DateTime dt;

                        // Outlook's local time is already in local time
                        if (propInfo.PropType == PropertyDataType.PT_SYSTIME_LOCAL)
                        {
                            // Values of local-time properties are tagged Local and then converted,
                            // so every date stored in the record is UTC.
                            dt = DateTimeHelper.ToUniversalTimeNotCached(DateTime.SpecifyKind((DateTime)value, DateTimeKind.Local));
                        }
                        else
                        {
                            // UTC and date-only values are taken as already UTC; only the Kind
                            // changes, not the clock value.
                            dt = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                        }

                        // Outlook's max value is "1/1/4501 12:00:00 AM" but some fields return "8/31/4500 12:00:00 AM" as the max
                        if (dt.Date < OutlookNoDateCutoffFieldValue)
                        {
                            clientRecord.SetDateTime(fieldName, dt);
                        }
                    }
                    break;
                case PropertyDataType.PT_I2:
                    // COM RDO object returns short or int, so cast it through ISSE
                    var short16 = FieldValueStore.ChangeNumericType<short>(value);
                    // PT_I2 values end up as Int32 in the record; no 16-bit setter is used here.
                    clientRecord.SetInt32(fieldName, short16);
                    break;
                case PropertyDataType.PT_LONG:
                    var long32 = FieldValueStore.ChangeNumericType<int>(value);
                    clientRecord.SetInt32(fieldName, long32);
                    break;
                case PropertyDataType.PT_I8:
                    var long64 = FieldValueStore.ChangeNumericType<long>(value);
                    clientRecord.SetInt64(fieldName, long64);
                    break;
                case PropertyDataType.PT_BOOLEAN:
                    // Direct unboxing: a value of another runtime type throws InvalidCastException
                    // here.
                    clientRecord.SetBoolean(fieldName, (bool)value);
                    break;
                case PropertyDataType.PT_DOUBLE:
                    clientRecord.SetDouble(fieldName, (double)value);
                    break;
                default:
                    // Any other declared type counts as a definition error and stops the read with
                    // OLPropertiesInvalidException.
                    var errorMsg = string.Format(CultureInfo.InvariantCulture, Resources.UnhandledMAPIPropTypeFound, propInfo.PropType);
                    throw new OLPropertiesInvalidException(errorMsg);
            }
        }

        /// <summary>
        /// Runs a SELECT of fieldList over the whole folder, optionally narrowed by filter, after
        /// checking that the folder's default message class matches entityType. The message-class
        /// restriction is added to the WHERE text unless filter already mentions MessageClass;
        /// BuildSQLQueryForItemPropsSearch shows how filter is joined.
        /// </summary>
        public ADODB.Recordset GetOutlookItemsData(string folderEntryId, string storeEntryId, OLEntityType entityType, IEnumerable<string> fieldList, string filter)
        {

            ErrorCheck.NotEmpty(folderEntryId, "folderEntryId");
            ErrorCheck.NotEmpty(storeEntryId, "storeEntryId");
            ErrorCheck.NotEmpty(fieldList, "fieldList");

            CheckObjectDisposed();
            CheckOutlookRunning();

            try
            {
                SolmeVan.RDOItems folderItems = null;

                try
                {
                    var folder = rdoSession.GetFolderFromID(folderEntryId, storeEntryId, 0);

                    try
                    {
                        var actualEntityType = GetEntityTypeFromMessageClass(folder.DefaultMessageClass);

                        if (!actualEntityType.HasValue || (actualEntityType != entityType))
                        {
                            throw new OLInvalidQueryException(string.Format(CultureInfo.InvariantCulture,
                                "Asking for Type {0} in folder of Type {1}", entityType, folder.DefaultMessageClass));
                        }

                        string searchString = BuildSQLQueryForItemPropsSearch(entityType, fieldList, filter);

                        logger.DebugFormat(CultureInfo.InvariantCulture, "Running the following query against Outlook: {0}",
                            searchString);
                        folderItems = folder.Items;
                        return (ADODB.Recordset)folderItems.MAPITable.ExecSQL(searchString);
                    }
                    finally
                    {
                        COMHelper.ReleaseComObject(ref folderItems);
                        COMHelper.FinalReleaseComObject(ref folder);
                    }
                }
                catch (COMException ex)
                {
                    throw MapiErrors.AnalyzeOutlookException(ex);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Passes the caller's query text to ExecSQL unchanged, with no entity-type check and no
        /// message-class restriction, so the query names its own columns and FROM clause.
        /// </summary>
        public ADODB.Recordset QueryFolder(string folderEntryId, string storeEntryId, string query)
        {
            ErrorCheck.NotEmpty(folderEntryId, "folderEntryId");
            ErrorCheck.NotEmpty(storeEntryId, "storeEntryId");
            ErrorCheck.NotEmpty(query, "query");

            CheckObjectDisposed();
            CheckOutlookRunning();
            try
            {
                SolmeVan.RDOItems folderItems = null;

                try
                {
                    var folder = rdoSession.GetFolderFromID(folderEntryId, storeEntryId, 0);

                    try
                    {
                        folderItems = folder.Items;
                        ADODB.Recordset outlookDataSearch = (ADODB.Recordset)folderItems.MAPITable.ExecSQL(query);
                        return outlookDataSearch;
                    }
                    finally
                    {
                        COMHelper.FinalReleaseComObject(ref folder);
                    }
                }
                catch (COMException comEx)
                {
                    throw MapiErrors.AnalyzeOutlookException(comEx);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Resolves a field name, named properties included, to the RDO tag used as a SELECT
        /// column.
        /// </summary>
        private static string GetFieldPropertyTag(OLEntityType entityType, string propName)
        {
            OLPropertyInfo field = OutlookPropertiesXmlPersistence.GetPropertyInfoOrNamedProperty(entityType, propName);
            string fieldProp = field.GetRdoPropertyTag();
            
            return fieldProp;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside '...' in SQL text and Find restrictions:
        /// O'Neil becomes O''Neil. A null value stays null and formats as empty text.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds "SELECT &lt;cols&gt; from Folder where (&lt;id&gt; = 'v1') or (&lt;id&gt; =
        /// 'v2')". For fields A and B and ids x and y'z the result is SELECT A, B from Folder where
        /// (&lt;id&gt; = 'x') or (&lt;id&gt; = 'y''z'). Both sequences must be non-empty, which the
        /// public callers check, since the trims below assume at least one separator was appended.
        /// </summary>
        private static string BuildSQLQueryForItemSearchWithIds(OLEntityType entityType, string identifierField, IEnumerable<string> recordIds, 
            IEnumerable<string> mappedFields)
        {
            var fieldSearchStr = new StringBuilder("SELECT ");
           
            foreach (var outlookField in mappedFields)
            {
                string fieldProp = GetFieldPropertyTag(entityType, outlookField);

                // Column names are identified by their key XMLProperties.XML file.
                fieldSearchStr.Append(fieldProp);
                fieldSearchStr.Append(", ");
            }

            // Removes the trailing ", " left after the last column.
            fieldSearchStr.Remove(fieldSearchStr.Length - 2, 2);
            fieldSearchStr.Append(" from Folder where ");

            foreach (var recordId in recordIds)
            {
                // One parenthesised equality per id, each followed by " or ", with the id quoted
                // after EscapeSqlString.
                fieldSearchStr.AppendFormat("({0} = '{1}') or ", identifierField, EscapeSqlString(recordId));
            }

            // Remove the last " or " - MS SQL syntax
            fieldSearchStr.Remove(fieldSearchStr.Length - 4, 4);

            return fieldSearchStr.ToString();
        }

        /// <summary>
        /// Builds the column list the same way as BuildSQLQueryForItemSearchWithIds, then appends
        /// filter directly after " from Folder ", so a non-null filter has to start with its own
        /// WHERE keyword. A null filter becomes WHERE plus the message-class clause; a filter
        /// without the text MessageClass gets " AND " plus that clause, and one that mentions it is
        /// used as it is.
        /// </summary>
        private static string BuildSQLQueryForItemPropsSearch(OLEntityType entityType, IEnumerable<string> mappedFields,
                                                       string filter)
        {
            var fieldSearchStr = new StringBuilder("SELECT ");
            
            foreach (var outlookField in mappedFields)
            {
                string fieldProp = GetFieldPropertyTag(entityType, outlookField);

                // Column names are identified by their key XMLProperties.XML file.
                fieldSearchStr.Append(fieldProp);
                fieldSearchStr.Append(", ");
            }

            fieldSearchStr.Remove(fieldSearchStr.Length - 2, 2);
            fieldSearchStr.Append(" from Folder ");
            if (filter == null)
            {
                // Column names are part of the where clause
                filter = string.Format(CultureInfo.InvariantCulture, "WHERE {0}", GetSqlWhereClauseForMessageClass(entityType));
            }
            else
            {
                // Ordinal, case-sensitive check: a filter that writes "messageclass" in lower case
                // still gets the clause appended.
                if (!filter.Contains(OLItemMsgClass))
                {
                    // Column names are part of the where clause
                    filter = filter + string.Format(CultureInfo.InvariantCulture, " AND {0}", GetSqlWhereClauseForMessageClass(entityType));
                }
            }
            fieldSearchStr.Append(filter);
            return fieldSearchStr.ToString();
        }

        /// <summary>
        /// For Task this yields ((MessageClass = 'IPM.Task') OR (MessageClass LIKE 'IPM.Task.%')),
        /// which matches the base class and its dotted subclasses but not, for example,
        /// IPM.TaskRequest.
        /// </summary>
        private static string GetSqlWhereClauseForMessageClass(OLEntityType entityType)
        {
            return string.Format(CultureInfo.InvariantCulture, "(({0} = '{1}') OR ({0} LIKE '{1}.%'))", OLItemMsgClass, GetMessageClassFromEntityType(entityType));
        }

        /// <summary>
        /// Creates each record in the folder through the converter for its entity type and returns
        /// one OutlookCudResult per record, in input order. On success the record's Id is replaced
        /// with the new item's id. A missing folder throws for the whole batch; a per-record
        /// failure becomes a failed result unless ExceptionAnalyzer marks it non-continuable, which
        /// rethrows and abandons the results gathered so far.
        /// </summary>
        public IList<OutlookCudResult> CreateRecords(string folderEntryId, string storeEntryId, IEnumerable<IOLRecord> records)
        {
            ErrorCheck.NotNull(folderEntryId, "folderEntryId is null");
            ErrorCheck.NotNull(storeEntryId, "storeEntryId is null");
            ErrorCheck.NotNull(records, "records is null");

            CheckObjectDisposed();
            CheckOutlookRunning(); 
            var retStatus = new List<OutlookCudResult>();

            OLRecordId newOutlookRecordId = null;

            // Opened with MapiModify because new items are written into this folder.
            SolmeVan.RDOFolder userFolder = rdoSession.GetFolderFromID(folderEntryId, storeEntryId, MapiModify);

            try
            {
                if (userFolder == null)
                {
                    logger.DebugFormat("No folder found for entryID {0} and storeID {1}", folderEntryId, storeEntryId);
                    throw new OLRecordNotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.OLFolderNotFound, storeEntryId, folderEntryId));
                }

                // For each record        
                foreach (var queryRecord in records)
                {
                    try
                    {
                        logger.InfoFormat("Creating Item:{0}", queryRecord.ToString());
                        // GetRecordConverter throws NotSupportedException for entity types other
                        // than contact, event and task; that exception reaches the generic catch
                        // below.
                        newOutlookRecordId = GetRecordConverter(queryRecord.EntityType).CreateRecord(userFolder, queryRecord);
                        // The caller's record object is updated in place with the new id.
                        queryRecord.Id = newOutlookRecordId;
                        logger.DebugFormat("Created Item:{0}", queryRecord.ToString());
                        var status = new OutlookCudResult(Tellerix.Common.OperationType.Create, true, newOutlookRecordId);
                        retStatus.Add(status);
                    }
                    catch (COMException ex)
                    {
                        // COM failures are translated with the create/update-specific analyzer,
                        // and the result carries no record id.
                        var status = new OutlookCudResult(Common.OperationType.Create, false, null,
                            MapiErrors.AnalyzeOutlookExceptionForCreateUpdate(ex));

                        retStatus.Add(status);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionAnalyzer.IsNonContinuableError(ex))
                        {
                            logger.DebugFormat("Non continuable exception {0} occured in record creates", ex.Message);
                            throw;
                        }

                        var status = new OutlookCudResult(Common.OperationType.Create, false, null, ex);
                        retStatus.Add(status);
                    }
                }
            }
            finally
            {
                COMHelper.FinalReleaseComObject(ref userFolder);
            }
            
            return retStatus;
        }

        /// <summary>
        /// Updates each record through its converter and returns one result per input pair, in
        /// input order. Pair.Second is the expected last-modified time passed to the converter.
        /// When it is null the update is forced and an OLRecordModifiedException is retried up to
        /// OpenObjectRetries attempts; otherwise the first such exception fails that record. A
        /// record that is not found is reported as failed with an OLRecordModifiedException "Item
        /// has been deleted".
        /// </summary>
        public IList<OutlookCudResult> UpdateRecords(string folderEntryId, string storeEntryId, 
            IEnumerable<Pair<IOLRecord, DateTime?>> recordsData)
        {
            ErrorCheck.NotNull(folderEntryId, "folderEntryId is null");
            ErrorCheck.NotNull(storeEntryId, "storeEntryId is null");
            ErrorCheck.NotNull(recordsData, "recordsData is null");

            CheckObjectDisposed();
            CheckOutlookRunning();
            
            var retStatus = new List<OutlookCudResult>();

            foreach (var recordData in recordsData)
            {
                try
                {
                    // Thrown as ArgumentOutOfRangeException so the ArgumentException catch below
                    // turns it into a failed result with a null id.
                    if (recordData.First.Id == null)
                    {
                        throw new ArgumentOutOfRangeException("recordsData", "Id is null for record in update");
                    }

                    bool forceUpdate = !recordData.Second.HasValue;
                    // Tells a real success apart from leaving the loop after the not-found case,
                    // which has already added its own failed result.
                    bool updatedSuccessfully = false;

                    // If Force update we try 3 times
                    // In case of non force updates we try only once
                    for (int retry = 1; retry <= OpenObjectRetries; retry++)
                    {
                        try
                        {
                            logger.InfoFormat("Updating Item:{0}", recordData.First.ToString());
                            // The converter gets the folder and store IDs and the expected
                            // modification time rather than an opened item.
                            GetRecordConverter(recordData.First.EntityType).UpdateRecord(folderEntryId, storeEntryId,
                                recordData.First, recordData.Second);
                            logger.DebugFormat("Updated Item:{0}", recordData.First.ToString());
                            updatedSuccessfully = true;
                            break; //from retry                            
                        }
                        catch (OLRecordModifiedException e)
                        {
                            logger.DebugFormat("Outlook item {0} modified in outlook error: {1}", recordData.First.Id.ToString(), e.Message);
                            // With retry counting from 1, a forced update gets three attempts. The
                            // third failure, or any failure when the update is not forced, goes to
                            // the generic catch below and becomes a failed result carrying the
                            // record id.
                            if (!forceUpdate || retry == 3)
                            {
                                throw;
                            }

                            continue; //retry force update
                        }
                        catch (OLRecordNotFoundException e)
                        {
                            logger.DebugFormat("Outlook item {0} wasn't found in Outlook: {1}", recordData.First.Id.ToString(), e.Message);
                            // Wraps the not-found error in OLRecordModifiedException, so a deleted
                            // Outlook item is reported with the same exception type as a changed
                            // one; no further attempts are made.
                            var ex = new OLRecordModifiedException("Item has been deleted", e);
                            var status = new OutlookCudResult(Tellerix.Common.OperationType.Update, false, recordData.First.Id, ex);
                            retStatus.Add(status);
                            break; //from retry
                        }
                    }

                    if (updatedSuccessfully)
                    {
                        var status = new OutlookCudResult(Tellerix.Common.OperationType.Update, true, recordData.First.Id);
                        retStatus.Add(status);
                    }
                }
                catch (COMException ex)
                {
                    // The id is null here, unlike the generic catch, which keeps
                    // recordData.First.Id.
                    var status = new OutlookCudResult(Common.OperationType.Update, false, null,
                        MapiErrors.AnalyzeOutlookExceptionForCreateUpdate(ex));

                    retStatus.Add(status);
                }
                catch (ArgumentException ex)
                {
                    var status = new OutlookCudResult(Common.OperationType.Update, false, null, ex);
                    retStatus.Add(status);
                }
                catch (Exception ex)
                {
                    if (ExceptionAnalyzer.IsNonContinuableError(ex))
                    {
                        logger.DebugFormat("Non continuable exception {0} occured in record Update", ex.Message);
                        throw;
                    }

                    var status = new OutlookCudResult(Tellerix.Common.OperationType.Update, false, recordData.First.Id, ex);
                   retStatus.Add(status);
                } 
            }
            return retStatus;
        }

        /// <summary>
        /// Deletes by moving each item into the default Deleted Items folder rather than removing
        /// it, and returns one result per input pair, in order. Pair.Second is the expected
        /// last-modified time: when it is set and the item changed later, the delete fails with
        /// OLRecordModifiedException, while a null Second deletes regardless. Items are found with
        /// GetItemFromFolder, so event ids are global appointment ids.
        /// </summary>
        public IList<OutlookCudResult> DeleteRecords(string folderId, string storeEntryId, OLEntityType entityType, IEnumerable<Pair<OLRecordId, DateTime?>> recordsData)
        {
            ErrorCheck.NotNull(folderId, "folderEntryId is null");
            ErrorCheck.NotNull(storeEntryId, "storeEntryId is null");
            ErrorCheck.NotNull(recordsData, "recordsData is null");

            CheckObjectDisposed();
            CheckOutlookRunning();
            var retStatus = new List<OutlookCudResult>();

            // The session's default Deleted Items folder, fetched once, reused as the move target
            // for every record and released in the finally below.
            SolmeVan.RDOFolder dumpster = rdoSession.GetDefaultFolder(SolmeVan.rdoDefaultFolders.olFolderDeletedItems);

            try
            {
                // For each record        
                foreach (var recordData in recordsData)
                {
                    try
                    {
                        bool forceDelete = !recordData.Second.HasValue;

                        // If Force update we try 3 times
                        // In case of non force updates we try only once
                        for (int retry = 1; retry <= OpenObjectRetries; retry++)
                        {
                            try
                            {
                                // Retries in case of Server Offline or MAPI Errors too 
                                int numRetries = 3;
                                // numRetries starts at 3 and drops by one before each retry,
                                // allowing at most four lookups per outer attempt. The loop ends
                                // only through the break after a successful move or by rethrowing.
                                while (numRetries >= 0)
                                {
                                    SolmeVan.RDOMail modifActualData = null; //actual data for doing forcedelete.
                                    try
                                    {
                                        // A fresh lookup on every attempt; the finally releases
                                        // the item whether or not the move succeeded.
                                        modifActualData = GetItemFromFolder(folderId, storeEntryId, entityType, recordData.First.ToString());

                                        // Check record last modified time
                                        if (!forceDelete)
                                        {
                                            // Both sides are converted to UTC; if the item's last
                                            // modification is later than the caller's timestamp,
                                            // the delete is refused.
                                            if (modifActualData.LastModificationTime.ToUniversalTime() > recordData.Second.Value.ToUniversalTime())
                                            {
                                                // The exception carries the item's current entry ID.
                                                throw new OLRecordModifiedException("Item has been modified Before Deletion", modifActualData.EntryID);
                                            }
                                        }
                                        
                                        logger.InfoFormat("Deleting Item:{0}", recordData.First.ToString());
                                        // Moving the item into Deleted Items is what counts as
                                        // deleting it here.
                                        modifActualData.Move(dumpster);
                                        logger.DebugFormat("Deleted Item:{0}", recordData.First.ToString());
                                        break;
                                    }
                                    catch (OLRecordNotFoundException e)
                                    {
                                        // A not-found item is retried at once without a pause,
                                        // unlike the COM errors below.
                                        if (numRetries > 0)
                                        {
                                            logger.DebugFormat("OLRecordNotFoundException Error while deleting: {0}, Item:{1}, Will be retried", e.Message, recordData.First.ToString());
                                            numRetries--;
                                            continue;
                                        }
                                        throw;
                                    }
                                    catch (COMException ex)
                                    {
                                        // server offline or error in communication with mapi
                                        if (ex.ErrorCode == unchecked((int)0x80040126) ||
                                            ex.ErrorCode == unchecked((int)0x80040107) ||
                                            ex.ErrorCode == unchecked((int)0x8004010F))
                                        {
                                            // Reached for one of the three listed COM codes, which
                                            // get up to three retries, each after a 100 ms pause;
                                            // any other COM error, or a listed one after the
                                            // retries run out, is rethrown.
                                            if (numRetries > 0)
                                            {
                                                logger.DebugFormat("MAPI Server Offline Error while deleting: {0}, Item:{1}, Will be retried", ex.Message, recordData.First.ToString());
                                                numRetries--;
                                                Thread.Sleep(100);
                                                continue;
                                            }
                                        }
                                        throw;
                                    }
                                    finally
                                    {
                                        COMHelper.FinalReleaseComObject(ref modifActualData);
                                    }
                                }
                                // Reached only after a successful move, since the inner loop exits
                                // only through that break.
                                var status = new OutlookCudResult(Tellerix.Common.OperationType.Delete, true, recordData.First);
                                retStatus.Add(status);
                                break;
                            }
                            catch (OLRecordModifiedException e)
                            {
                                // A forced delete can re-enter the outer loop on this exception,
                                // up to three attempts; a conditional delete fails at once and the
                                // generic catch reports it with its id.
                                if (!forceDelete || retry == 3)
                                {
                                    throw;
                                }
                                logger.DebugFormat("Outlook item {0} modified in outlook error: {1}", recordData.First.ToString(), e.Message);
                                continue; //retry force update
                            }
                        }
                    }
                    catch (COMException ex)
                    {
                        // COM failures use the general analyzer rather than the create/update one,
                        // and the result carries no id.
                        logger.DebugFormat("Deleting Item Failed:{0}",ex.ToString());
                        var status = new OutlookCudResult(Tellerix.Common.OperationType.Delete, false, null,
                            MapiErrors.AnalyzeOutlookException(ex));

                        retStatus.Add(status);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionAnalyzer.IsNonContinuableError(ex))
                        {
                            logger.DebugFormat("Non continuable exception {0} occured in record delete", ex.Message);
                            throw;
                        }
                        logger.InfoFormat("Deleting Item Failed:{0}", ex.ToString());
                        var status = new OutlookCudResult(Tellerix.Common.OperationType.Delete, false, recordData.First, ex);
                        retStatus.Add(status);
                    }
                }

            }
            finally
            {
                COMHelper.FinalReleaseComObject(ref dumpster);
            }
            return retStatus;
        }

        /// <summary>
        /// Delegates to the converter for requiredEntityType; contact, event and task are
        /// supported, and other types throw NotSupportedException.
        /// </summary>
        public IList<IOLRecord> ConvertADORecordsetToOLRecord(SolmeVan.IRDOFolder folder, OLEntityType requiredEntityType, ADODB.Recordset dataSet, IList<string> mappedFields, OLRecordId storeEntryId, bool useType)
        {
            ErrorCheck.NotNull(dataSet, "dataSet");
            ErrorCheck.NotEmpty(mappedFields, "mappedFields");
            ErrorCheck.NotNull(storeEntryId, "storeEntryId");

            return GetRecordConverter(requiredEntityType).ConvertADORecordsetToOLRecord(folder, dataSet, mappedFields, storeEntryId, useType);
        }

        /// <summary>
        /// Writes one field of record into an RDO item. The named Outlook property is set through
        /// the reflection cache for the record's entity type, and when that returns false the raw
        /// value goes to set_Fields under the definition's MapiPropTag. Computed fields are
        /// skipped, and missing or removed fields are written as null (see
        /// UpdatePropertyInItemCommon).
        /// </summary>
        public void UpdatePropertyInRDOItem(IOLRecord record, SolmeVan.RDOMail item, string propName)
        {
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(item, "item");
            ErrorCheck.NotEmpty(propName, "propName");

            UpdatePropertyInItemCommon(record, propName,
                (IOLRecord outlookRecord, OLPropertyInfo propInfo, System.TypeCode typeCode, object value) =>
                {
                    // When reflection refuses a null value, as for a removed PT_LONG field, that
                    // null goes straight to set_Fields.
                    if (!SetValueThroughReflection(outlookRecord, item, propInfo.PropOutlookPropertyName, typeCode, value))
                    {
                        // Fall back to MAPI for setting the value
                        item.set_Fields(propInfo.MapiPropTag, value);
                    }
                }
            );
        }

        /// <summary>
        /// Same flow for a SafeContactItem: reflection targets the wrapped Outlook contact in
        /// item.Item, and the fallback turns the MAPI tag into a numeric property tag before
        /// writing.
        /// </summary>
        public void UpdatePropertyInContactSafeItem(IOLRecord record, SolmeVan.SafeContactItem item, string propName)
        {
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(item, "item");
            ErrorCheck.NotEmpty(propName, "propName");

            UpdatePropertyInItemCommon(record, propName,
                (IOLRecord outlookRecord, OLPropertyInfo propInfo, System.TypeCode typeCode, object value) =>
                {
                    // Put the value into the contact item's prop
                    if (!contactOutlookReflectionInfo.SetValue(item.Item, propInfo.PropOutlookPropertyName, typeCode, value))
                    {
                        // Fall back to MAPI for setting the value
                        UpdatePropertyinSafeItemUsingMapi(item, propInfo, value);
                    }
                }
            );
        }


        /// <summary>
        /// Task counterpart of UpdatePropertyInContactSafeItem, using the Outlook task reflection
        /// cache.
        /// </summary>
        public void UpdatePropertyInTaskSafeItem(IOLRecord record, SolmeVan.SafeTaskItem item, string propName)
        {
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(item, "item");
            ErrorCheck.NotEmpty(propName, "propName");

            UpdatePropertyInItemCommon(record, propName,
                (IOLRecord outlookRecord, OLPropertyInfo propInfo, System.TypeCode typeCode, object value) =>
                {
                    // Put the value into the task item's prop
                    if (!taskOutlookReflectionInfo.SetValue(item.Item, propInfo.PropOutlookPropertyName, typeCode, value))
                    {
                        // Fall back to MAPI for setting the value
                        UpdatePropertyinSafeItemUsingMapi(item, propInfo, value);
                    }
                }
            );
        }

        /// <summary>
        /// Sets an already-converted value without going through a record, so there is no
        /// computed-field skip and no exception wrapping, unlike the record-based overloads.
        /// </summary>
        internal void UpdatePropertyInTaskSafeItemDirectly(SolmeVan.SafeTaskItem item, OLPropertyInfo propInfo, System.TypeCode typeCode, object value)
        {
            // Put the value into the task item's prop
            if (!taskOutlookReflectionInfo.SetValue(item.Item, propInfo.PropOutlookPropertyName, typeCode, value))
            {
                // Fall back to MAPI for setting the value
                UpdatePropertyinSafeItemUsingMapi(item, propInfo, value);
            }
        }

        /// <summary>
        /// Appointment counterpart of UpdatePropertyInContactSafeItem, using the Outlook
        /// appointment reflection cache.
        /// </summary>
        public void UpdatePropertyInAppointmentSafeItem(IOLRecord record, SolmeVan.SafeAppointmentItem item, string propName)
        {
            ErrorCheck.NotNull(record, "record");
            ErrorCheck.NotNull(item, "item");
            ErrorCheck.NotEmpty(propName, "propName");

            UpdatePropertyInItemCommon(record, propName, 
                (IOLRecord outlookRecord, OLPropertyInfo propInfo, System.TypeCode typeCode, object value) =>
                {
                    // Put the value into the event
                    if (!eventOutlookAppointmentReflectionInfo.SetValue(item.Item, propInfo.PropOutlookPropertyName, typeCode, value))
                    {
                        // Fall back to MAPI for setting the value
                        UpdatePropertyinSafeItemUsingMapi(item, propInfo, value);
                    }
                }
            );
        }

        /// <summary>
        /// Writes an event property through its MAPI tag only, never through reflection, and
        /// ignores computed properties without error; value is written as given, with no type
        /// conversion.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Need to be instance")]
        public void UpdatePropertyinAppointmentSafeItemUsingMapi(SolmeVan.SafeAppointmentItem item, string propName, object value)
        {
            ErrorCheck.NotNull(item, "item");
            ErrorCheck.NotEmpty(propName, "propName");

            var propInfo = OutlookPropertiesXmlPersistence.GetPropertyInfoOrNamedProperty(OLEntityType.Event, propName);

            if (propInfo.PropComputed)
            {
                return;
            }

            UpdatePropertyinSafeItemUsingMapi(item, propInfo, value);
        }

        /// <summary>
        /// Returns true only if the store ID belongs to one of the session's stores and the folder
        /// opens and reports the same entry ID. Two specific COM codes and any ArgumentException
        /// count as an invalid folder; other COM errors propagate. Outlook must be running, but
        /// disposal is not checked here.
        /// </summary>
        public bool IsFolderValid(OLRecordId folderEntryId, OLRecordId storeEntryId)
        {
            ErrorCheck.NotNull(folderEntryId, "folderEntryId");
            ErrorCheck.NotNull(storeEntryId, "storeEntryId");

            CheckOutlookRunning();
            try
            {
                // An unknown store gives false without any folder being opened.
                if (IsValidStoreID(storeEntryId.ToString()))
                {
                    SolmeVan.RDOFolder folder = rdoSession.GetFolderFromID(folderEntryId.ToString(), storeEntryId.ToString(), 0);
                    try
                    {
                        // Cross check folder Id (ConvertID is not doing this)
                        return folder != null && folderEntryId.Equals(new OLRecordId(folder.EntryID));
                    }
                    finally
                    {
                        COMHelper.FinalReleaseComObject(ref folder);
                    }
                }

                // by definition in this case the folder is not valid
                return false;
            }
            catch (COMException qe)
            {
                // In case of MAPI error or InvalidEntryID, we consider this folder is invalid.
                if (qe.ErrorCode == unchecked((int)0x80040107) ||
                    qe.ErrorCode == unchecked((int)0x8004010F))
                {
                    return false;
                }
                throw;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the entry IDs of the session's default folder for the entity type, or null for
        /// both if the session reports no such folder. Unlisted entity types throw
        /// NotImplementedException after the running check.
        /// </summary>
        public void GetDefaultFolder(OLEntityType entityType, out OLRecordId defaultFolderEntryId, out OLRecordId defaultStoreEntryId)
        {
            defaultFolderEntryId = null;
            defaultStoreEntryId = null;

            CheckOutlookRunning();
            SolmeVan.rdoDefaultFolders folderTypeId;
            switch (entityType)
            {
                case OLEntityType.Contact:
                    folderTypeId = SolmeVan.rdoDefaultFolders.olFolderContacts;
                    break;
                case OLEntityType.Event:
                    folderTypeId = SolmeVan.rdoDefaultFolders.olFolderCalendar;
                    break;
                case OLEntityType.Task:
                    folderTypeId = SolmeVan.rdoDefaultFolders.olFolderTasks;
                    break;
                case OLEntityType.Deleted:
                    folderTypeId = SolmeVan.rdoDefaultFolders.olFolderDeletedItems;
                    break;
                case OLEntityType.SentItems:
                    folderTypeId = SolmeVan.rdoDefaultFolders.olFolderSentMail;
                    break;
                default:
                    throw new NotImplementedException("Unknown OLEntityType");
            }

            SolmeVan.RDOFolder defaultFolder = rdoSession.GetDefaultFolder(folderTypeId);
            try
            {
                if (defaultFolder != null)
                {
                    defaultFolderEntryId = new OLRecordId(defaultFolder.EntryID);
                    defaultStoreEntryId = new OLRecordId(defaultFolder.StoreID);
                }
            }
            finally
            {
                COMHelper.FinalReleaseComObject(ref defaultFolder);
            }
        }

        /// <summary>
        /// Expands fieldList with every field that a listed field depends on according to the
        /// definitions, recursively. If no field has requirements, the original collection is
        /// returned unchanged. Otherwise a case-insensitive KeySet holding the originals plus all
        /// required names is returned, created on the first field that needs it.
        /// </summary>
        public ICollection<string> UpdateFieldForRequiredFields(OLEntityType entityType, ICollection<string> fieldList)
        {
            ErrorCheck.NotNull(fieldList, "fieldList");

            KeySet<string> fieldsWithRequiredAdded = null;

            foreach (var field in fieldList)
            {
                var addFields = GetRequiredFieldsForField(entityType, field);

                if (addFields.Count <= 0)
                {
                    continue;
                }

                if (fieldsWithRequiredAdded == null)
                {
                    // use the ICollection<string> as an IEnumberable<string> to go with the ctor overload
                    fieldsWithRequiredAdded = new KeySet<string>(fieldList, StringComparer.OrdinalIgnoreCase);
                }

                // Adds this field's whole list of required names.
                fieldsWithRequiredAdded.Add(addFields);

            }

            // The cast gives both operands of ?? the type ICollection<string>.
            return (ICollection<string>)fieldsWithRequiredAdded ?? fieldList;
        }

        /// <summary>
        /// Depth-first: if A requires B and B requires C, the result for A is [B, C]. A name can
        /// appear more than once when branches share a dependency.
        /// </summary>
        private IList<string> GetRequiredFieldsForField(OLEntityType entityType, string field)
        {
            var requiredFields = new List<string>();

            // A null definition yields no requirements.
            var propInfo = OutlookPropertiesXmlPersistence.GetPropertyInfo(entityType, field);

            if (propInfo != null && propInfo.RequiredProperties != null)
            {
                foreach (var rf in propInfo.RequiredProperties)
                {
                    requiredFields.Add(rf);

                    requiredFields.AddRange(GetRequiredFieldsForField(entityType, rf));
                }
            }

            return requiredFields;
        }

        /// <summary>
        /// Maps an entity type to its converter; SentItems, Deleted and any other type throw
        /// NotSupportedException, so create, update and conversion work only for contacts, events
        /// and tasks.
        /// </summary>
        private RDORecordConverter GetRecordConverter(OLEntityType requiredEntityType)
        {
            switch (requiredEntityType)
            {
                case OLEntityType.Contact:
                    return contactRDORecordConverter;
                case OLEntityType.Event:
                    return eventRDORecordConverter;
                case OLEntityType.Task:
                    return taskRDORecordConverter;
                default:
                    throw new NotSupportedException("Not supported Conversion for Entity Type");
            }
        }

        /// <summary>
        /// Opens an item by entry ID within a store, passing flags to GetMessageFromID inside
        /// CallHelper.Retry with ForceUpdateMaxRetries and IsMAPIRetriableException. A null result
        /// throws OLRecordNotFoundException, and COM errors that get out are converted by
        /// MapiErrors. The caller is responsible for releasing the returned item.
        /// </summary>
        public SolmeVan.RDOMail GetItemFromStore(string storeEntryId, string msgEntryId, int flags)
        {
            ErrorCheck.NotEmpty(storeEntryId, "storeEntryId");
            ErrorCheck.NotEmpty(msgEntryId, "msgId");

            try
            {
                SolmeVan.RDOMail item = null;

                CallHelper.Retry(ForceUpdateMaxRetries, () =>
                {
                    item = rdoSession.GetMessageFromID(msgEntryId, storeEntryId, flags);
                }, IsMAPIRetriableException);

                // Checked after the retry call, so a null result is not retried.
                if (item == null)
                {
                    logger.DebugFormat("No outlook item found for entryID {0} in  StoreId {1}", msgEntryId, storeEntryId);
                    throw new OLRecordNotFoundException(string.Format(CultureInfo.InvariantCulture,
                        Resources.OLRecordNotFoundFormat, storeEntryId, msgEntryId));
                }

                return item;
            }
            catch (COMException ex)
            {
                throw MapiErrors.AnalyzeOutlookException(ex);
            }
        }


        /// <summary>
        /// Chooses the identifier column by entity type, as GetIdentifierForEntityType does, then
        /// delegates.
        /// </summary>
        public SolmeVan.RDOMail GetItemFromFolder(SolmeVan.IRDOFolder folder, OLEntityType entityType, string msgId)
        {
            if (entityType == OLEntityType.Event)
            {
                return GetItemFromFolder(folder, GlobalAppointmentIdPropertyInfo, msgId);
            }

            return GetItemFromFolder(folder, EntryIdPropertyInfo, msgId);
        }

        /// <summary>
        /// Finds one item in folder by restricting Items on the identifier column; only
        /// GlobalAppointmentId and EntryID are accepted. The search runs inside CallHelper.Retry
        /// and throws OLRecordNotFoundException when nothing matches. folder.Items is released
        /// afterwards, and the found item is returned to the caller.
        /// </summary>
        public SolmeVan.RDOMail GetItemFromFolder(SolmeVan.IRDOFolder folder, OLPropertyInfo identifierProperty, string msgId)
        {
            ErrorCheck.NotNull(folder, "folder");
            ErrorCheck.NotNull(identifierProperty, "identifierProperty");
            // only support Id, Entry for now, but others are possible
            ErrorCheck.Assert(identifierProperty.Equals(GlobalAppointmentIdPropertyInfo) || identifierProperty.Equals(EntryIdPropertyInfo), String.Format(CultureInfo.InvariantCulture, "Invalid identifier property {0}", identifierProperty.PropName));
            ErrorCheck.NotEmpty(msgId, "msgId");

            CheckOutlookRunning();
            try
            {
                SolmeVan.RDOMail item = null;
                SolmeVan.RDOItems folderItems = null;
                
                try
                {
                    // Fetched once outside the retry and reused by every attempt.
                    folderItems = folder.Items;
                    
                    CallHelper.Retry(ForceUpdateMaxRetries, () =>
                    {
                        string fieldName;

                        // The global appointment id tag is written in double quotes, as in
                        // OpenRDOItem, and other identifiers use the RDO tag form. The test
                        // compares MapiPropTag, so any definition that shares that tag takes this
                        // branch.
                        if (identifierProperty.MapiPropTag == GlobalAppointmentIdPropertyInfo.MapiPropTag)
                        {
                            fieldName = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", identifierProperty.MapiPropTag);
                        }
                        else
                        {
                            fieldName = identifierProperty.GetRdoPropertyTag();
                        }

                        // Produces, for example, <tag> = 'abc', with any quotes in msgId doubled
                        // by EscapeSqlString.
                        item = folderItems.Find(string.Format(CultureInfo.InvariantCulture, "{0} = '{1}'", fieldName, EscapeSqlString(msgId)));

                        if (item == null)
                        {
                            // Thrown inside the retried action; IsMAPIRetriableException returns
                            // false for it, since it is not a COMException.
                            logger.DebugFormat("No outlook item found for {0} {1} in FolderID {2}", identifierProperty.PropName, msgId, folder.EntryID);
                            throw new OLRecordNotFoundException(string.Format(CultureInfo.InvariantCulture,
                                Resources.OLRecordNotFoundFormat, identifierProperty.PropName, msgId, folder.EntryID));
                        }

                    }, IsMAPIRetriableException);
                }
                finally
                {
                    COMHelper.FinalReleaseComObject(ref folderItems);
                }
                return item;
            }
            finally
            {
                
            }
        }

        /// <summary>
        /// Opens the folder by its IDs, searches it and releases the folder; the returned item is
        /// not released here.
        /// </summary>
        public SolmeVan.RDOMail GetItemFromFolder(string folderEntryId, string storeEntryId, OLPropertyInfo identifierProperty
            , string msgId)
        {
            SolmeVan.IRDOFolder rdoFolder = null;

            try
            {
                rdoFolder = GetFolderFromId(folderEntryId, storeEntryId);

                return GetItemFromFolder(rdoFolder, identifierProperty , msgId);
            }
            finally
            {
                COMHelper.FinalReleaseComObject(ref rdoFolder);
            }
        }

        /// <summary>
        /// Entity-type variant of the overload above: the identifier is chosen by type, and the
        /// folder is released in the finally.
        /// </summary>
        public SolmeVan.RDOMail GetItemFromFolder(string folderEntryId, string storeEntryId, OLEntityType entityType
            , string msgId)
        {
            SolmeVan.RDOMail rdoItem = null;

            SolmeVan.IRDOFolder rdoFolder = null;
            try
            {
                rdoFolder = GetFolderFromId(folderEntryId, storeEntryId);

                rdoItem = GetItemFromFolder(rdoFolder, entityType, msgId);
            }
            finally
            {
                COMHelper.FinalReleaseComObject(ref rdoFolder);
            }
            return rdoItem;
        }

        /// <summary>
        /// Opens a folder with MapiBestAccess inside CallHelper.Retry, and a null folder throws
        /// OLFolderInvalidException. Outlook must be running, and the caller releases the returned
        /// folder.
        /// </summary>
        public SolmeVan.IRDOFolder GetFolderFromId(string folderEntryId, string storeEntryId)
        {
            ErrorCheck.NotEmpty(folderEntryId, "folderEntryId");
            ErrorCheck.NotEmpty(storeEntryId, "storeEntryId");

            CheckOutlookRunning();

            SolmeVan.IRDOFolder folder = null;

            CallHelper.Retry(ForceUpdateMaxRetries, () => 
            {
                folder = rdoSession.GetFolderFromID(folderEntryId, storeEntryId, RdoHelper.MapiBestAccess);

                if (folder == null)
                {
                    logger.DebugFormat("No outlook folder found for folderID {0} and storeID {1}", folderEntryId, storeEntryId);
                    throw new OLFolderInvalidException(string.Format(CultureInfo.InvariantCulture,
                        Resources.OLFolderNotFound, folderEntryId));
                }
            }, IsMAPIRetriableException);
            
            return folder;
        }

        /// <summary>
        /// Aligns the session with the profile Outlook is currently using. This happens only while
        /// the profile is unconfirmed and more than one profile exists; with a single profile it
        /// returns true without comparing. On a mismatch the session logs off and back on with
        /// Outlook's profile. It returns false on any exception, and also when Outlook's profile
        /// name cannot be read, leaving checkedForProfile false.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Need to catch all exceptions from RDO")]
        public bool LogOnWithCurrentProfile()
        {
            // Locks on the session, shared with Logon and Logoff. Logon calls this method while
            // already holding the lock, which works because Monitor locks are reentrant on the
            // same thread.
            lock (rdoSession)
            {
                if (!checkedForProfile && rdoSession.Profiles.Count > 1)
                {
                    logger.Info("Logging into RDO session with current Outlook profile...");
                    try
                    {
                        // Logon with current profile
                        string currentProfileName = GetProfileName();
                        // A null name means GetProfileName failed, so the profile stays
                        // unconfirmed.
                        if (currentProfileName.IsNull())
                        {
                            logger.Error("Failed to get current Outlook profile!");
                        }
                        else if (rdoSession.ProfileName != currentProfileName)
                        {
                            logger.Debug("RDO session doesn't match current Outlook profile");
                            // Logoff comes before Logon because the session is already logged on
                            // with a different profile.
                            rdoSession.Logoff();
                            rdoSession.Logon(currentProfileName);
                            checkedForProfile = true;
                            logger.DebugFormat("RDOSession successfully logged in with profile name: {0}", rdoSession.ProfileName);
                            // Diagnostics are logged after the switch, so they describe the new
                            // profile.
                            TraceOutlookInfo();
                        }
                        else
                        {
                            checkedForProfile = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Failed to logon with current profile!", ex);
                        checkedForProfile = false;
                        return false;
                    }

                    // True after a successful switch or a match, and false when the profile name
                    // was null.
                    return checkedForProfile;
                }

                return true;
            }
        }

        /// <summary>
        /// Runs Dispose(true), which releases the session and the watcher.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Logs the session on with its default logon if it is not already logged on, writes
        /// Outlook diagnostics after a fresh logon, then runs the profile check. It returns false
        /// only when the basic logon throws, which also resets checkedForProfile.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Need to catch all exceptions from RDO")]
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        internal bool Logon()
        {
            lock (rdoSession)
            {
                try
                {
                    // Only if session isn't already logged on
                    if (!rdoSession.LoggedOn)
                    {
                        logger.Info("Logging on RDO Session");
                        // The parameterless Logon uses the session's default;
                        // LogOnWithCurrentProfile then adjusts the profile.
                        rdoSession.Logon();
                        logger.Info("Logged on RDO Session");
                        TraceOutlookInfo();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to login to Outlook session!", ex);
                    checkedForProfile = false;
                    return false;
                }

                // Its result is ignored, so a failed profile switch still returns true; the switch
                // is attempted again on the next Logon because checkedForProfile stays false.
                LogOnWithCurrentProfile();
                return true;
            }
        }
        
        /// <summary>
        /// Logs the session off if it is logged on and reports whether it did. checkedForProfile is
        /// cleared either way, so the next Logon runs the profile comparison again.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        internal bool Logoff()
        {
            lock (rdoSession)
            {
                checkedForProfile = false;

                if (rdoSession.LoggedOn)
                {
                    logger.Info("Logging off RDO Session");
                    rdoSession.Logoff();                    
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Opens an item: non-events by entry ID in the given store with the given flags, events by
        /// a Find on GlobalAppointmentId in folder.Items. A missing item throws
        /// OLRecordNotFoundException with msgId as its message; folder is used only for events.
        /// </summary>
        internal SolmeVan.IRDOMail OpenRDOItem(SolmeVan.IRDOFolder folder, OLEntityType entityType, string msgId, string storeEntryId, int flags)
        {
            // GlobalApponitmentId is an incorrect id to use in GetMessageFromID
            SolmeVan.RDOMail outlookItem = null;
            if (entityType != OLEntityType.Event)
            {
                outlookItem = rdoSession.GetMessageFromID(msgId, storeEntryId, flags);
            }
            else
            {
                // for event use the GlobalAppointmentID once we have that as the id and only 
                // if we cannot open the item using entryid
                SolmeVan.RDOItems rdoItems = null;

                try
                {
                    rdoItems = folder.Items;

                    // we need to escape the propTag here since it starts with an _
                    string fieldName = String.Format(CultureInfo.InvariantCulture,"\"{0}\"", GlobalAppointmentIdPropertyInfo.MapiPropTag);
                    string searchString = String.Format(CultureInfo.InvariantCulture, "{0} = '{1}'", fieldName, EscapeSqlString(msgId));
                    outlookItem = rdoItems.Find(searchString);
                }
                finally
                {
                    // Only the Items collection is released; folder belongs to the caller.
                    COMHelper.ReleaseComObject(ref rdoItems);
                }
            }

            if (outlookItem == null)
            {
                throw new OLRecordNotFoundException(msgId);
            }

            return outlookItem;
        }

        /// <summary>
        /// Reads one property's raw value from the item identified by msgEntryId, opening it
        /// through OpenRDOItem with flags 0 and releasing it afterwards. The value is returned
        /// exactly as the MAPI layer gives it.
        /// </summary>
        internal object GetOutlookItemPropertyValue(SolmeVan.IRDOFolder folder, OLEntityType entityType, string propName, string msgEntryId, string storeEntryId)
        {
            ErrorCheck.NotEmpty(propName, "propName is null");
            ErrorCheck.NotEmpty(msgEntryId, "msgId is null");
            ErrorCheck.NotEmpty(storeEntryId, "storeEntryId is null");

            OLPropertyInfo prop = OutlookPropertiesXmlPersistence.GetPropertyInfoOrNamedProperty(entityType, propName);

            SolmeVan.IRDOMail item = OpenRDOItem(folder, entityType, msgEntryId, storeEntryId, 0);

            try
            {
                return GetOutlookItemPropertyValue(prop, item);
            }
            finally
            {
                COMHelper.FinalReleaseComObject(ref item);
            }
       }

        /// <summary>
        /// Reads by MapiPropTag only, unlike CreateOLRecordFromRDOItem, which tries the RDO-form
        /// tag first.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Need to be instance as we use singleton instance")]
        internal object GetOutlookItemPropertyValue(OLPropertyInfo propInfo, SolmeVan.IRDOMail item)
        {
            ErrorCheck.NotNull(propInfo, "propInfo is null");
            ErrorCheck.NotNull(item, "item is null");
     
            // always try to use MAPI tags
            return item.get_Fields(propInfo.MapiPropTag);
        }

        /// <summary>
        /// Resolves an address entry ID to its SMTP address through the session, or returns null
        /// when the session gives back no entry.
        /// </summary>
        internal string GetAddressEntrySMTPAddress (String entryID)
        {
            var addressEntry = rdoSession.GetAddressEntryFromID(entryID, 0);

            if (addressEntry != null)
            {
                return addressEntry.SMTPAddress;
            }

            return null;
        }

        /// <summary>
        /// Detaches and disposes the process watcher first, so no process-change callback can log
        /// on again during teardown. It then logs off, disposes the three converters and releases
        /// the session. A COMException from logoff is ignored so cleanup goes on; once disposed is
        /// set, later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool bothTypes)
        {
            if (!disposed)
            {
                if (outlookProcessWatcher != null)
                {
                    outlookProcessWatcher.ProcessChanged -= OutlookProcessChanged;
                    outlookProcessWatcher.Dispose();
                }

                try
                {
                    logger.Debug("Logging off rdohelper session");
                    Logoff();
                }
                catch (COMException)
                {
                }
                eventRDORecordConverter.Dispose();
                contactRDORecordConverter.Dispose();
                taskRDORecordConverter.Dispose();
                COMHelper.FinalReleaseComObject(rdoSession);
                logger.Debug("Released rdohelper session");
            }
            disposed = true;
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose has run; it is called by the query and
        /// create/update/delete methods, not by every member.
        /// </summary>
        protected void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("RdoHelper");
            }
        }

        /// <summary>
        /// Walks the session's stores and compares entry IDs with the session's CompareEntryIDs
        /// rather than by string, returning true on the first match.
        /// </summary>
        private bool IsValidStoreID(string storeID)
        {
            SolmeVan.iRDOStores rdoEnum = rdoSession.Stores;
            
            foreach(SolmeVan.RDOStore store in rdoEnum)
            {
                if (rdoSession.CompareEntryIDs(store.EntryID, storeID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The filter passed to CallHelper.Retry. It returns true only for a COMException with one
        /// of the two listed error codes, so OLRecordNotFoundException and OLFolderInvalidException
        /// from the lookups do not qualify.
        /// </summary>
        private static bool IsMAPIRetriableException(Exception ex)
        {
            var comException = ex as COMException;
            return comException != null &&
                   (comException.ErrorCode == unchecked((int) 0x80040126) ||
                    comException.ErrorCode == unchecked((int) 0x80040115));
        }

        /// <summary>
        /// Throws OLNotRunningException unless the Outlook process is running and the session can
        /// log on. A negative watcher result is refreshed once before giving up, which picks up a
        /// process that has just started.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void CheckOutlookRunning()
        {
            if (!outlookProcessWatcher.IsProcessRunning())
            {
                outlookProcessWatcher.Refresh();

                if (!outlookProcessWatcher.IsProcessRunning())
                {
                    throw new OLNotRunningException(Resources.OLNotRunning);
                }
            }

            if (!Logon())
            {
                throw new OLNotRunningException(Resources.OLNotRunning);
            }
        }

        /// <summary>
        /// Handles a change in the Outlook process: the session is logged off in every case, then
        /// logged on again if the process is running, and subscribers learn the outcome through
        /// OutlookRunningStatusChanged. Continuable exceptions are swallowed, and then no event is
        /// raised.
        /// </summary>
        private void OutlookProcessChanged(object sender, EventArgs e)
        {
            try
            {
                // Only logoff/logon if the process status changes
                Logoff();

                // Logon is not attempted when the process is gone, and the event then reports
                // false.
                if (outlookProcessWatcher.IsProcessRunning() && Logon())
                {
                    FireOutlookRunningStatusChangedEvent(true);
                }
                else
                {
                    FireOutlookRunningStatusChangedEvent(false);
                }
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    logger.DebugFormat("Non-continuable exception {0} occurred in outlook process changed method", ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Copies the delegate under a lock and invokes the copy, so a handler removed on another
        /// thread cannot make the field null between the check and the call.
        /// </summary>
        private void FireOutlookRunningStatusChangedEvent(bool running)
        {
            EventHandler<OutlookRunningStatusChangeEventArgs> handlers;

            // lock(this) is separate from the session lock used for logon.
            lock (this)
            {
                handlers = OutlookRunningStatusChanged;
            }

            if (handlers != null)
            {
                handlers(this, new OutlookRunningStatusChangeEventArgs(running));
            }
        }

        /// <summary>
        /// Picks the reflection cache for the record's entity type. If item does not implement that
        /// RDO interface, SetValue returns false and the caller writes through MAPI; unsupported
        /// types throw NotSupportedException.
        /// </summary>
        private bool SetValueThroughReflection(IOLRecord record, SolmeVan.RDOMail item, string propertyName, System.TypeCode typeCode, object value)
        {
            switch (record.EntityType)
            {
                case OLEntityType.Event:
                    return eventReflectionInfo.SetValue(item, propertyName, typeCode, value);
                case OLEntityType.Contact:
                    return contactReflectionInfo.SetValue(item, propertyName, typeCode, value);
                case OLEntityType.Task:
                    return taskReflectionInfo.SetValue(item, propertyName, typeCode, value);
                default:
                    throw new NotSupportedException("Unknown Entity Type");
            }
        }

        /// <summary>
        /// Signature of the per-item setter that UpdatePropertyInItemCommon calls once, with the
        /// converted value and its TypeCode.
        /// </summary>
        private delegate void SetValueDelegate(IOLRecord record, OLPropertyInfo propInfo, System.TypeCode typeCode, object value);
       
        /// <summary>
        /// Shared step for single-property updates: looks up the property definition, skips
        /// computed ones, reads the field from record by its MAPI type and passes the value with
        /// its TypeCode to setValueDelegate. A field that is missing or marked for removal is
        /// passed as null so the setter can clear it. Any continuable failure other than
        /// OLSessionException is wrapped as OLFieldConversionException naming propName.
        /// </summary>
        private static void UpdatePropertyInItemCommon(IOLRecord record, string propName, SetValueDelegate setValueDelegate)
        {
            try
            {
                OLPropertyInfo propInfo = OutlookPropertiesXmlPersistence.GetPropertyInfoOrNamedProperty(record.EntityType, propName);

                if (propInfo.PropComputed)
                {
                    return;
                }

                // Computed once and reused by every branch.
                var fieldMissing = !record.HasField(propName);

                switch (propInfo.PropType)
                {
                    case PropertyDataType.PT_STRING:
                        {
                            // String-like types are read with GetString; a null here becomes an
                            // empty string in the reflection setter.
                            var val = fieldMissing || record.IsFieldSetToBeRemoved(propName) ? null : record.GetString(propName);
                            setValueDelegate(record, propInfo, System.TypeCode.String, val);
                        }
                        break;
                    // Multiline string type
                    case PropertyDataType.PT_MV_UNICODE:
                        {
                            var val = fieldMissing || record.IsFieldSetToBeRemoved(propName) ? null : record.GetString(propName);
                            setValueDelegate(record, propInfo, System.TypeCode.String, val);
                        }
                        break;
                    case PropertyDataType.PT_BINARY:
                        {
                            // Binary fields travel as strings too, read with GetString.
                            var val = fieldMissing || record.IsFieldSetToBeRemoved(propName) ? null : record.GetString(propName);
                            setValueDelegate(record, propInfo, System.TypeCode.String, val);
                        }
                        break;
                    // Search in MAPIFunctions to convert the date value between OLE and Client formats
                    case PropertyDataType.PT_SYSTIME_DATE:
                        {
                            if (record.IsFieldSetToBeRemoved(propName) || fieldMissing)
                            {
                                setValueDelegate(record, propInfo, System.TypeCode.DateTime, null);
                            }
                            else
                            {
                                var val = record.GetDateTime(propName);
                                // Date-only properties receive just the date part, so any time of
                                // day in the record is dropped.
                                setValueDelegate(record, propInfo, TypeCode.DateTime, val.Value.Date);
                            }
                        }
                        break;
                    case PropertyDataType.PT_SYSTIME_LOCAL:
                        {
                            if (record.IsFieldSetToBeRemoved(propName) || fieldMissing)
                            {
                                setValueDelegate(record, propInfo, System.TypeCode.DateTime, null);
                            }
                            else
                            {
                                var val = record.GetDateTime(propName);
                                // Local-time properties get the record's value converted to local
                                // time, the reverse of the UTC conversion done when reading.
                                var dt = DateTimeHelper.ToLocalTimeNotCached(val.Value);
                                setValueDelegate(record, propInfo, System.TypeCode.DateTime, dt);
                            }
                        }
                        break;
                    case PropertyDataType.PT_SYSTIME_UTC:
                        {
                            if (record.IsFieldSetToBeRemoved(propName) || fieldMissing)
                            {
                                setValueDelegate(record, propInfo, System.TypeCode.DateTime, null);
                            }
                            else
                            {
                                var val = record.GetDateTime(propName);
                                // UTC properties get the value normalised with
                                // ToUniversalTimeNotCached.
                                var dt = DateTimeHelper.ToUniversalTimeNotCached(val.Value);
                                setValueDelegate(record, propInfo, System.TypeCode.DateTime, dt);
                            }
                        }
                        break;
                    case PropertyDataType.PT_LONG:
                        {
                            if (record.IsFieldSetToBeRemoved(propName) || fieldMissing)
                            {
                                setValueDelegate(record, propInfo, System.TypeCode.Int32, null);
                            }
                            else
                            {
                                var val = record.GetInt32(propName);
                                setValueDelegate(record, propInfo, System.TypeCode.Int32, val);
                            }
                        }
                        break;
                    case PropertyDataType.PT_I8:
                        {
                            if (record.IsFieldSetToBeRemoved(propName) || fieldMissing)
                            {
                                setValueDelegate(record, propInfo, System.TypeCode.Int64, null);
                            }
                            else
                            {
                                var val = record.GetInt64(propName);
                                setValueDelegate(record, propInfo, System.TypeCode.Int64, val);
                            }
                        }
                        break;
                    case PropertyDataType.PT_I2:
                        {
                            if (record.IsFieldSetToBeRemoved(propName) || fieldMissing)
                            {
                                setValueDelegate(record, propInfo, System.TypeCode.Int16, null);
                            }
                            else
                            {
                                // PT_I2 is read as a 16-bit value here, while
                                // AddFieldValueToOLRecord stores the same type as Int32 when
                                // reading.
                                var val = record.GetInt16(propName);
                                setValueDelegate(record, propInfo, System.TypeCode.Int16, val);
                            }
                        }
                        break;
                    case PropertyDataType.PT_BOOLEAN:
                        {
                            if (record.IsFieldSetToBeRemoved(propName) || fieldMissing)
                            {
                                setValueDelegate(record, propInfo, System.TypeCode.Boolean, null);
                            }
                            else
                            {
                                var val = record.GetBoolean(propName);
                                setValueDelegate(record, propInfo, System.TypeCode.Boolean, val);
                            }
                        }
                        break;
                    case PropertyDataType.PT_DOUBLE:
                        {
                            if (record.IsFieldSetToBeRemoved(propName) || fieldMissing)
                            {
                                setValueDelegate(record, propInfo, System.TypeCode.Double, null);
                            }
                            else
                            {
                                var val = record.GetDouble(propName);
                                setValueDelegate(record, propInfo, System.TypeCode.Double, val);
                            }
                        }
                        break;
                    default:
                        var errorMsg = string.Format(CultureInfo.InvariantCulture, Resources.UnhandledMAPIPropTypeFound, propInfo.PropType);
                        // A definition with any other type stops the update, and the type name
                        // goes into the exception.
                        throw new OLPropertiesInvalidException(errorMsg, propInfo.PropType.ToString());
                }
            }
            catch(Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }

                // Session exceptions keep their own type; every other continuable failure is
                // reported as a conversion failure for propName.
                if (!(ex is OLSessionException))
                {
                    throw new OLFieldConversionException(ex, propName);
                }
                throw;
            }
        }

        /// <summary>
        /// Writes value to an appointment under a numeric MAPI tag derived from the definition's
        /// MapiPropTag. A schema URL ending in a hex tag resolves its high 16 bits as a
        /// named-property id in the namespace given by the segment before it, and keeps the low 16
        /// bits. A URL ending in a name resolves that name and ORs in 31. A bare hex string is used
        /// as the tag directly.
        /// </summary>
        private static void UpdatePropertyinSafeItemUsingMapi(SolmeVan.SafeAppointmentItem item, OLPropertyInfo propInfo, object value)
        {
            string propMapiTag = propInfo.MapiPropTag;

            if (propMapiTag.StartsWith("http://schemas.microsoft.com/mapi/", StringComparison.OrdinalIgnoreCase))
            {
                // .../proptag/0x8005001F splits so that the last segment is 0x8005001F and the one
                // before it is proptag; .../string/0x12345678/SALUTATION gives SALUTATION and
                // 0x12345678.
                var splitedMapi = propMapiTag.Split('/');

                // possible values
                // http://schemas.microsoft.com/mapi/proptag/0x8005001F
                // http://schemas.microsoft.com/mapi/string/0x12345678/SALUTATION
                int prop;
                // The last segment must be longer than two characters and parse as hex after its
                // 0x prefix: "8005001F" parses but "LUTATION" does not, so SALUTATION takes the
                // named branch.
                if (splitedMapi[splitedMapi.Length - 1].Length > 2 &&
                    int.TryParse(splitedMapi[splitedMapi.Length - 1].Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out prop))
                {
                    // this is a PropID
                    int fldId = item.GetIDsFromNames(splitedMapi[splitedMapi.Length - 2], (prop & 0xFFFF0000L) >> 16);

                    // & binds tighter than |, so in the example this is fldId | 0x001F: the
                    // resolved id combined with the original low 16 bits.
                    item.set_Fields(fldId | prop & 0xFFFF, value);
                }
                else
                {
                    // named property of type PT_UNICODE
                    int fldId = item.GetIDsFromNames(splitedMapi[splitedMapi.Length - 2], splitedMapi[splitedMapi.Length - 1]);
                    item.set_Fields(fldId | 31, value);
                }
            }
            else
            {
                // possible values:
                // 0x8210101f
                int prop;
                // For 0x8210101f, the text after 0x parses to the int tag that is written
                // directly; a tag that does not parse goes to ErrorCheck.Assert instead of being
                // written.
                if (propMapiTag.Length > 2 && int.TryParse(propMapiTag.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out prop))
                {
                    item.set_Fields(prop, value);
                }
                else
                {
                    ErrorCheck.Assert(false, "Failed to parse mapi prop from XMLProperties.xml");
                }
            }            
        }

        /// <summary>
        /// Contact version of the appointment method above, with the same tag parsing.
        /// </summary>
        private static void UpdatePropertyinSafeItemUsingMapi(SolmeVan.SafeContactItem item, OLPropertyInfo propInfo, object value)
        {
            string propMapiTag = propInfo.MapiPropTag;

            if (propMapiTag.StartsWith("http://schemas.microsoft.com/mapi/", StringComparison.OrdinalIgnoreCase))
            {
                var splitedMapi = propMapiTag.Split('/');

                // possible values
                // http://schemas.microsoft.com/mapi/proptag/0x8005001F
                // http://schemas.microsoft.com/mapi/string/0x12345678/SALUTATION
                int prop;
                if (splitedMapi[splitedMapi.Length - 1].Length > 2 &&
                    int.TryParse(splitedMapi[splitedMapi.Length - 1].Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out prop))
                {
                    // this is a PropID
                    int fldId = item.GetIDsFromNames(splitedMapi[splitedMapi.Length - 2], (prop & 0xFFFF0000L) >> 16);

                    item.set_Fields(fldId | prop & 0xFFFF, value);
                }
                else
                {
                    // named property of type PT_UNICODE
                    int fldId = item.GetIDsFromNames(splitedMapi[splitedMapi.Length - 2], splitedMapi[splitedMapi.Length - 1]);
                    item.set_Fields(fldId | 31, value);
                }
            }
            else
            {
                // possible values:
                // 0x8210101f
                int prop;
                if (propMapiTag.Length > 2 && int.TryParse(propMapiTag.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out prop))
                {
                    item.set_Fields(prop, value);
                }
                else
                {
                    ErrorCheck.Assert(false, "Failed to parse mapi prop from XMLProperties.xml");
                }
            }
        }

        /// <summary>
        /// Task version of the same tag parsing and write.
        /// </summary>
        private static void UpdatePropertyinSafeItemUsingMapi(SolmeVan.SafeTaskItem item, OLPropertyInfo propInfo, object value)
        {
            string propMapiTag = propInfo.MapiPropTag;

            if (propMapiTag.StartsWith("http://schemas.microsoft.com/mapi/", StringComparison.OrdinalIgnoreCase))
            {
                var splitedMapi = propMapiTag.Split('/');

                // possible values
                // http://schemas.microsoft.com/mapi/proptag/0x8005001F
                // http://schemas.microsoft.com/mapi/string/0x12345678/SALUTATION
                int prop;
                if (splitedMapi[splitedMapi.Length - 1].Length > 2 &&
                    int.TryParse(splitedMapi[splitedMapi.Length - 1].Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out prop))
                {
                    // this is a PropID
                    int fldId = item.GetIDsFromNames(splitedMapi[splitedMapi.Length - 2], (prop & 0xFFFF0000L) >> 16);

                    item.set_Fields(fldId | prop & 0xFFFF, value);
                }
                else
                {
                    // named property of type PT_UNICODE
                    int fldId = item.GetIDsFromNames(splitedMapi[splitedMapi.Length - 2], splitedMapi[splitedMapi.Length - 1]);
                    item.set_Fields(fldId | 31, value);
                }
            }
            else
            {
                // possible values:
                // 0x8210101f
                int prop;
                if (propMapiTag.Length > 2 && int.TryParse(propMapiTag.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out prop))
                {
                    item.set_Fields(prop, value);
                }
                else
                {
                    ErrorCheck.Assert(false, "Failed to parse mapi prop from XMLProperties.xml");
                }
            }
        }

        /// <summary>
        /// Evaluates one diagnostic value for logging: null becomes "&lt;&lt;NULL&gt;&gt;" and a
        /// continuable exception becomes its message, so one failing value does not stop the rest
        /// of the trace.
        /// </summary>
        private static string GetValueIgnoreException(Func<string> action)
        {
            try
            {
                return action() ?? "<<NULL>>";
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }
                return ex.Message;
            }
        }

        /// <summary>
        /// When the process is running, logs Outlook version, user, time zone, profile, accounts,
        /// stores, Exchange details and profiles. Each value is isolated through
        /// GetValueIgnoreException, and continuable failures of the whole block are swallowed, so a
        /// logon never fails because of this trace.
        /// </summary>
        private void TraceOutlookInfo()
        {
            try
            {
                // Nothing is logged when the process is not running.
                if (outlookProcessWatcher.IsProcessRunning())
                {
                    logger.Info("OUTLOOK Information Start");
                    logger.InfoFormat("Version:{0}", GetValueIgnoreException(() => rdoSession.OutlookVersion));
                    // The CurrentUser object is released after its name is read.
                    logger.InfoFormat("Current User:{0}", GetValueIgnoreException(() => { var currentUser = rdoSession.CurrentUser; try { return currentUser.Name; } finally { COMHelper.FinalReleaseComObject(ref currentUser);} } ));
                    logger.InfoFormat("Current TimeZone:{0}", GetValueIgnoreException(() => rdoSession.TimeZones.CurrentTimeZone.Name));
                    logger.InfoFormat("Current Profile:{0}", GetValueIgnoreException(() => rdoSession.ProfileName));
                    logger.InfoFormat("Current Accounts:{0}", GetValueIgnoreException(() =>
                                                                                  {
                                                                              var sb = new StringBuilder();
                                                                              foreach (SolmeVan.RDOAccount acc in rdoSession.Accounts)
                                                                              {
                                                                                  // Each account object is released right after it is
                                                                                  // formatted.
                                                                                  sb.AppendFormat(CultureInfo.InvariantCulture, "[{0} Type:{1}],", acc.Name, acc.AccountTypeStr);
                                                                                  sb.AppendLine();
                                                                                  COMHelper.FinalReleaseComObject(acc);
                                                                              }
                                                                              return sb.ToString();
                                                                          }));
                    logger.InfoFormat("Stores:{0}", GetValueIgnoreException(() =>
                                                                       {
                                                                           var sb = new StringBuilder();
                                                                           foreach (SolmeVan.RDOStore store in rdoSession.Stores)
                                                                           {
                                                                               // PST stores are logged with their file path, other
                                                                               // stores with their store kind.
                                                                               var pstStore = store as SolmeVan.RDOPstStore;

                                                                               if (pstStore != null)
                                                                               {
                                                                                   sb.AppendFormat(CultureInfo.InvariantCulture, "[{0},{1},{2}],", pstStore.Name, pstStore.PstPath, store.EntryID);
                                                                               }
                                                                               else
                                                                               {
                                                                                   sb.AppendFormat(CultureInfo.InvariantCulture, "[{0},{1},{2}],", store.Name, store.StoreKind, store.EntryID);
                                                                               }
                                                                               sb.AppendLine();
                                                                               // Both references are released after each store;
                                                                               // pstStore is null for stores that are not PST
                                                                               // stores.
                                                                               COMHelper.FinalReleaseComObject(store);
                                                                               COMHelper.FinalReleaseComObject(pstStore);
                                                                           }
                                                                           return sb.ToString();
                                                                       }));
                    logger.InfoFormat("Exchange Connection Type:{0}", GetValueIgnoreException(() => rdoSession.ExchangeConnectionMode.ToString()));
                    logger.InfoFormat("Exchange Mailbox Server:{0}", GetValueIgnoreException(() => rdoSession.ExchangeMailboxServerName));
                    logger.InfoFormat("Exchange Mailbox Server Version:{0}", GetValueIgnoreException(() => rdoSession.ExchangeMailboxServerVersion));
                    logger.InfoFormat("Profiles:{0}", GetValueIgnoreException(() =>
                                                                         {
                                                                             var sb = new StringBuilder();

                                                                             foreach (string naem in rdoSession.Profiles)
                                                                             {
                                                                                 sb.AppendFormat("{0},", naem);
                                                                             }

                                                                             return sb.ToString();
                                                                         }));
                    logger.InfoFormat("Default Profile:{0}", GetValueIgnoreException(() => rdoSession.Profiles.DefaultProfileName));
                    logger.Info("OUTLOOK Information End");
                }
            }
            catch (Exception ex)
            {
                if (ExceptionAnalyzer.IsNonContinuableError(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads the current profile name from the running Outlook application, or returns null.
        /// After refreshing the watcher it makes up to four attempts to get the active Outlook
        /// object, pausing 250 ms after each one that throws. Any other exception is logged and the
        /// result is null.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification="Catch all possible exceptions from Outlook and Native functions. Return null to indicate failure")]
        private string GetProfileName()
        {
            string profileName = null;
            Microsoft.Office.Interop.Outlook.Application outlookApp = null;
            Microsoft.Office.Interop.Outlook.NameSpace session = null;
            try
            {
                // Refresh brings the running check up to date before the running object table
                // lookup.
                outlookProcessWatcher.Refresh();
                if (outlookProcessWatcher.IsProcessRunning())
                {
                    // A null result without an exception moves straight to the next attempt, with
                    // no pause.
                    for (int i = 0; i < 4; i++)
                    {
                        try
                        {
                            outlookApp = Marshal.GetActiveObject("Outlook.Application") as Microsoft.Office.Interop.Outlook.Application;
                            if (outlookApp != null)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Error when trying to get outlook application. This can happen when Outlook isn't ready yet (hasn't registered itself in the ROT table). MK_E_UNAVAILABLE or TYPE_E_LIBNOTREGISTERED errors at this point are normal. ", ex);
                            Thread.Sleep(250);
                        }    
                    }
                }

                if (outlookApp != null)
                {
                    // The profile name comes from the running application's Outlook Namespace, not
                    // from the RDO session.
                    session = outlookApp.Session;
                    if (session != null)
                    {
                        profileName = session.CurrentProfileName;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error when trying to get outlook application. This can happen when Outlook isn't ready yet (hasn't registered itself in the ROT table). MK_E_UNAVAILABLE or TYPE_E_LIBNOTREGISTERED errors at this point are normal. ", ex);
                logger.Error("Failed to get profile name.", ex);
            }
            finally
            {
                COMHelper.ReleaseComObject(ref outlookApp);
                COMHelper.ReleaseComObject(ref session);
            }
            return profileName;
        }
    }
}
