using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Tellerix.Application.UserInterface;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Localization;
using Tellerix.Util.Common;
using Form = System.Windows.Forms.Form;
using Thread = System.Threading.Thread;

namespace Tellerix.Application
{
	/// <summary>
	/// This is the main class for the application.  It is responsible for starting up
	/// the UI and the SyncManager objects
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The system tray form
		/// </summary>
		private static SystemTrayForm systemTrayForm;

		/// <summary>
		/// SysTrayView - holds the active systemTrayForm, be sure to check for null references
		/// </summary>
		internal static ISysTrayView SysTrayView
		{
			get
			{
				return systemTrayForm;
			}
		}

		/// <summary>
		/// This application's event source name (registered in the registry).
		/// </summary>
		internal static string EventLogSource
		{
			get
			{
				return SyncApplication.AssemblyProduct;
			}
		}

		/// <summary>
		/// Main access into the program.  This method is responsible for
		/// launching the system tray form and running the hidden main form
		/// </summary>
		/// <param name="args">
		/// The command line arguments (not used)
		/// </param>
		[SuppressMessage("Microsoft.Usage", "CA1801", Justification = "Main method need args")]
		[STAThread]
		public static void Main(String[] args)
		{
			// Mutex to avoid starting multiple concurrent instances in the same session
			Boolean result;
			// The name is session-local, so one instance may run in each logged-on session.
			// Ownership is held until the using block disposes the mutex at exit.
			using (var instanceMutex = new Mutex(true, "Local\\EldeDex MUTEX:{0DD0C6F1-A824-45b4-AF28-8356B0280EF8}", out result))
			using (FileStream instanceFile = LockInstanceFile(ref result))
			{
				try
				{
					if (!result)
					{
						// A second instance in the same session returns quietly, with no message
						// shown.
						return;
					}
					Thread.CurrentThread.Name = "MasterThread";

					// The handler is attached before any form or sync object is created, so
					// startup failures on other threads are also logged.
					AppDomain.CurrentDomain.UnhandledException += LogUnhandledExceptionToEventLog;

					System.Windows.Forms.Application.EnableVisualStyles();
					System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
					// Installed before the upgrades create their first control on a thread of their own, so
					// that posts to the UI (views, background workers) reach this thread under Mono too.
					SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

					// Re-initialize the language in which we log message. This is to be done because LocalizedStringProviderFactory Constructor 
					// initially used to consider the LoggedIn User Language in which the message(s) need to be logged 
					// Now as we read message file to consider Configured Language( which could be DefaultLanguage in our case)
					// so there might possibility that Languages used to write and read messages are going to be different. So we need to re-initialize
					// LocalizedStringProvider to consider Configured Language 
					int currentLanguageId = LocalizedStringProviderFactory.WindowsLanguageId;
					if (currentLanguageId != LocalizedStringProviderFactory.Instance.CurrentLanguageId)
					{
						LocalizedStringProviderFactory.SetLocalizedStringsLanguageId(LocalizedStringProviderFactory.DefaultResourceUrl, currentLanguageId, null);
					}
					using (var landanorApp = new SyncApplication(true))
					{
						try
						{
							// Instantiate the Sync App and control forms
							Interlocked.Exchange(ref systemTrayForm, new SystemTrayForm(landanorApp));

							// The run loop blocks until the hidden form closes; the tray form
							// lives only for this span.
							System.Windows.Forms.Application.Run(GetHiddenForm());
						}
                        finally
                        {
                            // It might be the case that the system tray is created successfully
                            // yet running the hidden form fails. This ensures the appropriate Dispose method 
                            // is called for SystemTrayView class instances.
                            if (systemTrayForm != null)
                            {
                                // This runs before the SyncApplication is disposed, so the tray
                                // form is torn down while the application it was given still
                                // exists.
                                systemTrayForm.Dispose();
                                Interlocked.Exchange(ref systemTrayForm, null);
                            }
                        }
                    }
				}
				catch(Exception e)
				{
                    // Null out the system tray form so that it is not used after a failed start
                    Interlocked.Exchange(ref systemTrayForm, null);

					// The exception is logged with IsTerminating set to true, although the handler
					// is called directly here rather than by the runtime.
					LogUnhandledExceptionToEventLog(null, new UnhandledExceptionEventArgs(e, true));
					CustomErrorMessageBox customMessageBox = new CustomErrorMessageBox();
					customMessageBox.SetStartupErrorMessage(e.Message, e.StackTrace);
					customMessageBox.ShowDialog();
				}
			}
		}

