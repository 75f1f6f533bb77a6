/*
 * Reports that the Outlook version found is not the one expected, and keeps the found version so a
 * handler can read it after catching. The two-argument constructor formats the resource message
 * with invariant culture, passing the found version first and the expected one second. The
 * serialization constructor and GetObjectData store the found version under the same key, so a
 * change to one must be matched in the other.
 */
namespace Tellerix.Outlook
{
    using System;
    using System.Runtime.Serialization;
    using System.Globalization;
    using System.Security.Permissions;

    [Serializable]
    public class OLVersionNotSupportedException : OLSessionException
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private readonly string olVersion;

        public OLVersionNotSupportedException()
        {}

        public OLVersionNotSupportedException(string olVersion, string expectedVersion)
            : base(string.Format(CultureInfo.InvariantCulture, Properties.Resources.FoundVersionExceptionMessageFormat, olVersion, expectedVersion))
        {
            this.olVersion = olVersion;
        }

        protected OLVersionNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.olVersion = info.GetString("olVersion");
        }

        /// <summary>
        /// The Outlook version found; null when not known.
        /// </summary>
        public string OLVersion
        {
            get { return olVersion; }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("olVersion", olVersion);
        }
    }
}
