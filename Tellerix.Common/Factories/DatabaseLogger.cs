/*
 * Adapts a log4net logger to IDataInstrumentationProvider: executed commands go to debug with
 * elapsed time, failed commands and connections go to error with the exception, and
 * connection-opened events are ignored.
 */
using System;
using System.Globalization;
using log4net;
using Tellerix.Util.DB.Instrumentation;

namespace Tellerix.Common.Factories
{
	internal class DatabaseLogger : IDataInstrumentationProvider
	{
		private readonly ILog logger;

		public DatabaseLogger (ILog logger)
		{
			if ((object)logger == null)
				throw new ArgumentNullException ("logger");

			this.logger = logger;
		}

		#region IDataInstrumentationProvider Members

		public void FireCommandExecutedEvent (string command, DateTime time)
		{
			if (logger.IsDebugEnabled)
			{
				// Elapsed time uses local DateTime.Now, so the start time must also be local; a
				// start of 10:00:00.000 seen at 10:00:00.250 logs 250ms.
				TimeSpan ts = DateTime.Now - time;
				logger.DebugFormat ("Executing database query [{0}ms] {1}", ts.TotalMilliseconds, command);
			}
		}

		public void FireCommandFailedEvent (string command, string connectionString, Exception ex)
		{
			if (logger.IsErrorEnabled)
				logger.Error (string.Format (CultureInfo.InvariantCulture
					, "[Execution of Query FAILED] {0}", command)
					, ex);
		}

		public void FireConnectionFailedEvent (string connectionString, Exception ex)
		{
			if (logger.IsErrorEnabled)
				logger.Error (string.Format (CultureInfo.InvariantCulture
					, "[CONNECTION FAILED] {0}", connectionString)
					, ex);
		}

		public void FireCommandExecutedEvent (DateTime startTime)
		{
			// Reuses the main overload with empty command text, so only the timing is logged.
			FireCommandExecutedEvent (string.Empty, startTime);
		}

		public void FireConnectionOpenedEvent ()
		{
			// Ignore - cannot do anything with this at the moment
		}

		#endregion
	}
}
