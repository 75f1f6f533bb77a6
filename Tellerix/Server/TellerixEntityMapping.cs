namespace Tellerix.Server
{
    #region Using directives

    using System;
    using System.Globalization;

    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Server.Properties;

    #endregion Using directives

    /// <summary>
    /// This class maintains the Tellerix entity type to Database entity type mapping.
    /// </summary>
    public static class TellerixEntityMapping
    {
        /// <summary>
        /// Get the Tellerix entity type for the corresponding Database entity type.
        /// </summary>
        /// <param name="syncEntityType">Database entity type.</param>
        /// <returns>Return the corresponding Tellerix entity type.</returns>
        public static TellerixEntityType GetTellerixEntityType(TellerixOlEntityType syncEntityType)
        {
            // Only Event, Contact and Task have a mapping; any other value throws
            // NotSupportedException with the value in the message.
            switch (syncEntityType)
            {
                case TellerixOlEntityType.Event:
                    return TellerixEntityType.Event;
                case TellerixOlEntityType.Contact:
                    return TellerixEntityType.Contact;
                case TellerixOlEntityType.Task:
                    return TellerixEntityType.Task;
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, Resource.SyncEntityTypeUnexpected, syncEntityType.ToString()));
            }
        }

        /// <summary>
        /// Get the Database entity type for the corresponding Tellerix entity type.
        /// </summary>
        /// <param name="entityType">Tellerix entity type.</param>
        /// <returns>Return the corresponding Database entity type.</returns>
        public static TellerixOlEntityType GetSyncEntityType(TellerixEntityType entityType)
        {
            // This is the inverse of GetTellerixEntityType; the two must cover the same three
            // types, or converting a value both ways fails.
            if (entityType == TellerixEntityType.Event)
            {
                return TellerixOlEntityType.Event;
            }
            else if (entityType == TellerixEntityType.Contact)
            {
                return TellerixOlEntityType.Contact;
            }
            else if (entityType == TellerixEntityType.Task)
            {
                return TellerixOlEntityType.Task;
            }
            else
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, Resource.TellerixEntityTypeUnexpected, entityType.ToString()));
            }
        }
    }
}
