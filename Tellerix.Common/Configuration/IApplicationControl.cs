using System.ServiceModel;

namespace Tellerix.Common.Configuration
{
    /// <summary>
    /// AppControl service for administrative activity. 
    /// </summary>
    [ServiceContract]
    public interface IApplicationControl
    {
        ///<summary>
        /// Launches wizard on demand for user to add the additional/missing configuration data
        ///</summary>
        [System.ServiceModel.OperationContract]
        bool LaunchFirstTimeWizard();

        ///<summary>
        /// same as landanor app
        ///</summary>
        [System.ServiceModel.OperationContract]
        bool StartLandanorSendAndAddWatch();
    }
}
