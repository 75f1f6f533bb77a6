/*
 * Defines exception types for the sync session and server log-on, plus a shared table that maps
 * each SyncApi.StatusCode to the Partner.StatusCode of the same name. TellerixSessionException
 * builds the table once in its static constructor and exposes it internally. The
 * date-filter-format, log-on and OAuth exceptions only pass their arguments to base constructors;
 * the log-on one derives from TellerixServerException. TellerixServerOAuthException derives from
 * TellerixServerLogOnException, so a handler for log-on failures also catches OAuth failures.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common;

namespace Tellerix.Server
{
    /// <summary>Base Class for Tellerix Session errors</summary>
    [SerializableAttribute]
    public class TellerixSessionException : SyncEngineBaseException
    {
        /// <summary>
        /// Filled once by the static constructor and never reassigned, with one entry for each
        /// value of SyncApi.StatusCode.
        /// </summary>
        private static readonly Dictionary<SyncApi.StatusCode, Partner.StatusCode> syncApiToPartnerStatusCodes;

        [SuppressMessage("Microsoft.Performance", "CA1810", Justification = "simplified code")]
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Want to catch all exceptions.")]
        static TellerixSessionException()
        {
            // The static constructor runs before the type is first used, so the table is complete
            // before any caller reads SyncApiToPartnerStatusCodes.
            syncApiToPartnerStatusCodes = new Dictionary<SyncApi.StatusCode, Partner.StatusCode>();

            Type partnerStatusCodes = typeof(Partner.StatusCode);
            foreach (SyncApi.StatusCode syncApiCode in Enum.GetValues(typeof(SyncApi.StatusCode)))
            {
                // just use a try block to convert instead of syncing up the two enums values each time we add a status code
                try
                {
                    // Matches by member name, ignoring case. A SyncApi code whose name also exists
                    // in Partner.StatusCode maps to that member, whatever its numeric value.
                    syncApiToPartnerStatusCodes[syncApiCode] = (Partner.StatusCode)Enum.Parse(partnerStatusCodes, syncApiCode.ToString(), true);
                }
                catch (Exception)
                {
                    // Enum.Parse throws for a name with no Partner counterpart, and such codes map
                    // to UNKNOWN_EXCEPTION. So a lookup for any value from Enum.GetValues finds an
                    // entry and never a missing key.
                    syncApiToPartnerStatusCodes[syncApiCode] = Partner.StatusCode.UNKNOWN_EXCEPTION;
                }
            }
        }

        /// <summary>Constructor</summary>
        public TellerixSessionException()
        {
        }

        /// <summary>Constructor</summary>
        public TellerixSessionException(string message)
            : base(message)
        {
        }

        /// <summary>Constructor</summary>
        public TellerixSessionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Constructor</summary>
        protected TellerixSessionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Returns the shared dictionary itself, so every internal caller reads the same mapping
        /// instance.
        /// </summary>
        internal static Dictionary<SyncApi.StatusCode, Partner.StatusCode> SyncApiToPartnerStatusCodes
        {
            get { return TellerixSessionException.syncApiToPartnerStatusCodes; }
        }

    }

    /// <summary> Configurable date sync filter format exception</summary>
    [SerializableAttribute]
    public class ConfigurableDateSyncFilterFormatException : TellerixSessionException
    {
        /// <summary>Constructor</summary>
        public ConfigurableDateSyncFilterFormatException() { }

        /// <summary>Constructor</summary>
        public ConfigurableDateSyncFilterFormatException(string message) : base(message) { }

        /// <summary>Constructor</summary>
        public ConfigurableDateSyncFilterFormatException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>Constructor</summary>
        protected ConfigurableDateSyncFilterFormatException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>Thrown when the TELLERIX Server fails to login</summary>
    [SerializableAttribute]
    public class TellerixServerLogOnException : TellerixServerException
    {
        /// <summary>Constructor</summary>
        public TellerixServerLogOnException()
            : base() { }

        /// <summary>Constructor</summary>
        public TellerixServerLogOnException(string message)
            : base(message) { }

        /// <summary>Constructor</summary>
        public TellerixServerLogOnException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>Constructor</summary>
        public TellerixServerLogOnException(Partner.ExceptionCode exceptionCode)
            : base(exceptionCode) { }

        /// <summary>Constructor</summary>
        public TellerixServerLogOnException(string message, Partner.ExceptionCode exceptionCode)
            : base(message, exceptionCode) { }

        /// <summary>Constructor</summary>
        public TellerixServerLogOnException(string message, Exception innerException, Partner.ExceptionCode exceptionCode)
            : base(message, innerException, exceptionCode) { }

        /// <summary>Constructor</summary>
        protected TellerixServerLogOnException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>Thrown when an attempt to authenticate via OAuth on the TELLERIX Server has failed.</summary>
    [SerializableAttribute]
    public class TellerixServerOAuthException : TellerixServerLogOnException
    {
        /// <summary>Constructor</summary>
        public TellerixServerOAuthException()
            : base() { }

        /// <summary>Constructor</summary>
        public TellerixServerOAuthException(string message)
            : base(message) { }

        /// <summary>Constructor</summary>
        public TellerixServerOAuthException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>Constructor</summary>
        public TellerixServerOAuthException(Partner.ExceptionCode exceptionCode)
            : base(exceptionCode) { }

        /// <summary>Constructor</summary>
        public TellerixServerOAuthException(string message, Partner.ExceptionCode exceptionCode)
            : base(message, exceptionCode) { }

        /// <summary>Constructor</summary>
        public TellerixServerOAuthException(string message, Exception innerException, Partner.ExceptionCode exceptionCode)
            : base(message, innerException, exceptionCode) { }

        /// <summary>Constructor</summary>
        protected TellerixServerOAuthException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
