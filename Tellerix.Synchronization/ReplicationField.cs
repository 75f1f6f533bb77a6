using System;
using System.Data;
using System.Globalization;
using Tellerix.Server;
using Tellerix.Util.Common;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// This class holds all of the information needed to represent a column in a replication db table.  We can't
    /// use System.Data.DataColumn because we can't (easily) clone it without the row collection it belongs to, so we have this instead.
    /// The Name should match the Tellerix.Server.Fields.cs file (which is generated from the spec), with the only exception being the
    /// RecordId property, since we have that one by default and don't need that to be passed in.
    /// </summary>
    public class ReplicationField
    {
        /// <summary>
        /// Constructor that allows for the simple creation of ReplicationField's with getters for all of the classes members.  The Name
        /// should match the Tellerix.Server.Fields.cs file (which is generated from the spec), with the only exception being the
        /// RecordId property, since we have that one by default and don't need that to be passed in.
        /// </summary>
        /// <param name="name">Name of the field</param>
        /// <param name="dotNetDataType">The .NET type of the field.</param>
        public ReplicationField(string name, Type dotNetDataType)
            : this(name, dotNetDataType, false, false, false)
        {
        }

        /// <summary>
        /// Constructor that allows for the simple creation of ReplicationField's with getters for all of the classes members.  The Name
        /// should match the Tellerix.Server.Fields.cs file (which is generated from the spec), with the only exception being the
        /// RecordId property, since we have that one by default and don't need that to be passed in.
        /// </summary>
        /// <param name="name">Name of the field</param>
        /// <param name="dotNetDataType">The .NET type of the field.</param>
        /// <param name="isUnique">Whether the column is unique, as in a primary key</param>
        /// <param name="allowNull">Whether null can be placed in the column</param>
        /// <param name="isIndexed">If true, this column is indexed by a non-unique index.</param>
        public ReplicationField(string name, Type dotNetDataType, bool isUnique, bool allowNull, bool isIndexed)
        {
            // Rejecting an empty name here matters because the name is spliced directly into
            // CREATE TABLE, SELECT and INSERT text and into the parameter name, so an empty name
            // would yield invalid SQL.
            ErrorCheck.NotEmpty(name, "name");
            ErrorCheck.NotNull(dotNetDataType, "dotNetDataType");

            // None of the properties have public setters, so a field is fixed once built; the
            // persistence class builds its table and prepared commands from these values only
            // once.
            Name = name;
            NetType = dotNetDataType;
            IsUnique = isUnique;
            AllowNull = allowNull;
            // IsIndexed is stored even when IsUnique is true, but index creation only picks up
            // columns that are indexed and not unique.
            IsIndexed = isIndexed;
            
            // lookup the enum which specifies how to save this in the database.  each database provider may have its own set of types, so we
            // defer the actual type of the parameter to the save method.  note that only strings, TellerixRecordIds, DateTimes, and bools are supported
            DatabaseType = DetermineDbType(dotNetDataType);
            
            // The parameter name is "@" plus the field name, for example "Name" becomes "@Name";
            // the insert command looks up its parameters by this exact string, so the two must
            // stay in step.
            ParameterName = string.Format(CultureInfo.InvariantCulture, "@{0}", name);
        }

        /// <summary>
        /// Maps the .NET type of a field to the database parameter type used to store it.
        /// </summary>
        /// <param name="dotNetDataType">the dot net data type</param>
        /// <returns>the database parameter type of the appropriate type</returns>
        private static System.Data.DbType DetermineDbType(Type dotNetDataType)
        {
            // Types are compared exactly, so a nullable DateTime or nullable bool does not match
            // and falls through to the exception.
            if (dotNetDataType == typeof(DateTime))
            {
                return System.Data.DbType.DateTime;
            }

            if (dotNetDataType == typeof(Boolean))
            {
                return System.Data.DbType.Boolean;
            }

            // TellerixRecordId is stored as text, the same as string, which is why reads rebuild it
            // from the string form.
            if (dotNetDataType == typeof(string) || dotNetDataType == typeof(TellerixRecordId))
            {
                return System.Data.DbType.String;
            }

            // The message leaves out bool, but Boolean is accepted above.
            throw new NotSupportedException("Only strings, datetime, and TellerixRecordId are supported at this time.");
        }

        /// <summary>
        /// The name of the column (case sensitive)
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Calculated by adding in the "@" sign
        /// </summary>
        public string ParameterName { get; private set; }

        /// <summary>
        /// If this column has a set database type, this property will specify which of the enum values the class it is.  Valid types
        /// can be found at http://msdn.microsoft.com/en-us/library/system.data.dbtype.aspx
        /// </summary>
        public System.Data.DbType DatabaseType { get; private set; }

        /// <summary>
        /// Specifies the .NET type for this field.
        /// </summary>
        public Type NetType { get; private set; }

        /// <summary>
        /// Default is false.  When true, null values are allowed.
        /// </summary>
        public bool AllowNull { get; private set; }

        /// <summary>
        /// Default is false.  When true, only one of each each values is allowed (e.g. primary key).  Also means values are indexed.
        /// </summary>
        public bool IsUnique { get; private set; }

        /// <summary>
        /// Default is false.  When true, indexes are created on the field (every value in a field will be indexed).  If IsUnique is true, then
        /// this value is ignored as indexes are defaulted on anyway.
        /// </summary>
        public bool IsIndexed { get; private set; }
    }
}
