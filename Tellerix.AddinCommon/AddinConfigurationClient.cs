/*
 * Wraps the add-in configuration service in a client that asks the server once per setting and
 * then answers from private cache fields. Each accessor checks its field and, only when it is
 * empty, runs the matching call through the inherited ExecuteServerCall and stores the result.
 * UpdateConfiguration empties the fields, so the next read of each setting goes back to the
 * server. AddInConfigurationPing is the one accessor that is never cached.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using Tellerix.Common.Configuration;
using Tellerix.Common.Configuration.Util;
using Tellerix.Util;

using Config = Tellerix.Common.Configuration;

namespace Tellerix.AddinCommon
{
    /// <summary>
    /// Client for the AddinConfiguration. Caches the configuration values until told that they need to be refreshed.
    /// </summary>
    [ServiceBehavior]
    public class AddinConfigurationClient : TellerixServiceClient<IAddInConfiguration, ChannelFactory<IAddInConfiguration>>, IAddInConfiguration
    {
        /// <summary>
        /// A null nullable or a null reference means the value has not been fetched since
        /// construction or the last UpdateConfiguration.
        /// </summary>
        private bool? cacheCanUseTellerixSidePanel;
        private bool? cacheCanAddEmail;
        private bool? cacheCanAddCase;
        private Config.EmailToCaseRoutingAddressClass[] cacheEmailToCaseRoutingAddresses;
        private string cacheAddEmailForwardingAddress;
        private bool? cacheCanAddEmailAttachments;
        private int? cacheEmailAttachmentsSizeLimit;
        private string cacheSidePanelContainerLocation;
        /// <summary>
        /// DateTime cannot be null here, so DateTime.MinValue serves as the not-fetched mark.
        /// </summary>
        private DateTime cacheLastConfigRefresh = DateTime.MinValue;

        #region IAddInConfiguration Members

        /// <summary>
        /// When we know we need to refresh the configuration then we use this.
        /// </summary>
        public void UpdateConfiguration()
        {
            // Clearing rather than fetching defers the server calls until each setting is next
            // read, so a refresh costs nothing for settings nobody asks for.
            cacheCanUseTellerixSidePanel = null;
            cacheCanAddEmail = null;
            cacheCanAddCase = null;
            cacheEmailToCaseRoutingAddresses = null;
            cacheAddEmailForwardingAddress = null;
            cacheCanAddEmailAttachments = null;
            cacheEmailAttachmentsSizeLimit = null;
            // This reset is needed because LastConfigRefresh only asks the server while the field
            // is MinValue; otherwise it would keep returning the old time.
            cacheLastConfigRefresh = DateTime.MinValue;
            cacheSidePanelContainerLocation = null;
        }

        /// <summary>
        /// Can you use the SidePanel?
        /// </summary>
        /// <returns>true or false?</returns>
        public bool CanUseTellerixSidePanel()
        {
            if (!cacheCanUseTellerixSidePanel.HasValue)
            {
                // The result comes back untyped, so it is null-checked and cast below.
                var result = ExecuteServerCall(delegate(IAddInConfiguration thisControl)
                                                                             {
                                                                                 return thisControl.CanUseTellerixSidePanel();
                                                                             });
                // A null result is stored as false rather than left empty, so the feature reads as
                // off and the server is not asked again until UpdateConfiguration.
                cacheCanUseTellerixSidePanel = result != null && (bool)result;
            }
            // After the block above the field always holds a value, so this returns the cached
            // answer.
            return cacheCanUseTellerixSidePanel.HasValue && cacheCanUseTellerixSidePanel.Value;
        }

        /// <summary>
        /// Can you add an email to TELLERIX?
        /// </summary>
        /// <returns>true or false?</returns>
        public bool CanAddEmail()
        {
            if (!cacheCanAddEmail.HasValue)
            {
                var result = ExecuteServerCall(delegate(IAddInConfiguration thisControl)
                                                                             {
                                                                                 return thisControl.CanAddEmail();
                                                                             });
                // As with the side panel flag, a null from the server caches false until the next
                // UpdateConfiguration.
                cacheCanAddEmail = result != null && (bool)result;
            }
            return cacheCanAddEmail.HasValue && cacheCanAddEmail.Value;
        }

        /// <summary>
        /// Can you add a case to TELLERIX?
        /// </summary>
        /// <returns>true or false?</returns>
        public bool CanAddCase()
        {
            if (!cacheCanAddCase.HasValue)
            {
                var result = ExecuteServerCall(delegate(IAddInConfiguration thisControl)
                                                                             {
                                                                                 return thisControl.CanAddCase();
                                                                             });
                cacheCanAddCase = result != null && (bool)result;
            }
            return cacheCanAddCase.HasValue && cacheCanAddCase.Value;
        }

        /// <summary>
        /// What're your valid email-to-case routing addresses?
        /// </summary>
        /// <returns>An array of your endpoints, be sure to check for null and zero-length!</returns>
        public Config.EmailToCaseRoutingAddressClass[] EmailToCaseRoutingAddresses()
        {
            // Null is the not-fetched mark, so a null array from the server leaves the cache empty
            // and the next call asks again, while an empty array is cached.
            if (cacheEmailToCaseRoutingAddresses == null)
            {
                var result = ExecuteServerCall(delegate(IAddInConfiguration thisControl)
                                                                             {
                                                                                 return thisControl.EmailToCaseRoutingAddresses();
                                                                             });
                cacheEmailToCaseRoutingAddresses = (Config.EmailToCaseRoutingAddressClass[])result;
            }

            return cacheEmailToCaseRoutingAddresses;
        }

        /// <summary>
        /// What is the email-to-task routing address?
        /// </summary>
        /// <returns>A string to the address - don't forget to validate your string!</returns>
        public string AddEmailForwardingAddress()
        {
            // A null string is not cached and is fetched again on the next call; an empty string
            // is kept.
            if (cacheAddEmailForwardingAddress == null)
            {
                var result = ExecuteServerCall(delegate(IAddInConfiguration thisControl)
                {
                    return thisControl.AddEmailForwardingAddress();
                });

                cacheAddEmailForwardingAddress = (string) result;
            }

            return cacheAddEmailForwardingAddress;
        }

        /// <summary>
        /// Can you add an email attachments to TELLERIX?
        /// </summary>
        /// <returns>true or false?</returns>
        public bool CanAddEmailAttachments()
        {
            if (!cacheCanAddEmailAttachments.HasValue)
            {
                var result = ExecuteServerCall(delegate(IAddInConfiguration thisControl)
                {
                    return thisControl.CanAddEmailAttachments();
                });
                // Null caches false here, like the other flags.
                cacheCanAddEmailAttachments = result != null && (bool)result;
            }
            return cacheCanAddEmailAttachments.HasValue && cacheCanAddEmailAttachments.Value;
        }

        public int EmailAttachmentsSizeLimit()
        {
            // Unlike the boolean flags, a null result stays null here, so the server is asked
            // again on the next call.
            if (!cacheEmailAttachmentsSizeLimit.HasValue)
            {
                var result = ExecuteServerCall(delegate(IAddInConfiguration thisControl)
                                                                 {
                                                                     return thisControl.EmailAttachmentsSizeLimit();
                                                                 });
                cacheEmailAttachmentsSizeLimit = (int?)result;
            }

            if (cacheEmailAttachmentsSizeLimit.HasValue)
            {
                return cacheEmailAttachmentsSizeLimit.Value;
            }
            // With no value cached the method returns -1; for example, a null from the server
            // gives -1 and leaves the cache empty for a retry.
            return -1;

        }

        /// <summary>
        /// When was the configuration last refreshed? This allows to Client to know when we need to get NEW data. DateTime.MinValue is "never".
        /// </summary>
        public DateTime LastConfigRefresh()
        {
            // A server answer of MinValue or null looks the same as not yet fetched, so in those
            // cases every call goes back to the server.
            if (cacheLastConfigRefresh == DateTime.MinValue)
            {
                var result = ExecuteServerCall(delegate(IAddInConfiguration thisControl)
                {
                    return thisControl.LastConfigRefresh();
                });
                cacheLastConfigRefresh = (result == null) ? DateTime.MinValue : (DateTime) result;
            }

            return cacheLastConfigRefresh;
        }

        public string SidePanelContainerLocation()
        {
            // A null result keeps the field at null, so the next call asks the server again.
            if (cacheSidePanelContainerLocation == null)
            {
                var result = ExecuteServerCall(delegate(IAddInConfiguration thisControl)
                                                       {
                                                           return thisControl.SidePanelContainerLocation();
                                                       });


                cacheSidePanelContainerLocation = (string)result;
            }

            return cacheSidePanelContainerLocation;
        }


        public bool AddInConfigurationPing()
        {
            // Not cached: each call reaches the server, which is what lets the provider's timer
            // use it as a periodic check.
            var result = ExecuteServerCall(thisControl => thisControl.AddInConfigurationPing());
            // A null result counts as a failed ping.
            return result != null && (bool)result;
        }

        #endregion

        /// <summary>
        /// The cache fields start empty, so nothing is fetched until a setting is first read.
        /// </summary>
        public AddinConfigurationClient() 
        {
       
        }

   }
}
