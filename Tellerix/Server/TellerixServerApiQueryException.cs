/*
 * Adds a row and a column to the server exception. Both are integers set once in the constructors
 * and read through Row and Column. The overloads that take an exception code also take the
 * position. The others leave both at 0. GetObjectData and the protected serialization constructor
 * must use the same key names, "row" and "column", or a round trip loses the position.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using Tellerix.Server.Partner;


namespace Tellerix.Server
{

	[Serializable]
    public class TellerixServerApiQueryException : TellerixServerException
	{
        private readonly int row;
        private readonly int column;

        public TellerixServerApiQueryException()
        {
        }

        public TellerixServerApiQueryException(string message)
            : base(message)
        {
        }

        public TellerixServerApiQueryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public TellerixServerApiQueryException(ExceptionCode exceptionCode, int row, int column)
            : base(exceptionCode)
        {
            this.row = row;
            this.column = column;
        }

        public TellerixServerApiQueryException(string message, ExceptionCode exceptionCode, int row, int column) : base(message, exceptionCode)
        {
            this.row = row;
            this.column = column;
        }

        public TellerixServerApiQueryException(string message, Exception innerException, ExceptionCode exceptionCode, int row, int column) : base(message, innerException, exceptionCode)
        {
            this.row = row;
            this.column = column;
        }

        protected TellerixServerApiQueryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // GetInt32 throws if either key is absent, so serialized data without these entries
            // cannot be restored through this constructor.
            row = info.GetInt32("row");
            column = info.GetInt32("column");
        }

        public int Row
        {
            get { return row; }
        }

        public int Column
        {
            get { return column; }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first. Only the key names matter when reading back, not the
            // order of the AddValue calls.
            base.GetObjectData(info, context);
            info.AddValue("row", row);
            info.AddValue("column", column);
        }
    }
}
