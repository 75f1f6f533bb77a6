/*
 * Keeps one process-wide SQLiteDatabase behind a locked singleton. Initialize must run once with a
 * file path before either getter is used; it creates the folder and file if absent, clears the
 * read-only bit and builds the connection string. GetDatabase additionally refuses while Validated
 * is false, whereas GetInitializedDatabase skips that check. Uninitialize drops the instance and
 * empties the SQLite connection pools, after which Initialize may be called again.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Log = log4net.ILog;
using Tellerix.Common.Properties;
using Tellerix.Util.Common;
using Tellerix.Util.DB;
using Tellerix.Util.DB.Instrumentation;
using Tellerix.Util.DB.SqlLite;
using System.Data.SQLite;
using log4net;

namespace Tellerix.Common.Factories
{
	public sealed class DatabaseFactory
	{
		#region Fields

		/// <summary>
		/// Volatile because Initialized reads this reference without taking instanceLock.
		/// </summary>
		private static volatile DatabaseFactory instance;
		/// <summary>
		/// Starts true, so GetDatabase works straight after Initialize unless something sets
		/// Validated to false.
		/// </summary>
		private static bool validated = true;
		private static object instanceLock = new object();

		private SQLiteDatabase database;

		#endregion

		#region Constructor

		private DatabaseFactory (string databaseFilePath)
		{
			InitDatabase (databaseFilePath);
		}
		#endregion

		#region Properties

		public static bool Initialized
		{
			get { return instance.IsNotNull (); }
		}

        public static bool Validated
        {
            get { return validated; }
            set { validated = value; }
        }

		private SQLiteDatabase Database
		{
			get { return database; }
		}
		#endregion
		#region Public methods
		[SuppressMessage("Microsoft.Design", "CA1024", Justification = "Required as method as it can throw exceptions.")]
		public static Database GetDatabase ()
		{
			lock (instanceLock)
			{
				if (Validated == false)
					throw new InvalidOperationException (Resource.DatabaseFactoryNotValidated);

				return GetInitializedDatabase ();
			}
		}

		[SuppressMessage ("Microsoft.Design", "CA1024", Justification = "Required as method as it can throw exceptions.")]
		public static Database GetInitializedDatabase ()
		{
			lock (instanceLock)
			{
				if (!Initialized)
					throw new InvalidOperationException (Resource.InitializedNotCalled);

				return instance.Database;
			}
		}
		public static void Initialize (string databaseFilePath)
		{
			ErrorCheck.NotEmpty (databaseFilePath, "databaseFilePath");

			lock (instanceLock)
			{
				// A second Initialize throws rather than replacing the database; call Uninitialize
				// first to switch files.
				if (instance.IsNull ())
				{
					instance = new DatabaseFactory (databaseFilePath);
				}
				else
				{
					throw new InvalidOperationException (Resource.DatabaseFactoryAlreadyInitialized);
				}
			}
		}

		public static void Uninitialize()
		{
			lock (instanceLock)
			{
				if (instance.IsNotNull())
				{
					instance = null;
					// Pooling is enabled below, so pooled connections to the old file would
					// otherwise stay open after the instance is dropped.
					SQLiteConnection.ClearAllPools();
				}
			}
		}
		#endregion

		#region Private methods
		private void InitDatabase (string databaseFilePath)
		{
			Log logger = LoggerFactory.GetLogger (LoggerType.DBLayer);

			ErrorCheck.Assert (logger.IsNotNull (), "logger is null");

			logger.InfoFormat ("SQLite Version:{0}", SQLiteConnection.SQLiteVersion);

			if (!File.Exists (databaseFilePath))
			{
				string databaseFileFolder = Path.GetDirectoryName (databaseFilePath);
				if (!Directory.Exists (databaseFileFolder))
				{
					logger.InfoFormat ("Creating new database file directory: {0}", databaseFileFolder);

					Directory.CreateDirectory (databaseFileFolder);
				}

				logger.InfoFormat ("Creating new database file: {0}", databaseFilePath);

				SQLiteConnection.CreateFile (databaseFilePath);
			}
			else
			{
				// Remove the read only attribute.
				File.SetAttributes (databaseFilePath, File.GetAttributes (databaseFilePath) & ~FileAttributes.ReadOnly);
			}

			ErrorCheck.Assert (File.Exists (databaseFilePath), "Database file should exist by now");

			logger.InfoFormat ("Using database file: {0}", databaseFilePath);

			SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();

			builder.UseUTF16Encoding = true;
            builder.DataSource = databaseFilePath;
            // Full makes SQLite wait for data to reach disk on commit, trading speed for
            // durability.
            builder.SyncMode = SynchronizationModes.Full;
            // Added as a raw key because the builder has no typed property for it; DateTime values
            // read back are marked as UTC.
            builder.Add("DateTimeKind", DateTimeKind.Utc);
            builder.DefaultIsolationLevel = IsolationLevel.Serializable;
            builder.Pooling = true;

            logger.DebugFormat("Connection string for database: {0}", builder.ConnectionString);

			// The DatabaseLogger wraps the same DB-layer logger and implements the instrumentation
			// callbacks handed to SQLiteDatabase.
			this.database = new SQLiteDatabase(builder.ConnectionString, new DatabaseLogger (logger));
        }
		#endregion
	}
}
