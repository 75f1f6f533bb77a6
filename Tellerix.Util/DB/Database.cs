/*
 * Base class that builds text commands and runs them through a single Execute path. That path
 * picks a connection, runs the command, reports to an optional instrumentation provider and
 * disposes what it owns. Connections come from GetConnection: a fresh open connection per call
 * without an ambient transaction, or a per-transaction connection kept in a locked dictionary and
 * disposed by the transaction's completion handler. Readers are the one result that outlives the
 * call; outside a transaction the reader itself closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Transactions;
using Tellerix.Util.DB.Instrumentation;

namespace Tellerix.Util.DB
{
    /// <summary>
    /// Runs commands against one database. Inside an ambient transaction every command uses the one
    /// connection enlisted in that transaction (two connections in one transaction would lock each
    /// other); that connection closes when the transaction completes. Otherwise each call opens its
    /// own connection.
    /// </summary>
    public abstract class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory factory;
        private readonly IDataInstrumentationProvider instrumentation;
        /// <summary>
        /// Maps each live ambient transaction to its connection. It is shared between threads, so
        /// every read and write takes a lock on the dictionary itself, and entries leave only
        /// through the completion handler.
        /// </summary>
        private readonly Dictionary<Transaction, DbConnection> transactionConnections = new Dictionary<Transaction, DbConnection>();

        protected Database(string connectionString, DbProviderFactory factory, IDataInstrumentationProvider instrumentation)
        {
            // A null or empty string throws ArgumentNullException; instrumentation may be null,
            // which turns reporting off.
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException("connectionString");
            this.connectionString = connectionString;
            this.factory = factory;
            this.instrumentation = instrumentation;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            DbCommand command = factory.CreateCommand();
            command.CommandText = query;
            command.CommandType = CommandType.Text;
            return command;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            command.Parameters.Add(parameter);
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            return Execute(command, (c, owned) => c.ExecuteNonQuery());
        }

        public object ExecuteScalar(DbCommand command)
        {
            return Execute(command, (c, owned) => c.ExecuteScalar());
        }

        /// <summary>Outside a transaction, closing the reader closes its connection.</summary>
        public IDataReader ExecuteReader(DbCommand command)
        {
            return Execute(command, (c, owned) => c.ExecuteReader(owned ? CommandBehavior.CloseConnection : CommandBehavior.Default));
        }

        private T Execute<T>(DbCommand command, Func<DbCommand, bool, T> run)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            // The start time is taken before the connection is fetched, so the time passed to the
            // executed event also covers opening the connection.
            DateTime start = DateTime.Now;
            bool owned;
            DbConnection connection = GetConnection(out owned);
            bool keepOpen = false;
            try
            {
                command.Connection = connection;
                T result = run(command, owned);
                // A reader still needs its connection after Execute returns, so it is not disposed
                // here; outside a transaction, CloseConnection hands that job to the reader.
                keepOpen = result is IDataReader;
                if (instrumentation != null)
                    instrumentation.FireCommandExecutedEvent(command.CommandText, start);
                return result;
            }
            catch (Exception ex)
            {
                // Failures are reported with the command text and connection string, then rethrown
                // unchanged.
                if (instrumentation != null)
                    instrumentation.FireCommandFailedEvent(command.CommandText, connectionString, ex);
                throw;
            }
            finally
            {
                // Only owned connections are disposed here; a transaction's connection stays open
                // for later commands until the transaction completes.
                if (owned && !keepOpen)
                    connection.Dispose();
            }
        }

        private DbConnection GetConnection(out bool owned)
        {
            Transaction transaction = Transaction.Current;
            // owned is true exactly when there is no ambient transaction; the caller uses it both
            // to decide disposal and to choose the reader's behaviour.
            owned = transaction == null;
            if (owned)
                return OpenConnection();
            lock (transactionConnections)
            {
                DbConnection connection;
                if (!transactionConnections.TryGetValue(transaction, out connection))
                {
                    connection = OpenConnection();
                    transactionConnections.Add(transaction, connection);
                    // The handler captures this transaction and connection and runs when the
                    // transaction commits or aborts; it drops the entry under the lock and
                    // disposes the connection outside it.
                    transaction.TransactionCompleted += (sender, e) =>
                    {
                        lock (transactionConnections)
                            transactionConnections.Remove(transaction);
                        connection.Dispose();
                    };
                }
                return connection;
            }
        }

        private DbConnection OpenConnection()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                // A connection that fails to open is disposed before the failure is reported and
                // rethrown, so callers never receive an unopened connection.
                connection.Dispose();
                if (instrumentation != null)
                    instrumentation.FireConnectionFailedEvent(connectionString, ex);
                throw;
            }
            if (instrumentation != null)
                instrumentation.FireConnectionOpenedEvent();
            return connection;
        }
    }
}
