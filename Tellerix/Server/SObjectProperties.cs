/*
 * Bit flags for object-level capabilities, each a distinct power of two so several combine into
 * one value; for example, Createable | Updateable | Queryable = 2 + 65536 + 131072 = 196610. Test
 * None (0) with ==, not with &.
 */
using System;

namespace Tellerix.Server
{
    [Flags]
    public enum SObjectProperties
    {
        None = 0, 
        Activateable = 1, 
        Createable = 2, 
        Custom = 4, 
        Deleteable = 8,
        Deprecated = 16, 
        DeprecatedAndHidden = 32, 
        Layoutable = 64, 
        Listviewable = 128, 
        LookupLayoutable = 256, 
        Mergeable = 512, 
        Replicateable = 1024,
        Retrieveable = 2048, 
        SearchLayoutable = 4096, 
        Searchable = 8192, 
        Triggerable = 16384, 
        Undeletable = 32768,
        Updateable = 65536,
        Queryable = 131072
    }
}
