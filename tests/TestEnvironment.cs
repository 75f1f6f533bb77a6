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
    }
}
