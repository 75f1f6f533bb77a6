using System;
using System.Globalization;

using System.Diagnostics.CodeAnalysis;

using Microsoft.Win32;
using Tellerix.Common.Properties;
using Tellerix.Util.Common;

namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// Implement configuration updator based on .Net USER registries.
    /// </summary>
    public sealed class NameValueConfigurationRegistryPersistence : NameValueConfigurationPersistence
    {
        /// <summary>
        /// Full key path handed to Registry.GetValue and Registry.SetValue, so it must start with a
        /// root name such as HKEY_CURRENT_USER, or those calls throw ArgumentException.
        /// </summary>
        private readonly string registryRootPath;

        /// <summary>
        /// Initializes a new instance of the NameValueConfigurationRegistryPersistence class.
        /// </summary>
        /// <param name="registryRootPath">The root path to the user registries that stores
        /// all configuration items.</param>
        public NameValueConfigurationRegistryPersistence(string registryRootPath)
        {
            ErrorCheck.NotEmpty(registryRootPath, "registryRootPath");
            this.registryRootPath = registryRootPath;
        }


        /// <summary>
        /// Get a value which has a key corresponding to <c>name</c> as a boolean.
        /// </summary>
        /// <param name="name">Key being used to search for the value</param>
        /// <returns>Boolean value which maps to the key being searched</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when name is nil
        /// </exception>
        /// <exception cref="System.FormatException">
        /// Thrown when name is not in correct format
        /// </exception>
        public override bool? GetBoolean(string name)
        {
            object valueOfName = this.GetConfigurationValueFromRegistry(name);
            if (valueOfName.IsNotNull())
            {
                // SaveBoolean writes a DWord, so this usually sees an int, where zero is false and
                // any other number true. A string value is parsed instead, and text other than
                // True or False throws FormatException.
                return Convert.ToBoolean(valueOfName, CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Get a value which has a key corresponding to <c>name</c> as a integer.
        /// </summary>
        /// <param name="name">Key being used to search for the value</param>
        /// <returns>Integer value which maps to the key being searched</returns>
        ///<exception cref="System.ArgumentNullException">
        /// Thrown when name is null.
        /// </exception>
        /// <exception cref="System.FormatException">
        /// Thrown when name is not in correct format
        /// </exception>
        public override int? GetInt(string name)
        {
            object valueOfName = this.GetConfigurationValueFromRegistry(name);
            if (valueOfName.IsNotNull())
            {
                // A DWord comes back as an int. A string is parsed, throwing FormatException on
                // bad text and OverflowException outside the Int32 range.
                return Convert.ToInt32(valueOfName, CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Get a value which has a key corresponding to <c>name</c> as a DateTime value.
        /// </summary>
        /// <param name="name">Key being used to search for the value</param>
        /// <returns>DateTime value which maps to the key being searched.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <c>name</c> is nil
        /// </exception>
        /// <exception cref="System.FormatException">
        /// Thrown when <c>name</c> is not in correct format
        /// </exception>
        /// <exception cref="System.InvalidCastException">
        /// Thrown when the retrieved datetime string is not in correct format.
        /// </exception>
        public override DateTime? GetDateTime(string name)
        {
            object valueOfName = this.GetConfigurationValueFromRegistry(name);

            if (valueOfName.IsNotNull())
            {
                DateTime result;
                // Any entry in datetimeFormats is accepted, with blanks allowed anywhere. A
                // time-only text takes today's date, so "14:05" matching HH:mm yields today at
                // 14:05. Text without an offset gets local Kind.
                if (DateTime.TryParseExact(
                    valueOfName.ToString(),
                    datetimeFormats,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal,
                    out result))
                {
                    return result;
                }
                else
                {
                    // A value that is present but unparsable throws instead of returning null, so
                    // null always means the value is absent.
                    throw new InvalidCastException(Resource.StringIsNotInDateTimeFormat);
                }
            }

            return null;
        }

        /// <summary>
        /// Get a value which has a key corresponding to <c>name</c> as a string value.
        /// </summary>
        /// <param name="name">Key being used to search for the value</param>
        /// <returns>String value which maps to the key being searched</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when name is nil
        /// </exception>
        /// <exception cref="System.FormatException">
        /// Thrown when name is not in correct format
        /// </exception>
        public override string GetString(string name)
        {
            // A missing value gives null. A value stored as another kind, such as a DWord, makes
            // the cast throw InvalidCastException.
            return (string)this.GetConfigurationValueFromRegistry(name);
        }

        /// <summary>
        /// Get a value which has a key corresponding to <c>name</c> as a byte array.
        /// </summary>
        /// <param name="name">Key being used to search for the value.</param>
        /// <returns>Byte array value which maps to the key being searched.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when name is nil
        /// </exception>
        /// <exception cref="System.FormatException">
        /// Thrown when name is not in correct format
        /// </exception>
        public override byte[] GetBytes(string name)
        {
            // Only a Binary value casts to byte[]. Any other stored kind throws
            // InvalidCastException, and a missing one gives null.
            return (byte[])this.GetConfigurationValueFromRegistry(name);
        }


        /// <summary>
        ///     Save bool value to a specific key.
        /// </summary>
        /// <param name="name"> Key in the file being used to save the value.</param>
        /// <param name="value"> Boolean value being saved to mseconfig.</param>
        public override void SaveBoolean(string name, bool value)
        {
            // Stored as a DWord, not as text, and GetBoolean turns the number read back into a
            // bool.
            this.SaveValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        ///     Save c<c>int</c> value to a specific key.
        /// </summary>
        /// <param name="name"> Key in the file being used to save the value.</param>
        /// <param name="value"> Integer value being saved to the mseconfig.</param>
        public override void SaveInt(string name, int value)
        {
            this.SaveValue(name, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Save c<c>DateTime</c> value to a specific key.
        /// </summary>
        /// <param name="name"><c>Key</c> in the file being used to save the value</param>
        /// <param name="value"><c>value</c> DateTime being saved to the <c>mseconfig</c></param>
        public override void SaveDateTime(string name, DateTime value)
        {
            // Written with entry 7, yyyy-MM-dd HH:mm:ss.FFFFFFF, which GetDateTime also accepts,
            // so full tick precision round-trips. The Kind is not written, and the value is read
            // back as local time.
            this.SaveValue(name, value.ToString(datetimeFormats[7], CultureInfo.InvariantCulture), RegistryValueKind.String);
        }

        /// <summary>
        /// Save <c>string</c> value to a specific key.
        /// </summary>
        /// <param name="name"><c>Key</c> in the file being used to save the value</param>
        /// <param name="value"><c>value</c> string being saved to the <c>mseconfig</c></param>
        public override void SaveString(string name, string value)
        {
            CheckConfigurationValueSize(value);
            this.SaveValue(name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Save byte[] value to a specific key.
        /// </summary>
        /// <param name="name"><c>Key</c> in the file being used to save the value</param>
        /// <param name="value"><c>Value</c> byte[] being saved to mseconfig.</param>
        public override void SaveBytes(string name, byte[] value)
        {
            CheckConfigurationValueSize(value);
            this.SaveValue(name, value, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Saves a value of the given kind to a specific key in the registry.
        /// </summary>
        /// <param name="name">Key being used to save the value</param>
        /// <param name="value">Value being saved.</param>
        /// <param name="valueKind"><c>value</c> the kind of the key being persisted.</param>
        private void SaveValue(string name, object value, RegistryValueKind valueKind)
        {
            CheckConfigurationName(name);
            // SetValue creates any missing subkeys of the path and replaces an existing value of
            // the same name, including its kind.
            Registry.SetValue(this.registryRootPath, name, value, valueKind);
        }

        /// <summary>
        /// Formats accepted by GetDateTime. Entry 7 is also the save format, so reordering the
        /// array changes what SaveDateTime writes.
        /// </summary>
        private static readonly string[] datetimeFormats = new string[]
        {
            "THHmmss",
            "THHmm",
            "HH:mm:ss",
            "HH:mm",
            "HH:mm:ss.FFFFFFF",
            "yy-MM-dd",
            "yyyy-MM-dd",
            "yyyy-MM-dd HH:mm:ss.FFFFFFF",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd HH:mm",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyy-MM-ddTHH:mm",
            "yyyy-MM-ddTHH:mm:ss",
            "yyyyMMddHHmmss",
            "yyyyMMddHHmm",
            "yyyyMMddTHHmmssFFFFFFF",
            "yyyyMMdd"
        };

        private const int DateTimeFormatSaveIndex = 7;

        /// <summary>
        /// Gets a value from Registry based on the given name as a key.
        /// </summary>
        /// <param name="name"> <c>Name</c> of the key we store in the persistence which we want to retrieve</param>
        /// <returns>Value which maps to the key name.</returns>
        private object GetConfigurationValueFromRegistry(string name)
        {
            CheckConfigurationName(name);
            // Registry.GetValue returns null when the key path is missing and, through the null
            // default, when the name is absent, so every getter maps both cases to null.
            return Registry.GetValue(this.registryRootPath, name, null);
        }
    }
}
