using System;
using System.Collections.Generic;

namespace Tellerix.Outlook
{
    /// <summary>
    /// Class that represents event args for deletion.
    /// </summary>
    public class OlSessionDeleteReturnedEventArgs : EventArgs
    {
        /// <summary>
        /// The results.
        /// </summary>
        private readonly IList<OutlookCudResult> deleteResults;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deleteResults"></param>
        public OlSessionDeleteReturnedEventArgs(IList<OutlookCudResult> deleteResults)
        {
            // Required, so DeleteResults is never null; no record list is carried since deleted
            // items have no content to return.
            Util.Common.ErrorCheck.NotNull(deleteResults, "deleteResults");

            this.deleteResults = deleteResults;
        }

        /// <summary>
        /// Gets the results.
        /// </summary>
        public IList<OutlookCudResult> DeleteResults
        {
            get { return deleteResults; }
        }
    }
}
