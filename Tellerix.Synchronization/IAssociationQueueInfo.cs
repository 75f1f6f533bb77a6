using System;
using Tellerix.Server;

namespace Tellerix.Synchronization
{
    /// <summary>
    /// IAssociationQueueInfo
    /// </summary>
    public interface IAssociationQueueInfo
    {
        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        int AssociationQueueLength { get; }

        /// <summary>
        /// Gets the number of association queue changes since the given time.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        int GetAssociationQueueChangesSince(DateTime dateTime);

        /// <summary>
        /// Unlike GetAssociationQueueChangesSince, this count takes a session, so it goes to the
        /// server and depends on that session being usable when called.
        /// </summary>
        int GetAssociationQueueChangesFromServerSince(ITellerixSession session, DateTime dateTime);
    }
}
