/*
 * Reads and writes named configuration values, with one getter and saver per value kind;
 * value-type getters return nullables, so an absent value stays distinct from false, zero or a
 * default date.
 */
using System;

namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// Persistence end for Name-Value pair.
    /// </summary>
    public interface INameValueConfigurationPersistence
    {
        #region Getter
        bool? GetBoolean(string name);
        int? GetInt(string name);
        DateTime? GetDateTime(string name);
        string GetString(string name);
        byte[] GetBytes(string name);
        #endregion

        #region Delete, Save
        void SaveBoolean(string name, bool value);
        void SaveInt(string name, int value);
        void SaveDateTime(string name, DateTime value);
        void SaveString(string name, string value);
        void SaveBytes(string name, byte[] value);
        /// <summary>
        /// Stores a null for the name instead of a typed value.
        /// </summary>
        void SaveNullValue(string name);
        #endregion

    }
}
