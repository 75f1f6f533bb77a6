/*
 * Defines an internal class whose only content is one private integer field.
 */
namespace Tellerix.Common
{
    #region using directives

    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    /// Dummy class used for obfuscation testing.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification = "used for obfuscation testing")]
    internal class TestObfuscatedType
    {
        #region fields

        /// <summary>
        /// Each instance gets its own copy of this field, set to 123 when the object is
        /// constructed.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "used for obfuscation testing")]
        private int privateInteger = 123;

        #endregion
    }
}
