using System;
using System.IO;
using Xunit;

namespace Tellerix.Tests
{
    [CollectionDefinition("Process-wide state", DisableParallelization = true)]
    public class ProcessWideState
    {
    }

    /// <summary>
    /// Points the per-user folders (application data, where labels, logs and the database live)
    /// at a new temporary folder.
    /// </summary>
    public static class TestEnvironment
    {
        public static string UseFreshUserFolders()
        {
            string home = Path.Combine(Path.GetTempPath(), "tellerix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            return home;
        }

        /// <summary>
        /// Opens a new SQLite database for the settings and the sync state, as the application
        /// does at start.
        /// </summary>
        public static void UseFreshDatabase()
        {
            string file = System.IO.Path.Combine(UseFreshUserFolders(), "Tellerix.db");
            if (!Tellerix.Common.Factories.LoggerFactory.Initialized)
                Tellerix.Common.Factories.LoggerFactory.Initialize(
                    System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config"), System.IO.Path.GetDirectoryName(file));
            Tellerix.Common.Factories.DatabaseFactory.Uninitialize();
            Tellerix.Common.Factories.DatabaseFactory.Initialize(file);
            new Tellerix.Common.Factories.DatabaseVersion().ValidateDatabaseVersion();
        }
    }
}
