/*
 * Routes each extension-method conversion to a converter chosen by entity type: Contact records
 * use the contact converter and every other type uses one shared default. The converters hold no
 * instance state, so the static instances serve all calls.
 */
using System.Collections.Generic;
using Tellerix.Common;

namespace Tellerix.Server {

    /// <summary>
    /// Provides ITellerixRecord to, and from, Salesforce.com API sObject conversion of TELLERIX records.
    /// </summary>
    public static class TellerixRecordSObjectConverter {

        /// <summary>
        /// Only Contact has a dedicated converter; GetConverter falls back to defaultConverter for
        /// any type not in this map.
        /// </summary>
        static readonly Dictionary<TellerixEntityType, SObjectRecordConverter> converters =
            new Dictionary<TellerixEntityType, SObjectRecordConverter> (){ {TellerixEntityType.Contact, new ContactSObjectRecordConverter() }};
        static readonly SObjectRecordConverter defaultConverter = new SObjectRecordConverter();

        #region internal methods
        internal static Server.Partner.sObject GetAsSObject(this ITellerixRecord record, ITellerixSession tellerixSession, bool objectWillBeAppliedToSalesforce, OperationType? operationType)
        {
            return GetConverter(record.Type).GetAsSObject(record, tellerixSession, objectWillBeAppliedToSalesforce, operationType);
        }

        internal static Server.Partner.sObject GetAsSObject(this ITellerixRecord record, ITellerixSession tellerixSession)
        {
            // Passing false with a null operation skips the settable-field filter, so every known
            // field is encoded.
            return GetAsSObject(record, tellerixSession, false, null);
        }

        internal static ITellerixRecord GetAsTellerixRecord(this Server.Partner.sObject record, ITellerixSession tellerixSession, bool stronglyTyped)
        {
            // The converter is picked from the sObject's type text, so an incoming Contact is
            // parsed by the contact converter.
            return GetConverter(TellerixEntityType.Create(record.type)).GetAsTellerixRecord(record, tellerixSession, stronglyTyped);
        }

        /// <summary>
        /// Lets the caller pick the ClientSync, SyncApi or Partner sObject class through
        /// tellerixObjectType.
        /// </summary>
        internal static object GetAsSObject(this ITellerixRecord record, ITellerixSession tellerixSession, bool objectWillBeAppliedToSalesforce, OperationType operationType, System.Type tellerixObjectType)
        {
            // The non-nullable operationType converts implicitly to the nullable parameter, so
            // this overload always supplies one.
            return GetConverter(record.Type).GetAsSObjectCommon(record, tellerixSession, objectWillBeAppliedToSalesforce, operationType, tellerixObjectType);
        }

        #endregion

        #region Private methods
        static SObjectRecordConverter GetConverter(TellerixEntityType entityType)
        {
            SObjectRecordConverter converter;
            // A missing key leaves converter null, which the next check replaces with the default.
            converters.TryGetValue(entityType, out converter);
            if (converter == null)
            {
                converter = defaultConverter;
            }
            Tellerix.Util.Common.ErrorCheck.Assert(converter != null, "converter is null");
            return converter;
        }
        #endregion
    }
}
