using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tellerix.Common;
using Tellerix.Util.Common;

namespace Tellerix.Server
{
    /// <summary>
    /// Records of a query; enumerating fetches the further pages from the server. Count is the
    /// server's total.
    /// </summary>
    public interface IQueryResultCollection<T> : IEnumerable<T>
    {
        int Count { get; }
    }

    public interface ITellerixTask : ITellerixRecord, IFieldValueStore, IFormattable, ITask
    {
    }

    /// <summary>
    /// The server's values of the RecurrenceType field; member names are stored as they are.
    /// </summary>
    public enum TellerixPatternType
    {
        RecursDaily,
        RecursEveryWeekday,
        RecursMonthly,
        RecursMonthlyNth,
        RecursWeekly,
        RecursYearly,
        RecursYearlyNth
    }

    /// <summary>
    /// The server's RecurrenceDayOfWeekMask bits, one per day starting with Sunday.
    /// </summary>
    [Flags]
    public enum TellerixDayofWeekMask
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        Weekday = Monday | Tuesday | Wednesday | Thursday | Friday
    }

    /// <summary>
    /// The server's RecurrenceInstance values; the number is the week of the month.
    /// </summary>
    public enum TellerixInstanceIndex
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5
    }

    /// <summary>
    /// Outcome of one create, update or delete on the server: a failure carries at least one
    /// error, a success none.
    /// </summary>
    public sealed class TellerixCudResult
    {
        private readonly ReadOnlyCollection<Exception> errors;

        public TellerixCudResult(OperationType operationType, bool success, TellerixRecordId id, params Exception[] errors)
        {
            ErrorCheck.NotNull(errors, "errors");
            if (success == (errors.Length != 0))
            {
                throw new ArgumentException("A failed operation needs errors and a successful one has none");
            }
            this.errors = new ReadOnlyCollection<Exception>(errors);
            OperationType = operationType;
            Success = success;
            Id = id;
        }

        public OperationType OperationType { get; private set; }

        public bool Success { get; private set; }

        public TellerixRecordId Id { get; private set; }

        public IList<Exception> GetErrors()
        {
            return errors;
        }
    }

    /// <summary>
    /// One command of a LandanorCommand batch. IfModifiedBefore, when set, makes the server skip
    /// a record changed after that time.
    /// </summary>
    public class TellerixCommand
    {
        public TellerixCommandType CommandType { get; set; }

        public ITellerixRecord Record { get; set; }

        public DateTime? IfModifiedBefore { get; set; }
    }

    public class TellerixSessionLogOnEventArgs : EventArgs
    {
        public TellerixSessionLogOnEventArgs(Uri serverUrl)
        {
            ServerUrl = serverUrl;
        }

        public Uri ServerUrl { get; private set; }
    }

    public static class TellerixConstants
    {
        /// <summary>
        /// Field names of the server API.
        /// </summary>
        public static class ApiData
        {
            public const string IsPrivate = "IsPrivate";
        }
    }
}
