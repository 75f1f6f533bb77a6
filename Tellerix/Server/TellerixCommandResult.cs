/*
 * Result tree for one command: a TellerixCudResult for the command itself and an array of
 * TellerixCommandResult for its detail commands, so results nest to any depth.
 * ITellerixSession.LandanorCommand returns an array of these.
 */
using Tellerix.Server.Partner;

namespace Tellerix.Server
{
    public class TellerixCommandResult
    {
        #region Interface implementation to get/set properties

        /// <summary>
        ///   Contains the result of the create, update or delete.
        /// </summary>
        public TellerixCommandResult(TellerixCudResult result)
        { this.result = result; }

        public TellerixCudResult Result
        {
            get { return result; }
            set { result = value; }
        }


        /// <summary>
        /// The constructor sets only result, so this stays null until it is assigned, and callers
        /// must check for null before walking the children.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819", Justification="TellerixCommandResult[] is the correct type")]
        public TellerixCommandResult [] DetailCommandResults
        {
            get { return detailCommandResults; }
            set { detailCommandResults = value; }
        }
        #endregion

        #region private fields

        private TellerixCommandResult[] detailCommandResults;
        private TellerixCudResult result;
        #endregion
    }
}
