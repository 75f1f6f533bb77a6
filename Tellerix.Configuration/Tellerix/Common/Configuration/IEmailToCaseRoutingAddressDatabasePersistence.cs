using System.Collections.Generic;

namespace Tellerix.Common.Configuration
{
	/// <summary>
	/// Reads and writes the stored email-to-case routing addresses; the setter replaces the whole
	/// list.
	/// </summary>
	internal interface IEmailToCaseRoutingAddressDatabasePersistence
	{
		/// <summary>
		/// Gets the E-mail to case routing addresses.
		/// </summary>
		/// <value>The E-mail to case routing addresses.</value>
		IList<IEmailToCaseRoutingAddress> EmailToCaseRoutingAddresses
		{
			get;
		}

		void SetEmailToCaseRoutingAddresses( IList<IEmailToCaseRoutingAddress> addresses );
	}

}
