/*
 * Defines the exception raised when a record lacks a field of a required type during sync. It
 * carries the field type, the sync direction and the entity type. The four-argument constructor
 * builds the message from a resource format and keeps all three values. GetObjectData writes them
 * under fixed keys, and the protected constructor reads them back under the same keys when the
 * exception is deserialized.
 */
namespace Tellerix.Synchronization
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Synchronization.Properties;
    using Tellerix.Util.Common;

    [Serializable]
    public class FieldTypeMissingFromRecordException : SyncEngineBaseException
    {
        /// <summary>
        /// These stay at their defaults (null, or the zero value of each enum) when one of the
        /// message-only constructors is used.
        /// </summary>
        private readonly string fieldType;
        private readonly SyncDirection syncDirection;
        private readonly TellerixOlEntityType syncEntityType;

        public FieldTypeMissingFromRecordException()
        {
        }

        public FieldTypeMissingFromRecordException(string message) : base(message)
        {
        }

        public FieldTypeMissingFromRecordException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public FieldTypeMissingFromRecordException(
            SyncDirection syncDirection,
            TellerixOlEntityType syncEntityType,
            string fieldType)
            : base(ExceptionMessageHelper.MessageFormat(string.Empty, Resources.FieldTypeMissingFromRecordExceptionMessageFormat, syncEntityType, fieldType))
        {
            this.fieldType = fieldType;
            this.syncDirection = syncDirection;
            this.syncEntityType = syncEntityType;
        }

        protected FieldTypeMissingFromRecordException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            fieldType = info.GetString("fieldType");
            // GetObjectData writes the direction as an enum, and it is read back here as an Int32
            // before the cast, so the key names here and in GetObjectData must stay identical.
            syncDirection = (SyncDirection)info.GetInt32("syncDirection");
            syncEntityType = (TellerixOlEntityType)info.GetValue("syncEntityType", typeof(TellerixOlEntityType));
        }

        public string FieldType
        {
            get
            {
                return fieldType;
            }
        }

        /// <summary>
        /// Exposes the direction as its enum name string rather than as a SyncDirection value.
        /// </summary>
        public string SyncDirection
        {
            get
            {
                return syncDirection.ToString();
            }
        }

        public TellerixOlEntityType SyncEntityType
        {
            get
            {
                return syncEntityType;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("fieldType", fieldType);
            info.AddValue("syncDirection", syncDirection);
            info.AddValue("syncEntityType", syncEntityType);
        }
    }
}
