using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SolmeVan.Store;

namespace Tellerix.Tests
{
    /// <summary>
    /// Starts the stand-ins from the build folder: the CRM server on a free port of 127.0.0.1 with
    /// a fresh data file (its labels folder is the data file's), and a process named Outlook for the process watcher.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public static readonly string BuildFolder =
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        private Process crmServer;
        private Process outlook;

        public Uri ServerUrl { get; private set; }

        public string DataFile { get; private set; }

        public void StartCrmServer(int sessionSeconds = 7200)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            DataFile = Path.Combine(TestEnvironment.UseFreshUserFolders(), "crm-data.xml");
            crmServer = Mono(string.Format("CrmServer.exe --port {0} --data \"{1}\" --session-seconds {2} --labels \"{3}\"", port, DataFile, sessionSeconds, Path.GetDirectoryName(DataFile)));
            ServerUrl = new Uri(string.Format("http://127.0.0.1:{0}/services/Soap/u/26.0", port));
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The CRM server stand-in did not start");
        }

        public string IssueRefreshToken(string userName)
        {
            using (var process = Mono(string.Format("CrmServer.exe --token {0} --data \"{1}\"", userName, DataFile), true))
            {
                string token = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return token;
            }
        }

        /// <summary>Seeds a new empty Outlook store folder and starts a process named Outlook.</summary>
        public string StartOutlook()
        {
            string store = Path.Combine(TestEnvironment.UseFreshUserFolders(), "outlook-store");
            Environment.SetEnvironmentVariable("TELLERIX_OUTLOOK_STORE", store);
            string outlookProgram = Path.Combine(Path.GetDirectoryName(store), "Outlook");
            File.Copy("/bin/sleep", outlookProgram);
            outlook = Process.Start(new ProcessStartInfo(outlookProgram, "600") { UseShellExecute = false });
            return store;
        }

        private static Process Mono(string arguments, bool readOutput = false)
        {
            return Process.Start(new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false, WorkingDirectory = BuildFolder, RedirectStandardOutput = readOutput
            });
        }

        /// <summary>The MAPI tag of a property name of the Outlook store stand-in.</summary>
        public static int Tag(string name)
        {
            return PropTags.Resolve(name).Value;
        }

        /// <summary>
        /// Seeds a weekly series of ten starting at first: the second occurrence deleted, the third
        /// moved a day later and renamed "Weekly sync (moved)".
        /// </summary>
        public static void SeedWeeklySeries(MapiStore store, DateTime first)
        {
            var weekly = store.GetDefaultFolder(9).CreateItem();
            weekly.Set(Tag("Subject"), "Weekly sync");
            weekly.Recurrence = new Recurrence { Type = 1, Interval = 1, DayOfWeekMask = 1 << (int)first.DayOfWeek, Start = first, EndKind = 2, Occurrences = 10, Duration = 60 };
            weekly.Recurrence.GetException(weekly, first.AddDays(7), true);
            var moved = weekly.Recurrence.GetException(weekly, first.AddDays(14));
            moved.Item.Set(Tag("Subject"), "Weekly sync (moved)");
            moved.Item.Set(Tag("START"), first.AddDays(15).ToUniversalTime());
            moved.Item.Set(Tag("END"), first.AddDays(15).AddMinutes(90).ToUniversalTime());
            weekly.Save();
        }

        public void Dispose()
        {
            foreach (var process in new[] { crmServer, outlook })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
        }
    }
}
