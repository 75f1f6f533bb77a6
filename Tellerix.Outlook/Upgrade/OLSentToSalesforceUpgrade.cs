/*
 * Moves sent mail that was marked with a SentToSalesforce user property over to a category-based
 * marker. RunSentToSalesforceUpgrade looks up the default Sent Items folder once and caches its
 * ids, then queries that folder for note-class items that still carry the property. For each such
 * item it opens the RDO item, makes sure the localized category exists in the store or session
 * categories, adds that category to the item if needed, removes the user property and saves. Once
 * any record has been processed the operation cancels itself. The property tags for the long-term
 * and short-term entry ids are computed once, when the type is initialized.
 */
namespace Tellerix.Outlook.Upgrade
{
    using System;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using ADODB;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Win32;
    using Tellerix.Common;
    using Tellerix.Common.Factories;
    using Tellerix.Localization;
    using Tellerix.Util.Common;
    using SolmeVan;

    /// <summary>
    /// Provides functionality tied to finalizing upgrade tasks
    /// </summary>
    public class OLSentToSalesforceUpgrade : CancelableOperation
    {
        private readonly IOLSession outlookSession;
        private static readonly OLPropertiesXmlPersistence outlookPropertiesXmlPersistence = OLPropertiesXmlPersistence.Instance;
        private log4net.ILog logger;

        /// <summary>
        /// Null until InitDefaultFolder fills it; that null value is what triggers the lookup on
        /// the first run.
        /// </summary>
        private OLRecordId sentFolderId;
        private OLRecordId sentStoreId;
        /// <summary>
        /// Static initializers run in textual order, so outlookPropertiesXmlPersistence is already
        /// set when GetPropTag runs here; the long-term tag is quoted for recordset field lookup,
        /// the short-term one is not.
        /// </summary>
        private static string longTermEntryIdPropTag = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", GetPropTag(OLEntityType.SentItems, "LongTermEntryID"));
        private static string shortTermEntryIdPropTag = GetPropTag(OLEntityType.SentItems, "EntryID");
        /// <summary>
        /// The localized category name used both to create the category and to tag each item.
        /// </summary>
        private readonly string addEmailCategoryName = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANOR)["AddEmailStatusMsg"];

        /// <summary>
        /// Initializes a new instance of the <see cref="OLSentToSalesforceUpgrade"/> class.
        /// </summary>
        /// <param name="outlookSession">The Outlook session</param>
        public OLSentToSalesforceUpgrade(IOLSession outlookSession)
        {
            ErrorCheck.NotNull(outlookSession, "outlookSession");

            this.outlookSession = outlookSession;

            this.logger = LoggerFactory.GetLogger(LoggerType.Addin);
        }
        
