/*
 * Makes sure every sync folder's store has an Outlook category for the sync category configured
 * for an entity type, and records that category's name and id in the local advanced settings. The
 * static constructor builds two default categories from localized names, one per sync method; they
 * are used whenever the settings hold no defined category. VerifyCategoryState runs under a static
 * lock with a single settings setter. For each folder it searches the store's categories,
 * preferring an id match over a name match, or else creates the category, trying the default name
 * if the first add returns no id. It then writes the resulting name and id back. An
 * OLSessionException raised while adding is logged and rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Tellerix.Configuration.Client;
using Tellerix.Common.Factories;
using Tellerix.Common.Configuration;
using Tellerix.Localization;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Tellerix.Common;
using Tellerix.Outlook;
using Tellerix.Util.Common;
using Tellerix.Configuration;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// Used for creating and finding the CRM on Salesforce.com special outlook category for a given folder
    /// </summary>
    public static class CategoryManager
    {
        /// <summary>
        /// Default color for the Outlook Category in Sync-All-Mode
        /// </summary>
        private const OlCategoryColor DefaultAllCategoryColor = OlCategoryColor.olCategoryColorDarkGray;

        /// <summary>
        /// Default color for the Outlook Category in Sync-None-Mode
        /// </summary>
        private const OlCategoryColor DefaultNoneCategoryColor = OlCategoryColor.olCategoryColorGreen;

        /// <summary>
        /// Gets a constant which never changes.
        /// </summary>
        public static SyncMethod DefaultSyncMethod => SyncMethod.AllButMarkedToNotSync;

        /// <summary>
        /// Assigned last in the static constructor, after both default categories are built.
        /// </summary>
        private static readonly ILog logger;

        /// <summary>
        /// Built with a null id, so it is known only by its localized name until a run stores the
        /// id Outlook reports.
        /// </summary>
        private static readonly OLSyncCategory defaultAllCategory;
        private static readonly OLSyncCategory DefaultNoneCategory;

        /// <summary>
        /// Serializes whole VerifyCategoryState runs across threads, so one run's search, add and
        /// settings write finish before another run starts.
        /// </summary>
        private static readonly object lockObject = new object();

        [SuppressMessage("Microsoft.Performance", "CA1810", Justification = "need localized labels first")]
        static CategoryManager()
        {
            // If this lookup or an indexer below throws, the type initializer fails and every
            // later use of CategoryManager throws TypeInitializationException.
            var metadata = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANOR);
            defaultAllCategory = new OLSyncCategory(
                metadata["SyncAllCategoryName"],
                null);
            DefaultNoneCategory = new OLSyncCategory(
                metadata["SyncNoneCategoryName"],
                null);
            logger = LoggerFactory.GetLogger(LoggerType.SyncEngine);
        }

        /// <summary>
        /// Return the default sync category based on the sync method.
        /// </summary>
        /// <param name="syncMethod">Sync method to return related default category</param>
        /// <returns>Default category</returns>
        public static OLSyncCategory GetDefaultSyncCategory(SyncMethod syncMethod)
        {
            // Only the two sync methods are mapped; for example, DefaultSyncMethod
            // (AllButMarkedToNotSync) yields the sync-all category.
            switch (syncMethod)
            {
                case SyncMethod.AllButMarkedToNotSync:
                    return defaultAllCategory;
                case SyncMethod.NoneButMarkedToSync:
                    return DefaultNoneCategory;
                default:
                    // VerifyCategoryState reaches this whenever the settings have no defined
                    // category, so an unmapped sync method aborts that run too.
                    throw new NotSupportedException(String.Format(
                        CultureInfo.InvariantCulture,
                        "SyncMethod {0} does not have a defined default category.",
                        syncMethod)); 
            }
        }

        /// <summary>
        /// Verifies and updates (if need be) the state of all categories associated with ssfms
        /// </summary>
        /// <param name="outlookSession">outlook session to get categories from</param>
        /// <param name="syncEntityType">TELLERIX Object type they we should be looking for</param>
        /// <param name="syncFolders">List of folders in which ssfm categories must exist</param>
        public static void VerifyCategoryState(IOLSession outlookSession, TellerixOlEntityType syncEntityType,
                                               System.Collections.Generic.IList<IOLSyncFolderConfiguration> syncFolders)
        {
            ErrorCheck.NotNull(outlookSession, "outlookSession");
            ErrorCheck.NotNull(syncEntityType, "syncEntityType");
            ErrorCheck.NotNull(syncFolders, "syncFolders");

            lock (lockObject)
            {
                // One setter serves the whole run; every SetSyncCategory call below goes through
                // it, and it is disposed only after all folders are done.
                using (ILocalAdvancedOptionsConfigurationSetter localSettings =
                     new ConfigurationProvider().
                     GetLocalAdvancedOptionsConfigurationSetter())
                {
                    // Read once per run; it picks both the fallback category and the color used
                    // for new categories.
                    SyncMethod syncMethod = localSettings.SyncMethod;
                    foreach (IOLSyncFolderConfiguration syncFolder in syncFolders)
                    {
                        // Re-read for each folder, after any SetSyncCategory made for an earlier
                        // folder in this same run.
                        OLSyncCategory desiredOLCategory = localSettings.GetSyncCategory(syncEntityType);
                        if (desiredOLCategory == null || 
                            !desiredOLCategory.IsDefined)
                        {
                            // The default carries a null id, and string.Equals with a null
                            // argument returns false, so it can only be matched by name below.
                            desiredOLCategory = GetDefaultSyncCategory(syncMethod);          
                        }

                        // Each folder's store is searched separately, and the wrapper is disposed
                        // before the next folder.
                        using (CategoriesWrapper categoryList = 
                            outlookSession.GetCategoriesFromStoreOrSession(syncFolder.StoreId))
                        {
                            logger.DebugFormat(CultureInfo.InvariantCulture,
                                               "Comparing categories. Looking for [{0}] with id [{1}]. Outlook gave us {2} categories.",
                                               desiredOLCategory.Name, desiredOLCategory.Id, categoryList.Count);
                            CategoryWrapper match = null;
                            foreach (CategoryWrapper category in categoryList)
                            {
                                logger.DebugFormat(CultureInfo.InvariantCulture, 
                                                   "Comparing against [{0}] with id [{1}]",
                                                   category.Name, category.Id);
                                // An id match ends the search at once and overrides any earlier
                                // name match.
                                if (category.Id.Equals(desiredOLCategory.Id, StringComparison.OrdinalIgnoreCase))
                                {
                                    //found by id, this is ideal, bail out.
                                    logger.Debug("Found by id, done");
                                    match = category;
                                    break;
                                }
                                
                                // A name match is kept but the search goes on, so the last name
                                // match wins unless an id match follows. Example: the desired
                                // category is named Sync with id B, and the list is [Sync/id A,
                                // Other/id B]; the first item matches by name, the second by id,
                                // so the result is Other.
                                if (category.Name.Equals(desiredOLCategory.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    //found by name, but we don't know the id, it might not be what
                                    //we want. keep looking, maybe we'll find the id and it will be better.
                                    logger.Debug("Found by name, keep looking for id for better match.");
                                    match = category;
                                }
                            }

                            // The stored setting is replaced with Outlook's own name and id, so a
                            // category found by id but renamed in Outlook updates the stored name.
                            if (match != null)
                            {
                                //either the id matched or the name matched.
                                //update our settings for the id, take what we've got for the name.
                                logger.DebugFormat(CultureInfo.InvariantCulture, "Storing it with name: [{0}] id: [{1}]",
                                                   match.Name, match.Id);
                                localSettings.SetSyncCategory(syncEntityType,
                                                                           new OLSyncCategory(match.Name,
                                                                                                  match.Id));
                            }
                            else
                            {
                                //no match found
                                //figure out the appropriate outlook color for the category
                                logger.DebugFormat(CultureInfo.InvariantCulture,
                                                   "Couldn't find one, adding a new category.");
                                // Sync-all mode uses dark gray; any other method uses green.
                                OlCategoryColor toUse = syncMethod == SyncMethod.AllButMarkedToNotSync 
                                    ? DefaultAllCategoryColor 
                                    : DefaultNoneCategoryColor;
                                try
                                {
                                    //try to add the category
                                    logger.DebugFormat(CultureInfo.InvariantCulture,
                                                       "Couldn't find one, adding new with name: {0} color {1} in store {2}",
                                                       desiredOLCategory.Name, toUse, syncFolder.StoreId);
                                    // The store's current category list is passed along with the
                                    // desired name.
                                    String foundId = outlookSession.AddCategoryToStoreOrSession(syncFolder.StoreId, desiredOLCategory.Name,
                                                                                    toUse, null, categoryList);
                                    string actuallyAddedName = desiredOLCategory.Name;
                                    logger.DebugFormat(CultureInfo.InvariantCulture, "Adding category returned: {0}",
                                                       foundId);
                                    // A null or empty id counts as a failed add. If the desired
                                    // category already was the default, the retry uses the same
                                    // name again.
                                    if (String.IsNullOrEmpty(foundId))
                                    {
                                        //try adding our default name, which might be different based on the sync method
                                        OLSyncCategory oLSyncCategory = GetDefaultSyncCategory(syncMethod);
                                        logger.DebugFormat(CultureInfo.InvariantCulture,
                                                           "Trying again, this time with default category: {0} ",
                                                           oLSyncCategory.Name);
                                        foundId = outlookSession.AddCategoryToStoreOrSession(syncFolder.StoreId,
                                                                                             oLSyncCategory.Name, toUse, null, categoryList);
                                        actuallyAddedName = oLSyncCategory.Name;
                                        logger.DebugFormat(CultureInfo.InvariantCulture, "Adding category returned: {0}",
                                                           foundId);

                                        // Only a null id from the retry throws; the message names
                                        // both attempted names.
                                        if (foundId == null)
                                        {
                                            throw new SyncEngineException(
                                                String.Format(
                                                    CultureInfo.InvariantCulture,
                                                    "Category with names [{0}] or [{1}] could not be created.",
                                                    desiredOLCategory.Name, oLSyncCategory.Name));
                                        }
                                    }

                                    // Storing the name that was actually created together with its
                                    // id lets the next run find it by id.
                                    localSettings.SetSyncCategory(syncEntityType,
                                                                               new OLSyncCategory(actuallyAddedName,
                                                                                                      foundId));
                                }
                                catch(OLSessionException ex)
                                {
                                    logger.DebugFormat(CultureInfo.InvariantCulture,
                                                       "Error when adding category: {0}", ex.Message);
                                    // Rethrowing ends the run, so remaining folders are not
                                    // processed; the using block still disposes the settings
                                    // setter and the category list.
                                    throw;
                                }
                            }
                        }
                    }        
                }
            }
        }

    }
}
