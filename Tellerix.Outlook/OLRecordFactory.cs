using Tellerix.Util.Common;

namespace Tellerix.Outlook
{
    /// <summary>
    /// Outlook record factory.
    /// </summary>
    public static class OLRecordFactory
    {
        /// <summary>
        /// Create an Outlook record.
        /// </summary>
        /// <param name="id">Record id.</param>
        /// <param name="entityType">Entity type.</param>
        /// <returns>Outlook record.</returns>
        public static IOLRecord Create(OLRecordId id, OLEntityType entityType)
        {
            ErrorCheck.NotNull(id, "id");
            // Uses the typed creator, so Event, Contact and Task get their subclass and any other
            // type gets a plain OLRecord; id must not be null.
            IOLRecord record = Create(entityType);
            record.Id = id;

            return record;
        }

        /// <summary>
        /// Creates an Outlook record.
        /// </summary>
        /// <param name="entityType">Entity type.</param>
        /// <returns>Outlook record.</returns>
        public static IOLRecord Create(OLEntityType entityType)
        {
            switch(entityType)
            {
                case OLEntityType.Event:
                    return new OLEvent();
                case OLEntityType.Contact:
                    return new OLContact();
                case OLEntityType.Task:
                    return new OLTask();
                default:
                    // Entity types without a dedicated class fall back to the generic record, so
                    // this never throws for an unknown type.
                    return new OLRecord(entityType);
            }
        }

        /// <summary>
        /// Internal methods that creates a generic OLRecord.
        /// </summary>
        static internal IOLRecord CreateNonTyped(OLEntityType entityType)
        {
            // Always returns the generic type, even for Task or Contact, for callers that must not
            // get subclass field handling.
            return new OLRecord(entityType);
        }
    }
}
