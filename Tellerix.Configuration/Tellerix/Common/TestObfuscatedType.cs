using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Common
{
    /// <summary>
    /// A type that can be obfucated. Used for testing how the TELLERIX DLLs handle obufcation in the field.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "used for obfuscation testing")]
    internal class TestObfuscatedType
    {
        /// <summary>
        /// Some fields for obfuscation to upset.
        /// Will always be 123.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "used for obfuscation testing")]
        private int privateInteger = 123;
    }
}
