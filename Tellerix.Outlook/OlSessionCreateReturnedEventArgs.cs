using System;
using System.Collections.Generic;

namespace Tellerix.Outlook
{
    /// <summary>
    /// Class that represents event args for creation.
    /// </summary>
    public class OlSessionCreateReturnedEventArgs : EventArgs
    {
        /// <summary>
        /// The results.
        /// </summary>
        private readonly IList<OutlookCudResult> createResults;

        /// <summary>
        /// The records.
        /// </summary>
        private readonly IEnumerable<IOLRecord> records;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="createResults"></param>
        /// <param name="records"></param>
        public OlSessionCreateReturnedEventArgs(IList<OutlookCudResult> createResults,
                                                IEnumerable<IOLRecord> records)
        {
            // Both lists are required; a handler can rely on Results and Records never being null.
            Util.Common.ErrorCheck.NotNull(createResults, "createResults");
            Util.Common.ErrorCheck.NotNull(records, "records");

            // The collections are stored by reference, so later changes by the raiser show through
            // these properties.
            this.createResults = createResults;
            this.records = records;
        }

        /// <summary>
        /// Gets the results.
        /// </summary>
        public IList<OutlookCudResult> Results
        {
            get { return createResults; }
        }

        /// <summary>
        /// Gets the inserted records.
        /// </summary>
        public IEnumerable<IOLRecord> Records
        {
            get
            {
                return records;
            }
        }
    }
}
