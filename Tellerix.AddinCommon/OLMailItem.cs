namespace Tellerix.AddinCommon
{
    using System;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.Addin;
    using Tellerix.Util.Common;

    /// <summary>
    /// A selected mail that is added to the CRM by forwarding it to the CRM's address for the feature.
    /// </summary>
    public sealed class OLMailItem : IDisposable
    {
        private readonly string emailAddress;
        private readonly bool canAddEmailAttachments;
        private readonly int emailAttachmentsSizeLimit;
        private readonly ILog logger = ThisAddIn.InitializeLoggerFactory();
        private MailItem mailItem;

        /// <param name="emailAttachmentsSizeLimit">Largest attachment forwarded, in bytes; -1 when unknown.</param>
        public OLMailItem(MailItem mailItem, string emailAddress, bool canAddEmailAttachments, EmailFeature emailFeature, int emailAttachmentsSizeLimit)
        {
            ErrorCheck.NotNull(mailItem, "mailItem");
            this.mailItem = mailItem;
            this.emailAddress = emailAddress;
            this.canAddEmailAttachments = canAddEmailAttachments;
            this.emailAttachmentsSizeLimit = emailAttachmentsSizeLimit;
        }

        /// <summary>
        /// Sends a forward of the mail to the address alone, keeping its attachments when they may be
        /// added and are within the size limit.
        /// </summary>
        /// <exception cref="BadMailItemException">There is no address to forward to.</exception>
        public void AddToSalesforce(EmailFeature emailFeature)
        {
            if (string.IsNullOrEmpty(emailAddress))
                throw new BadMailItemException("No address to forward the email to for " + emailFeature);

            MailItem forward = mailItem.Forward();
            try
            {
                forward.To = emailAddress;
                Attachments attachments = forward.Attachments;
                for (int i = attachments.Count; i >= 1; i--)
                {
                    if (!canAddEmailAttachments || (emailAttachmentsSizeLimit >= 0 && attachments[i].Size > emailAttachmentsSizeLimit))
                    {
                        logger.InfoFormat("Leaving out attachment {0}", attachments[i].FileName);
                        attachments.Remove(i);
                    }
                }

                forward.Send();
                logger.InfoFormat("Forwarded [{0}] to {1} for {2}", mailItem.Subject, emailAddress, emailFeature);
            }
            finally
            {
                COMHelper.ReleaseComObject(ref forward);
            }
        }

        public void Dispose()
        {
            mailItem = null;
        }
    }
}
