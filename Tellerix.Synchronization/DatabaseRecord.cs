namespace Tellerix.Synchronization
{
    using Tellerix.Common;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;

    /// <summary>
    /// Base type for all records that can be stored in the database.
    /// </summary>
    public class DatabaseRecord : FieldValueStore
    {
        /// <summary>
        /// database record type
        /// </summary>
        private DatabaseRecordType recordType;

        /// <summary>
        /// DatabaseRecord constructor.
        /// </summary>
        /// <param name="recordType">DatabaseRecordType that should be created</param>
        public DatabaseRecord(DatabaseRecordType recordType)
        {
            this.recordType = recordType;
        }

        /// <summary>
        /// Gets the DatabaseRecordType for this record.
        /// </summary>
        public DatabaseRecordType RecordType
        {
            get { return this.recordType; }
        }
        
        /// <summary>
        /// Sets the field to the specified TellerixRecordId
        /// </summary>
        /// <param name="fieldName">field to set</param>
        /// <param name="value">value to associate with the field</param>
        public void SetFieldAsTellerixRecordId(string fieldName, TellerixRecordId value)
        {
            // Only the name is checked; a null value is stored as given.
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            this.SetFieldValueCore(fieldName, value);
        }

        /// <summary>
        /// Gets the field as TellerixRecordId
        /// </summary>
        /// <param name="fieldName">field to retrieve</param>
        /// <returns>TellerixRecordId for the requested field</returns>
        public TellerixRecordId GetFieldAsTellerixRecordId(string fieldName)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            // The cast throws InvalidCastException if the field holds a value of another type,
            // such as an OLRecordId.
            return (TellerixRecordId)this.GetFieldValueCore(fieldName);
        }

        /// <summary>
        /// Sets the field to the specified OLRecordId
        /// </summary>
        /// <param name="fieldName">field to set</param>
        /// <param name="value">value to associate with the field</param>
        public void SetFieldAsOLRecordId(string fieldName, OLRecordId value)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            this.SetFieldValueCore(fieldName, value);
        }

        /// <summary>
        /// Gets the field as OLRecordId
        /// </summary>
        /// <param name="fieldName">field to retrieve</param>
        /// <returns>OLRecordId for the requested field</returns>
        public OLRecordId GetFieldAsOLRecordId(string fieldName)
        {
            ErrorCheck.NotEmpty(fieldName, "fieldName");
            // The cast throws InvalidCastException if the field holds a value of another type,
            // such as a TellerixRecordId.
            return (OLRecordId)this.GetFieldValueCore(fieldName);
        }
    }
}
