using System.ServiceModel;
using System;
namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// Callback contract; the notice is one-way, so the service does not block on the subscriber.
    /// </summary>
    public interface ITellerixSubscriptionCallback
    {
        /// <summary>
        /// Caller is notified in async manner, i.e. caller should not wait for this notification call
        /// </summary>
        [OperationContract(IsOneWay=true)]
        void OnConfigurationUpdated(DateTime timestamp);

    }
}
