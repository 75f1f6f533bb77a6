/*
 * Defines CODE_ANALYSIS so the SuppressMessage attributes below are kept, and declares an internal
 * class holding one private integer field set to 123.
 */
#define CODE_ANALYSIS

using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Common
{
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "used for obfuscation testing")]
    internal class TestObfuscatedType
    {
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "used for obfuscation testing")]
        private int privateInteger = 123;
    }
}
