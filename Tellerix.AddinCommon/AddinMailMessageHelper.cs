namespace Tellerix.AddinCommon
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.Common.Configuration;
    using Tellerix.Localization;
    using SolmeVan;

    /// <summary>
    /// Helps with email messages in Outlook.
    /// </summary>
    public sealed class AddinMailMessageHelper
    {
        #region Constants
        /// <summary>
        /// Used to cap the maximum number of email addresses per activity record.
        /// </summary>
        private const int MaxEmailAddresses = 10;
        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the json for a selected mail message.
        /// </summary>
        /// <param name="mail">The selected mail object.</param>
        /// <param name="labels">The localized labels.</param>
        /// <param name="nameSpace">The namespace.</param>
        /// <param name="canAddEmailAttachments">Whether to add Email Attachments.</param>
        /// <param name="emailAttachmentSizeLimit">The email attachment size limit.</param>
        /// <returns>Returns the JSON used for the Apex layer.</returns>
        public static SelectedObject LoadJsonObjectFromSelection(_MailItem mail, LocalizedStringDictionary labels, NameSpace nameSpace, bool canAddEmailAttachments, int emailAttachmentSizeLimit)
        {
            // An empty object, not null, is returned for a null mail, so callers can always
            // serialize the result.
            SelectedObject selectedObject = new SelectedObject();
            if (mail == null)
            {
                return selectedObject;
            }

            selectedObject.EntryId = mail.EntryID;
            selectedObject.Subject = mail.Subject;
            // The property is read only after Find confirms it exists, because the indexer does
            // not accept a name that is missing.
            selectedObject.SalesforceTaskId = (mail.UserProperties.Find(SelectedObject.SalesforceTaskIdField, Type.Missing) == null) ? string.Empty : mail.UserProperties[SelectedObject.SalesforceTaskIdField].Value;

            ////since invoking outlook com objects are very costly in ms we are using rdm for accessing properties of outlook items
            SafeMailItem safeItem = AddinRdoHelper.CreateInstance(AddinRdoHelper.RedemptionSafeMailItemType) as SafeMailItem;
            safeItem.Item = mail;

            MAPIFolder sentFolder = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            MAPIFolder itemsParent = (MAPIFolder)mail.Parent;
            // Items outside Sent Items use the received time. Items in Sent Items use the sent
            // time, or the current time when the item was never sent, such as an unsent copy.
            if (sentFolder.EntryID != itemsParent.EntryID)
            {
                // The "s" format gives a sortable ISO 8601 local time with no offset, for example
                // 2020-03-04T09:05:00.
                selectedObject.EffectiveDate = mail.ReceivedTime.ToString("s", CultureInfo.InvariantCulture);
            }
            else
            {
                selectedObject.EffectiveDate = mail.Sent ? mail.SentOn.ToString("s", CultureInfo.InvariantCulture) : DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
            }

            if (safeItem.Sender != null)
            {
                selectedObject.From = safeItem.Sender.SMTPAddress;
            }

            List<string> toAddresses = new List<string>();
            List<string> ccAddresses = new List<string>();
            List<string> bccAddresses = new List<string>();
            string address;
            foreach (SafeRecipient recipient in safeItem.Recipients)
            {
                // If the recipient is internal (to the current Exchange org, which also applies to non-Exchange users), it will have an
                // address entry. If it is external (to an SMTP recipient outside), it will not have an address entry and the address
                // will just be the raw email address. See http://stackoverflow.com/a/1382630
                address = recipient.AddressEntry == null ? recipient.Address : recipient.AddressEntry.SMTPAddress;
                // Recipients that yield no address are skipped, so the joined lists never hold
                // empty entries.
                if (string.IsNullOrEmpty(address))
                {
                    continue;
                }

                // Types 1, 2 and 3 are To, Cc and Bcc. Each list drops duplicates separately, so
                // one address can still appear in both To and Cc.
                if (recipient.Type == 1 && !toAddresses.Contains(address))
                {
                    toAddresses.Add(address);
                }
                else if (recipient.Type == 2 && !ccAddresses.Contains(address))
                {
                    ccAddresses.Add(address);
                }
                else if (recipient.Type == 3 && !bccAddresses.Contains(address))
                {
                    bccAddresses.Add(address);
                }
            }

            // The lists are joined with commas, although the property comments say they are
            // semicolon separated.
            selectedObject.To = string.Join(",", toAddresses);
            selectedObject.Cc = string.Join(",", ccAddresses);
            selectedObject.Bcc = string.Join(",", bccAddresses);
            // Attachments stays null when the mail has no attachments. It is an empty list only
            // when attachments exist but are disabled.
            if (safeItem.Attachments.Count > 0)
            {
                if (canAddEmailAttachments)
                {
                    selectedObject.CanAddAttachments = true;
                    selectedObject.Attachments = GetAttachmentsFromMailItem(safeItem, labels, emailAttachmentSizeLimit, ref selectedObject);
                }
                else
                {
                    selectedObject.CanAddAttachments = false;
                    selectedObject.ErrorMessage = labels["AttachmentsNotEnabled"];
                    selectedObject.Attachments = new List<Attachment>();
                }
            }

            // The header block is From, then a blank line, then To, Cc and Bcc, one per line. A
            // leading CRLF goes before the headers, and the plain-text body follows them.
            if (!string.IsNullOrEmpty(selectedObject.From))
            {
                selectedObject.Description = "From: " + selectedObject.From + "\r\n\r\n";
            }

            if (!string.IsNullOrEmpty(selectedObject.To))
            {
                selectedObject.Description += "To: " + selectedObject.To + "\r\n";
            }

            if (!string.IsNullOrEmpty(selectedObject.Cc))
            {
                selectedObject.Description += "Cc: " + selectedObject.Cc + "\r\n";
            }

            if (!string.IsNullOrEmpty(selectedObject.Bcc))
            {
                selectedObject.Description += "Bcc: " + selectedObject.Bcc + "\r\n";
            }

            selectedObject.Description = "\r\n" + selectedObject.Description + mail.Body;
            return selectedObject;
        }

        /// <summary>
        /// Gets a concatenated set of email addresses to be logged to Skype Location
        /// </summary>
        /// <param name="mail">MailItem</param>
        /// <param name="exclude">The addresses to exclude.</param>
        /// <returns>Comma seperated list of email addresses</returns>
        public static string GetEmailAddressesForLocation(MailItem mail, IList<string> exclude)
        {
            if (mail == null)
            {
                return string.Empty;
            }

            // The sender counts toward MaxEmailAddresses, so at most 10 addresses are returned in
            // total.
            int count = 0;
            SafeMailItem safeItem = AddinRdoHelper.CreateInstance(AddinRdoHelper.RedemptionSafeMailItemType) as SafeMailItem;
            safeItem.Item = mail;
            string ccAndBccAddresses = string.Empty;
            List<string> toAddresses = new List<string>();
            List<string> ccAddresses = new List<string>();

            if (safeItem.Sender != null)
            {
                if (!string.IsNullOrEmpty(safeItem.Sender.SMTPAddress))
                {
                    // The Contains check on exclude requires a non-null exclude list, even though
                    // mail is the only argument checked.
                    if (!exclude.Contains(safeItem.Sender.SMTPAddress))
                    {
                        ccAndBccAddresses = safeItem.Sender.SMTPAddress + ",";
                        count++;
                    }
                }
            }

            string address;
            foreach (SafeRecipient recipient in safeItem.Recipients)
            {
                // The limit is checked before each recipient, so the count never goes past
                // MaxEmailAddresses.
                if (count >= MaxEmailAddresses)
                {
                    break;
                }

                // If the recipient is internal (to the current Exchange org, which also applies to non-Exchange users), it will have an
                // address entry. If it is external (to an SMTP recipient outside), it will not have an address entry and the address
                // will just be the raw email address. See http://stackoverflow.com/a/1382630
                address = recipient.AddressEntry == null ? recipient.Address : recipient.AddressEntry.SMTPAddress;
                if (string.IsNullOrEmpty(address))
                {
                    continue;
                }

                if ((recipient.Type == 1) && (!exclude.Contains(address)) && (!toAddresses.Contains(address)))
                {
                    if (!toAddresses.Contains(address))
                    {
                        toAddresses.Add(address);
                        count++;
                    }
                }
                else if ((recipient.Type == 2) && (!exclude.Contains(address)) && (!ccAddresses.Contains(address)) && (!toAddresses.Contains(address)))
                {
                    if (!ccAddresses.Contains(address))
                    {
                        ccAddresses.Add(address);
                        count++;
                    }
                }
            }

            // The order is sender, then To, then Cc.
            toAddresses.AddRange(ccAddresses);
            return ccAndBccAddresses + string.Join(",", toAddresses);
        }

        #endregion

        /// <summary>
        /// Gets the content of the email message body as Base64 encoded string.
        /// </summary>
        /// <param name="safeItem">The safe item.</param>
        /// <param name="labels">The labels.</param>
        /// <param name="emailAttachmentSizeLimit">The email attachment size limit.</param>
        /// <param name="jsonObject">The JSON object.</param>
        /// <returns>The Attachments...</returns>
        private static IList<Attachment> GetAttachmentsFromMailItem(SafeMailItem safeItem, LocalizedStringDictionary labels, int emailAttachmentSizeLimit, ref SelectedObject jsonObject)
        {
            IList<Attachment> attachments = new List<Attachment>();
            foreach (SolmeVan.Attachment attachment in safeItem.Attachments)
            {
                string localFileName = Path.GetFileName(attachment.FileName);
                // An oversized attachment is left out but does not stop the loop. It marks the
                // object as an error that can still be logged, and smaller attachments are still
                // collected. A limit of -1 means it is unknown (the service did not answer).
                if (emailAttachmentSizeLimit >= 0 && attachment.Size > emailAttachmentSizeLimit)
                {
                    jsonObject.HasError = true;
                    jsonObject.CanContinueOnError = true;
                    jsonObject.ErrorMessage = labels["AttachmentSizeExceeded"];
                }
                else if (!string.IsNullOrEmpty(localFileName) && localFileName != "." && localFileName != "..")
                {
                    // The file is written into the user base directory under the attachment's own
                    // file name, so two attachments with the same name overwrite each other in
                    // turn.
                    string filePath = Path.Combine(BootstrapConfiguration.Instance.UserBaseDirectory, localFileName);
                    attachment.SaveAsFile(filePath);
                    if (File.Exists(filePath))
                    {
                        byte[] fileContents;
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        {
                            fileContents = new byte[fileStream.Length];
                            fileStream.Read(fileContents, 0, Convert.ToInt32(fileStream.Length));
                            fileStream.Close();
                        }

                        // InsertLineBreaks wraps the base64 text every 76 characters. For example,
                        // 114 bytes become 152 characters across two lines.
                        string bodyBase64 = Convert.ToBase64String(fileContents, Base64FormattingOptions.InsertLineBreaks);
                        Attachment attachmentJson = new Attachment() { Body = bodyBase64, Name = attachment.FileName };
                        attachments.Add(attachmentJson);

                        // The temporary copy is deleted only after it has been read successfully,
                        // so an exception before this point leaves the file on disk.
                        File.Delete(filePath);
                    }
                }
            }

            return attachments;
        }
    }

    /// <summary>
    /// Contains properties required for an attachment.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>The body.</value>
        public string Body { get; set; }

        /// <summary>
        /// Gets or sets the parent id.
        /// </summary>
        /// <value>The parent id.</value>
        public string ParentId { get; set; }
    }
}
