namespace Tellerix.AddinCommon
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Contains information about a selected object from Outlook.
    /// </summary>
    public class SelectedObject
    {
        /// <summary>
        /// The serializer used to serialize the <see cref="SelectedObject"/> to JSON.
        /// </summary>
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedObject"/> class.
        /// </summary>
        public SelectedObject()
        {
            // The serializer's default maximum length is too small for base64 attachment bodies,
            // so the limit is raised to int.MaxValue so that large payloads serialize instead of
            // throwing.
            this.serializer.MaxJsonLength = int.MaxValue;
        }

        /// <summary>
        /// The name of the Salesforce.com field where the Task Id will be stored.
        /// </summary>
        public static string SalesforceTaskIdField = "SalesforceTaskId";

        /// <summary>
        /// Gets or sets a value indicating whether this object has an error. If it has an error, the other fields may not be populated. 
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we can log this activity to Salesforce.com, even if it was not found previously.
        /// </summary>
        public bool CanContinueOnError { get; set; }

        /// <summary>
        /// Gets or sets the type of the selected item.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the Entry ID.
        /// </summary>
        public string EntryId { get; set; }

        /// <summary>
        /// Gets or sets the from.
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// Gets or sets the semicolon separated list of recipients.
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// Gets or sets the semicolon separated list of CC'd recipients.
        /// </summary>
        public string Cc { get; set; }

        /// <summary>
        /// Gets or sets the semicolon separated list of BCC'd recipients.
        /// </summary>
        public string Bcc { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        /// <value>The attachments.</value>
        public IList<Attachment> Attachments { get; set; }

        /// <summary>
        /// Gets or sets the task id.
        /// </summary>
        /// <value>The task id.</value>
        public string SalesforceTaskId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [can add attachments].
        /// </summary>
        /// <value><c>true</c> if [can add attachments]; otherwise, <c>false</c>.</value>
        public bool CanAddAttachments { get; set; }

        /// <summary>
        /// Gets or sets the sent or received date and time in ISO8601 format (local time).
        /// </summary>
        /// <value>The effective date.</value>
        public string EffectiveDate { get; set; }

        /// <summary>
        /// Serializes this object to JSON.
        /// </summary>
        /// <returns>The JSON object.</returns>
        public string ToJson()
        {
            // All public properties are serialized, including the static task-id field name. A
            // null Attachments list is written as null, not as an empty array.
            return this.serializer.Serialize(this);
        }
    }
}
