/*
 * Launches TellerixMsOl.exe from the application's base directory and, if starting it throws,
 * shows a localized error dialog. The localized strings are loaded first, outside the try, because
 * the dialog needs both the product name and its texts.
 */
namespace Tellerix.Installer {
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows.Forms;
    using Tellerix.Localization;

    public static class Program {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801", Justification = "Main method need args")]
        [STAThread]
        public static void Main(string[] args) {
            var strings = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORInstaller);
            var productName = strings["productName"];

            try {
                // Resolving against the base directory rather than the working directory finds the
                // executable however the launcher was started.
                string startupPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TellerixMsOl.exe");
                // The returned process is not kept or awaited, so Main ends right after starting
                // it.
                ProcessStarter.StartProcessWithMediumIntegrity(startupPath);
            }
            catch (Exception e) {
                // The localized texts become part of the format pattern, where the product name
                // fills {0}, the exception message {1} and the stack trace {2}.
                MessageBox.Show(
                    null, 
                    string.Format(
                        CultureInfo.InvariantCulture,
                        strings["productLaunchFailure"] + Environment.NewLine + Environment.NewLine + strings["exceptionAdminDetail"] + Environment.NewLine
                            + "{1}" + Environment.NewLine + "{2}",
                        productName,
                        e.Message,
                        e.StackTrace),
                    productName,
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, 
                    0);
            }
        }
    }
}
