namespace Tellerix.AddinCommon
{
    using System.ServiceModel;
    using Tellerix.Common.Configuration;

    /// <summary>
    /// A .NET Remoting proxy to the OutlookService based on WCF
    /// </summary>
    [ServiceBehavior]
    public class ApplicationControlClient : TellerixServiceClient<IApplicationControl, ChannelFactory<IApplicationControl>>
    {
        /// <summary>
        /// Launches First Time wizard
        /// </summary>
        /// <returns>True if successful</returns>
        public bool LaunchFirstTimeWizard()
        {
            // ExecuteServerCall may return null, for example when the call does not succeed, and
            // that case is reported as false.
            object result = this.ExecuteServerCall(thisControl => thisControl.LaunchFirstTimeWizard());
            return result != null && (bool)result;
        }

        /// <summary>
        /// Starts the LANDANOR Send and Add Watch.
        /// </summary>
        /// <returns>Returns true if the host process is running and controlled by the Tellerix Addin (Outlook), false otherwise.</returns>
        public bool StartLandanorSendAndAddWatch()
        {
            // A null result, for example when the host cannot be reached, is reported as false.
            object result = this.ExecuteServerCall(thisControl => thisControl.StartLandanorSendAndAddWatch());
            return result != null && (bool)result;
        }
    }
}
