/*
 * Tests how ConfigurationProvider stores settings, using a fresh database for each test. It covers
 * the log-on settings round trip and a registry value that overrides the stored user name. It also
 * covers local advanced and user-interface options, including a write inside an uncompleted
 * TransactionScope that must be discarded. The database version table is checked last. The
 * registry value is removed in a finally block so other tests again read the database value.
 */
using System;
using System.IO;
using System.Linq;
using System.Transactions;
using Microsoft.Win32;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Configuration;
using Tellerix.Configuration.Client;
using Tellerix.Configuration.Server;
using Tellerix.Server;
using Tellerix.Util.Common;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// Settings kept in the registry (read first) and in the SQLite database (read second, written).
    /// </summary>
    [Collection("Process-wide state")]
    public class SettingsTests
    {
        private readonly ConfigurationProvider provider;

        public SettingsTests()
        {
            TestEnvironment.UseFreshDatabase();
            provider = new ConfigurationProvider();
        }

        [Fact]
        public void LogOnSettingsRoundTripAndTheRegistryWins()
        {
            using (var setter = provider.GetTellerixLogOnConfigurationSetter())
            {
                setter.UserName = "u@example.test";
                setter.UserPassword = SecureStringHelper.ToSecureString("pw!");
                setter.UserOAuthRefreshToken = SecureStringHelper.ToSecureString("rt-1");
                // The port in this URL is what the read-back assert checks.
                setter.ServerUrl = new Uri("http://127.0.0.1:8790/services/Soap/u/26.0");
            }
            using (var disposable = (IDisposable)provider.GetTellerixLogOnConfiguration(false))
            {
                var logOn = (ITellerixLogOnConfiguration)disposable;
                Assert.Equal("u@example.test", logOn.UserName);
                Assert.Equal("pw!", SecureStringHelper.ToDecryptedString(logOn.UserPassword));
                Assert.Equal("rt-1", SecureStringHelper.ToDecryptedString(logOn.UserOAuthRefreshToken));
                Assert.Equal(8790, logOn.ServerUrl.Port);
            }
            // RegistryRootPath is a full path under HKEY_CURRENT_USER. The hive prefix is stripped
            // because Registry.CurrentUser takes paths relative to that hive. CreateSubKey opens
            // the key or creates it if absent.
            string key = BootstrapConfiguration.Instance.RegistryRootPath.Substring("HKEY_CURRENT_USER\\".Length);
            using (var registry = Registry.CurrentUser.CreateSubKey(key))
                registry.SetValue("TELLERIXUsername", "registry@example.test");
            try
            {
                using (var disposable = (IDisposable)provider.GetTellerixLogOnConfiguration(false))
                    Assert.Equal("registry@example.test", ((ITellerixLogOnConfiguration)disposable).UserName);
            }
            finally
            {
                // The cleanup runs even when the assert fails, so the override never leaks into
                // later tests. DeleteValue throws if the value is already gone.
                using (var registry = Registry.CurrentUser.CreateSubKey(key))
                    registry.DeleteValue("TELLERIXUsername");
            }
        }

        [Fact]
        public void LocalOptionsRoundTripAndRollBackWithTheirTransaction()
        {
            using (var setter = provider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                setter.SetSyncCategory(TellerixOlEntityType.Contact, new OLSyncCategory("Sync", "CAT1"));
                // The scope is disposed without Complete, so this write is rolled back, and the
                // Task category reads back as null.
                using (new TransactionScope())
                    setter.SetSyncCategory(TellerixOlEntityType.Task, new OLSyncCategory("T", "C2"));
                setter.SetClientSyncFolder(TellerixOlEntityType.Event, new OLSyncFolderConfiguration("F1", "S1"));
                setter.SetResync(TellerixOlEntityType.Contact, false);
            }
            // A second setter instance reads the values, so they must have outlived the first one.
            using (var options = provider.GetLocalAdvancedOptionsConfigurationSetter())
            {
                Assert.Equal("CAT1", options.GetSyncCategory(TellerixOlEntityType.Contact).Id);
                Assert.Null(options.GetSyncCategory(TellerixOlEntityType.Task));
                Assert.Equal("F1", options.GetClientSyncFolder(TellerixOlEntityType.Event).FolderId.ToString());
                Assert.False(options.IsResync(TellerixOlEntityType.Contact));
                // SetResync was never called for Task, yet IsResync returns true, so unset entity
                // types default to true.
                Assert.True(options.IsResync(TellerixOlEntityType.Task));
            }
            using (var setter = provider.GetLocalUserInterfaceOptionsConfigurationSetter())
                setter.AboutBoxLocation = new System.Drawing.Point(3, 4);
            // The point is read back through a new setter instance.
            using (var options = provider.GetLocalUserInterfaceOptionsConfigurationSetter())
                Assert.Equal(new System.Drawing.Point(3, 4), options.AboutBoxLocation);
        }

        [Fact]
        public void DatabaseVersionTableIsCreatedAndRead()
        {
            var version = new DatabaseVersion();
            // With every table dropped, the version reads as 0.0.0.0. UpdateVersion must then
            // create the table and record the product version.
            version.DeleteAllTablesInDatabase();
            Assert.Equal("0.0.0.0", version.GetCurrentDatabaseVersion().ToString());
            version.UpdateVersion(DatabaseVersion.GetProductVersionInfo());
            Assert.Equal(DatabaseVersion.GetProductVersionInfo().ToString(), version.GetCurrentDatabaseVersion().ToString());
        }
    }
}
