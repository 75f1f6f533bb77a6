namespace Tellerix.Common.Configuration
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    /// Email to case routing information class
    /// </summary>
    [DataContract]
    [KnownType(typeof(EmailToCaseRoutingAddressClass))]
    public class EmailToCaseRoutingAddressClass : IEmailToCaseRoutingAddress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailToCaseRoutingAddressClass" /> class.
        /// </summary>
        public EmailToCaseRoutingAddressClass()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailToCaseRoutingAddressClass" /> class.
        /// </summary>
        /// <param name="thisInterface">Required.This Interface basically used to copy over its contents</param>
        public EmailToCaseRoutingAddressClass(IEmailToCaseRoutingAddress thisInterface)
        {
            // The source must not be null. The filter array is shared with the source, not copied,
            // so changes to one show in the other.
            this.name = thisInterface.name;
            this.emailAddress = thisInterface.emailAddress;
            this.fromAddressFilter = thisInterface.fromAddressFilter;
        }

        /// <summary>
        /// Gets or sets the routing name.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Need to keep name same as Auto Generated Code.")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", 
            "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Need to keep name same as Auto Generated Code.")]
        [DataMember]
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the email address which should route to Salesforce.
        /// </summary>
        [SuppressMessage(
            "Microsoft.StyleCop.CSharp.NamingRules", 
            "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Need to keep name same as Auto Generated Code.")]
        [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Need to keep name same as Auto Generated Code.")]
        [DataMember]
        public string emailAddress { get; set; }

        /// <summary>
        ///  Gets or sets the email addresses whose emails needs to be sent.
        /// </summary>
        [SuppressMessage(
            "Microsoft.StyleCop.CSharp.NamingRules",
            "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Need to keep name same as Auto Generated Code.")]
        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Need to keep name same as Auto Generated Code.")]
        public string[] fromAddressFilter { get; set; }
    }
}
