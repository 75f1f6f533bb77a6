/*
 * Bundles what ITellerixSession.LogOn takes: user name, user id, client id and server URL, with
 * the password and OAuth refresh token kept as SecureString values.
 */
using System;
using System.Security;

namespace Tellerix.Configuration.Server
{
	public interface ITellerixLogOnConfiguration : IDisposable
	{
		string UserName { get; }

		SecureString UserPassword { get; }

		string UserId { get; }
		
		SecureString UserOAuthRefreshToken { get; }

		Uri ServerUrl { get; }

		string ClientId { get; }
	}
}
