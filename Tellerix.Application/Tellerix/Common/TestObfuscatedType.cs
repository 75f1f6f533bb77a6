namespace Tellerix.Common
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary> Contains test code for obfuscation. Currently used to test persisted types.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "used for obfuscation testing")]
    internal class TestObfuscatedType
    {
        /// <summary>
        /// The field is never read here; the suppression stops the unused-private-field rule from
        /// flagging it.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "used for obfuscation testing")]
        private int privateInteger = 123;
    }
}
