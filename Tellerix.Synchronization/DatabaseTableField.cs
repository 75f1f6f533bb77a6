namespace Tellerix.Synchronization
{
    using System;
    using System.Data;
    using System.Globalization;

    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;

    /// <summary>
    /// The DatabaseTableField class represents a field from a database.
    /// </summary>
    public class DatabaseTableField
    {
        /// <summary>
        /// field name
        /// </summary>
        private readonly string name;

        /// <summary>
        /// parameter name
        /// </summary>
        private readonly string paramName;

        /// <summary>
        /// .NET data type
        /// </summary>
        private readonly Type dotNetDataType;

        /// <summary>
        /// database data type
        /// </summary>
        private readonly DbType databaseType;

        /// <summary>
        /// true if the field is unique
        /// </summary>
        private readonly bool isUnique;

        /// <summary>
        /// true if the field is included in an index
        /// </summary>
        private readonly bool isIndex;

        /// <summary>
        /// true if the field allows null
        /// </summary>
        private readonly bool allowNull;

        /// <summary>
        /// DatabaseTableField constructor.
        /// </summary>
        /// <param name="name">name of the field</param>
        /// <param name="dotNetDataType">the data type for this field</param>
        public DatabaseTableField(string name, Type dotNetDataType)
            : this(name, dotNetDataType, false, false, false)
        {
        }

        /// <summary>
        /// DatabaseTableField constructor.
        /// </summary>
        /// <param name="name">name of the field</param>
        /// <param name="dotNetDataType">the data type for this field</param>
        /// <param name="isUnique">whether this field is unique in the table</param>
        /// <param name="allowNull">whether this field allows null</param>
        /// <param name="isIndex">whether this field is an index</param>
        public DatabaseTableField(string name, Type dotNetDataType, bool isUnique, bool allowNull, bool isIndex)
        {
            ErrorCheck.NotEmpty(name, "name");
            ErrorCheck.NotNull(dotNetDataType, "dotNetDataType");

            this.name = name;
            this.dotNetDataType = dotNetDataType;

            this.isUnique = isUnique;
            this.allowNull = allowNull;
            this.isIndex = isIndex;

            // Unsupported types throw here, so a field that exists always has a type that
            // GetFieldValue and SetFieldValue can handle.
            this.databaseType = DetermineDbType(dotNetDataType);
            // With name "OwnerId" this gives "@OwnerId", the name the insert command uses to look
            // up its parameter.
            this.paramName = string.Format(CultureInfo.InvariantCulture, "@{0}", name);
        }

        /// <summary>
        /// Gets the field name
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets the parameter name to accommodate for various databases
        /// </summary>
        public string ParameterName
        {
            get { return this.paramName; }
        }

        /// <summary>
        /// Gets the DBType for this field.
        /// </summary>
        public DbType DatabaseType
        {
            get { return this.databaseType; }
        }

        /// <summary>
        /// Gets the .NET type for this field.
        /// </summary>
        public Type NetType
        {
            get
            {
                return this.dotNetDataType;
            }
        }

        /// <summary>
        /// Gets true if this field allows null values
        /// </summary>
        public bool AllowNull
        {
            get
            {
                return this.allowNull;
            }
        }

        /// <summary>
        /// Gets whether this field is unique in the table
        /// </summary>
        public bool IsUnique
        {
            get
            {
                return this.isUnique;
            }
        }

        /// <summary>
        /// Gets whether this field is an index field in the table
        /// </summary>
        public bool IsIndex
        {
            get
            {
                return this.isIndex;
            }
        }
        
        /// <summary>
        /// Returns a unique string to describe this object
        /// </summary>
        /// <returns>string that describes this object</returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Converts the dotNetDataType to a DbType.
        /// </summary>
        /// <param name="dotNetDataType">.net data type</param>
        /// <returns>DbType type.</returns>
        private static DbType DetermineDbType(Type dotNetDataType)
        {
            if (dotNetDataType != typeof(string) && dotNetDataType != typeof(bool) &&
                dotNetDataType != typeof(TellerixRecordId) && dotNetDataType != typeof(OLRecordId) &&
                dotNetDataType != typeof(byte[]) && dotNetDataType != typeof(DateTime))
            {
                throw new NotSupportedException(
                    "Only string, datetime, boolean, byte array, and record id are supported at this time.");
            }

            if (dotNetDataType == typeof(bool))
            {
                return DbType.Boolean;
            }
            else if (dotNetDataType == typeof(byte[]))
            {
                return DbType.Binary;
            }
            else if (dotNetDataType == typeof(DateTime))
            {
                return DbType.DateTime;
            }
            else
            {
                // String, TellerixRecordId and OLRecordId all bind as String, since ids are stored
                // as text.
                return DbType.String;
            }
        }
    }
}
