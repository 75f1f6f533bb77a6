using System;
using System.Collections.Generic;

namespace Tellerix.Common
{
    /// <summary>
    /// Represents a collection of fields and their typed values.
    /// </summary>
    public interface IFieldValueStore : IFormattable
    {
        /// <summary>
        /// Gets the number of fields in this data set.
        /// </summary>
        long FieldCount { get; }

        /// <summary>
        /// Given the name of a field, get the <see cref="bool"/> value associated with the field,
        /// or <c>null</c> if the field does not exist.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        /// but exists as a different type from <see cref="bool"/>.</exception>
        bool? GetBoolean(string fieldName);

        /// <summary>
        /// Given the name of a field, get the <see cref="byte"/> value associated with the field,
        /// or <c>null</c> if the field does not exist.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        /// but exists as a different type from <see cref="byte"/>.</exception>
        byte? GetByte(string fieldName);

        // <summary>
        // Given the name of a field, get the <see cref="char"/> value associated with the field,
        // or <c>null</c> if the field does not exist.
        // </summary>
        // <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        // but exists as a different type from <see cref="char"/>.</exception>
        char? GetChar(string fieldName);

        // <summary>
        // Given the name of a field, get the <see cref="DateTime"/> associated with the field,
        // or <c>null</c> if the field does not exist.
        // </summary>
        // <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        // but exists as a different type from <see cref="DateTime"/>.</exception>
        DateTime? GetDateTime(string fieldName);

        /// <summary>
        /// Given the name of a field, get the <see cref="decimal"/> value associated with the field,
        /// or <c>null</c> if the field does not exist.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        /// but exists as a different type from <see cref="decimal"/>.</exception>
        decimal? GetDecimal(string fieldName);

        /// <summary>
        /// Given the name of a field, get the <see cref="double"/> value associated with the field,
        /// or <c>null</c> if the field does not exist.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        /// but exists as a different type from <see cref="double"/>.</exception>
        double? GetDouble(string fieldName);

        /// <summary>
        /// Given the name of a field, get the <see cref="float"/> value associated with the field,
        /// or <c>null</c> if the field does not exist.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        /// but exists as a different type from <see cref="float"/>.</exception>
        float? GetFloat(string fieldName);

        // <summary>
        // Given the name of a field, get the <see cref="Guid"/> value associated with the field,
        // or <c>null</c> if the field does not exist.
        // </summary>
        // <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        // but exists as a different type from <see cref="Guid"/>.</exception>
        Guid? GetGuid(string fieldName);
        
        /// <summary>
        /// Given the name of a field, get the <see cref="short"/> value associated with the field,
        /// or <c>null</c> if the field does not exist.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        /// but exists as a different type from <see cref="short"/>.</exception>
        short? GetInt16(string fieldName);

        /// <summary>
        /// Given the name of a field, get the <see cref="int"/> value associated with the field,
        /// or <c>null</c> if the field does not exist.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        /// but exists as a different type from <see cref="int"/>.</exception>
        int? GetInt32(string fieldName);

        /// <summary>
        /// Given the name of a field, get the <see cref="long"/> value associated with the field,
        /// or <c>null</c> if the field does not exist.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        /// but exists as a different type from <see cref="long"/>.</exception>
        long? GetInt64(string fieldName);

        /// <summary>
        /// Given the name of a field, get the <see cref="string"/> value associated with the field,
        /// or <c>null</c> if the field does not exist. Note that if the underlying field value is
        /// not a string, it will be converted to one.
        /// </summary>
        string GetString(string fieldName);

        /// <summary>
        /// Given the name of a field, get the <see cref="byte[]"/> value associated with the field,
        /// or <c>null</c> if the field does not exist.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying field value exists
        /// but exists as a different type from <see cref="byte[]"/>.</exception>
        byte[] GetBytes(string fieldName);

        /// <summary>
        /// Given the name of a field, return <c>true</c> if the field has a value but will be removed when the data
        /// is finished being processed;
        /// otherwise, return <c>false</c>.
        /// </summary>
        bool IsFieldSetToBeRemoved(string fieldName);

        /// <summary>
        /// Add or modify a <see cref="bool"/> value for a named field.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetBoolean(string fieldName, bool value);

        /// <summary>
        /// Add or modify a <see cref="byte"/> value for a named field.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetByte(string fieldName, byte value);

        // <summary>
        // Add or modify a <see cref="char"/> value for a named field.
        // </summary>
        // <param name="fieldName">The name of the field whose value will be added.</param>
        // <param name="value">The value to set for the field.</param>
        void SetChar(string fieldName, char value);

