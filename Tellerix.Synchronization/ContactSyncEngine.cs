namespace Tellerix.Synchronization
    {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Tellerix.Common;
    using Tellerix.Common.Configuration;
    using Tellerix.Configuration.Client;
    using Tellerix.Configuration.Server;
    using Tellerix.Outlook;
    using Tellerix.Server;
    using Tellerix.Util.Common;

    /// <summary>
    /// This engine supports Contact/Person to Outlook Contact item Sync.
    /// </summary>
    public partial class ContactSyncEngine : SyncEngine
        {
        /// <summary>Initializes a new instance of the <see cref="ContactSyncEngine"/> class.</summary>
        /// <param name="outlookSession">The outlook session.</param>
        /// <param name="tellerixSession">The Tellerix session.</param>
        /// <param name="syncEntityConfig">The sync entity config.</param>
        /// <param name="syncFolders">The sync folders.</param>
        public ContactSyncEngine(IOLSession outlookSession, ITellerixSession tellerixSession, ITellerixSyncEntityConfiguration syncEntityConfig, IList<IOLSyncFolderConfiguration> syncFolders)
            : base(outlookSession, tellerixSession, syncEntityConfig, syncFolders, GetContactRecordConverter(tellerixSession, syncEntityConfig))
            {
            // The association manager shares this engine's mapping persistence, so the mappings it
            // reads are the ones the engine stores.
            this.AssociationManager = new AssociationManager(this.SyncEntityType, this.SyncDirection, this.TellerixSession, this.Logger, this.MappingPersistence);
            }

        /// <summary>
        /// Processes the other entity tellerix changes.
        /// </summary>
        /// <param name="changesEntityType">Type of the changes entity.</param>
        /// <param name="changes">The changes.</param>
        public override void ProcessOtherEntityTellerixChanges(TellerixEntityType changesEntityType, ChangedDataResult<ITellerixRecord> changes)
            {
            ErrorCheck.NotNull(changes, "changes");

            // The base handling runs first; the extra work below only applies when Accounts
            // changed.
            base.ProcessOtherEntityTellerixChanges(changesEntityType, changes);

            // NOTE: Only if these conditions are true re we need to
            // continue with determining stale Contact Tellerix id
            // and forcing updates on the Contacts in Sync Connector
            if (changesEntityType != TellerixEntityType.Account ||
                changes.UpdatedItems.Count == 0)
                {
                return;
                }

            // The cast assumes this engine always uses contact mapping persistence.
            SyncedContactMappingPersistence contactPeristence = (SyncedContactMappingPersistence)this.MappingPersistence;
            List<TellerixRecordId> staleRecords = new List<TellerixRecordId>();

            // Go through each Tellerix recently updated Account and get the 
            // associated Contact records that are stale (needs updating)
            foreach (ITellerixRecord tellerixEntity in changes.UpdatedItems)
                {
                // A contact copies fields from its Account, so every contact of an updated Account
                // becomes stale and needs a fresh update.
                staleRecords.AddRange(contactPeristence.GetStaleRecordsForAccount((ITellerixAccount)tellerixEntity));
                }

            // Now for each Account related Contact stale record, 
            // explicitly update it via Sync Connector to 
            // reflect the latest changes when the account changed
            TellerixConnector.ForceUpdate(staleRecords);
            }

        /// <summary>Checks if Org is a B2I Org.</summary>
        /// <param name="tellerixSession">The tellerix session.</param>
        /// <param name="entityType">The entity type.</param>
        /// <returns>true if it is a B2I org, false otherwise.</returns>
        [SuppressMessage(
            "Microsoft.Naming",
            "CA1720:IdentifiersShouldNotContainTypeNames",
            MessageId = "tellerix",
            Justification = "Tellerix is a class name we used in our codebase")]
        internal static bool IsB2IOrg(ITellerixSession tellerixSession, TellerixOlEntityType entityType)
            {
            // Without a metadata cache the org type cannot be known, so it is treated as an
            // ordinary org.
            if (tellerixSession.Cache == null)
                {
                return false;
                }

            TellerixEntityType sides = TellerixEntityMapping.GetTellerixEntityType(entityType);

            // Having the ISPERSONACCOUNT field is taken as the sign that the org uses person
            // accounts.
            return tellerixSession.Cache.GetSObjectMetadata(sides)
                                    .Fields
                                    .ContainsKey("ISPERSONACCOUNT");
            }

        /// <summary>
        /// Checks if ready for sync and raises TellerixConfigurationException if not.
        /// Override to add in email and accountId fields check since they are required fields needed for contact cache.
        /// </summary>
        protected override void CheckIfReadyForSync()
            {
            base.CheckIfReadyForSync();

            // The contact cache needs both EMAIL and ACCOUNTID, so sync stops early with an
            // exception naming the missing field.
            SObjectMetadata contactMetadata = this.TellerixSession.Cache.GetSObjectMetadata(TellerixEntityType.Contact);
            // With no contact metadata the field check is skipped and no exception is raised.
            if (contactMetadata != null)
                {
                string[] fieldNameArray = new string[] { "EMAIL", 
                                    "ACCOUNTID"};

                foreach (string fieldName in fieldNameArray)
                    {
                    if (!contactMetadata.Fields.ContainsKey(fieldName))
                        {
                        throw new FieldTypeMissingFromRecordException(this.SyncDirection, TellerixOlEntityType.Contact, fieldName);
                        }
                    }
                }
            }
        }
    }
