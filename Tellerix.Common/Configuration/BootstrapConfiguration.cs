namespace Tellerix.Common.Configuration
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    using Tellerix.Common.Properties;

    /// <summary>
    /// Singleton class holding bootstrap configuration data.
    /// </summary>
    public sealed class BootstrapConfiguration
    {
        #region Private Members

        /// <summary>
        /// variable for Instance
        /// </summary>
        private static readonly BootstrapConfiguration instance = new BootstrapConfiguration();

        /// <summary>
        /// Base (i.e. installation) directory of the application.
        /// </summary>
        private readonly string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Log4Net configuration file.
        /// </summary>
        private string logSettingFilePath;

        /// <summary>
        /// Log4Net configuration file for addin.
        /// </summary>
        private string addinLogSettingFilePath;

        /// <summary>
        /// Path where we write logs and all common data.
        /// </summary>
        private string userBaseDirectory;

        /// <summary>
        /// Path where the database file lives.
        /// </summary>
        private string databaseFilePath;

        /// <summary>
        /// Path where application registry entries reside.
        /// </summary>
        private string registryRootPath;

        /// <summary>
        /// Name of the table for storing Configuration Settings.
        /// </summary>
        private string configurationTableName;

        /// <summary>
        /// Name of the table for storing entity Configuration Settings.
        /// </summary>
        private string syncEntityConfigurationTableName;

        /// <summary>
        /// Name of the table for storing field mapping Configuration Settings.
        /// </summary>
        private string fieldMappingConfigurationTableName;

        /// <summary>
        /// Name of the table for storing value mapping Configuration Settings.
        /// </summary>
        private string valueMappingConfigurationTableName;

        /// <summary>
        /// Holds the email client setting XML file location if it exists.
        /// </summary>
        private string emailClientSettingXmlFile;

        /// <summary>
        /// Clean cache for newly updated setting
        /// </summary>
        private bool cleanCache;

        /// <summary>
        /// Prevents a default instance of the <see cref="BootstrapConfiguration" /> class from being created.
        /// </summary>
        /// <exception cref="ConfigurationInvalidException">thrown if a required setting is null or empty</exception>
        private BootstrapConfiguration()
        {
            // Log setting file path
            string logSettingFile = Settings.Default.Log4NetConfigFile;
            // Every required setting is checked in turn, so the first missing one aborts
            // construction and the singleton is never created.
            if (string.IsNullOrEmpty(logSettingFile))
            {
                // Thrown from the static initializer, so callers see it wrapped in a
                // TypeInitializationException on first access to the class, and every later access
                // fails the same way.
                throw new ConfigurationInvalidException(Resource.Log4NetConfigFileIsEitherNullOrEmpty, "Log4NetConfigFile", "Factory");
            }

            this.logSettingFilePath = logSettingFile;

            // Addin Log setting file path
            string addinLogSettingFile = Settings.Default.Log4NetAddinConfigFile;
            if (string.IsNullOrEmpty(addinLogSettingFile))
            {
                throw new ConfigurationInvalidException(Resource.Log4NetConfigFileIsEitherNullOrEmpty, "Log4NetAddinConfigFile", "Factory");
            }

            this.addinLogSettingFilePath = addinLogSettingFile;

            // user base directory
            string userBaseFile = Settings.Default.ApplicationDataSubDir;
            if (string.IsNullOrEmpty(userBaseFile))
            {
                throw new ConfigurationInvalidException(Resource.ApplicationDataSubDirIsNullOrEmpty, "ApplicationDataSubDir", "Factory");
            }

            // Must run before the database path is built, because ReplaceVariables reads
            // UserBaseDirectory and would substitute null here otherwise.
            this.userBaseDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                userBaseFile);

            // database file path
            string dbFile = this.ReplaceVariables(Settings.Default.DatabaseFilePath);
            // Only null or empty is rejected; the path is not checked for existence or validity.
            if (string.IsNullOrEmpty(dbFile))
            {
                throw new ConfigurationInvalidException(Resource.DatabaseFilePathIsNullOrEmpty, "DatabaseFilePath", "Factory");
            }

            this.databaseFilePath = dbFile;

            // registry root path
            string regFile = Settings.Default.RegistryRootPath;
            if (string.IsNullOrEmpty(regFile))
            {
                throw new ConfigurationInvalidException(Resource.RegistryRootPathIsNullOrEmpty, "RegistryRootPath", "Factory");
            }

            this.registryRootPath = regFile;

            // Configuration table name
            string tableName = Settings.Default.ConfigurationTableName;
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ConfigurationInvalidException(Resource.ConfigurationTableNameIsNullOrEmpty, "ConfigurationTableName", "Factory");
            }

            this.configurationTableName = tableName;

            // Entity Configuration table name
            string entityTableName = Settings.Default.SyncEntityConfigurationTableName;
            if (string.IsNullOrEmpty(entityTableName))
            {
                throw new ConfigurationInvalidException(Resource.ConfigurationTableNameIsNullOrEmpty, "SyncEntityConfigurationTableName", "Factory");
            }

            this.syncEntityConfigurationTableName = entityTableName;

            // Field Mapping Configuration table name
            string fieldMappingTableName = Settings.Default.FieldMappingConfigurationTableName;
            if (string.IsNullOrEmpty(fieldMappingTableName))
            {
                throw new ConfigurationInvalidException(Resource.ConfigurationTableNameIsNullOrEmpty, "FieldMappingConfigurationTableName", "Factory");
            }

            this.fieldMappingConfigurationTableName = fieldMappingTableName;

            // Value Mapping Configuration table name
            string valueMappingTableName = Settings.Default.ValueMappingConfigurationTableName;
            if (string.IsNullOrEmpty(valueMappingTableName))
            {
                throw new ConfigurationInvalidException(Resource.ConfigurationTableNameIsNullOrEmpty, "ValueMappingConfigurationTableName", "Factory");
            }

            this.valueMappingConfigurationTableName = valueMappingTableName;

            // Email Client Setting XML File location
            string emailClientSettingXmlFile = Settings.Default.EmailClientSettingXMLFile;
            // This file is optional: when the setting is empty the field stays null instead of
            // throwing.
            if (!String.IsNullOrEmpty(emailClientSettingXmlFile))
            {
                // For example "%UserBaseDirectory\x.xml" becomes the per-user folder followed by
                // "\x.xml".
                this.emailClientSettingXmlFile = this.ReplaceVariables(emailClientSettingXmlFile);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the singleton instance of BootstrapConfiguration class
        /// </summary>
        public static BootstrapConfiguration Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Gets the base (i.e. installation) directory of the application.
        /// </summary>
        public string BaseDirectory
        {
            get
            {
                return this.baseDirectory;
            }
        }

        /// <summary>
        /// Gets the log4Net configuration file.
        /// </summary>
        public string LogSettingFilePath
        {
            get
            {
                return this.logSettingFilePath;
            }
        }

        /// <summary>
        /// Gets the log4Net configuration file for the addin.
        /// </summary>
        public string AddinLogSettingFilePath
        {
            get
            {
                return this.addinLogSettingFilePath;
            }
        }

        /// <summary>
        /// Gets the path to user specific settings for the application.
        /// </summary>
        public string UserBaseDirectory
        {
            get
            {
                return this.userBaseDirectory;
            }
        }

        /// <summary>
        /// Gets the path to database file for the client application.
        /// </summary>
        public string DatabaseFilePath
        {
            get
            {
                return this.databaseFilePath;
            }
        }

        /// <summary>
        /// Gets the application registry root path.
        /// </summary>
        public string RegistryRootPath
        {
            get
            {
                return this.registryRootPath;
            }
        }

        /// <summary>
        /// Gets the name of the Configuration Settings table.
        /// </summary>
        public string ConfigurationTableName
        {
            get
            {
                return this.configurationTableName;
            }
        }

        /// <summary>
        /// Gets the name of the Entity Configuration table.
        /// </summary>
        public string SyncEntityConfigurationTableName
        {
            get
            {
                return this.syncEntityConfigurationTableName;
            }
        }

        /// <summary>
        /// Gets the name of the Field Mapping Configuration table.
        /// </summary>
        public string FieldMappingConfigurationTableName
        {
            get
            {
                return this.fieldMappingConfigurationTableName;
            }
        }

        /// <summary>
        /// Gets the name of the Value Mapping Configuration table.
        /// </summary>
        public string ValueMappingConfigurationTableName
        {
            get
            {
                return this.valueMappingConfigurationTableName;
            }
        }

        /// <summary>
        /// Gets or sets the Xml File For Email Client settings.
        /// Setting it marks the cache to be cleaned.
        /// </summary>
        public string EmailClientSettingXmlFile
        {
            get
            {
                return this.emailClientSettingXmlFile;
            }

            // Any assignment, even the same value, marks the cache to be cleaned; nothing here
            // resets the flag.
            set
            {
                this.emailClientSettingXmlFile = value;
                this.cleanCache = true;
            }
        }

        /// <summary>
        /// gets or sets cleanCache for Newly entered values
        /// Note: INTERNAL USE ONLY
        /// </summary>
        public bool CleanCache
        {
            get
            {
                return this.cleanCache;
            }

            // Callers reset this flag themselves once the cache has been rebuilt.
            set
            {
                this.cleanCache = value;
            }
        } 

        /// <summary>
        /// Gets the address of the server that the labels are loaded from.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1822",
            Justification = "Need to be instance as we use singleton instance")]
        public string DefaultResourceUrl
        {
            get
            {
                return Settings.Default.DefaultResourceUrl;
            }
        }

        /// <summary>
        /// Gets the Remote application service name format. Should contain a {0} placeholder for user sid.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1822",
            Justification = "Need to be instance as we use singleton instance")]
        public string RemotingServerNameFormat
        {
            get
            {
                // Callers fill the {0} placeholder with the user SID, e.g.
                // "localhost_LANDANOR_S-1-5-21-...".
                return "localhost_LANDANOR_{0}";
            }
        }

        /// <summary>
        /// Gets the base of the remote application service pipe connection
        /// </summary>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1822",
            Justification = "Need to be instance as we use singleton instance")]
        public string TellerixApplicationServiceBaseCommunicationsConnectionString
        {
            get
            {
                return @"net.pipe://localhost/SalesforceForOutlook/";
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// It replaces user specific and shared data variables with actual values from the paths.
        /// </summary>
        /// <param name="patternString">pattern String given to replace.</param>
        /// <returns>Path string with the variables replaced.</returns>
        private string ReplaceVariables(string patternString)
        {
            // "%UserBaseDirectory" is replaced first; reversing the order would let
            // "%BaseDirectory" match inside "%UserBaseDirectory" and leave a stray "User" prefix.
            // If either directory is null, String.Replace removes the token instead of throwing.
            return patternString
                .Replace("%UserBaseDirectory", this.UserBaseDirectory)
                .Replace("%BaseDirectory", this.BaseDirectory);
        }
        #endregion
    }
}
