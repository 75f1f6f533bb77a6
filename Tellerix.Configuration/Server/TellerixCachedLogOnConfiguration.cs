/*
 * Takes a one-time snapshot of the six logon values. It opens a TellerixLogOnConfiguration, copies
 * each property, disposes it at once, then serves the copies from read-only properties. Later
 * changes to the stored configuration are not seen by an existing instance.
 */
using System;
using System.Security;

namespace Tellerix.Configuration.Server
{
    internal sealed class TellerixCachedLogOnConfiguration : ITellerixLogOnConfiguration, IDisposable
    {
        private readonly string userNameCached;
        private readonly SecureString userPasswordCached;
        private readonly string userIdCached;
        private readonly SecureString userOAuthRefreshTokenCached;
        private readonly Uri serverUrlCached;
        private readonly string clientIdCached;

        public TellerixCachedLogOnConfiguration()
        {
            // The source configuration is disposed before the constructor returns, closing its
            // database store. The SecureString instances it produced are kept and become owned by
            // this object.
            using(TellerixLogOnConfiguration logOnConfiguration = new TellerixLogOnConfiguration())
            {
                this.userNameCached = logOnConfiguration.UserName;
                this.userPasswordCached = logOnConfiguration.UserPassword;
                this.userIdCached = logOnConfiguration.UserId;
                this.userOAuthRefreshTokenCached = logOnConfiguration.UserOAuthRefreshToken;
                this.serverUrlCached = logOnConfiguration.ServerUrl;
                this.clientIdCached = logOnConfiguration.ClientId;
            }
        }

        #region ITellerixLogOnConfiguration Members

        public string UserName
        {
            get
            {
                return userNameCached;
            }
        }

        /// <summary>
        /// Returns the same SecureString on every call; after Dispose that instance is disposed,
        /// and using it throws ObjectDisposedException.
        /// </summary>
        public SecureString UserPassword
        {
            get
            {
                return userPasswordCached;
            }
        }

        public string UserId
        {
            get
            {
                return userIdCached;
            }
        }

        public SecureString UserOAuthRefreshToken
        {
            get
            {
                return userOAuthRefreshTokenCached;
            }
        }

        public Uri ServerUrl
        {
            get
            {
                return serverUrlCached;
            }
        }

        public string ClientId
        {
            get
            {
                return this.clientIdCached;
            }
        }

        /// <summary>
        /// Disposes the object
        /// </summary>
        public void Dispose()
        {
            // Disposes the two SecureStrings this object owns. There is no disposed flag, so the
            // properties still hand out the cached references afterwards.
            if (userPasswordCached != null)
            {
                userPasswordCached.Dispose();
            }
            if(userOAuthRefreshTokenCached != null)
            {
                userOAuthRefreshTokenCached.Dispose();
            }
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
