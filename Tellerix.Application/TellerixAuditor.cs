using System.Diagnostics.CodeAnalysis;
using log4net;
using Tellerix.Common.Factories;
using Tellerix.Server;
using Tellerix.Util.Common;

namespace Tellerix.Application
{
	/// <summary>
	/// Handle all logging events from the session
	/// </summary>
	internal sealed class TellerixAuditor
	{
		/// <summary>
		/// Adds event handlers to the session and creates the loggers
		/// </summary>
		/// <param name="session"> This should be an instance of ITellerixSession </param>
		public TellerixAuditor(ITellerixSession session)
		{
			// Without this check a null session would fail on the first handler subscription below
			// with a less descriptive error.
			ErrorCheck.NotNull(session, "session");
			// The auditor stays reachable through these subscriptions for as long as the session
			// lives, since no handler is ever removed.
			session.CreatedEvent += CreatedEvent;
			session.UpdatedEvent += UpdatedEvent;
			session.DeletedEvent += DeletedEvent;
			session.AppliedLandanorCommandEvent += AppliedLandanorCommandEvent;
			loggerCreate = LoggerFactory.GetLogger(LoggerType.TellerixAuditCreate);
			loggerUpdate = LoggerFactory.GetLogger(LoggerType.TellerixAuditUpdate);
			loggerDelete = LoggerFactory.GetLogger(LoggerType.TellerixAuditDelete);
		}

		/// <summary>
		/// Logs successful Delete events
		/// </summary>
		/// <param name="sender"> Sender of the TellerixSessionDeleteReturnedEventArgs, should be a Connector </param>
		/// <param name="e"> This should be an instance of TellerixSessionDeleteReturnedEventArgs </param>
		private void DeletedEvent(object sender, TellerixSessionDeleteReturnedEventArgs e)
		{
			// This check is for performance since all these for loops might take quite some time!
			if (loggerDelete.IsInfoEnabled)
			{
				// Log successes
				foreach (TellerixCudResult cudResult in e.DeleteResults)
				{
					if (cudResult.Success)
					{
						loggerDelete.InfoFormat("{0}", cudResult.Id);
					}
				}
			}
		}

		/// <summary>
		/// Logs successful Update events
		/// </summary>
		/// <param name="sender"> Sender of the TellerixSessionUpdateReturnedEventArgs, should be a Connector </param>
		/// <param name="e"> This should be an instance of TellerixSessionUpdateReturnedEventArgs </param>
		private void UpdatedEvent(object sender, TellerixSessionUpdateReturnedEventArgs e)
		{
			// This check is for performance since all these for loops might take quite some time
			if (loggerUpdate.IsInfoEnabled)
			{
				// Records and Results are matched by position, so Results must hold at least as
				// many entries as Records or the indexing throws.
				int idx = 0;
				foreach (ITellerixRecord sendingRecord in e.Records)
				{
					// Log successes
					if (e.Results[idx].Success)
					{
						// Only the ID of each successful result is logged after the record; failed
						// entries are skipped without a log line.
						loggerUpdate.InfoFormat("{0:x8} {1}", sendingRecord, e.Results[idx].Id);
					}

					// The index advances for failed results too, keeping it aligned with the
					// current record.
					idx++;
				}
			}
		}

		/// <summary>
		/// Logs successful create events.
		/// </summary>
		/// <param name="sender"> Sender of the TellerixSessionCreateReturnedEventArgs, should be a Connector </param>
		/// <param name="e"> This should be an instance of TellerixSessionCreateReturnedEventArgs </param>
		private void CreatedEvent(object sender, TellerixSessionCreateReturnedEventArgs e)
		{
			// This check is for performance since all these for loops might take quite some time!
			if (loggerCreate.IsInfoEnabled)
			{
				// Records and Results are matched by position, so Results must hold at least as
				// many entries as Records or the indexing throws.
				int idx = 0;
				foreach (ITellerixRecord sendingRecord in e.Records)
				{
					// Log successes
					if (e.Results[idx].Success)
					{
						loggerCreate.InfoFormat("{0:x8} {1}", sendingRecord, e.Results[idx].Id);
					}

					idx++;
				}
			}
		}

		/// <summary>
		/// Logs successful create, update and delete commands.
		/// </summary>
		/// <param name="sender"> Sender of the TellerixSessionAppliedLandanorCommandEventArgs, should be a Connector </param>
		/// <param name="e"> This should be an instance of TellerixSessionAppliedLandanorCommandEventArgs </param>
		private void AppliedLandanorCommandEvent(object sender, TellerixSessionAppliedLandanorCommandEventArgs e)
		{
			// This check is for performance since all these for loops might take quite some time!
			if (!loggerCreate.IsInfoEnabled && !loggerUpdate.IsInfoEnabled && !loggerDelete.IsInfoEnabled)
			{
				// The loop is skipped only when all three loggers are disabled; each case below
				// still checks its own logger.
				return;
			}

			// Commands and CommandResults are matched by position, so the index must advance for
			// every command, including failed ones.
			int idx = 0;
			foreach (TellerixCommand command in e.Commands)
			{
				// Log successes
				if (e.CommandResults[idx].Result.Success)
				{
					// Command types other than Create, Update and Delete fall through the switch
					// and are not logged.
					switch (command.CommandType)
					{
						case TellerixCommandType.Create:
							if (loggerCreate.IsInfoEnabled)
							{
								loggerCreate.InfoFormat("{0:x8} {1}", command.Record.ToString(), e.CommandResults[idx].Result.Id);
							}
							break;
						case TellerixCommandType.Update:
							if (loggerUpdate.IsInfoEnabled)
							{
								loggerUpdate.InfoFormat("{0:x8} {1}", command.Record.ToString(), e.CommandResults[idx].Result.Id);
							}
							break;
						case TellerixCommandType.Delete:
							if (loggerDelete.IsInfoEnabled)
							{
								// Deletes log only the record ID, matching the format used by the
								// delete-only handler.
								loggerDelete.InfoFormat("{0}", command.Record.Id);
							}
							break;
					}
				}
				idx++;
			}
		}

		/// <summary>
		/// Allows for logging of creates
		/// </summary>
		private readonly ILog loggerCreate;

		/// <summary>
		/// Allows for logging of deletes
		/// </summary>
		private readonly ILog loggerDelete;

		/// <summary>
		/// Allows for logging of updates
		/// </summary>
		private readonly ILog loggerUpdate;
	}
}