        /// <summary>
        /// Updates items in the default "Sent" folder to be marked with our Salesforce category.
        /// </summary>
        /// <returns>True is items were processed, False otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Catch possible RDO exceptions and swallow safely.")]
        public bool RunSentToSalesforceUpgrade()
        {
            Recordset dataSet = null;
            bool anyRecordsProcessed = false;

            // Sits outside the try, so a cancellation here reaches the caller directly.
            this.CheckCanceled();

            try
            {
                if (this.sentFolderId == null)
                {
                    this.InitDefaultFolder();
                }

                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Querying for all marked records in the sent items folder.");
                // The filter matches only IPM.NOTE items and their subclasses whose
                // SentToSalesforce property is set; because each processed item has that property
                // removed, running this again finds none of them.
                dataSet = this.outlookSession.QueryFolderRaw(sentFolderId, sentStoreId, OLEntityType.SentItems, new string[] { "MessageClass" }, "WHERE (\"http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/SentToSalesforce\" IS NOT NULL) AND (MessageClass = 'IPM.NOTE' OR MessageClass LIKE 'IPM.NOTE.%') ");

                this.logger.DebugFormat("Found {0} records.", dataSet.RecordCount);
                // An empty result returns false, meaning nothing was processed.
                if (dataSet.BOF && dataSet.EOF)
                {
                    return false;
                }

                dataSet.MoveFirst();
                while (!dataSet.EOF)
                {
                    this.CheckCanceled();

                    // The long-term entry id is preferred; the short-term EntryID is the fallback
                    // when it is missing or empty.
                    string recordUri = GetFieldValue(dataSet, longTermEntryIdPropTag) as string;
                    
                    if (string.IsNullOrEmpty(recordUri))
                    {
                        recordUri = GetFieldValue(dataSet, shortTermEntryIdPropTag) as string;
                    }

                    if (!string.IsNullOrEmpty(recordUri))
                    {
                        // We need to update this record to add just the new category and make it totally valid for standard Outlook categories.
                        IRDOMail itemRdo = this.outlookSession.GetRawItem(sentFolderId, sentStoreId, OLEntityType.SentItems, new OLRecordId(recordUri));
                        // The category collection is fetched and disposed once per record, and the
                        // category is added only if no existing name matches it ignoring case.
                        using (CategoriesWrapper categoriesWrapper = this.outlookSession.GetCategoriesFromStoreOrSession(sentStoreId))
                        {
                            if (!categoriesWrapper.Any(x => x.Name.Equals(addEmailCategoryName, StringComparison.OrdinalIgnoreCase)))
                            {
                                this.outlookSession.AddCategoryToStoreOrSession(
                                        sentStoreId,
                                        addEmailCategoryName,
                                        OlCategoryColor.olCategoryColorBlue,
                                        null,
                                        categoriesWrapper);
                            }
                        }

                        // Categories are joined with the current culture's list separator and the
                        // new category goes first; for example, with ";" an item in "Red" gets the
                        // category name, then ";", then "Red".
                        if (string.IsNullOrEmpty(itemRdo.Categories))
                        {
                            itemRdo.Categories = addEmailCategoryName;
                        }
                        else if (!itemRdo.Categories.Contains(addEmailCategoryName, CultureInfo.CurrentCulture.TextInfo.ListSeparator))
                        {
                            itemRdo.Categories = addEmailCategoryName + CultureInfo.CurrentCulture.TextInfo.ListSeparator + itemRdo.Categories;
                        }
                        // The property is removed before Save, so the saved item no longer matches
                        // the query filter.
                        itemRdo.UserProperties.Remove("SentToSalesforce");
                        itemRdo.Save();

                        anyRecordsProcessed = true;
                    }

                    dataSet.MoveNext();
                }

                if (anyRecordsProcessed)
                {
                    // Since we processed records, kill ourselves after, because we're done.
                    this.Cancel();
                }
            }
            catch (OLFolderInvalidException)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Folder not found, upgrade can't proceed.");

                // A missing folder counts as handled, so this returns true.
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
            catch (OLRecordNotFoundException ex)
            {
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception trying to read Outlook records: {0}", ex.Message);
                // A record that cannot be found ends the run with false, the same result as
                // Outlook not running.
                return false;
            }
            catch (System.Exception ex)
            {
                // After this is logged the method returns anyRecordsProcessed, so items saved
                // before the failure still give true.
                this.logger.DebugFormat(CultureInfo.InvariantCulture, "Exception thrown when looking for records with bad MessageClass: {0}", ex.Message);
            }
            finally
            {
                // Released on every exit path, including the early return for an empty result.
                COMHelper.FinalReleaseComObject(ref dataSet);
            }

            return anyRecordsProcessed;
        }

        /// <summary>
        /// Unlike the matching helper in OLRecordFixOnUpgrade, an empty name returns string.Empty
        /// rather than failing, and GetFieldValue treats an empty name as a null value.
        /// </summary>
        private static string GetPropTag(OLEntityType entityType, string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                return string.Empty;
            }

            OLPropertyInfo info = outlookPropertiesXmlPersistence.GetPropertyInfoOrNamedProperty(entityType, fieldName);
            ErrorCheck.Assert(info != null, string.Format(CultureInfo.InvariantCulture, "Property Info is null for {0}", fieldName));
            string prop = info.PropTag;
            return prop;
        }

        /// <summary>
        /// Returns null for a null recordset, an empty name, a field the recordset does not have
        /// (the COMException is logged) or a field with no name; otherwise the raw value.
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

        private void InitDefaultFolder()
        {
            // Fills both cached ids through the out parameters, so later runs reuse the same
            // folder and store.
            outlookSession.GetDefaultFolder(OLEntityType.SentItems, out sentFolderId, out sentStoreId);
        }
    }
}
