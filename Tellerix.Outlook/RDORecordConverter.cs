using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Text;
using ADODB;
using log4net;
using Tellerix.Common;
using Tellerix.Util.Common;
using SolmeVan;
using Tellerix.Outlook.Properties;

namespace Tellerix.Outlook
{
    /// <summary>
    /// Converts data from ADO Data Set into internal data structures.
    /// </summary>
    internal abstract class RDORecordConverter : IDisposable
    {
        #region Members

        // Note these are not localized
        public static readonly string[] OLOtherFieldsList = new string[] { OLLongTermEntryID, OLShortTermEntryID, OLItemMsgClass };
        /// <summary>
        /// These ID and message-class names are used to look up property info and are stripped from
        /// every record before it is returned.
        /// </summary>
        internal const string OLLongTermEntryID = "LongTermEntryID";
        internal const string OLShortTermEntryID = "EntryID";

        /// <summary>
        /// A truncatable string or binary value at or above this length is treated as cut short and
        /// re-read from the item itself.
        /// </summary>
        internal const int OLMaxFieldLengthForMapiTable = 255;
        internal const string RedemptionInternetCodePageProperty = "InternetCodepage";
        internal const string OLItemMsgClass = "MessageClass";

        /// <summary>
        /// Access flag passed to OpenRDOItem when an item must be opened to re-read a value.
        /// </summary>
        const int MapiBestAccess = 16;

        /// <summary>
        /// Guards the lazy creation and replacement of the Application reference, so that two
        /// callers never create or release it at once.
        /// </summary>
        readonly object applicationLock = new object();

        readonly RdoHelper rdoHelper;
        readonly OLPropertiesXmlPersistence outlookPropertiesXmlPersistence;
        readonly OLEntityType requiredEntityType;
        Microsoft.Office.Interop.Outlook.Application application;
        log4net.ILog logger = Tellerix.Common.Factories.LoggerFactory.GetLogger(Tellerix.Common.Factories.LoggerType.RdoHelper);
        bool disposed;
        #endregion

        #region public members

        public RDORecordConverter(OLEntityType requiredEntityType, RdoHelper rdoHelper, OLPropertiesXmlPersistence outlookPropertiesXmlPersistence)
        {
            ErrorCheck.NotNull(rdoHelper, "rdoHelper");
            ErrorCheck.NotNull(outlookPropertiesXmlPersistence, "outlookPropertiesXmlPersistence");
            this.requiredEntityType = requiredEntityType;
            this.rdoHelper = rdoHelper;
            this.outlookPropertiesXmlPersistence = outlookPropertiesXmlPersistence;
        }

        #region RdoHelper

        protected RdoHelper RdoHelper
        {
            get
            {
                CheckObjectDisposed();
                return this.rdoHelper;
            }
        }
        #endregion

        #region OutlookPropertiesXmlPersistence

        protected OLPropertiesXmlPersistence OutlookPropertiesXmlPersistence
        {
            get
            {
                CheckObjectDisposed();
                return this.outlookPropertiesXmlPersistence;
            }
        }
        #endregion

        #region OutlookApplication

