/*
 * Checks that the installer's entry point starts the application executable with that executable's
 * folder as its working directory. A shell script saved under the application's name writes its
 * working folder into a marker file, so the marker lands in the test folder only if that folder is
 * the working directory; afterwards the built executable is put back.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Tellerix.Tests
{
    [Collection("Process-wide state")]
    public class LauncherTests
    {
        [Fact]
        public void LauncherStartsTheApplicationFromItsOwnFolder()
        {
            TestEnvironment.UseFreshUserFolders();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string application = Path.Combine(folder, "TellerixMsOl.exe");
            string marker = Path.Combine(folder, "started.txt");
            File.Delete(marker);
            // The built application steps aside for the stand-in and comes back after.
            File.Move(application, application + ".built");
            // A stand-in for the application that leaves a mark in its working folder.
            File.WriteAllText(application, "#!/bin/sh\npwd > started.txt\n");
            try
            {
                // The written script has no execute bit, so without chmod it could not be started
                // and no marker would appear.
                using (var chmod = System.Diagnostics.Process.Start("chmod", "+x \"" + application + "\""))
                    chmod.WaitForExit();
                Tellerix.Installer.Program.Main(new string[0]);
                // The script runs in its own process, so this polls up to 100 times at 100 ms,
                // about 10 seconds, for the marker.
                for (int i = 0; i < 100 && !File.Exists(marker); i++)
                    Thread.Sleep(100);
                // BaseDirectory ends with a separator and pwd prints none, hence the TrimEnd.
                Assert.Equal(folder.TrimEnd('/'), File.ReadAllText(marker).Trim());
            }
            finally
            {
                File.Delete(application);
                File.Move(application + ".built", application);
                File.Delete(marker);
            }
        }
    }
}
