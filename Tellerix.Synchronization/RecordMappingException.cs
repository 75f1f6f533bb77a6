/*
 * Defines the exception for failures while mapping record fields between Tellerix and Outlook. It
 * can carry the field mapping and the entity type on each side. The richer constructors store
 * those three values, while the message-only ones leave them at their defaults. GetObjectData and
 * the protected constructor round-trip the values under matching keys, and ToString puts them
 * before the base text when all three are present.
 */
namespace Tellerix.Synchronization
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Text;
    using Tellerix.Common;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;
    using Tellerix.Util.DB;

    [Serializable]
    public class RecordMappingException : SyncEngineBaseException
    {
        private readonly FieldMapping fieldMapping;
        private readonly TellerixEntityType tellerixEntityType;
        private readonly OLEntityType outlookEntityType;

        public RecordMappingException()
        {
        }

        public RecordMappingException(string message) : base(message)
        {
        }

        public RecordMappingException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public RecordMappingException(string message, FieldMapping fieldMapping, TellerixEntityType tellerixEntityType, OLEntityType outlookEntityType) : base(message)
        {
            this.fieldMapping = fieldMapping;
            this.tellerixEntityType = tellerixEntityType;
            this.outlookEntityType = outlookEntityType;
        }

        public RecordMappingException(string message, Exception innerException, FieldMapping fieldMapping, TellerixEntityType tellerixEntityType, OLEntityType outlookEntityType) : base(message, innerException)
        {
            this.fieldMapping = fieldMapping;
            this.tellerixEntityType = tellerixEntityType;
            this.outlookEntityType = outlookEntityType;
        }

        protected RecordMappingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The field mapping and the Tellerix entity type are read back with GetValue and a
            // cast, while the Outlook entity type is read as an Int32; all three keys must match
            // those in GetObjectData.
            fieldMapping = (FieldMapping)info.GetValue("fieldMapping", typeof(FieldMapping));
            tellerixEntityType = (TellerixEntityType)info.GetValue("tellerixEntityType", typeof(TellerixEntityType));
            outlookEntityType = (OLEntityType)info.GetInt32("outlookEntityType");
        }

        public FieldMapping FieldMapping
        {
            get
            {
                return fieldMapping;
            }
        }

        public TellerixEntityType TellerixEntityType
        {
            get
            {
                return tellerixEntityType;
            }
        }

        public OLEntityType OutlookEntityType
        {
            get
            {
                return outlookEntityType;
            }
        }

        /// <summary>
        /// The two recurrence-pattern subclasses call this before adding their own key, and their
        /// deserializing constructors rely on these three keys being present.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("fieldMapping", fieldMapping);
            info.AddValue("tellerixEntityType", tellerixEntityType);
            info.AddValue("outlookEntityType", outlookEntityType);
        }

        public override string ToString()
        {
            // If any of the three values tests as null through IsNull, the bracketed summary is
            // skipped and only the base text is returned.
            if (fieldMapping.IsNull() || tellerixEntityType.IsNull() || outlookEntityType.IsNull())
            {
                return base.ToString();
            }

            StringBuilder sb = new StringBuilder();
            // Otherwise the output reads FieldMapping:[...] TellerixEntityType:[...]
            // OLEntityType:[...], followed by a space and then the base exception text.
            sb.Append(ExceptionMessageHelper.MessageFormat("FieldMapping:[{0}] TellerixEntityType:[{1}] OLEntityType:[{2}]", fieldMapping, tellerixEntityType, outlookEntityType));
            sb.Append(" ");
            sb.Append(base.ToString());
            return sb.ToString();
        }
    }
}
