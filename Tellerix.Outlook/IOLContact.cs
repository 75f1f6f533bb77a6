namespace Tellerix.Outlook
{
    using System;
    using Tellerix.Common;
    
    /// <summary>
    /// Provides an Outlook-specific strongly typed representation a Salesforce Contact
    /// </summary>
    /// <remarks>
    /// This interface merely provides semantic strong typing for Contact-specific fields.  
    /// This allows the code to recognize the difference between providing a Contact and 
    /// any arbitrary value store.
    /// </remarks>
    public interface IOLContact : IContact, IOLRecord, IFormattable
    {
        /// <summary>
        /// Gets or sets the name of the company with which the contact is associated
        /// </summary>
        string CompanyName { get; set; }
    }
}
