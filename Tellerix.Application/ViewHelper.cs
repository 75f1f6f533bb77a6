using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using log4net;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;

namespace Tellerix.Application
{
    /// <summary>
    /// Helper class to display information on views.
    /// </summary>
    internal static class ViewHelper
    {
        /// <summary>
        /// HRESULT value that Process.Start surfaces when no handler is found for the target;
        /// compared against Win32Exception.ErrorCode when launching a browser.
        /// </summary>
        private const int FileNotFoundErrorCode = -2147467259;

        private static readonly Version VistaVersion = new Version(6, 0);      // vista version
        /// <summary>
        /// Strictly greater than 6.0, so Vista itself counts as pre-Vista here, while
        /// RemoveEndofLinesForXPPlusSystems uses &gt;= VistaVersion and treats Vista as later.
        /// </summary>
        private static bool vistaOrLaterOSVersion = Environment.OSVersion.Version > new Version(6,0);   // check whether running on vista or later

        /// <summary>
        /// Shows an error popup message.
        /// </summary>
        /// <param name="owner">The owner of the popup message</param>
        /// <param name="message">Message to be shown</param>
        public static void ShowErrorPopupMessage(Control owner, string message)
        {
            // Rejects null or empty text before any dialog is built.
            ErrorCheck.NotEmpty(message, "message");
            
            // Right-to-left text display requires positioning abilities, 
            // which is set using MessageBoxOptions field
            MessageBoxOptions options = owner != null && owner.RightToLeft == System.Windows.Forms.RightToLeft.Yes
                ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign
                : 0;

            // A null owner is allowed; the dialog then has no parent window and right-to-left
            // options stay off.
            MessageBox.Show(
                owner, 
                RemoveEndofLinesForXPPlusSystems(message), 
                SyncApplication.AssemblyProduct, 
                MessageBoxButtons.OK, 
                MessageBoxIcon.Error, 
                MessageBoxDefaultButton.Button1,
                options);
        }

        /// <summary>
        /// Shows a messages with OK and cancel buttons
        /// </summary>
        /// <param name="owner">Owner</param>
        /// <param name="message">Message</param>
        /// <returns>true if the user has clicked ok</returns>
        public static bool ShowOkCancelMessage(Control owner, string message)
        {
            ErrorCheck.NotEmpty(message, "message");

            // Right-to-left text display requires positioning abilities, 
            // which is set using MessageBoxOptions field
            MessageBoxOptions options = owner != null && owner.RightToLeft == System.Windows.Forms.RightToLeft.Yes
                ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign
                : 0;

            // Only the OK button yields true; Cancel or closing the dialog yields false.
            return MessageBox.Show(
                owner,
                RemoveEndofLinesForXPPlusSystems(message),
                SyncApplication.AssemblyProduct,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1,
                options) == DialogResult.OK;
        }

        /// <summary>
        /// Launches the passed url in the default browser
        /// </summary>
        /// <param name="url">Url to be launched, must not be null</param>
        public static void LaunchBrowser(Uri url)
        {
            ErrorCheck.NotNull(url, "url");
            try 
            {
                // AbsoluteUri hands the shell the fully escaped form, so the default handler for
                // the scheme opens it.
                Process.Start(ShellOpen(url.AbsoluteUri));
            } 
            catch (Win32Exception e)
            {
                // Only the file-not-found code on systems before the version check is swallowed;
                // every other failure, and this one on later systems, is rethrown.
                if (!vistaOrLaterOSVersion && (e.ErrorCode == FileNotFoundErrorCode))                
                {
                    // swallow File not found exceptions (on non-vista or later systems) from this function
                    // log as an ignored error
                    ILog logger = LoggerFactory.GetLogger(LoggerType.UI);
                    // Logged at debug level with invariant culture, so the ignored failure leaves
                    // a trace without alerting the user.
                    logger.DebugFormat(
                        CultureInfo.InvariantCulture, 
                        "Error: {0}, when opening {1}", 
                        e.Message, 
                        url.AbsoluteUri);

                    return;
                }

                // not only were we unable to start the application via Uri/Default browser, but windows ended up 
                // giving us an error message telling us that it couldn't start.  
                // possible causes include the file does not exist (and isn't an executable or uri)
                throw;
            }
        }

        /// <summary>
        /// Launches a text file in notepad.
        /// </summary>
        /// <param name="path">Text path to launch</param>
        public static void LaunchTextFile(string path)
        {
            ErrorCheck.NotEmpty(path, "path");
            // Path is passed unquoted as the whole argument string, so a path with spaces reaches
            // notepad as it stands; other systems hand it to their opener.
            Process.Start(IsUnix ? ShellOpen(path) : new ProcessStartInfo()
                              {
                                  FileName = "notepad.exe",
                                  Arguments = path
                              });
        }

        private static bool IsUnix
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix; }
        }

        /// <summary>
        /// Mono's shell execute finds xdg-open when the target is no program, but then fails with
        /// "Cannot find the specified file" without starting it; so on Unix the target is handed to
        /// xdg-open, the system's opener, directly.
        /// </summary>
        private static ProcessStartInfo ShellOpen(string target)
        {
            return IsUnix ? new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false } : new ProcessStartInfo(target);
        }

        /// <summary>
        /// Checks to see if the given point is inside the working area of some screen
        /// </summary>
        /// <param name="point">Point to check</param>
        /// <returns>True if the point is within some screen's working area, false otherwise.</returns>
        public static bool IsPointInWorkingArea(System.Drawing.Point? point)
        {
            // A missing point counts as off-screen, so callers can treat it like a position that
            // no longer fits any display.
            if (point == null)
            {
                return false;
            }

            // Only working areas count, so a point over a taskbar returns false even when it is on
            // a screen.
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.Contains(point.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Line breaks become spaces on Vista and later; earlier systems keep the message
        /// unchanged.
        /// </summary>
        private static string RemoveEndofLinesForXPPlusSystems(string message)
        {
            string modifiedMessage = message;

            // For Vista or above systems, replace all the end of lines to space
            if (Environment.OSVersion.Version >= VistaVersion)
            {
                // CRLF pairs are replaced first so each pair becomes one space rather than two.
                modifiedMessage = message.Replace(Environment.NewLine, " ");
                // Catches bare LF breaks that the platform newline replacement misses.
                modifiedMessage = modifiedMessage.Replace("\n", " ");

                return modifiedMessage;
            }

            return modifiedMessage;
        }
    }
}
