using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Threading;
using System.Timers;

using Tellerix.Util.Common;

namespace Tellerix.Common.Configuration
{
  /// <summary>
  /// Callbacks run on WCF threads, not the caller's synchronization context, and may overlap each
  /// other and the timer's pings.
  /// </summary>
  [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
  public class TellerixSubscriptionServiceClient : TellerixDuplexServiceClient<ITellerixSubscriptionService>
  {
    /// <summary>
    /// Interval, in milliseconds, at which the subscription is verified.
    /// </summary>
    private const int subscriptionVerificationInterval = 10000;

    /// <summary>
    /// This will identify if the client expects to be subscribed. While it is set, the verification timer
    /// pings the service and resubscribes once a ping succeeds again after a failed one.
    /// </summary>
    private readonly ManualResetEvent theClientExpectsToBeSubscribed = new ManualResetEvent(false);

    /// <summary>
    /// This timer periodically verifies the subscription.
    /// </summary>
    private readonly System.Timers.Timer theSubscriptionVerificationTimer = new System.Timers.Timer();

    // we capture whether the last subscription verification succeeded.
    // if it previously failed and now succeeds, we want to resubscribe;
    // otherwise, we want to continue pinging.
    private bool wasLastPollConnected = true;

    [SuppressMessage("Microsoft.Design", "CA1031", Justification="Network.. protocols.. data issues.. you name it, we can get it here.")]
    public TellerixSubscriptionServiceClient()
    {
      InitializeTimer();
    }

    public override void Dispose()
    {
      // Cleared before the timer stops, so a tick that fires during disposal returns from
      // SubscriptionPing without calling the service.
      theClientExpectsToBeSubscribed.Reset();
      UninitializeTimer();
      base.Dispose();
    }

    public bool Subscribe()
    {
      // Set before the call, so the timer keeps pinging and resubscribes later even if this call
      // fails.
      theClientExpectsToBeSubscribed.Set();
      object result = this.ExecuteServerCall((thisService) => thisService.Subscribe());
      // A null result counts as false.
      return result != null && (bool)result;
    }

    public bool Unsubscribe()
    {
      theClientExpectsToBeSubscribed.Reset();
      object result = this.ExecuteServerCall((thisService) => thisService.Unsubscribe());
      return result != null && (bool)result;
    }

    public bool TheConfigurationHasBeenUpdated()
    {
      object result = this.ExecuteServerCall((thisService) => thisService.TheConfigurationHasBeenUpdated());
      return result != null && (bool)result;
    }

    public bool SubscriptionPing()
    {
      if (!theClientExpectsToBeSubscribed.WaitOne(0))
      {
        // A skipped ping counts as a failure, so after a later Subscribe the first successful ping
        // calls Subscribe once more.
        return false;
      }

      object result = this.ExecuteServerCall((thisService) => thisService.SubscriptionPing());
      return result != null && (bool)result;
    }

    private void InitializeTimer()
    {
      // The handler is attached only when the timer is not running, so calling this again on a
      // running timer adds no second handler.
      if (!theSubscriptionVerificationTimer.Enabled)
      {
        theSubscriptionVerificationTimer.Elapsed += OnSubscriptionVerifyTimerElapsed;
        theSubscriptionVerificationTimer.Interval = subscriptionVerificationInterval;
        theSubscriptionVerificationTimer.Start();
      }
    }

    private void UninitializeTimer()
    {
      if (theSubscriptionVerificationTimer.Enabled)
      {
        theSubscriptionVerificationTimer.Stop();
      }
    }

    private void OnSubscriptionVerifyTimerElapsed(object sender, ElapsedEventArgs e)
    {
      bool ourPollQualifies = this.SubscriptionPing();
      // Resubscribe only on a change from failed to successful, not on every successful ping.
      if (ourPollQualifies && !this.wasLastPollConnected) // we were failing previously
      {
        this.Subscribe();
      }
      this.wasLastPollConnected = ourPollQualifies;
    }
  }
}
