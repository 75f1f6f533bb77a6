using System;
using System.Collections.Generic;

namespace Tellerix.Outlook
{
    /// <summary>
    /// Class that represents event args for update.
    /// </summary>
    public class OlSessionUpdateReturnedEventArgs : EventArgs
    {
        /// <summary>
        /// The results.
        /// </summary>
        private readonly IList<OutlookCudResult> updateResults;

        /// <summary>
        /// The updated records.
        /// </summary>
        private readonly IEnumerable<IOLRecord> records;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="updateResults"></param>
        /// <param name="records"></param>
        public OlSessionUpdateReturnedEventArgs(IList<OutlookCudResult> updateResults,
                                                IEnumerable<IOLRecord> records)
        {
            // Both arguments are required, so handlers can rely on Results and Records never being
            // null.
            Util.Common.ErrorCheck.NotNull(updateResults, "updateResults");
            Util.Common.ErrorCheck.NotNull(records, "records");

            // The collections are stored by reference, not copied.
            this.updateResults = updateResults;
            this.records = records;
        }

        /// <summary>
        /// Gets the results.
        /// </summary>
        public IList<OutlookCudResult> Results
        {
            get { return updateResults; }
        }

        /// <summary>
        /// Gets the updated records.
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
