namespace Tellerix.Synchronization {
    using System;
    using System.Collections.Generic;
    using Common;
    using Configuration.Server;
    using Outlook;
    using Server;
    using Util.Common;

    /// <summary>
    /// Handles conversion of task records between Outlook and salesforce.com
    /// </summary>
    public class TaskRecordConverter : FieldMappingRecordConverter {
        public TaskRecordConverter(IEnumerable<FieldMapping> fieldMappings)
            : base(OutlookEntityMapping.GetOutlookEntityType(Tellerix.Common.Configuration.TellerixOlEntityType.Task),
                   TellerixEntityMapping.GetTellerixEntityType(Tellerix.Common.Configuration.TellerixOlEntityType.Task), fieldMappings) {
        }

        /// <summary>
        /// Copies field from Tellerix task to Outlook
        /// </summary>
        protected override void CopyFieldTellerixToOutlook(IFieldValueStore sourceRecord,
            IFieldValueStore destinationRecord, FieldMapping fieldMapping) {
            // Both records must be tasks; the casts give null otherwise and the asserts report
            // which side was wrong.
            IOLTask outlookRecord = destinationRecord as IOLTask;
            ITellerixTask tellerixRecord = sourceRecord as ITellerixTask;
            ErrorCheck.Assert(outlookRecord != null, "TaskRecordConverter got non task record for Outlook");
            ErrorCheck.Assert(tellerixRecord != null, "TaskRecordConverter got non task record for TELLERIX");

            // The mapping name is compared upper-cased, so "Status" and "STATUS" take the same
            // path.
            switch (fieldMapping.name.ToUpperInvariant()) {
                case "STATUS":
                    SetOutlookStatusFieldFromTellerix(tellerixRecord, outlookRecord, fieldMapping);
                    break;

                default:
                    base.CopyFieldTellerixToOutlook(sourceRecord, destinationRecord, fieldMapping);
                    break;
            }
        }

        /// <summary>
        /// Copies field from Outlook task to Tellerix
        /// </summary>
        protected override void CopyFieldOutlookToTellerix(IFieldValueStore sourceRecord,
            IFieldValueStore destinationRecord, FieldMapping fieldMapping) {
            IOLTask outlookRecord = sourceRecord as IOLTask;
            ITellerixTask tellerixRecord = destinationRecord as ITellerixTask;
            ErrorCheck.Assert(outlookRecord != null, "TaskRecordConverter got non task record for Outlook");
            ErrorCheck.Assert(tellerixRecord != null, "TaskRecordConverter got non task record for TELLERIX");

            switch (fieldMapping.name.ToUpperInvariant()) {
                // A due date needs special handling because clearing it in Outlook must reach the
                // server as an explicit removal.
                case "ACTIVITYDATE":
                    SetTellerixDueDateFieldFromOutlook(outlookRecord, tellerixRecord, fieldMapping);
                    break;

                default:
                    base.CopyFieldOutlookToTellerix(sourceRecord, destinationRecord, fieldMapping);
                    break;
            }
        }

        /// <summary>
        /// This keys on clientName, unlike the copy overrides, which key on name.
        /// </summary>
        protected override bool IsSpecialFieldMapping(FieldMapping fieldMapping) {
            ErrorCheck.NotNull(fieldMapping, "fieldMapping");

            switch (fieldMapping.clientName.ToUpperInvariant()) {
                case "STATUS":
                    // Check for 'Yes' values e.g. completed.
                    // Note that Outlook Status values have a strongly defined list of values
                    // 1. Not Started, 2. Completed, 3. In Progress, 4. Waiting On Someone Else, 5. Deferred
                    // Ignore the values other than Not Started and Completed
                    return true;

                default:
                    // Default behavior for other field types
                    return base.IsSpecialFieldMapping(fieldMapping);
            }
        }

        /// <summary>
        /// These defaults use Outlook's own status and importance values. Fields not listed have no
        /// default and return null.
        /// </summary>
        protected override string GetDefaultPicklistValue(FieldMapping fieldMapping) {
            switch (fieldMapping.clientName.ToUpperInvariant()) {
                case "STATUS":
                    return "Not Started";

                case "IMPORTANCE":
                    return "Normal";

                default:
                    return null;
            }
        }

        private void SetOutlookStatusFieldFromTellerix(ITellerixTask sourceRecord, IOLTask destinationRecord,
            FieldMapping fieldMapping) {
            // A completed server task always shows "Completed" in Outlook, whatever the mapped
            // status value is; other tasks use the normal mapping.
            if (sourceRecord.IsComplete) {
                destinationRecord.Status = "Completed";
            } else {
                base.CopyFieldTellerixToOutlook(sourceRecord, destinationRecord, fieldMapping);
            }
        }

        private void SetTellerixDueDateFieldFromOutlook(IOLTask sourceRecord, ITellerixTask destinationRecord,
            FieldMapping fieldMapping) {
            // An Outlook task without a due date clears the server field instead of copying an
            // empty value.
            if (!sourceRecord.IsDueDateSet) {
                // SetFieldToBeRemoved keeps track of this field in RemovedFields collection which is used later
                // for sending over sforce. By default if we just call destinationRecord.SetFieldValue() null, 
                // removals that do not trigger dirty flags are not sent over to sforce server!
                destinationRecord.SetFieldToBeRemoved("ACTIVITYDATE");
            } else {
                base.CopyFieldOutlookToTellerix(sourceRecord, destinationRecord, fieldMapping);
            }
        }
    }
}
