using Tellerix.Configuration.Properties;
using System;
using System.Globalization;
using Tellerix.Common.Configuration;
using Tellerix.Util.Common;
using Tellerix.Configuration.Server;

namespace Tellerix.Configuration
{
    /// <summary>
    /// An INameValueConfigurationPersistence implementation that persists
    /// to the Advanced Options.
    /// </summary>
    internal sealed class NameValueConfigurationAdvancedOptionsPersistence : INameValueConfigurationPersistence
    {
        /// <summary>
        /// The option values themselves live here. This class only maps names and converts types.
        /// </summary>
        private readonly ITellerixAdvancedOptionsPersistence advancedOptionsPersistence;

        // There have been two different date time formats we've needed to persist into the advanced options.
        // Unfortunately Advanced Options does no serialization / deserialization of typed values and relies on
        // simply calling .ToString() and casting the string value into the type for that option.  Newer options
        // need to persist DateTime objects.  These are implemented by loading the existing config name/value
        // pair into the advanced option and having this persistence object post process values to the actual type.
        private static readonly string[] datetimeFormats =
        {
            // Old configuration format - Used in some config files.  Can't be removed without risking orphaning existing files on disk.
            "THHmmss", "THHmm", "HH:mm:ss", "HH:mm", "HH:mm:ss.FFFFFFF","yy-MM-dd", "yyyy-MM-dd",
            "yyyy-MM-dd HH:mm:ss.FFFFFFF","yyyy-MM-dd HH:mm:ss","yyyy-MM-dd HH:mm","yyyy-MM-ddTHH:mm:ss.FFFFFFF","yyyy-MM-ddTHH:mm","yyyy-MM-ddTHH:mm:ss","yyyyMMddHHmmss","yyyyMMddHHmm","yyyyMMddTHHmmssFFFFFFF","yyyyMMdd",
        };
        
		/// <summary>
		/// Creates a persistence object that reads from the given Advanced Options persistence.
		/// </summary>
		/// <param name="advancedOptionsPersistence">The Advanced Options persistence to read from.</param>
		public NameValueConfigurationAdvancedOptionsPersistence(ITellerixAdvancedOptionsPersistence advancedOptionsPersistence )
        {
            // This throws immediately when the persistence is null, so no member method checks it
            // again.
            ErrorCheck.NotNull(advancedOptionsPersistence, "advancedOptionsPersistence" );
            this.advancedOptionsPersistence = advancedOptionsPersistence;
        }

        /// <summary>
        /// Gets the value of the specified Boolean attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to read.</param>
        /// <returns>The specified attribute value.</returns>
        public Boolean? GetBoolean(String name)
        {
            // Names without the AdvancedOptionType prefix give null instead of an error. An empty
            // stored value also gives null.
            ErrorCheck.NotEmpty( name, "name");

            AdvancedOptionType type;
            if ( IdentifierConverter.GetAdvancedOptionFromIdentifier( name, out type ) )
                return GetAdvancedOptionValue<Boolean>( type );

            return null;
        }

        /// <summary>
        /// Gets the value of the specified Int32 attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to read.</param>
        /// <returns>The specified attribute value.</returns>
        public Int32? GetInt(String name)
        {
            ErrorCheck.NotEmpty( name, "name");
            
            AdvancedOptionType type;
            if ( IdentifierConverter.GetAdvancedOptionFromIdentifier( name, out type ) )
                return GetAdvancedOptionValue<Int32>( type );
            
            return null;
        }

        /// <summary>
        /// Gets the value of the specified DateTime attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to read.</param>
        /// <returns>The specified attribute value.</returns>
        public DateTime? GetDateTime(String name)
        {
            ErrorCheck.NotEmpty( name, "name");

            AdvancedOptionType type;
            if ( IdentifierConverter.GetAdvancedOptionFromIdentifier( name, out type ) )
            {
                string rawValue = advancedOptionsPersistence.GetAdvancedOptionValueAsString( type );
                DateTime resultValue;
                // Only these exact formats are accepted, with surrounding and inner whitespace
                // allowed. Time-only formats take today's date. Values carrying no zone are given
                // Local kind by AssumeLocal.
                if ( DateTime.TryParseExact( rawValue.ToString(), datetimeFormats, (IFormatProvider)CultureInfo.InvariantCulture,DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AssumeLocal, out resultValue  ) )
                    return resultValue;
                else
                    throw new InvalidCastException( "String is not a valid DateTime Format" );
            }
            // Unlike the other getters, an empty stored value does not give null here. It fails
            // the parse and throws InvalidCastException.
            return null;
        }

