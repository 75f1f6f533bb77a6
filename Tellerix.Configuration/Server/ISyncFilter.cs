using Tellerix.Configuration.Client;

namespace Tellerix.Configuration.Server
{
	/// <summary>
	/// A filter that selects the records to synchronize.
	/// </summary>
    public interface ISyncFilter
    {
		/// <summary>
		/// Gets a value indicating whether [check actual deletes].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [check actual deletes]; otherwise, <c>false</c>.
		/// </value>
        bool CheckActualDeletes
        {
            // When true, a record that leaves the filter must be checked for a real delete before
            // it is treated as deleted.
            get;
        }


        /// <summary>
        /// Gets the tellerix server sync filter.
        /// </summary>
        /// <value>The tellerix server sync filter.</value>
        string TellerixServerSyncFilter
        {
            // This is the server-side filter text, which is separate from the Outlook filter given
            // by GetOutlookSyncFilter.
            get;
        }

        /// <summary>
        /// Gets the is initiailzed.
        /// </summary>
        /// <value>is initiailzed.</value>
        bool IsInitialized
        {
            get;
        }

		/// <summary>
		/// Gets the match filter.
		/// </summary>
		/// <value>The match filter.</value>
		string MatchFilter
		{
			// For tasks this is the Outlook filter with the not-complete clause added.
			get;
		}

        /// <summary>
        /// Gets the outlook sync filter.
        /// </summary>
        /// <returns></returns>
        string GetOutlookSyncFilter();

        /// <summary>
        /// This sets whether or not to use the selective sync settings for folders.
        /// </summary>
        /// <param name="syncMethod">The sync method.</param>
        /// <param name="syncCategory">The sync category.</param>
        void SetSelectiveSyncSettings( SyncMethod syncMethod, OLSyncCategory syncCategory );

    }
}