		/// <summary>
		/// Named mutexes do not reach other processes under Mono, so the instance also locks a file in
		/// the user's folder; a second start finds it locked.
		/// </summary>
		private static FileStream LockInstanceFile(ref bool result)
		{
			Directory.CreateDirectory(BootstrapConfiguration.Instance.UserBaseDirectory);
			var file = new FileStream(Path.Combine(BootstrapConfiguration.Instance.UserBaseDirectory, "Instance.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			try
			{
				file.Lock(0, 1);
			}
			catch (IOException)
			{
				result = false;
			}
			return file;
		}

		/// <summary>
		/// Get a hidden form that has the correct taskbar icon and does not activate on start.
		/// </summary>
		/// <returns>the hidden form</returns>
		internal static Form GetHiddenForm()
		{
			var form = new HiddenMainForm();

			// select a bizarre place to put the form just in case it pops up for some reason
			var bounds = new Rectangle(0, 0, 0, 0);
			// The union of all screen bounds, shifted up and left by 100 pixels, puts the form
			// outside every monitor, even on multi-screen setups where the origin is not at the
			// top left.
			foreach (Screen screen in Screen.AllScreens)
			{
				bounds = Rectangle.Union(bounds, screen.Bounds);
			}
			form.Location = new Point(bounds.Left - 100, bounds.Top - 100);

			// respect the taskbar flag - this hides the form on all versions of windows, not just xp.
			form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			form.ShowInTaskbar = true;
			form.StartPosition = FormStartPosition.Manual;
			form.Size = new Size(1, 1);

			// remove the app window extended style
			int exStyle = NativeMethods.GetWindowLong(form.Handle, NativeMethods.GWLEXSTYLE);
			// Without the app-window style, Windows does not force a taskbar button for this tool
			// window even though ShowInTaskbar is true.
			exStyle &= ~(NativeMethods.WSEXAPPWINDOW);
			int val = NativeMethods.SetWindowLong(form.Handle, NativeMethods.GWLEXSTYLE, exStyle);
			// A return of zero can also mean the previous style was zero, so this message is only
			// a hint.
			if (val == 0)
			{
				Console.WriteLine("Failed to set window style!");
			}
            
            // Use the localized product name as the form title
            var sectionInfo = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORGeneral);
            form.Text = sectionInfo["productName"];
			return form;
		}

		/// <summary>
		/// Logs unknown exceptions that bubble to the top of the application.
		/// </summary>
		/// <remarks>
		/// There are situations that does not cause the application to silently close.
		/// This method will let the user know of unknown exceptions.
		/// </remarks>
		/// <param name="sender">the sender of the event</param>
		/// <param name="e">the exception arguments</param>
		internal static void LogUnhandledExceptionToEventLog(object sender, UnhandledExceptionEventArgs e)
		{
			// Catching all exceptions here is desired so that we make
			// sure that application that wants to handle the exception
			// gets a chance, but then logging is done in best effort manner.
			TraceApplicationException(e);
			try
			{
				// Checking for or creating an event source can need administrative rights; any
				// failure is swallowed below unless it is non-continuable.
				if (!EventLog.SourceExists(EventLogSource))
				{
					EventLog.CreateEventSource(EventLogSource, "Application");
				}

				var eventLog = new EventLog();
				eventLog.Source = EventLogSource;
				var ex = e.ExceptionObject as Exception;
				if (ex != null)
				{
					eventLog.WriteEntry(string.Format(CultureInfo.InvariantCulture, "An application error has occurred. {0}       Details:  {1}", ex.Message, ex), EventLogEntryType.Error);
				}
				else
				{
					eventLog.WriteEntry("Unknown application error has occurred. Review the appropriate log for details.", EventLogEntryType.Error);
				}
			}
			catch (Exception ex)
			{
				// Only errors judged non-continuable are rethrown; all others are dropped so that
				// logging never replaces the original failure.
				if (ExceptionAnalyzer.IsNonContinuableError(ex))
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Handles tracing.
		/// </summary>
		/// <param name="e">the exception arguments</param>
		private static void TraceApplicationException(UnhandledExceptionEventArgs e)
		{
			// Catching all exceptions here is desired so that we make
			// sure that application that wants to handle the exception
			// gets a chance, but then logging is done in best effort manner.
			try
			{
				// Logging may not be set up yet if the failure happened early in startup, so it is
				// initialized here on demand.
				if (!LoggerFactory.Initialized)
				{
					LoggerFactory.Initialize(BootstrapConfiguration.Instance.LogSettingFilePath, BootstrapConfiguration.Instance.UserBaseDirectory);
				}
				ILog landanorLog = LoggerFactory.GetLogger(LoggerType.General);
				landanorLog.Fatal("An unhandled exception is causing the application to close");
				landanorLog.Fatal(e.ExceptionObject);
			}
			catch (Exception ex)
			{
				if (ExceptionAnalyzer.IsNonContinuableError(ex))
				{
					throw;
				}
			}
		}

		#region Nested type: NativeMethods

		/// <summary>
		/// P/Invokes needed to set window style.
		/// </summary>
		internal static class NativeMethods
		{
			[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
            public static extern int SetWindowLong(IntPtr noHungarianhWnd, int noHungariannIndex, int noHungariandwNewLong);

			[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
            public static extern int GetWindowLong(IntPtr noHungarianhWnd, int noHungariannIndex);

			public static int WSEXAPPWINDOW = 0x00040000;
			public static int GWLEXSTYLE = -20;
		}

		#endregion
	};
}
