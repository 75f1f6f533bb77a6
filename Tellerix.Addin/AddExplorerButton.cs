namespace Tellerix.Addin
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Security;
    using System.Threading;
    using System.Windows.Forms;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using Tellerix.AddinCommon;
    using Tellerix.Common.Configuration;
    using Tellerix.Common.Factories;
    using Tellerix.Localization;
    using Tellerix.Util.Common;
    using Exception = System.Exception;

    /// <summary>
    /// Implements a button for the Explorer view that can be used to add email to salesforce
    /// </summary>
    public abstract class AddExplorerButton
    {
        /// <summary>
        /// The limit for how many emails can be simultaneously added to Salesforce,
        /// including both Add Emails and Add Cases.
        /// </summary>
        private const int MaxNumberAddEmail = 10;

        /// <summary>
        /// The maximum number of characters shown in a menu item.
        /// </summary>
        private const int MaxMenuItemCharacterLength = 80;

        /// <summary>
        /// The shared Add Email explorer button.
        /// </summary>
        private static AddEmailExplorerButton addEmailExplorerButton = null;

        /// <summary>
        /// Several Explorer buttons can be instantiated for the Add Email to Case feature,
        /// one per routing name. Each button implements a different Add Email to Case feature,
        /// with a unique email address by which to distinguish between the features. The
        /// button's email address is retrieved from configuration based on the routing name
        /// used as the key in this dictionary.
        /// </summary>
        private static Dictionary<string, AddCaseExplorerButton> addCaseExplorerButtons =
            new Dictionary<string, AddCaseExplorerButton>();

        /// <summary>
        /// The configuration provider to use.
        /// </summary>
        protected IAddinConfigProvider configProvider;

        /// <summary>
        /// The logger to use.
        /// </summary>
        protected ILog logger;

        /// <summary>
        /// Gets the email feature, which identifies the type of email.
        /// </summary>
        /// <value>The email feature.</value>
        public abstract EmailFeature EmailFeature { get; }

        /// <summary>
        /// Gets the email address used to add the email. This email will be forwarded
        /// to the end user's Salesforce email.
        /// </summary>
        /// <value>The email address.</value>
        public abstract string EmailAddress { get; }

        /// <summary>
        /// Gets the value indicating whether the email button can be used to add email
        /// to Salesforce. The button may not be able to be used given the admin configuration,
        /// the permission of the use, or the service status.
        /// </summary>
        /// <value><c>true</c> if the button can be used; otherwise, <c>false</c>.</value>
        public abstract bool CanAddEmail { get; }

        /// <summary>
        /// Gets an explorer button that can be used to add the email feature to Salesforce.
        /// </summary>
        /// <param name="configProvider">The configuration provider.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="emailFeature">Which type of email feature the button should support.</param>
        /// <param name="emailName">The routing name. This is necessary only for the
        /// AddEmailToCase feature.</param>
        /// <returns>An explorer button.</returns>
        /// <exception cref="ArgumentNullException">If the email feature is AddEmailToCase but the routing name is null or empty</exception>
        public static AddExplorerButton GetExplorerButton(
            IAddinConfigProvider configProvider,
            ILog logger,
            EmailFeature emailFeature,
            string emailName)
        {
            // Every button is cached in a static field, so each routing name, and the Add Email
            // feature, gets one shared instance for the whole process. The first caller's config
            // provider and logger stay with that instance.
            AddCaseExplorerButton button;
            switch (emailFeature)
            {
                case EmailFeature.AddEmailToCase:
                    // A routing name is the only way to tell case buttons apart, so a null or
                    // empty name is rejected instead of being used as a dictionary key.
                    if (string.IsNullOrEmpty(emailName))
                    {
                        throw new ArgumentNullException("emailName");
                    }

                    // The lookup and insert are not locked, so this relies on being called from a
                    // single UI thread. Two threads racing here could each build a button for the
                    // same name.
                    if (!addCaseExplorerButtons.TryGetValue(emailName, out button))
                    {
                        addCaseExplorerButtons[emailName] =
                            button = new AddCaseExplorerButton(configProvider, logger, emailName);
                    }

                    return button;

                // Any feature other than AddEmailToCase, including unknown values, maps to the
                // single Add Email button.
                case EmailFeature.AddEmailToSalesforce:
                case EmailFeature.SendAndAddEmailToSalesforce:
                default:
                    if (addEmailExplorerButton == null)
                    {
                        addEmailExplorerButton = new AddEmailExplorerButton(configProvider, logger);
                    }

                    return addEmailExplorerButton;
            }
        }

        /// <summary>
        /// Formats the text so that "&" characters display properly in the pop up menu.
        /// </summary>
        /// <param name="text">The text to format.</param>
        /// <returns>Formatted text and truncated text if the count of charater is greater than 80.</returns>
        public static string FormatMenuItemTextWin(string text)
        {
            // Null or empty text is returned unchanged, which also keeps FormatMenuItemTextLimit
            // from being called on null.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            else
            {
                // Truncation runs before escaping, so the 80-character limit counts visible
                // characters. Doubling first could split an "&&" pair at the cut and leave a lone
                // "&" that shows as a mnemonic.
                var formattedText = FormatMenuItemTextLimit(text);
                // Windows menus treat a single "&" as a mnemonic marker, so it is doubled to
                // display literally. For example, "R&D" becomes "R&&D".
                formattedText = formattedText.Replace("&", "&&");
                return formattedText;
            }
        }

        /// <summary>
        /// Formats Menu Item Text
        /// </summary>
        /// <param name="text">Display Text</param>
        /// <returns>Formatted Text</returns>
        public static string FormatMenuItemText(string text)
        {
            // This path does not check for null, so a null text throws inside
            // FormatMenuItemTextLimit.
            var formattedText = FormatMenuItemTextLimit(text);
            // Escaping happens after truncation so an entity such as "&amp;" is never cut in half.
            // The result can therefore be longer than 80 characters.
            formattedText = FormatMenuItemTextXml(formattedText);
            // After XML escaping, each literal "&" is "&amp;". Doubling the entity yields "&&"
            // once the XML is parsed, which the menu then shows as one "&".
            formattedText = formattedText.Replace("&amp;", "&amp;&amp;");
            return formattedText;
        }

        /// <summary>
        /// Formats non alphanumeric characters to its escape sequence for display in XML
        /// </summary>
        /// <param name="text">string to be formatted</param>
        /// <returns>Formatted string</returns>
        public static string FormatMenuItemTextXml(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // SecurityElement.Escape replaces <, >, &, " and ' with their XML entities.
                return global::System.Security.SecurityElement.Escape(text);
            }

            return text;
        }

        /// <summary>
        /// Truncates the text to 80 characters
        /// </summary>
        /// <param name="text">Text to format</param>
        /// <returns>Formatted text with character limit of 80</returns>
        public static string FormatMenuItemTextLimit(string text)
        {
            // The text must not be null, since Length is read without a check.
            int length = text.Length;
            if (length <= MaxMenuItemCharacterLength)
            {
                return text;
            }

            // The cut keeps 77 characters and appends "...", so a 100-character name comes out
            // exactly 80 long. Text of 80 characters or fewer is returned as is.
            string formattedText = string.Format(
                CultureInfo.CurrentCulture,
                "{0}{1}",
                text.Substring(0, MaxMenuItemCharacterLength - "...".Length), 
                "...");
            return formattedText;
        }

        /// <summary>
        /// Executes the specified explorer.
        /// </summary>
        /// <param name="explorer">The explorer.</param>
        /// <param name="userInterfaceHelper">The UI helper for showing alerts.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031",
            Justification = "Need to catch all Outlook exceptions")]
        public void Execute(
            Explorer explorer,
            IUIHelper userInterfaceHelper)
        {
            // configProvider and logger are instance fields set by the subclasses, so a subclass
            // that skips them fails here before any UI is shown.
            ErrorCheck.NotNull(explorer, "explorer");
            ErrorCheck.NotNull(configProvider, "this.configProvider");
            ErrorCheck.NotNull(userInterfaceHelper, "uiHelper");
            ErrorCheck.NotNull(logger, "this.logger");
            LocalizedStringDictionary localizedStringDictionary = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORAddin);
            this.logger.Debug(string.Format(CultureInfo.InvariantCulture, "{0} button has been clicked", this.EmailFeature));

            // The Outlook window is the owner for every error dialog shown below.
            IWin32Window owner = userInterfaceHelper.GetOutlookWindow(explorer);

            try
            {
                // CanAddEmail may block for several half-second retries. A
                // SyncEngineCommunicationsException is reported to the user and then rethrown to
                // the caller.
                if (!CanAddEmail)
                {
                    this.logger.Error(string.Format(CultureInfo.InvariantCulture, "{0} is off: displaying error dialog", this.EmailFeature));
                    userInterfaceHelper.ShowErrorPopupMessage(owner, this.EmailFeature == EmailFeature.AddEmailToCase ? localizedStringDictionary["AddCasePermOff"] : localizedStringDictionary["AddEmailPermOff"]);

                    return;
                }
            }
            catch (SyncEngineCommunicationsException)
            {
                this.logger.Error(string.Format(CultureInfo.InvariantCulture, "{0}: LANDANOR is down or not responding.",  this.EmailFeature));
                userInterfaceHelper.ShowErrorPopupMessage(owner, localizedStringDictionary["SyncProcessException"]);
                throw;
            }

            Selection items = null;
            try
            {
                try
                {
                    // A COM failure while reading the selection leaves items null, which the next
                    // check reports as "nothing selected".
                    items = explorer.Selection;
                }
                catch (COMException ex)
                {
                    this.logger.ErrorFormat(CultureInfo.InvariantCulture, "Accessing the explorer selection threw a COM exception: {0}", ex.Message);
                }

                if (items == null || items.Count == 0)
                {
                    this.logger.ErrorFormat(CultureInfo.InvariantCulture, "No items have been selected for {0}: displaying error dialog", this.EmailFeature);
                    userInterfaceHelper.ShowErrorPopupMessage(owner, localizedStringDictionary["NoEmailSelected"]);

                    return;
                }

                // The limit of 10 is checked before any item is processed, so an oversized
                // selection sends nothing at all.
                if (items.Count > MaxNumberAddEmail)
                {
                    this.logger.ErrorFormat("Selected more than {0} items: displaying error dialog", MaxNumberAddEmail);
                    userInterfaceHelper.ShowErrorPopupMessage(owner, string.Format(localizedStringDictionary["TooManyEmailsSelected"], MaxNumberAddEmail));

                    return;
                }

                MailItem currentMailItem = null;
                int emailsSentOK = 0;
                int emailsWithProblems = 0;
                int numSupportErrors = 0;

                // The address and attachment setting are read once and reused for every item in
                // the selection.
                string emailAddress = this.EmailAddress;
                bool canAddEmailAttachments = this.configProvider.Configuration.CanAddEmailAttachments();
                int emailAttachmentsSizeLimit = this.configProvider.Configuration.EmailAttachmentsSizeLimit();
                // Outlook collections are 1-based, so the index runs from 1 to Count inclusive.
                for (int i = 1; i <= items.Count; i++)
                {
                    try
                    {
                        object selectedItem = items[i];

                        // Selection.Item requires casting. See https://msdn.microsoft.com/en-us/library/e2dce459.aspx
                        currentMailItem = selectedItem as MailItem;
                        // Items that are not mail items, such as meeting requests, count as
                        // problems but do not stop the loop.
                        if (currentMailItem == null)
                        {
                            this.logger.ErrorFormat("The selected item (number {0}/{1}) was not an email: skipping it.", i, items.Count);
                            emailsWithProblems++;

                            continue;
                        }

                        this.logger.InfoFormat("Now adding email with subject [{0}] to Salesforce", currentMailItem.Subject ?? "<<NULL VALUE>>");

                        using (OLMailItem olMailItem = new OLMailItem(
                            currentMailItem,
                            emailAddress,
                            canAddEmailAttachments,
                            this.EmailFeature,
                            emailAttachmentsSizeLimit))
                        {
                            try
                            {
                                olMailItem.AddToSalesforce(this.EmailFeature);
                                emailsSentOK++;
                            }
                            catch (BadMailItemException be)
                            {
                                this.logger.ErrorFormat(CultureInfo.InvariantCulture, Properties.Resources.SendAddError, be.ToString());
                                emailsWithProblems++;
                            }
                            catch (COMException cx)
                            {
                                this.logger.ErrorFormat(CultureInfo.InvariantCulture, Properties.Resources.SendAddError, cx.ToString());
                                // A COM error whose message contains MAPI_E_NOT_FOUND is counted
                                // separately and shown as the "POP3 not supported" message. The
                                // decision rests only on the message text.
                                if (cx.Message.Contains("MAPI_E_NOT_FOUND"))
                                {
                                    numSupportErrors++;
                                }
                                else
                                {
                                    emailsWithProblems++;
                                }
                            }
                            catch (Exception ex)
                            {
                                this.logger.ErrorFormat(CultureInfo.InvariantCulture, Properties.Resources.SendAddError, ex.ToString());
                                emailsWithProblems++;
                            }
                        }
                    }
                    finally
                    {
                        // currentMailItem is released in finally whether the item was sent,
                        // skipped or failed. Without this, Outlook keeps the item's COM reference
                        // open. The item is reassigned on every pass, so it must be released each
                        // time.
                        COMHelper.ReleaseComObject(ref currentMailItem);
                    }
                }

                // Only one message is shown, checked in priority order: support errors first, then
                // "none sent", then partial failures. For example, 3 sent and 2 bad shows the "2
                // invalid" message.
                if (numSupportErrors != 0)
                {
                    userInterfaceHelper.ShowErrorPopupMessage(owner, localizedStringDictionary["POP3NotSupported"]);
                }
                else if (emailsSentOK == 0)
                {
                    userInterfaceHelper.ShowErrorPopupMessage(owner, localizedStringDictionary["NoValidEmailsSelected"]);
                }
                else if (emailsWithProblems != 0)
                {
                    userInterfaceHelper.ShowErrorPopupMessage(
                        owner,
                        emailsWithProblems == 1 ? localizedStringDictionary["OneInvalidEmailSelected"] : string.Format(localizedStringDictionary["SomeInvalidEmailsSelected"], emailsWithProblems));
                }

                this.logger.InfoFormat("{0} out of {1} emails were added to Salesforce {2}", emailsSentOK, items.Count, EmailAddress);
            }
            finally
            {
                // The selection is released even on early returns or exceptions, and only after
                // the loop has released every item taken from it.
                COMHelper.ReleaseComObject(ref items);
            }
        }

        /// <summary>
        /// Wrapper method. See add email-to-case and add email-to-salesforce for more information.
        /// </summary>
        /// <param name="canAddEmail">predicate</param>
        /// <returns>resulting evaluation</returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031",
            Justification = "Need to catch all remoting exceptions")]
        [SecurityCritical]
        protected bool CanAddWithRetry(Func<bool> canAddEmail)
        {
            int retries = 0;
            // The logger is created lazily, so this works even if a subclass never set it.
            if (logger == null)
            {
                logger = LoggerFactory.GetLogger(LoggerType.Addin);
            }

            // The loop ends only by returning or throwing. A RemotingException is retried, and
            // every other path leaves on its first pass.
            while (true)
            {
                try
                {
                    this.logger.Debug("Determining Add perm");
                    return canAddEmail.Invoke();
                }
                catch (SyncEngineProcessException ex)
                {
                    // A process failure is not retried. It is rethrown as a communications
                    // exception so callers handle a single exception type.
                    throw new SyncEngineCommunicationsException("Sync Engine process not running.", ex);
                }
                catch (RemotingException ex)
                {
                    // Remoting exceptions are transient. They don't appear when you resolve
                    // an app in the debugger, and are apparently caused by calls to the library
                    // before it has been quiesced.
                    retries++;

                    // With retries checked against 5, there are five attempts and four waits of
                    // 500 ms, so the caller is blocked for about 2 seconds before the exception is
                    // raised.
                    if (retries < 5)
                    {
                        // Sleep 0.5 second
                        // Don't log here to avoid polluting the log (the host log, which
                        // is synced down from the server).
                        Thread.CurrentThread.Join(500);
                    }
                    else
                    {
                        throw new SyncEngineCommunicationsException("Sync Engine IPC server not running.", ex);
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and treated as "cannot add", so the button shows
                    // as disabled instead of throwing.
                    this.logger.ErrorFormat(
                        string.Format(CultureInfo.InvariantCulture, Tellerix.Addin.Properties.Resources.ClientConfigError, ex.ToString()),
                        ex);

                    return false;
                }
            }
        }
    }
}
