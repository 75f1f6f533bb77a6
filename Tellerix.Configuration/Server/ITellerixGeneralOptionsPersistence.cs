using System.Collections.Generic;
using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Server
{
	/// <summary>
	/// This interface allows the ITellerixServerGeneralOptionsConfiguration to be hidden from direct view, it is
	/// given to implementors so that only known property implementations can be accessed (and not adoDb) properties
	/// that are not part of the adoDb (that are then cached)
	/// </summary>
	internal interface ITellerixGeneralOptionsPersistence
	{
		/// <summary>
		/// Gets the person account record type id.
		/// </summary>
		/// <value>The person account record type id.</value>
		string PersonAccountRecordTypeId
		{
			// This is the only non-nullable value here; the flags below are nullable so that an
			// absent value can be told apart from false.
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="ITellerixGeneralOptionsConfiguration"/> can add emails.
		/// </summary>
		/// <value><c>true</c> if can add email; otherwise, <c>false</c>.</value>
		bool? CanAddEmail
		{
			// Null means the value was not found, so the caller picks the default.
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="ITellerixGeneralOptionsConfiguration"/> can add cases.
		/// </summary>
		/// <value><c>true</c> if can add case; otherwise, <c>false</c>.</value>
		bool? CanAddCase
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether [can use side panel].
		/// </summary>
		/// <value><c>true</c> if [can use side panel]; otherwise, <c>false</c>.</value>
		bool? CanUseSidePanel
		{
			get;
		}

		/// <summary>
		/// Gets the E-mail to case routing addresses.
		/// </summary>
		/// <value>The E-mail to case routing addresses.</value>
		IList<IEmailToCaseRoutingAddress> EmailToCaseRoutingAddresses
		{
			get;
		}

		/// <summary>
		/// Gets the add email forwarding address.
		/// </summary>
		/// <value>The add email forwarding address.</value>
		string AddEmailForwardingAddress
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether [can add email attachments].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [can add email attachments]; otherwise, <c>false</c>.
		/// </value>
		bool? CanAddEmailAttachments
		{
			get;
		}

		/// <summary>
		/// Gets the email attachments size limit.
		/// </summary>
		/// <value>The email attachments size limit.</value>
		int? EmailAttachmentsSizeLimit
		{
			// Null means the value was not found; when present it is in megabytes.
			get;
		}

		/// <summary>
		/// Gets the client version number.
		/// </summary>
		/// <value>The client version number.</value>
		string ClientVersionNumber
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether [upgrade notification].
		/// </summary>
		/// <value><c>true</c> if [upgrade notification]; otherwise, <c>false</c>.</value>
		bool? UpgradeNotification
		{
			// This is named differently from UpgradeNotificationsOn on the admin interfaces.
			get;
		}
	}
}
