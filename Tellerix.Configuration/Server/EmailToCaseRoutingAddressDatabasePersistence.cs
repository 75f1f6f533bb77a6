/*
 * Stores email-to-case routing addresses in two SQLite tables: one row per address, plus one row
 * per from-address filter linked to its address through ratId. The constructor prepares every
 * command and creates any missing tables. The getter joins the tables and rebuilds each address
 * with its array of filters. The setter wipes both tables and rewrites them in a transaction,
 * numbering addresses from 1. After Dispose releases the commands, both the getter and the setter
 * throw ObjectDisposedException.
 */
namespace Tellerix.Configuration.Server
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.Common;
  using System.Globalization;
  using System.Linq;
  using System.Transactions;

  using Tellerix.Common.Configuration;
  using Tellerix.Common.Factories;
  using Tellerix.Util.Common;
  using Tellerix.Util.DB;
  using Tellerix.Util.DB.SqlLite;

  public sealed class EmailToCaseRoutingAddressDatabasePersistence :
    IEmailToCaseRoutingAddressDatabasePersistence, IDisposable
  {
    public const string RoutingAddressTable = "RoutingAddress";
    public const string RoutingAddressFilterTable = "RoutingAddressFilter";
    private const string PkColumn = "id";
    private const string RatNameColumn = "name";
    private const string RatEmailAddressColumn = "emailAddress";
    private const string RaftFilterColumn = "filter";
    private const string RaftRoutingAddressTableIdColumn = "ratId";

    /// <summary>
    /// Commands are built once in CreateCommands and reused, and the insert commands have their
    /// parameter values rebound for every row.
    /// </summary>
    private DbCommand selectRoutingAddressesCommand;
    private DbCommand createRoutingAddressTableCommand;
    private DbCommand createRoutingAddressFilterTableCommand;
    private DbCommand deleteAllFromRoutingAddress;
    private DbCommand deleteAllFromRoutingAddressFilter;
    private DbCommand insertRoutingAddress;
    private DbCommand insertRoutingAddressFilter;

    private bool disposed;

    public EmailToCaseRoutingAddressDatabasePersistence()
    {
      // CreateCommands must run first because CreateTables executes the create-table commands that
      // it builds.
      this.CreateCommands();
      this.CreateTables();
    }

    public IList<IEmailToCaseRoutingAddress> EmailToCaseRoutingAddresses
    {
      get
      {
        this.CheckObjectDisposed();

        var database = DatabaseFactory.GetDatabase();

        // Rows are collected in a dictionary keyed by routing address id so that each address object
        // is created once and its filters are appended as further rows arrive.
        IDictionary<int, IEmailToCaseRoutingAddress> list = new Dictionary<int, IEmailToCaseRoutingAddress>();
        // The left outer join yields one row per address-filter pair. An address with no filters
        // yields one row with a null filter. The dictionary merge handles the rows in whatever
        // order they arrive.
        using (var reader = database.ExecuteReader(this.selectRoutingAddressesCommand))
        {
          while (reader.Read())
          {
            var r = reader;

            // Worked example: address 1 with filters "a" and "b" produces two rows. The first row
            // creates the address with ["a"], and the second copies that array and appends "b" to
            // give ["a", "b"].
            var id = r.GetInt32(r.GetOrdinal(PkColumn));
            IEmailToCaseRoutingAddress address;
            if (list.Keys.Contains(id))
            {
              address = list[id];
              // The filter column is declared not null, so a null filter appears only for an
              // address with no filter rows. This branch therefore never receives a null array.
              IList<string> temp = new List<string>(address.fromAddressFilter) { r.GetString(r.GetOrdinal(RaftFilterColumn)) };
              address.fromAddressFilter = temp.ToArray();
            }
            else
            {
              address = new EmailToCaseRoutingAddress
              {
              name = r.GetString(r.GetOrdinal(RatNameColumn)),
              emailAddress = r.GetString(r.GetOrdinal(RatEmailAddressColumn)),
              fromAddressFilter = r.IsDBNull(r.GetOrdinal(RaftFilterColumn)) ? null : new[] { r.GetString(r.GetOrdinal(RaftFilterColumn)) }
              };
              list.Add(id, address);
          }
        }
        }

        // An empty table gives null rather than an empty list.
        return list.Values.Count < 1 ? null : list.Values.ToList();
      }
    }

    public void SetEmailToCaseRoutingAddresses(IList<IEmailToCaseRoutingAddress> addresses)
    {
      this.CheckObjectDisposed();

      var database = DatabaseFactory.GetDatabase();

      // IDs are assigned in list order starting at 1. The same id ties each address row to its
      // filter rows.
      var id = 1;

      // A Required scope joins any transaction the caller already has, so the deletes and inserts
      // commit or roll back together with the caller's work.
      using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
      {
      // Start with a clean state.
        database.ExecuteNonQuery(this.deleteAllFromRoutingAddress);
        database.ExecuteNonQuery(this.deleteAllFromRoutingAddressFilter);

        if (addresses != null)
        {
      foreach (var address in addresses)
      {
        // RoutingAddress
              this.insertRoutingAddress.Parameters["@id"].Value = id;
              this.insertRoutingAddress.Parameters["@name"].Value = address.name;
              this.insertRoutingAddress.Parameters["@email"].Value = address.emailAddress;
              database.ExecuteNonQuery(this.insertRoutingAddress);

        // RoutingAddressFilter
        if (address.fromAddressFilter != null)
        {
          foreach (var filter in address.fromAddressFilter)
          {
                  // No id is supplied for filter rows, so SQLite assigns their integer primary key
                  // itself.
                  this.insertRoutingAddressFilter.Parameters["@filter"].Value = filter;
                  this.insertRoutingAddressFilter.Parameters["@ratId"].Value = id;
                  database.ExecuteNonQuery(this.insertRoutingAddressFilter);
                }
              }

              id++;
            }
          }

        scope.Complete();
    }
    }

    /// <summary>
    /// DisposeCommand nulls each field, so a second call to Dispose skips every command.
    /// </summary>
    public void Dispose()
    {
      DisposeCommand(ref this.selectRoutingAddressesCommand);
      DisposeCommand(ref this.createRoutingAddressTableCommand);
      DisposeCommand(ref this.createRoutingAddressFilterTableCommand);
      DisposeCommand(ref this.deleteAllFromRoutingAddress);
      DisposeCommand(ref this.deleteAllFromRoutingAddressFilter);
      DisposeCommand(ref this.insertRoutingAddress);
      DisposeCommand(ref this.insertRoutingAddressFilter);

      this.disposed = true;

      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The field is passed by ref so that the field itself, and not a copy, gets set to null.
    /// </summary>
    private static void DisposeCommand(ref DbCommand command)
    {
      if (command != null)
      {
        command.Dispose();
        command = null;
      }
    }

    private void CreateCommands()
    {
      var database = DatabaseFactory.GetDatabase();
      // This expands to "select RoutingAddress.id, RoutingAddress.name,
      // RoutingAddress.emailAddress, RoutingAddressFilter.filter from RoutingAddress left outer
      // join RoutingAddressFilter on RoutingAddress.id = RoutingAddressFilter.ratId".
      this.selectRoutingAddressesCommand = database.GetSqlStringCommand(
        string.Format(
          CultureInfo.InvariantCulture,
          "select {0}.{2}, {0}.{3}, {0}.{4}, {1}.{5} " +
          "from {0} left outer join {1} " +
          "on {0}.{2} = {1}.{6}",
          RoutingAddressTable,
          RoutingAddressFilterTable,
          PkColumn,
          RatNameColumn,
          RatEmailAddressColumn,
          RaftFilterColumn,
          RaftRoutingAddressTableIdColumn));

      this.createRoutingAddressTableCommand = database.GetSqlStringCommand(
        string.Format(
          CultureInfo.InvariantCulture,
          "create table if not exists {0} ({1} integer primary key not null, {2} text not null, {3} text not null)",
          RoutingAddressTable,
          PkColumn,
          RatNameColumn,
          RatEmailAddressColumn));

      // ratId is not declared as a foreign key. The link to RoutingAddress exists only through the
      // ids the setter writes.
      this.createRoutingAddressFilterTableCommand = database.GetSqlStringCommand(
        string.Format(
          CultureInfo.InvariantCulture,
          "create table if not exists {0} ({1} integer primary key not null, {2} integer not null, {3} text not null)",
          RoutingAddressFilterTable,
          PkColumn,
          RaftRoutingAddressTableIdColumn,
          RaftFilterColumn));

      this.deleteAllFromRoutingAddress = database.GetSqlStringCommand(
        string.Format(CultureInfo.InvariantCulture, "delete from {0}", RoutingAddressTable));

      this.deleteAllFromRoutingAddressFilter = database.GetSqlStringCommand(
        string.Format(CultureInfo.InvariantCulture, "delete from {0}", RoutingAddressFilterTable));

      this.insertRoutingAddress = database.GetSqlStringCommand(
        string.Format(
          CultureInfo.InvariantCulture,
          "insert into {0} ({1},{2},{3}) values(@id, @name, @email)",
          RoutingAddressTable,
          PkColumn,
          RatNameColumn,
          RatEmailAddressColumn));

      database.AddInParameter(this.insertRoutingAddress, "@id", DbType.Int32);
      database.AddInParameter(this.insertRoutingAddress, "@name", DbType.String);
      database.AddInParameter(this.insertRoutingAddress, "@email", DbType.String);

      this.insertRoutingAddressFilter = database.GetSqlStringCommand(
        string.Format(
          CultureInfo.InvariantCulture,
          "insert into {0} ({1},{2}) values(@filter, @ratId)",
          RoutingAddressFilterTable,
          RaftFilterColumn,
          RaftRoutingAddressTableIdColumn));

      database.AddInParameter(this.insertRoutingAddressFilter, "@filter", DbType.String);

      // Casting to the right data type as int vs Int64 will cause issues with SQLite
      database.AddInParameter(this.insertRoutingAddressFilter, "@ratId", DbType.Int32);
    }

    private void CreateTables()
    {
      // TableExists is only on SQLiteDatabase, so the factory's database must be that type for
      // these checks to run.
      var sql = DatabaseFactory.GetDatabase() as SQLiteDatabase;
      ErrorCheck.Assert(sql != null, "Database can't be null after cast.");

      if (!sql.TableExists(RoutingAddressTable))
      {
        sql.ExecuteNonQuery(this.createRoutingAddressTableCommand);
      }

      if (!sql.TableExists(RoutingAddressFilterTable))
      {
        sql.ExecuteNonQuery(this.createRoutingAddressFilterTableCommand);
      }
    }

    private void CheckObjectDisposed()
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException("EmailToCaseRoutingAddressDatabasePersistence");
      }
    }
  }
}
