namespace Tellerix.Application
{
    using System;
    using System.Globalization;
    using Tellerix.Common;
    using Tellerix.Localization;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;

    /// <summary> ErrorItemDisplayHelper is a static class that produces localized strings allowing that
    /// localized strings can be displayed in the error and deleted record forms. 
    /// </summary>
    public static class ErrorItemDisplayHelper
    {
        /// <summary> Localized general strings used to build display names.
        /// </summary>
        private static LocalizedStringDictionary localizedStrings = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORGeneral);

        /// <summary> Gets the display name of a event that has no subject or start time.
        /// </summary>
        public static string GenericEventDisplayName
        {
            // These are looked up on each access, and the dictionary is loaded once in the static
            // initializer.
            get { return localizedStrings[LocalizedKey.NoEventDescription.ToString()]; }
        }

        /// <summary> Gets the display name of a contact that has no first/last name or email address.
        /// </summary>
        public static string GenericContactDisplayName
        {
            get { return localizedStrings[LocalizedKey.NoContactName.ToString()]; }
        }

        /// <summary> Gets the display name of a task that has no subject or due date.
        /// </summary>
        public static string GenericTaskDisplayName
        {
            get { return localizedStrings[LocalizedKey.NoTaskDescription.ToString()]; }
        }

        /// <summary> Gets a string who's contents describe the given outlook record.
        /// </summary>
        /// <param name="outlookRecord">Outlook record to determine display name for</param>
        /// <returns>Display name of the record</returns>
        public static string DetermineOutlookDisplayName(IOLRecord outlookRecord)
        {
            ErrorCheck.NotNull(outlookRecord, "outlookRecord");

            // The record's own display name wins. The per-type rules apply only when it is null or
            // empty.
            string displayName = outlookRecord.OutlookDisplayName;

            if (string.IsNullOrEmpty(displayName))
            {
                IContact contactRecord = outlookRecord as IContact;
                IEvent eventRecord = outlookRecord as IEvent;

                if (contactRecord != null)
                {
                    displayName = ErrorItemDisplayHelper.DetermineContactDisplayName(contactRecord);
                }
                else if (eventRecord != null)
                {
                    displayName = ErrorItemDisplayHelper.DetermineEventDisplayName(eventRecord);
                }
            }

            if (string.IsNullOrEmpty(displayName))
            {
                // Any record still without a name gets the generic contact text, whatever its
                // type.
                displayName = ErrorItemDisplayHelper.GenericContactDisplayName;
            }

            return displayName;
        }

        /// <summary> Gets a display string describing the given tellerix record.
        /// </summary>
        /// <param name="tellerixRecord">Tellerix record to get display name for</param>
        /// <returns>Display name of the record</returns>
        public static string DetermineSalesforceDisplayName(ITellerixRecord tellerixRecord)
        {
            ErrorCheck.NotNull(tellerixRecord, "tellerixRecord");

            // Each branch casts with as. A record whose Type does not match its interface passes
            // null, and the callee's null check then throws.
            if (tellerixRecord.Type == TellerixEntityType.Contact)
            {
                return ErrorItemDisplayHelper.DetermineContactDisplayName(tellerixRecord as IContact);
            }

            if (tellerixRecord.Type == TellerixEntityType.Event)
            {
                return ErrorItemDisplayHelper.DetermineEventDisplayName(tellerixRecord as IEvent);
            }

            if (tellerixRecord.Type == TellerixEntityType.Task)
            {
                return ErrorItemDisplayHelper.DetermineTaskDisplayName(tellerixRecord as ITask);
            }

            // Any other entity type throws rather than falling back to a generic name.
            string message = string.Format(CultureInfo.InvariantCulture, "Entity {0} is not supported.", tellerixRecord.Type);

            throw new NotSupportedException(message);
        }

        /// <summary> Gets display string for the given task.
        /// </summary>
        /// <param name="taskRecord">Task to get display name for</param>
        /// <returns>Display name of the task</returns>
        private static string DetermineTaskDisplayName(ITask taskRecord)
        {
            ErrorCheck.NotNull(taskRecord, "taskRecord");

            string displayName = taskRecord.Subject;

            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            try
            {
                // DueDate may throw PropertyNotSetException when unset, which is treated the same
                // as an empty value.
                displayName = taskRecord.DueDate.ToString();
            }
            catch (PropertyNotSetException)
            {
                displayName = string.Empty;
            }

            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            return ErrorItemDisplayHelper.GenericTaskDisplayName;
        }

        /// <summary> Gets display string for the given event.
        /// </summary>
        /// <param name="eventRecord">Event to get display name for</param>
        /// <returns>Display name of the event</returns>
        private static string DetermineEventDisplayName(IEvent eventRecord)
        {
            ErrorCheck.NotNull(eventRecord, "eventRecord");

            string displayName = eventRecord.Subject;

            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            try
            {
                // StartDate is formatted with the current culture, so the text varies with the
                // user's locale.
                displayName = eventRecord.StartDate.ToString();
            }
            catch (PropertyNotSetException)
            {
                displayName = string.Empty;
            }

            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            return ErrorItemDisplayHelper.GenericEventDisplayName;
        }

        /// <summary> Gets display string for the given contact.
        /// </summary>
        /// <param name="contactRecord">Contact record</param>
        /// <returns>Display name for given contact</returns>
        private static string DetermineContactDisplayName(IContact contactRecord)
        {
            ErrorCheck.NotNull(contactRecord, "contactRecord");

            string displayName = string.Empty;

            // The full-name format is used only when both parts are present. A first name alone
            // falls through to the email.
            if (!string.IsNullOrEmpty(contactRecord.FirstName) &&
                !string.IsNullOrEmpty(contactRecord.LastName))
            {
                // The localized ContactFullName format receives the first name as {0} and the last
                // name as {1}.
                displayName = string.Format(CultureInfo.InvariantCulture, ErrorItemDisplayHelper.localizedStrings[LocalizedKey.ContactFullName.ToString()], contactRecord.FirstName, contactRecord.LastName);
            }

            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            displayName = contactRecord.Email;

            if (!string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            return ErrorItemDisplayHelper.GenericContactDisplayName;
        }
    }
}