        /// <summary>
        /// Creates the Application on first use. Only that first creation checks
        /// RdoHelper.OutlookRunning and throws OLNotRunningException. Later reads probe Session to
        /// detect a stale reference.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1804", Justification = "Need to access this.application.Session")]
        protected Microsoft.Office.Interop.Outlook.Application OutlookApplication
        {
            get
            {
                lock (this.applicationLock)
                {
                    if (this.application == null)
                    {
                        if (!RdoHelper.OutlookRunning)
                        {
                            throw new OLNotRunningException();
                        }
                        this.application = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                    }
                    else
                    {
                        //
                        // Accessing a non-existent property on an Outlook object might throw a COMException.
                        // And it is important that we detect that exception to catch such cases
                        Microsoft.Office.Interop.Outlook.NameSpace session;
                        try
                        {
                            // The session value is discarded. Only a COMException from this read
                            // matters.
                            session = this.application.Session;
                        }
                        catch (COMException)
                        {
                            // We have reference to the Outlook Application, but it is probably shutdown by now
                            // so re-create the reference
                            COMHelper.FinalReleaseComObject(ref this.application);
                            // The dead reference was fully released first, so only one Application
                            // reference is ever held.
                            this.application = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                            logger.Info("Re-established reference to Outlook Application");
                        }
                        catch (Exception)
                        {
                            // Some other unhandled error - throw
                            throw;
                        }
                    }
                }
                return this.application;
            }

            set
            {
                lock (this.applicationLock)
                {
                    if (this.application != null)
                    {
                        // The previous reference is fully released before the new value is stored.
                        COMHelper.FinalReleaseComObject(ref this.application);
                    }
                    this.application = value;
                }
            }
        }
        #endregion
        #endregion

        #region Public and Internal methods
        /// <summary>
        /// Throws ObjectDisposedException after Dispose. Each row becomes one record, in recordset
        /// order.
        /// </summary>
        public virtual IList<IOLRecord> ConvertADORecordsetToOLRecord(IRDOFolder folder, Recordset dataSet, IList<string> fieldList, OLRecordId storeEntryId, bool useType)
        {
            CheckObjectDisposed();
            return ConvertADORecordsetToOLRecordCore(folder, this.requiredEntityType, dataSet, fieldList, storeEntryId, useType);
        }

        public void UpdateRecord(string folderEntryId, string storeEntryId, IOLRecord record, DateTime? modifiedSince)
        {
            ErrorCheck.NotEmpty(folderEntryId, "folderEntryId");
            ErrorCheck.NotEmpty(storeEntryId, "storeEntryId");
            ErrorCheck.NotNull(record, "record is null");

            CheckObjectDisposed();
            bool forceUpdate = false;
            // With no modifiedSince there is nothing to compare against, so DoUpdate is told to
            // force the update.
            if (!modifiedSince.HasValue)
            {
                forceUpdate = true;
            }
            DoUpdate(folderEntryId, storeEntryId, record, modifiedSince, forceUpdate);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Protected Virtual and Abstract methods
        public abstract OLRecordId CreateRecord(RDOFolder folder, IOLRecord record);

        public abstract void DoUpdate(string folderEntryId, string storeEntryId, IOLRecord record, DateTime? modifiedSince, bool forceUpdate);

        protected virtual void PostReadRecordProcessing(IRDOFolder folder, IOLRecord record, IEnumerable<string> mappedFields, OLRecordId storeEntryId, ref IRDOMail rdoItem)
        {
        }

        protected void OpenRDOItemIfRequired(IRDOFolder folder, IOLRecord record, OLRecordId storeEntryId, ref IRDOMail item)
        {
            if (item == null)
            {
                item = rdoHelper.OpenRDOItem(folder, record.EntityType, record.Id.ToString(), storeEntryId.ToString(), MapiBestAccess);
            }
        }

        #region Dispose

        /// <summary>
        /// Only sets the disposed flag. After this, the guarded accessors and the conversion entry
        /// point throw.
        /// </summary>
        protected virtual void Dispose(bool bothTypes)
        {
            this.disposed = true;
        }

        protected void CheckObjectDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("RDORecordConverter");
            }
        }
        #endregion

        #endregion

