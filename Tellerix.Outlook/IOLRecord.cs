namespace Tellerix.Outlook
{
    using System;
    using Tellerix.Common;

    /// <summary>
    /// Interface for Outlook records
    /// </summary>
    public interface IOLRecord : IFieldValueStore, IFormattable
    {
        /// <summary>
        /// Gets or sets the value representing this record's unique identifier as managed by Outlook
        /// </summary>
        OLRecordId Id { get; set; }

        /// <summary>
        /// Gets or sets the value representing this record's EntryId value field as managed by Outlook
        /// </summary>
        OLRecordId EntryId { get; set; }

        /// <summary>
        /// Gets the entity type of this record
        /// </summary>
        OLEntityType EntityType { get; }

        /// <summary>
        /// Gets the constructed display name for this record
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the date and time (UTC) when this record was last modified as managed by Outlook
        /// </summary>
        DateTime? LastModified { get; }

        /// <summary>
        /// Gets the date and time (UTC) when this record was created as managed by Outlook
        /// </summary>
        DateTime? Created { get; }

        /// <summary>
        /// Gets or sets the "special" name Outlook uses to display this record in Outlook UI
        /// </summary>
        string OutlookDisplayName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the record is marked as private
        /// </summary>
        bool IsPrivate { get; set; }

        /// <summary>
        /// Gets or sets the unique value that represents the sensitivity setting of the message, as managed by Outlook
        /// </summary>
        int Sensitivity { get; set; }

        /// <summary>
        /// Gets or sets this Outlook record's categories
        /// </summary>
        string Categories { get; set; }

        /// <summary>
        /// Sets a field in the record to the specified value as record id
        /// </summary>
        /// <param name="fieldName">The name of the field</param>
        /// <param name="value">The field value</param>
        void SetFieldAsOutlookRecordId(string fieldName, OLRecordId value);

        /// <summary>
        /// Sets a field in the record to the specified value as entity type
        /// </summary>
        /// <param name="fieldName">The name of the field</param>
        /// <param name="value">The field value</param>
        void SetFieldAsOutlookEntityType(string fieldName, OLEntityType value);

        /// <summary>
        /// Gets the value of a record field as record id.
        /// Throws an exception if the field does not contain a record id.
        /// </summary>
        /// <param name="fieldName">The field name</param>
        /// <returns>The field value</returns>
        OLRecordId GetFieldAsOutlookRecordId(string fieldName);

        /// <summary>
        /// Gets the value of a record field as entity type.
        /// Throws an exception if the field does not contain an entity type.
        /// </summary>
        /// <param name="fieldName">The field name</param>
        /// <returns>The field value</returns>
        OLEntityType? GetFieldAsOutlookEntityType(string fieldName);
    }
}
