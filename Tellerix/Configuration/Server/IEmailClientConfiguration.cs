/*
 * Read-only view of the email client settings: on/off switches such as addEmail, addCase and
 * sidePanel, a few strings and an integer limit, and three lists holding advanced options,
 * per-entity sync settings and email-to-case routing addresses.
 * ITellerixSessionCache.GetEmailClientConfiguration is where an instance is handed out. Every
 * member is get-only, so a consumer can read the settings but cannot change them through this
 * interface.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Server
{
    public interface IEmailClientConfiguration
    {
        [SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
        bool addEmail { get; }

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
        string addEmailForwardingAddress { get; }

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
        bool addEmailAttachment { get; }

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
        int attachmentSizeLimit { get; }

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
        string clientVersionNumber { get; }

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
        bool upgradeNotification { get; }

        /// <summary>
        /// Each entry pairs an AdvancedOptionType name with a string type and a string value, so a
        /// numeric option such as HTTPTimeout reaches the reader as text.
        /// </summary>
        IList<ITellerixAdvancedSetting> AdvancedSettings { get; }

        /// <summary>
        /// Holds one ITellerixServerSyncEntityConfiguration per entry, and each of those is
        /// IDisposable.
        /// </summary>
        IList<ITellerixServerSyncEntityConfiguration> EntitySettings { get; }

        [SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
        string personAccountRecordTypeId { get; }

		  [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Need to keep name same as Auto Generated Code.")]
		  bool addCase {get;}

		  IList<IEmailToCaseRoutingAddress> EmailToCaseRoutingAddresses { get; }

		  [SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Need to keep name same as Auto Generated Code.")]
		  bool sidePanel {get;}

     		[SuppressMessage("Microsoft.Naming", "CA1709", Justification = "Need to keep name same as Auto Generated Code.")]
     		bool syncRecurringEvents {get;}
	    }

	}
