namespace Tellerix.Common
{
    /// <summary>
    /// Base class for salesforce related contact
    /// </summary>
    public interface IContact
    {
        ///<summary>
        /// First name  field
        ///</summary>
        string FirstName { get; set; }

        ///<summary>
        /// Last name  field
        ///</summary>
        string LastName { get; set; }

        ///<summary>
        /// Email  field
        ///</summary>
        string Email { get; set; }
    }
}
