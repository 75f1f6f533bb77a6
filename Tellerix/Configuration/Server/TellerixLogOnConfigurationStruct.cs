using System;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// Implements the ITellerixLogOnConfiguration
    /// </summary>
    public class TellerixLogOnConfigurationStruct : ITellerixLogOnConfiguration, IDisposable
    {
        private bool disposed=false;

        /// <summary>
        /// Gets and sets the User name.
        /// </summary>
        #if CODE_ANALYSIS       
        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "//undone: OAuth - remove when username/password support is removed.")]
        #endif 
        public string UserName { get; set; }

        /// <summary>
        /// Gets and sets the User password.
        /// </summary>
        #if CODE_ANALYSIS       
        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "//undone: OAuth - remove when username/password support is removed.")]
        #endif 
        public SecureString UserPassword { get; set; }

        /// <summary>
        /// Gets and sets the User Id.
        /// </summary>
        #if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "Part of the salesforce logon configuration: not used by the UI code.")]
        #endif
        public string UserId { get; set; }

        /// <summary>
        /// Gets and sets the User OAuth2 refresh token.
        /// </summary>
        public SecureString UserOAuthRefreshToken { get; set; }

        /// <summary>
        /// Gets and sets the Server url to be used in the LogOn call.
        /// </summary>
        public Uri ServerUrl { get; set; }

        /// <summary>
        /// key string to identify the callin app client
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Releases the secure strings held by this configuration.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Take this object off the finalization queue
            //   and prevent finalization code for this object
            //   from executing a second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bothTypes)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // Release the secure strings.
                if (this.UserPassword != null)
                {
                    this.UserPassword.Dispose();
                }
                if (this.UserOAuthRefreshToken != null)
                {
                    this.UserOAuthRefreshToken.Dispose();
                }
            }
            disposed = true;
        }
    }
}
