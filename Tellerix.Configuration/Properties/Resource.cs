/*
 * Holds the message texts and name formats of the configuration part as compile-time constants.
 * The messages take the file name or error as {0}; the three identifier formats build a stored
 * setting name by putting an entity type in front of a fixed suffix.
 */
namespace Tellerix.Configuration.Properties
{
    /// <summary>
    /// Texts and stored setting-name formats of the configuration part ({0} is the entity type).
    /// </summary>
    internal static class Resource
    {
        internal const string CannotSaveToTELLERIXConfiguration = "Settings downloaded from the TELLERIX server cannot be changed on this computer.";
        internal const string ConfigXmlFileNotFound = "The configuration file {0} was not found.";
        internal const string CouldNotLoadConfigXml = "The configuration file {0} could not be loaded.";
        internal const string ErrorInReadingConfiguration = "Error in reading configuration: {0}";
        /// <summary>
        /// For an entity type written as "Contact", this format gives "Contact.Resync"; the two
        /// formats below it build names in the same way.
        /// </summary>
        internal const string ResyncEntityPrefix = "{0}.Resync";
        internal const string SyncFolderFolderIDIdentifier = "{0}.SyncFolderFolderID";
        internal const string SyncFolderStoreIDIdentifier = "{0}.SyncFolderStoreID";
    }
}
