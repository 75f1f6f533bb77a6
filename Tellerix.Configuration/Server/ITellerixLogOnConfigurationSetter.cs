using System;
using System.Security;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// An interface for writting log-in information to the configuration.
    /// </summary>
    public interface ITellerixLogOnConfigurationSetter: IDisposable
    {
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        /// <value>The user password.</value>
        SecureString UserPassword
        {
            // The password is held as a SecureString rather than a plain string.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the server URL.
        /// </summary>
        /// <value>The server URL.</value>
        Uri ServerUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        /// <value>The user id.</value>
        string UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user OAuth refresh token; Used for OAuth last login indicator persistence; this is empty if user used
        /// username and password for logging into server
        /// </summary>
        /// <value>The user OAuth refresh token.</value>
        SecureString UserOAuthRefreshToken
        {
            // This is empty after a login with a user name and password, so its presence marks an
            // OAuth login.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the OAuth client id.
        /// </summary>
        /// <value>The client id.</value>
        string ClientId
        {
            // This is the OAuth client id, which is unrelated to the UserId above.
            get;
            set;
        }
    }
}
