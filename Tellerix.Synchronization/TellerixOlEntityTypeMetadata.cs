/*
 * Gives the three syncable types as one combined flag and as an ordered list: Contact, Event,
 * Task. Adding a type means updating both.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// The entity types that sync between Outlook and TELLERIX.
    /// </summary>
    public static class TellerixOlEntityTypeMetadata
    {
        public const TellerixOlEntityTypeFlag AllEntityFlags =
            TellerixOlEntityTypeFlag.Contact | TellerixOlEntityTypeFlag.Event | TellerixOlEntityTypeFlag.Task;

        /// <summary>
        /// Because this is a ReadOnlyCollection, Add and Remove throw, so callers cannot change
        /// this shared list.
        /// </summary>
        public static readonly IList<TellerixOlEntityType> TellerixSyncableEntityTypes = new ReadOnlyCollection<TellerixOlEntityType>(
            new[] { TellerixOlEntityType.Contact, TellerixOlEntityType.Event, TellerixOlEntityType.Task });
    }
}