        /// <summary>
        /// Gets the value of the specified string attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to read.</param>
        /// <returns>The specified attribute value.</returns>
        public String GetString(String name)
        {
            // The raw stored string is returned without conversion.
            ErrorCheck.NotEmpty( name, "name");
            
            AdvancedOptionType type;
            if ( IdentifierConverter.GetAdvancedOptionFromIdentifier( name, out type ) )
                return advancedOptionsPersistence.GetAdvancedOptionValueAsString( type ) ;
            
            return null;
        }

        /// <summary>
        /// Gets the value of the specified byte array attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to read.</param>
        /// <returns>The specified attribute value.</returns>
        public Byte[] GetBytes(String name)
        {
            ErrorCheck.NotEmpty( name, "name");
            
            // unsupported : Advanced Options Persistence has no stuff to deal with conversions of types.
            // Fall back to Legacy mode and grab the string value, since that's what the user was
            // trying to put in to the UI anyway.
            string s = GetString( name );
            // Unknown names give null.
            if ( s == null)
                return null;

            // ASCII encoding turns each non-ASCII character into '?', so only 7-bit text
            // round-trips.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(s);
        }

        /// <summary>
        /// Saves the value of the specified Boolean attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to write.</param>
        /// <param name="value">The attribute value to write.</param>
        public void SaveBoolean(String name, Boolean value)
        {
            // Can't save to advanced options since they no longer provide a way to dump affected rows
            throw new NotSupportedException(Resource.CannotSaveToTELLERIXConfiguration);
        }

        /// <summary>
        /// Saves the value of the specified Int32 attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to write.</param>
        /// <param name="value">The attribute value to write.</param>
        public void SaveInt(String name, Int32 value)
        {
            // Can't save to advanced options since they no longer provide a way to dump affected rows
            throw new NotSupportedException(Resource.CannotSaveToTELLERIXConfiguration);
        }

        /// <summary>
        /// Saves the value of the specified Date Time attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to write.</param>
        /// <param name="value">The attribute value to write.</param>
        public void SaveDateTime(String name, DateTime value)
        {
            // Can't save to advanced options since they no longer provide a way to dump affected rows
            throw new NotSupportedException(Resource.CannotSaveToTELLERIXConfiguration);
        }

        /// <summary>
        /// Saves the value of the specified string attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to write.</param>
        /// <param name="value">The attribute value to write.</param>
        public void SaveString(String name, String value)
        {
            // Can't save to advanced options since they no longer provide a way to dump affected rows
            throw new NotSupportedException(Resource.CannotSaveToTELLERIXConfiguration);
        }

        /// <summary>
        /// Saves the value of the specified byte array attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to write.</param>
        /// <param name="value">The attribute value to write.</param>
        public void SaveBytes(String name, Byte[] value)
        {
            // Can't save to advanced options since they no longer provide a way to dump affected rows
            throw new NotSupportedException(Resource.CannotSaveToTELLERIXConfiguration);
        }
        
        /// <summary>
        /// Saves a null value for a setting
        /// </summary>
        /// <param name="name">The name of the setting</param>
        public void SaveNullValue( string name )
        {
            // Every Save method throws, so this persistence is read-only.
            throw new NotSupportedException();
        }

        #region Helpers

        /// <summary>
        /// The value is converted with the invariant culture. A Boolean must read "True" or
        /// "False", case-insensitive. Text that cannot be converted throws FormatException.
        /// </summary>
        private Nullable<T> GetAdvancedOptionValue<T>( AdvancedOptionType type ) where T : struct
        {
            string value = advancedOptionsPersistence.GetAdvancedOptionValueAsString(type);

            // Null and empty strings are treated the same, as unset.
            return string.IsNullOrEmpty( value )
                ? null
                : new Nullable<T>( (T) Convert.ChangeType(value, typeof(T), (IFormatProvider) CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
