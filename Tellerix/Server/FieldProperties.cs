/*
 * Bit flags for the capabilities of one field, each a distinct power of two so they combine with |
 * and are tested with &; for example, Createable | Updateable is 8 + 524288 = 524296.
 */
using System;

namespace Tellerix.Server
{
    [Flags]
    public enum FieldProperties
    {
        /// <summary>
        /// None is zero, so a test with &amp; can never detect it; compare with == instead.
        /// </summary>
        None = 0, 
        AutoNumber = 1, 
        Calculated = 2, 
        CaseSensitive = 4, 
        Createable = 8,
        Custom = 16, 
        DefaultedOnCreate = 32, 
        DependentPicklist = 64, 
        Deprecated = 128, 
        DeprecatedAndHidden = 256, 
        ExternalId = 512,
        Filterable = 1024, 
        HtmlFormatted = 2048, 
        IdLookup = 4096, 
        NameField = 8192, 
        NamePointing = 16384, 
        Nillable = 32768,
        RestrictedPicklist = 65536, 
        Sortable = 131072, 
        Unique = 262144,
        Updateable = 524288,
        WriteRequiresMasterRead = 1048576
    }
}
