/*
 * Declares the shape of an email-to-case routing entry: a display name, one email address and an
 * array of sender filters, kept as lowercase properties.
 */
namespace Tellerix.Common.Configuration
{
    public interface IEmailToCaseRoutingAddress
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming","CA1709",
        Justification = "Need to keep name same as Auto Generated Code.")]
        string name { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709",
        Justification = "Need to keep name same as Auto Generated Code.")]
        string emailAddress { get; set; }

        /// <summary>
        /// The interface sets no rule for a null or empty filter array.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709",
        Justification = "Need to keep name same as Auto Generated Code.")]
        string[] fromAddressFilter { get; set; }
    }
}
