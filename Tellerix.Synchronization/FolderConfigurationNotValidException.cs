/*
 * Carries the entity type whose configured folder failed, both in the message text and as a
 * property. The enum is written as an int under the key "SyncEntityType" and cast back when it is
 * read. The key and the cast in the serialization constructor must stay paired with those in
 * GetObjectData.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// The Outlook folder configured for an entity type is missing, unreadable or in Deleted Items.
    /// </summary>
    [Serializable]
    public class FolderConfigurationNotValidException : SyncEngineBaseException
    {
        public FolderConfigurationNotValidException(TellerixOlEntityType syncEntityType)
            : base(string.Format(CultureInfo.InvariantCulture, "The folder configured for {0} is not valid.", syncEntityType))
        {
            this.SyncEntityType = syncEntityType;
        }

        protected FolderConfigurationNotValidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.SyncEntityType = (TellerixOlEntityType)info.GetInt32("SyncEntityType");
        }

        public TellerixOlEntityType SyncEntityType { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("SyncEntityType", (int)this.SyncEntityType);
        }
    }
}