        #region Private methods
        /// <summary>
        /// An empty recordset yields an empty list. Any failing row throws, and no records are
        /// returned, not even those already converted.
        /// </summary>
        IList<IOLRecord> ConvertADORecordsetToOLRecordCore(IRDOFolder folder, OLEntityType requiredEntityType, Recordset dataSet, IList<string> mappedFields, OLRecordId storeEntryId, bool useType)
        {
            ErrorCheck.NotNull(dataSet, "dataset is null");
            ErrorCheck.NotNull(mappedFields, "mappedFields is null");

            ErrorCheck.NotNull(dataSet.Fields, "dataSet.Fields is null");

            List<IOLRecord> records = new List<IOLRecord>(dataSet.RecordCount);
            // BOF and EOF are both true only when there are no rows. MoveFirst is called only once
            // a row exists.
            if (dataSet.BOF && dataSet.EOF)
            {
                records.TrimExcess();
                return records;
            }

            dataSet.MoveFirst();
            while (!dataSet.EOF)
            {
                // Reads the message class of the current row. It maps to null when the class is
                // not recognised.
                OLEntityType? recordType = GetRecordType(dataSet);
                //
                // Unique Requirement - we should never get two kinds of Records in 
                // one recordset, when the caller asked us to assume they are same
                // --------------------------
                if (useType)
                {
                    // With useType, one row of another or unknown type aborts the whole
                    // conversion.
                    if ((!recordType.HasValue) || (recordType != requiredEntityType))
                    {
                        throw new OLInvalidRecordTypeException(requiredEntityType);
                    }
                }

                //
                // We need to create a strongly typed record as caller wants and asked us
                // to assume that its going to be one type
                // --------------------------
                IOLRecord record = null;
                if (useType)
                {
                    ErrorCheck.Assert(recordType == requiredEntityType, "Created Type is not same as Required Type");
                    record = OLRecordFactory.Create(requiredEntityType);
                }
                else
                {
                    // Without useType, every row gets a non-typed record of the required entity
                    // type, whatever its message class.
                    record = OLRecordFactory.CreateNonTyped(requiredEntityType);
                }

                //
                // Process RecordId
                // --------------------------
                ProcessRecordId(dataSet, record, requiredEntityType);

                //
                // We need to initialize RDOApp when we have a proper Item to open from - otherwise
                // there is no point in creating it at this level - let us do it later
                // --------------------------
                IRDOMail rdoItem = null;

                //
                // Finally Process all fields
                // --------------------------
                try
                {
                    // Extra columns always end the conversion with OLPropertiesInvalidException.
                    // The codepage scan below changes only the error text. Fewer columns than
                    // mapped fields are not checked here.
                    if (mappedFields.Count < dataSet.Fields.Count)
                    {
                        string uncodeIssue = string.Empty;
                        //
                        // Fixing a PST problem, needs to be isolated into a Diag test, for long term
                        // ------------------
                        logger.ErrorFormat(CultureInfo.InvariantCulture, "One or more extra Outlook properties were returned!");

                        // search _mapiPropertyTag to find out if the extra property is codepage
                        // Do a Contains check against tags, not names here - for robustness
                        if (!mappedFields.Contains(RedemptionInternetCodePageProperty))
                        {
                            //
                            // We are probably returning the weird codepage extra property, which 
                            // Outlook / Redemption should not have done. - MS Bug or something.
                            // -----------------
                            foreach (dynamic f in ((dynamic)dataSet).Fields)
                            {
                                // Only the codepage column is looked for. Finding it adds
                                // "non-Unicode PST" to the error message.
                                if (f.Name.Equals(RedemptionInternetCodePageProperty))
                                {
                                    logger.ErrorFormat(CultureInfo.InvariantCulture, "Outlook query returned InternetCodePageField, which means the PST file is probably non-Unicode!");
                                    uncodeIssue = "non-Unicode PST";
                                    break;
                                }
                            }
                        }

                        string error = string.Format(CultureInfo.InvariantCulture, Resources.UnhandledMAPIPropTypeFound, uncodeIssue);
                        throw new OLPropertiesInvalidException(error);
                    }

                    for (int i = 0; i < mappedFields.Count; i++)
                    {
                        //
                        // Get the property info from XML - TELLERIXOlPropertiesList.xml
                        // Note: throws an exception if not found - but that should not happen
                        // as we always fire a query against a known list of fields - wont.
                        // ------------------------
                        string fieldName = mappedFields[i];
                        OLPropertyInfo propInfo = this.outlookPropertiesXmlPersistence.GetPropertyInfoOrNamedProperty(requiredEntityType, fieldName);

                        //
                        // We do not assume that DataSet would have returned fields in same
                        // order like we asked on.
                        // -------------------------
                        string fieldQueried = propInfo.GetRdoPropertyTag();
                        Field field = dataSet.Fields[(object)fieldQueried];
                        ErrorCheck.Assert(field != null, string.Format(CultureInfo.InvariantCulture, "dataSet Fields at index {0} is null", i));

                        string fieldNameFromDataSet = field.Name;
                        object value = field.Value;

                        // This check compares the still-quoted names. Quotes are stripped only
                        // after it.
                        ErrorCheck.Assert(fieldNameFromDataSet == fieldQueried, "Field Name is not same as asked");

                        //
                        // We quote the SQL query to one-level depth to keep parser from hitting
                        // exceptions - hence we get back fields in quotes - we strip this level
                        // of quotes now, as we do not need it anymore.
                        // --------------------------
                        fieldNameFromDataSet = fieldNameFromDataSet.Replace("\"", string.Empty);

                        //
                        // If a field value is empty (null or DbNull) then we do not attempt any further processing of this
                        // field - hence DataSetValidation engine becomes smart - this change helps us in cases when
                        // value is empty, in which case Outlook would return null instead of empty stream of characters
                        // EVEN if column type is PT_STRING, though PT_STRING can support empty stream also. Conclusion
                        // no type validation is required when value returned is null or dbNull.
                        //
                        // ---------------------------
                        if (value.IsNotNull() && !DBNull.Value.Equals(value))
                        {
                            //
                            // Outlook tends to return non-MAPI compliant property types a lot - hence app
                            // needs to detect such fields and then ignore them.
                            // ---------------------------
                            if (OLPropertyInfo.IsUserDefinedProperty(fieldNameFromDataSet) && (value.GetType() != typeof(string)))
                            {
                                // A user-defined property holding a non-string value is logged and
                                // skipped. The record gets no value for it, and conversion goes
                                // on.
                                logger.ErrorFormat(Resources.InvalidUserDefinedProp, fieldNameFromDataSet, value.GetType());
                            }
                            else
                            {
                                // The record Id must already be set at this point, because
                                // re-reading a cut-short value opens the item by record.Id.
                                try
                                {
                                    //
                                    // Outlook / Redemption / MAPIs is returning larger stream sizes in some cases - its tough
                                    // to figure out what will be the required lengths for all cases - in most cases documentation
                                    // says something, but Outlook can do something else.
                                    // -------------------------
                                    value = PreProcessRecordValueMethod(folder, record, propInfo, storeEntryId, value, ref rdoItem);

                                    //
                                    // set the fields [Data Type based on the XML type for this field] - all public members
                                    // before we call this method, we need to ensure all types are correct
                                    // ----------------                                                    
                                    RdoHelper.AddFieldValueToOLRecord(record, propInfo, fieldName, value);
                                }
                                catch (Exception err)
                                {
                                    // Any failure while re-reading or assigning is wrapped with
                                    // the field name and the value text. The value is never null
                                    // or DBNull here.
                                    throw new OLFieldConversionException(err, fieldName, value.ToString());
                                }
                            }
                        }
                    }

                    //
                    // We cannot have EntryID which is null - bail out if we have that
                    // -------------------
                    ErrorCheck.NotNull(record.Id, "ID is null");
                    // ProcessRecordId set the Id. An empty Id ends the whole conversion.
                    ErrorCheck.NotEmpty(record.Id.ToString(), "ID is empty");

                    //
                    // Remove all fields that are not desirable to be exposed to clients.
                    // Clients should have a way by which they can query these fields if required
                    // -------------------------
                    foreach (string fieldName in OLOtherFieldsList)
                    {
                        record.RemoveField(fieldName);
                    }

                    //
                    // Update the record as per requirements - before return - could end up with a null rdoItem here too
                    // ---------------------------
                    PostReadRecordProcessing(folder, record, mappedFields, storeEntryId, ref rdoItem);
                }
                finally
                {
                    // rdoItem is shared by pre- and post-processing for one row. It is opened at
                    // most once, by OpenRDOItemIfRequired, and released here whether or not the
                    // row succeeded, so no item outlives its row.
                    COMHelper.ReleaseComObject(ref rdoItem);
                }
                // A record is added only after its row converted fully.
                records.Add(record);
                dataSet.MoveNext();
            }

            return records;
        }

