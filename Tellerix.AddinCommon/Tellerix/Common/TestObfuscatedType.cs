/*
 * Declares an internal class whose only member is a private integer field set to 123, which
 * nothing in the class reads.
 */
namespace Tellerix.Common
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "used for obfuscation testing")]
    internal class TestObfuscatedType
    {
        /// <summary>
        /// Nothing in the class reads this field, so the analyzer's unused-private-field warning is
        /// silenced here.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "used for obfuscation testing")]
        private int privateInteger = 123;
    }
}
