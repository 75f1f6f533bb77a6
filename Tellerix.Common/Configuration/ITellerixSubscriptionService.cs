using System.Linq;
using System.ServiceModel;

namespace Tellerix.Common.Configuration
{
  /// <summary>
  /// The TELLERIX subscription service is responsible for handling configuration subscription requests.
  /// Subscription requests are resources which return 'true' when the configuration has changed after the
  /// client request.  
  /// </summary>
  [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ITellerixSubscriptionCallback))]
  public interface ITellerixSubscriptionService
  {
    #region Methods

    /// <summary>
    /// This method will return a boolean state indicating that the configuration was updated.
    /// </summary>
    [OperationContract]
    bool TheConfigurationHasBeenUpdated();

    /// <summary>
    /// This method will have the service subscribe a client to receive updates.
    /// </summary>
    [OperationContract]
    bool Subscribe();

    /// <summary>
    /// This method will have the service unsubscribe the client from changes.
    /// </summary>
    [OperationContract]
    bool Unsubscribe();

    /// <summary>
    /// We'll ping subscribers periodically to refresh them
    /// </summary>
    [OperationContract]
    bool SubscriptionPing();

    #endregion Methods
  }
}
