using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Tellerix.Server.Partner;
using Tellerix.Util.Common;

namespace Tellerix.Server
{
    /// <summary>
    /// Represents CUD errors that are returned back as part of result arguments and not thrown as exceptions.
    /// </summary>
    [Serializable]
    public class TellerixServerCreateUpdateException : TellerixSessionException
    {
        /// <summary>
        /// UNKNOWN_EXCEPTION is kept whenever a message-only constructor is used, and fields then
        /// stays null.
        /// </summary>
        readonly Partner.StatusCode statusCode = Partner.StatusCode.UNKNOWN_EXCEPTION;
        readonly string[] fields;

        /// <summary>
        /// Constructor
        /// </summary>
        public TellerixServerCreateUpdateException() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public TellerixServerCreateUpdateException(string message) : base(message) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public TellerixServerCreateUpdateException(string message, Exception innerException) : base(message,innerException) { }

        /// <summary>
        /// Constructor for compact crud results
        /// </summary>
        public TellerixServerCreateUpdateException(string message, Partner.StatusCode statusCode, string[] fields) : base(message)
        {
            this.statusCode = statusCode;
            this.fields = fields;
        }

        /// <summary>
        /// Constructor for compact crud results
        /// </summary>
        public TellerixServerCreateUpdateException(string message, SyncApi.StatusCode statusCode, string[] fields)
            : base(message)
        {
            // The SyncApi code is converted to its Partner equivalent through the mapping table. A
            // code missing from the table throws KeyNotFoundException.
            this.statusCode = TellerixSessionException.SyncApiToPartnerStatusCodes[statusCode];
            this.fields = fields;
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        protected TellerixServerCreateUpdateException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
                // These read the same names that GetObjectData writes, so renaming a key on only
                // one side breaks deserialization.
                statusCode = (Partner.StatusCode) info.GetUInt32("statusCode");
                fields = (string[]) info.GetValue("fields", typeof (string[]));
        }

        /// <summary>
        /// The failing status, defaulting to UNKNOWN_EXCEPTION.
        /// </summary>
        public Partner.StatusCode StatusCode
        {
            get{ return statusCode; }
        }

        /// <summary>
        /// The names of the fields involved in the failure. This is null unless a fields-taking
        /// constructor supplied them.
        /// </summary>
        public IEnumerable<string> Fields
        {
            get { return fields; }
        }

        /// <summary>
        /// Gets the object data for serialization.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand,Flags=SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Written as the enum value and read back with GetUInt32, so the conversion relies on
            // the formatter.
            info.AddValue("statusCode", statusCode);
            info.AddValue("fields", fields);
        }
    }
}
