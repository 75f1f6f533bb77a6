/*
 * Declares an internal class with a private integer field initialized to 123 and an empty public
 * constructor; the attributes suppress code-analysis rules CA1812 and CA1823.
 */
using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Common
{
    /// <summary>
    /// Type kept for obfuscation testing.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "used for obfuscation testing")]
    internal class TestObfuscatedType
    {
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "used for obfuscation testing")]
        private int privateInteger = 123;

        public TestObfuscatedType()
        {
        }
    }
}
