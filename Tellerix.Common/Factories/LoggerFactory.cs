/*
 * Wraps log4net as a process-wide static factory. Initialize must run once before GetLogger or
 * GetLogFileName, which throw InvalidOperationException until it has. Initialize publishes
 * UserBaseDirectory as a global property, creates that directory, then loads and watches the XML
 * configuration. It then logs machine, OS, process, app domain and identity details through the
 * General logger. A fixed table maps LoggerType values to log4net logger names, falling back to
 * the lowercased enum name. A lock object and a volatile flag guard the Initialize and
 * Uninitialize transitions.
 */
namespace Tellerix.Common.Factories
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Security;
	using System.Security.Principal;
	using System.Threading;

	using log4net;
	using log4net.Appender;
	using log4net.Config;
	using log4net.Repository;
	using log4net.Repository.Hierarchy;

	using Tellerix.Common.Properties;
	using Tellerix.Util.Common;

	/// <summary>
	/// The logger factory.
	/// </summary>
	public static class LoggerFactory
	{
		#region Private Static Fields

		/// <summary>
		///  dictionary use to map LogType enums to log4net logger names
		/// </summary>
		private static Dictionary<LoggerType, string> loggerTypeNames
			= new Dictionary<LoggerType, string>
			  {
				  { LoggerType.OlAudit, "audit.client" },
				  { LoggerType.OlAuditCreate, "audit.client.create" },
				  { LoggerType.OlAuditUpdate, "audit.client.update" },
				  { LoggerType.OlAuditDelete, "audit.client.delete" },
				  { LoggerType.TellerixAudit, "audit.tellerix" },
				  { LoggerType.TellerixAuditCreate, "audit.tellerix.create" },
				  { LoggerType.TellerixAuditDelete, "audit.tellerix.delete" },
				  { LoggerType.TellerixAuditUpdate, "audit.tellerix.update" },
				  { LoggerType.PerformanceTellerixSession, "performance" },
			  };

		/// <summary>
		/// Dummy lock object.
		/// </summary>
		private static object dummyLockObject = new object();

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether initialized.
		/// </summary>
		public static bool Initialized
		{
			get
			{
				// Reads the volatile flag, so a change made under the lock in Initialize or
				// Uninitialize is seen by other threads without locking.
				return initialized;
			}
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// The get log file name.
		/// </summary>
		/// <param name="loggerType">
		/// The log type.
		/// </param>
		/// <returns>
		/// The file name.
		/// </returns>
		public static string GetLogFileName(LoggerType loggerType)
		{
			if (!Initialized)
			{
				throw new InvalidOperationException(Resource.InitializedNotCalled);
			}

			string fileName = null;
			ILoggerRepository repository = LogManager.GetRepository();

			if (repository != null)
			{
				Logger logger = repository.GetLogger(Getlog4netName(loggerType)) as Logger;

				if (logger != null)
				{
					// Only appenders attached directly to this logger are searched, not ones
					// inherited from parents such as the root, so the result stays null unless
					// this logger has its own file appender.
					foreach (IAppender appender in logger.Appenders)
					{
						FileAppender fileAppender = appender as FileAppender;
						if (fileAppender != null)
						{
							// The first FileAppender found wins; a RollingFileAppender derives
							// from FileAppender and matches as well.
							fileName = fileAppender.File;
							break;
						}
					}
				}
			}

			return fileName;
		}

		/// <summary>
		/// The get logger.
		/// </summary>
		/// <param name="loggerType">
		/// The logger type.
		/// </param>
		/// <returns>
		/// The get logger.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// </exception>
		public static ILog GetLogger(LoggerType loggerType)
		{
			if (Initialized == false)
			{
				throw new InvalidOperationException(Resource.InitializedNotCalled);
			}

			// LogManager returns a logger for any name, so a type with no configured logger still
			// yields a usable ILog.
			return LogManager.GetLogger(Getlog4netName(loggerType));
		}
		
		/// <summary>
		/// The initialize.
		/// </summary>
		/// <param name="logConfigurationFile">
		/// The log configuration file.
		/// </param>
		/// <param name="userBaseDirectory">
		/// The user base directory.
		/// </param>
		/// <exception cref="InvalidOperationException">
		/// </exception>
		/// <exception cref="FileNotFoundException">
		/// </exception>
		public static void Initialize(string logConfigurationFile, string userBaseDirectory)
		{
			ErrorCheck.NotEmpty(logConfigurationFile, "logConfigurationFile");
			ErrorCheck.NotEmpty(userBaseDirectory, "userBaseDirectory");

			// Checked before the lock, so a missing file throws FileNotFoundException even when
			// the factory is already initialized.
			if (!File.Exists(logConfigurationFile))
			{
				throw new FileNotFoundException(Resource.LogConfigurationFileIsNotFound, logConfigurationFile);
			}

			bool lockTaken = false;
			try
			{
				// Passing lockTaken lets the finally block release the monitor only if it was
				// actually acquired.
				Monitor.Enter(dummyLockObject, ref lockTaken);
				if (initialized == false)
				{
					// Set before ConfigureAndWatch so configuration read from the file can resolve
					// the property.
					log4net.GlobalContext.Properties["UserBaseDirectory"] = userBaseDirectory;
					if (!Directory.Exists(userBaseDirectory))
					{
						Directory.CreateDirectory(userBaseDirectory);
					}

					// ConfigureAndWatch also reloads the configuration whenever the file changes.
					XmlConfigurator.ConfigureAndWatch(new FileInfo(logConfigurationFile));
					// Must be set before TraceEnvironment, which calls GetLogger; that call throws
					// while the flag is false.
					initialized = true;
					TraceEnvironment();
				}
				else
				{
					// A second call throws even with identical arguments; Uninitialize must run
					// first.
					throw new InvalidOperationException(Resource.LoggerFactoryAlreadyInitialized);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(dummyLockObject);
				}
			}
		}
		
		/// <summary>
		/// Sets the logger options.
		/// </summary>
		/// <param name="maxLogFileSize">Max size of the log file.</param>
		/// <param name="maxNumberLogFiles">The max number log files.</param>
		public static void SetLoggerOptions(long maxLogFileSize, int maxNumberLogFiles)
		{
			// The cast assumes the default repository is a Hierarchy. There is no Initialized
			// check, so this acts on whatever repository currently exists.
			Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

			foreach (IAppender appender in hierarchy.Root.Appenders)
			{
				ConfigureRollingAppender(appender, maxLogFileSize, maxNumberLogFiles);
			}

			// Only loggers that exist now are updated. An appender shared by the root and a logger
			// is simply assigned the same values twice.
			foreach (Logger logger in hierarchy.GetCurrentLoggers())
			{
				foreach (IAppender appender in logger.Appenders)
				{
					ConfigureRollingAppender(appender, maxLogFileSize, maxNumberLogFiles);
				}
			}
		}

		/// <summary>
		/// The uninitialize.
		/// </summary>
		public static void Uninitialize()
		{
			// The unlocked check skips locking when nothing is initialized. The check is repeated
			// under the lock so that concurrent calls shut down only once. Afterwards Initialize
			// may be called again.
			if (initialized)
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(dummyLockObject, ref lockTaken);
					if (initialized)
					{
						LogManager.Shutdown();
						initialized = false;
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(dummyLockObject);
					}
				}
			}
		}

		#endregion

		#region Methods

		[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Need small characters in code")]
		private static string Getlog4netName(LoggerType loggerType)
		{
			string log4netName = null;

			// parse log type
			loggerTypeNames.TryGetValue(loggerType, out log4netName);

			// if that did not work just do a tolower
			if (string.IsNullOrEmpty(log4netName))
			{
				// For example, a type missing from the table, such as LoggerType.General, becomes
				// "general".
				log4netName = loggerType.ToString().ToLowerInvariant();
			}

			return log4netName;
		}

		private static void TraceEnvironment()
		{
			// Nothing is written unless Info is enabled for the General logger.
			ILog logger = GetLogger(LoggerType.General);
			if (logger.IsInfoEnabled)
			{
				logger.Info(Resource.LogStartSeperator);
				logger.InfoFormat(Resource.MachineNameTraceString, ExecWithSecurityHandling(() => Environment.MachineName));
				logger.InfoFormat(Resource.OSVersionTraceString, ExecWithSecurityHandling(() => Environment.OSVersion.ToString()));
				logger.InfoFormat(Resource.ProcessIdTraceString, ExecWithSecurityHandling(() => System.Diagnostics.Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture)));
				// Not wrapped in ExecWithSecurityHandling, so any exception here propagates.
				logger.InfoFormat(Resource.AppDomainNameTraceString, AppDomain.CurrentDomain.FriendlyName);
				logger.InfoFormat(
					Resource.WindowsIdentityTraceString,
					ExecWithSecurityHandling(
						() =>
						{
							WindowsIdentity wid = WindowsIdentity.GetCurrent();
							// A null identity is logged as the unknown-identity text instead of
							// the name and administrator flag.
							if (wid != null)
							{
								WindowsPrincipal wip = new WindowsPrincipal(wid);
								return string.Format(
									CultureInfo.InvariantCulture,
									Resource.WindowsIdentityIsAdminTraceString,
									wid.Name, wip.IsInRole(WindowsBuiltInRole.Administrator));
							}

							return Resource.WindowsIdentityUnknownTraceString;
						}));
			}
		}


		/// <summary>
		/// Only SecurityException becomes the permission-denied text. Any other exception escapes
		/// TraceEnvironment and Initialize after the initialized flag is already set.
		/// </summary>
		private static string ExecWithSecurityHandling(Func<string> func)
		{
			try
			{
				return func();
			}
			catch (SecurityException)
			{
				// if security excepion just return permission denied string
				return Resource.PermissionDenied;
			}
		}

		private static void ConfigureRollingAppender(IAppender appender, long maxSize, int maxFiles)
		{
			ErrorCheck.NotNull(appender, "appender");
			RollingFileAppender rollingAppender = appender as RollingFileAppender;

			// Appenders that are not rolling file appenders are left unchanged.
			if (rollingAppender == null)
			{
				return;
			}

			rollingAppender.MaxFileSize = maxSize;
			// MaxSizeRollBackups caps how many rolled-over backup files are kept.
			rollingAppender.MaxSizeRollBackups = maxFiles;
		}

		#endregion

		/// <summary>
		/// Initialized flag
		/// </summary>
		private static volatile bool initialized = false;
	}
}
