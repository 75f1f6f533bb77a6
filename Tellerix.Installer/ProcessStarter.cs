using System.Diagnostics;
using System.IO;

namespace Tellerix.Installer
{
    /// <summary>
    /// Starts the product's programs. The launcher runs unelevated, so a plain start already gives
    /// the program the user's own rights.
    /// </summary>
    public static class ProcessStarter
    {
        public static Process StartProcessWithMediumIntegrity(string fileName)
        {
            var startInfo = new ProcessStartInfo(fileName)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(fileName)
            };
            return Process.Start(startInfo);
        }
    }
}
