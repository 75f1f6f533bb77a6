/*
 * Holds the start-up settings as read-only, application-scoped values. Each property reads its
 * value by its own name from the settings base class, so a property name and its indexer key must
 * stay equal. When the .config file gives no value, the value from DefaultSettingValue is used.
 * All access goes through one synchronized instance.
 */
using System.Configuration;

namespace Tellerix.Common.Properties
{
    /// <summary>
    /// Start-up settings read by BootstrapConfiguration; a program's .config file may override
    /// each of them under applicationSettings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// SettingsBase.Synchronized wraps the instance so the settings can be read from several
        /// threads; the wrapper is created once, when the class is first used.
        /// </summary>
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Application-scoped settings have no setter and cannot be saved at run time, so a change
        /// means editing the .config file.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("log4net.config")]
        public string Log4NetConfigFile
        {
            get { return (string)this["Log4NetConfigFile"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("log4net.addin.config")]
        public string Log4NetAddinConfigFile
        {
            get { return (string)this["Log4NetAddinConfigFile"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("Tellerix")]
        public string ApplicationDataSubDir
        {
            get { return (string)this["ApplicationDataSubDir"]; }
        }

        /// <summary>
        /// The path keeps its placeholder token as written; this class does not expand it, so the
        /// reader of DatabaseFilePath must replace it.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("%UserBaseDirectory/Tellerix.db")]
        public string DatabaseFilePath
        {
            get { return (string)this["DatabaseFilePath"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue(@"HKEY_CURRENT_USER\Software\Tellerix\TellerixMsOl")]
        public string RegistryRootPath
        {
            get { return (string)this["RegistryRootPath"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("Configuration")]
        public string ConfigurationTableName
        {
            get { return (string)this["ConfigurationTableName"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("SyncEntityConfiguration")]
        public string SyncEntityConfigurationTableName
        {
            get { return (string)this["SyncEntityConfigurationTableName"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("FieldMappingConfiguration")]
        public string FieldMappingConfigurationTableName
        {
            get { return (string)this["FieldMappingConfigurationTableName"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("ValueMappingConfiguration")]
        public string ValueMappingConfigurationTableName
        {
            get { return (string)this["ValueMappingConfigurationTableName"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string EmailClientSettingXMLFile
        {
            get { return (string)this["EmailClientSettingXMLFile"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("https://na1.crm.example")]
        public string DefaultResourceUrl
        {
            get { return (string)this["DefaultResourceUrl"]; }
        }
    }
}
