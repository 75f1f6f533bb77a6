namespace Tellerix.Common.Configuration
{
    using System;

    using Tellerix.Common.Properties;
    using Tellerix.Util.Common;

    /// <summary>
    /// Abstract base class that responsible for reading and writing the Configuration.
    /// </summary>
    public abstract class NameValueConfigurationPersistence : INameValueConfigurationPersistence
    {
        #region Public Members

        /// <summary>
        /// Maximum Configuration Name Length allowed.
        /// </summary>
        public const int MaximumConfigurationNameLength = 255;

        /// <summary>
        /// Maximum Configuration Value Length allowed
        /// </summary>
        public const int MaximumValueLength = 32768;

        /// <summary>
        /// gets the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>value of the configuration.</returns>
        public abstract bool? GetBoolean(string name);

        /// <summary>
        /// gets the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>value of the configuration.</returns>
        public abstract int? GetInt(string name);

        /// <summary>
        /// gets the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>value of the configuration.</returns>
        public abstract DateTime? GetDateTime(string name);

        /// <summary>
        /// gets the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>value of the configuration.</returns>
        public abstract string GetString(string name);

        /// <summary>
        /// gets the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be read.</param>
        /// <returns>value of the configuration.</returns>
        public abstract byte[] GetBytes(string name);

        /// <summary>
        /// saves the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">value of the configuration.</param>
        public abstract void SaveBoolean(string name, bool value);

        /// <summary>
        /// saves the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">value of the configuration.</param>
        public abstract void SaveInt(string name, int value);

        /// <summary>
        /// saves the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">value of the configuration.</param>
        public abstract void SaveDateTime(string name, DateTime value);

        /// <summary>
        /// saves the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">value of the configuration.</param>
        public abstract void SaveString(string name, string value);

        /// <summary>
        /// saves the name configuration.
        /// </summary>
        /// <param name="name">indentifer for the configuration to be saved.</param>
        /// <param name="value">value of the configuration.</param>
        public abstract void SaveBytes(string name, byte[] value);

        /// <summary>
        /// Not supported by this persistence; always throws.
        /// </summary>
        /// <param name="name">name of the configuration</param>
        public void SaveNullValue(string name)
        {
            // Implementations always throw here, so null values can only be written through a
            // store that does not derive from this class.
            throw new NotSupportedException();
        }

        #endregion Public Members

        #region Protected Members

        /// <summary>
        /// checks whether configuration name is of valid length
        /// </summary>
        /// <param name="name">name of the configuration</param>
        protected static void CheckConfigurationName(string name)
        {
            ErrorCheck.NotEmpty(name, "name");

            // A name of exactly 255 characters is still accepted.
            if (name.Length > NameValueConfigurationPersistence.MaximumConfigurationNameLength)
            {
                throw new ArgumentOutOfRangeException("name", Resource.ConfigurationNameIsTooLong);
            }
        }

        /// <summary>
        /// Checks whether configuration value is of valid length
        /// </summary>
        /// <param name="value">value of the configuration</param>
        protected static void CheckConfigurationValueSize(string value)
        {
            // Size is worked out as UTF-16 bytes, 2 per char, so 16384 characters pass and 16385
            // are refused. Null passes. A very long string can overflow the multiplication and
            // wrap to a negative number, which then passes.
            if (value != null && value.Length * sizeof(Char) > NameValueConfigurationPersistence.MaximumValueLength)
            {
                throw new ArgumentOutOfRangeException("value", Resource.ConfigurationValueIsTooBig);
            }
        }

        /// <summary>
        /// Checks whether configuration value is of valid length
        /// </summary>
        /// <param name="value">value of the configuration</param>
        protected static void CheckConfigurationValueSize(byte[] value)
        {
            // Arrays are measured in bytes directly, so 32768 bytes pass. Null passes as well.
            if (value != null && value.Length > NameValueConfigurationPersistence.MaximumValueLength)
            {
                throw new ArgumentOutOfRangeException("value", Resource.ConfigurationValueIsTooBig);
            }
        }

        #endregion

    }
}