        // <summary>
        // Add or modify a <see cref="DateTime"/> value for a named field.
        // </summary>
        // <param name="fieldName">The name of the field whose value will be added.</param>
        // <param name="value">The value to set for the field.</param>
        void SetDateTime(string fieldName, DateTime value);

        /// <summary>
        /// Add or modify a <see cref="decimal"/> value for a named field.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetDecimal(string fieldName, decimal value);

        /// <summary>
        /// Add or modify a <see cref="double"/> value for a named field.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetDouble(string fieldName, double value);

        /// <summary>
        /// Add or modify a <see cref="float"/> value for a named field.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetFloat(string fieldName, float value);

        // <summary>
        // Add or modify a <see cref="Guid"/> value for a named field.
        // </summary>
        // <param name="fieldName">The name of the field whose value will be added.</param>
        // <param name="value">The value to set for the field.</param>
        void SetGuid(string fieldName, Guid value);
        
        /// <summary>
        /// Add or modify a <see cref="short"/> value for a named field.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetInt16(string fieldName, short value);

        /// <summary>
        /// Add or modify a <see cref="int"/> value for a named field.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetInt32(string fieldName, int value);

        /// <summary>
        /// Add or modify a <see cref="long"/> value for a named field.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetInt64(string fieldName, long value);

        /// <summary>
        /// Add or modify a <see cref="string"/> value for a named field. If <paramref name="value"/> is <c>null</c>,
        /// the field will be added but have a <c>null</c> value.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetString(string fieldName, string value);

        /// <summary>
        /// Add or modify a <see cref="byte[]"/> for a named field. If <paramref name="value"/> is <c>null</c>,
        /// the field will be added but have a <c>null</c> value.
        /// </summary>
        /// <param name="fieldName">The name of the field whose value will be added.</param>
        /// <param name="value">The value to set for the field.</param>
        void SetBytes(string fieldName, byte[] value);

        /// <summary>
        /// Use this to mark a field to as one to be removed the next time this instance is used to update.
        /// If the field does not exist in the record, then nothing happens.
        /// </summary>
        /// <param name="fieldName">Name of the field to be removed.</param>
        void SetFieldToBeRemoved(string fieldName);

        /// <summary>
        /// Check to see if this instance has a field by a given name.
        /// </summary>
        /// <param name="fieldName">The field name to query for.</param>
        bool HasField(string fieldName);

        /// <summary>
        /// Return all of the fields contained in this instance, if any.
        /// </summary>
        IEnumerable<string> GetFields();

        /// <summary>
        /// Given a field name, return its underlying type, or <c>null</c> if the field is not found.
        /// </summary>
        /// <param name="fieldName">Name of the field to find the underlying type for.</param>
        Type GetFieldType(string fieldName);

        /// <summary>
        /// Remove a field from this instance, will return true if field was removed.
        /// </summary>
        /// <param name="fieldName">The name of the field to remove.</param>
        bool RemoveField(string fieldName);

        /// <summary>
        /// Given a list of field names, return a byte representation representing the a crypto hash value 
        /// for the given fields.
        /// </summary>
        /// <param name="fields">List of fields to use in generating the has value.</param>
        byte[] GetCryptoHash(IEnumerable<string> fields);

        /// <summary>
        /// Given a field, return a byte representation representing the a crypto hash value for the given field.
        /// </summary>
        /// <param name="field">The field name to generate a result for.</param>
        byte[] GetCryptoHashForField(string field);

        /// <summary>
        /// Given another instance <paramref name="source"/>, this will copy all of the field values
        /// from <paramref name="source"/> and copied into this instance.
        /// </summary>
        /// <param name="source">The source from which field values will be copied.</param>
        void CopyFrom(IFieldValueStore source);

        /// <summary>
        /// Given another instance <paramref name="source"/>, the field <paramref name="fieldName"/>
        /// will be copied from <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The source to use to copy the field from.</param>
        /// <param name="fieldName">The name of the field to be copied.</param>
        void CopyFieldFrom(IFieldValueStore source, string fieldName);

        /// <summary>
        /// Given another instance <paramref name="source"/>, each field with a name in the collection
        /// <paramref name="fieldNames"/> will be copied from the <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The source used to copy the fields from.</param>
        /// <param name="fieldNames">The list of field names to be copied.</param>
        void CopyFieldsFrom(IFieldValueStore source, IEnumerable<string> fieldNames);

        /// <summary>
        /// Will serialize all of the named fields into an XML string.
        /// </summary>
        string Serialize();

        /// <summary>
        /// Given an XML <paramref name="xml"/> string produced by the <see cref="Serialize"/> method,
        /// this method will deserialize each field and add them to this instance.
        /// </summary>
        void Deserialize(string xml);
    }
}
