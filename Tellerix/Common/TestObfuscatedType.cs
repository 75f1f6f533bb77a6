using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Common {

    /// <summary>
    /// Neither the type nor its field is referenced, so both suppressions keep the analyzers from
    /// reporting them as unused.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812", Justification="used for obfuscation testing")]
    internal class TestObfuscatedType {
        #pragma warning disable 169
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="used for obfuscation testing")]
        private int privateInteger = 123;
        #pragma warning restore 169
    }
}
