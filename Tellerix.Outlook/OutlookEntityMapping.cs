/*
 * Translates entity kinds both ways between the sync configuration's enum and the Outlook layer's
 * enum, covering events, contacts and tasks. The two switches mirror each other, so a value mapped
 * one way and back returns unchanged. Any other value throws NotSupportedException.
 */
using System;
using System.Globalization;
using Tellerix.Common.Configuration;

namespace Tellerix.Outlook
{
    public static class OutlookEntityMapping
    {
        /// <summary>
        /// Returns the default entity type based on the entity we are syncing.
        /// </summary>
        /// <param name="syncEntityType">entity configuration</param>
        /// <returns>entity type</returns>
        public static OLEntityType GetOutlookEntityType(TellerixOlEntityType syncEntityType)
        {
            switch (syncEntityType)
            {
                case TellerixOlEntityType.Event:
                    return OLEntityType.Event;
                case TellerixOlEntityType.Contact:
                    return OLEntityType.Contact;
                case TellerixOlEntityType.Task:
                    return OLEntityType.Task;
                // Any other member, or an undefined value cast into the enum, lands here; the
                // resource message gets the value's name inserted and is formatted with the
                // invariant culture.
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
                                                                      Properties.Resources.SyncEntityTypeUnexpected,
																	  syncEntityType.ToString()));
            }
        }

        /// <summary>
        /// Converts an Outlook entity type to appropriate enum
        /// </summary>
        public static TellerixOlEntityType GetSyncEntityType(OLEntityType entityType)
        {
            switch (entityType)
            {
                case OLEntityType.Event:
                    return TellerixOlEntityType.Event;
                case OLEntityType.Contact:
                    return TellerixOlEntityType.Contact;
                case OLEntityType.Task:
                    return TellerixOlEntityType.Task;
                // A kind added to one switch must also be added to the other, or the round trip
                // fails with NotSupportedException on the way back.
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
                                                                      Properties.Resources.OutlookEntityTypeUnexpected,
                                                                      entityType.ToString()));
            }
        }
    }
}
