using Tellerix.Configuration.Server;
using System;
using System.Globalization;

namespace Tellerix.Configuration
{
    /// <summary>
    /// Helper class to convert config setting name identifiers into the form used by Unity.
    /// Used by NameValueConfigurationAdvancedOptionsPersistence.
    /// </summary>
    internal static class IdentifierConverter
    {
        /// <summary>
        /// Returns a configuration setting identifier for an Advanced Option.
        /// </summary>
        public static string GetIdentifier( AdvancedOptionType advancedOption )
        {
            // This produces, for example, "AdvancedOptionType.Foo" from a member named Foo.
            // GetAdvancedOptionFromIdentifier reverses this mapping.
            return string.Format((IFormatProvider)CultureInfo.InvariantCulture,"AdvancedOptionType.{0}",advancedOption.ToString() );
        }

        /// <summary>
        /// Gets the corresponding Advanced Option for a configuration setting name
        /// identifier, if that identifer is for an Advanced Option.
        /// </summary>
        /// <param name="name">The setting identifier.</param>
        /// <returns>Returns false if the setting identifier was not for an Advanced Option, true otherwise.</returns>
        public static bool GetAdvancedOptionFromIdentifier( string name, out AdvancedOptionType value )
        {
            // On a false return the out value is Undefined, so callers must check the return value
            // before using it.
            value = AdvancedOptionType.Undefined;

            // The prefix test ignores case, but the member name check further down is
            // case-sensitive.
            if ( name.StartsWith("AdvancedOptionType.", StringComparison.OrdinalIgnoreCase ) )
            {
                // The prefix contains a dot, so the index found here is never -1 past this point.
                // The text after the last dot is taken as the member name.
                int startIndex = name.LastIndexOf('.');

                if( startIndex != -1 )
                {
                    string member = name.Substring( startIndex + 1 );

                    // This checks against defined names, so a numeric string such as "3" is
                    // rejected rather than parsed.
                    if ( Enum.IsDefined( typeof( AdvancedOptionType ), member ) )
                    {
                        value = (AdvancedOptionType) Enum.Parse( typeof( AdvancedOptionType ), member );
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