        /// <summary>
        /// A value is re-read only when all three hold: the property is flagged as truncated in
        /// MAPI tables, its type is PT_STRING or PT_BINARY, and its length reaches
        /// OLMaxFieldLengthForMapiTable. Otherwise the table value is returned unchanged. The cast
        /// assumes the table value is a string.
        /// </summary>
        object PreProcessRecordValueMethod(IRDOFolder folder, IOLRecord record, OLPropertyInfo propInfo, OLRecordId storeEntryId, object value, ref IRDOMail rdoItem)
        {
            if (propInfo.PropTruncatedInMapiTable)
            {
                //
                // Current Documents do not say anywhere that String / Binary types MAPI tables can contain more
                // data - hence we are required to handle those cases specially.
                // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/redemption/html/redemptionMAPIPROP_TYPE.asp
                // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/redemption/html/redemptionMAPIDataTypes.asp
                // ------------------
                if (propInfo.PropType == PropertyDataType.PT_STRING || propInfo.PropType == PropertyDataType.PT_BINARY)
                {
                    string stringValue = (string)value;
                    // With the limit at 255, a 255-character value is re-read from the item, and a
                    // 254-character value is kept as is.
                    if (stringValue.Length >= OLMaxFieldLengthForMapiTable)
                    {
                        //
                        // This code is based on OLIdentityNames.Body
                        // PT_STRING / PT_BINARY need us to open the Item and grab proper value
                        // -------------
                        OpenRDOItemIfRequired(folder, record, storeEntryId, ref rdoItem);
                        return rdoHelper.GetOutlookItemPropertyValue(propInfo, rdoItem);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Returns null for an unrecognised message class. A typed conversion then throws
        /// OLInvalidRecordTypeException.
        /// </summary>
        OLEntityType? GetRecordType(Recordset dataSet)
        {
            //
            // Process Record Type
            // ---------------------
            OLPropertyInfo info = this.outlookPropertiesXmlPersistence.GetPropertyInfo(OLItemMsgClass);
            ErrorCheck.Assert(info != null, "Property Info is null for Messsage Class");

            string messageClassPropTag = info.PropTag;
            // The message-class column is indexed by the bare tag.
            Field messageClassField = dataSet.Fields[(object)messageClassPropTag];

            ErrorCheck.Assert(messageClassField != null, "MsgClass Field is null");
            ErrorCheck.Assert(messageClassField.Name != null, "MsgClass Field Name is null");
            ErrorCheck.Assert(messageClassField.Value != null, "MsgClass Field Value is null");

            string messageClass = (string)messageClassField.Value;
            OLEntityType? returnType = RdoHelper.GetEntityTypeFromMessageClass(messageClass);
            return returnType;
        }

        /// <summary>
        /// Sets Id and EntryId for one row. The long-term entry ID wins, and the short-term one is
        /// used only when the long-term value is null, DBNull or empty. Events take their Id from
        /// GLOBALAPPOINTMENTID and keep the entry ID in EntryId. Every other type gets the entry ID
        /// in both.
        /// </summary>
        void ProcessRecordId(Recordset dataSet, IOLRecord clientRecord, OLEntityType entityType)
        {
            string entryID = string.Empty;

            //
            // Process Long Term Entry First
            // --------------------
            OLPropertyInfo info = this.outlookPropertiesXmlPersistence.GetPropertyInfo(OLLongTermEntryID);
            ErrorCheck.Assert(info != null, "Property Info is null for longTerm EntryID");

            string longTermPropTag = info.PropTag;
            // The long-term column is indexed by its tag wrapped in double quotes. The short-term
            // and GlobalAppointmentID columns below are indexed by the bare tag.
            StringBuilder propName = new StringBuilder(@"""");
            propName.Append(longTermPropTag);
            propName.Append(@"""");

            string longTermPropTagQueried = propName.ToString();
            Field longTermField = dataSet.Fields[longTermPropTagQueried];

            ErrorCheck.Assert(longTermField != null, "Long Term EntryID Field is null");
            ErrorCheck.Assert(longTermField.Name != null, "Long Term EntryID Field Name is null");

            object longTermValue = longTermField.Value;
            if (longTermValue.IsNotNull() && !DBNull.Value.Equals(longTermValue))
            {
                entryID = (string)longTermField.Value;
            }

            //
            // Not all Outlook stores support LongTermEntryIDs
            // Hence short term terminology here ...
            // --------------------
            if (entryID.Length == 0)
            {
                // Reached only when the long-term ID is missing or empty.
                info = this.outlookPropertiesXmlPersistence.GetPropertyInfo(OLShortTermEntryID);
                ErrorCheck.Assert(info != null, "Property Info is null for ShortTerm entry ID");

                string shortTermPropTag = info.PropTag;
                Field shortTermField = dataSet.Fields[shortTermPropTag];

                ErrorCheck.Assert(shortTermField != null, "Short Term EntryID Field is null");
                ErrorCheck.Assert(shortTermField.Name != null, "Short Term EntryID Field Name is null");
                ErrorCheck.Assert(shortTermField.Value != null, "Short Term EntryID Field Value is null");

                // The short-term value must be a non-null string. A DBNull here makes this cast
                // throw.
                entryID = (string)shortTermField.Value;
            }

            //
            // We need to handle events a little specially - events support GlobalID which is  different from EntryID - which represents 
            // globally unique aspect of Entry, and hence Record - hence we should use iCalUID(which is GLOBALAPPOINTMENTID) to get unique
            // global names for all events - http://support.microsoft.com/default.aspx?scid=kb;en-us;867512
            // --------------------
            if (entityType == OLEntityType.Event)
            {
                string propertyValue = string.Empty;

                OLPropertyInfo propInfo = this.outlookPropertiesXmlPersistence.GetPropertyInfo(entityType, "GLOBALAPPOINTMENTID");
                ErrorCheck.Assert(propInfo != null, "Property Info is null for GlobalAppointmentID");

                string propertyTag = propInfo.PropTag;
                Field field = dataSet.Fields[propertyTag];

                ErrorCheck.Assert(field != null, "GlobalAppointmentID Field is null");
                ErrorCheck.Assert(field.Name != null, "GlobalAppointmentID Field Name is null");

                object value = field.Value;
                if (value.IsNotNull() && !DBNull.Value.Equals(value))
                {
                    propertyValue = (string)field.Value;
                }

                ErrorCheck.Assert(!string.IsNullOrEmpty(propertyValue), "GlobalAppointmentID is empty");
                ErrorCheck.Assert(!string.IsNullOrEmpty(entryID), "EntryID is empty");

                // For an event, Id and EntryId differ: Id carries the global appointment ID and
                // EntryId the store entry ID.
                clientRecord.Id = new OLRecordId(propertyValue);
                clientRecord.EntryId = new OLRecordId(entryID);
            }
            else
            {
                ErrorCheck.Assert(!string.IsNullOrEmpty(entryID), "EntryID is empty");
                clientRecord.Id = new OLRecordId(entryID);
                clientRecord.EntryId = new OLRecordId(entryID);
            }
        }
        #endregion
    }
}
