/*
 * Stores the user's logon details as named values in a composite over the registry and a
 * configuration database table. The password and OAuth refresh token are encrypted with
 * EncryptionHelper before saving. Their getters decrypt stored bytes into SecureString values, and
 * when decryption fails they overwrite the stored entry and return null instead of throwing.
 * ServerUrl and ClientId fall back to a constant URL and a version-derived id when nothing usable
 * is stored. Every accessor checks the disposed flag, and Dispose closes the database store.
 */
using System;
using System.Reflection;
using System.Security;
using System.Globalization;
using Tellerix.Common.Configuration;
using Tellerix.Configuration.Properties;
using Tellerix.Util.Common;

namespace Tellerix.Configuration.Server
{
    /// <summary>
    /// Represents the configuration for user logon
    /// </summary>
    internal sealed class TellerixLogOnConfiguration : ITellerixLogOnConfigurationSetter, ITellerixLogOnConfiguration, IDisposable
    {
        private const string DefaultServerUrl = "https://www.salesforce.com/services/Soap/u/26.0";
        private const string UserNameIdentifier = "TELLERIXUsername";
        private const string UserPasswordIdentifier = "TELLERIXPassword";
        private const string UserIdIdentifier = "TELLERIXUserId";
        private const string UserOAuthRefreshTokenIdentifier = "SFDCOAuthRefreshToken";
        private const string ServerUrlIdentifier = "TELLERIXServerUrl";
        private const string ClientIdIdentifier = "TELLERIXClientID";
        /// <summary>
        /// Passed to every encrypt and decrypt call in this class, so both directions always use
        /// the CurrentUser scope.
        /// </summary>
        private const System.Security.Cryptography.DataProtectionScope EncryptionScope = System.Security.Cryptography.DataProtectionScope.CurrentUser;
        private readonly Version assemblyVersion;
        /// <summary>
        /// Computed once in the constructor and returned by ClientId when no id is stored.
        /// </summary>
        private readonly string defaultClientId;
        private readonly INameValueConfigurationPersistence compositeNameValueDatabasePersistence;
        private readonly NameValueConfigurationDatabasePersistence databaseNameValueDatabasePersistence;
        private readonly INameValueConfigurationPersistence registryNameValueDatabasePersistence;
        private bool disposed;

        public TellerixLogOnConfiguration()
        {
            databaseNameValueDatabasePersistence = new NameValueConfigurationDatabasePersistence(BootstrapConfiguration.Instance.ConfigurationTableName);
            registryNameValueDatabasePersistence = new NameValueConfigurationRegistryPersistence(BootstrapConfiguration.Instance.RegistryRootPath);
            // Unlike the admin options, this composite has no XML layer: just the registry and
            // database stores, with the database store passed again as its own argument.
            compositeNameValueDatabasePersistence =
                new CompositeNameValueConfigurationPersistence(new[] { registryNameValueDatabasePersistence, databaseNameValueDatabasePersistence }, databaseNameValueDatabasePersistence);

            assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            defaultClientId = String.Format(CultureInfo.InvariantCulture, "OutlookSync/{0}{1}{2}", assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Revision);

        }

        /// <summary>
        /// the username of the user
        /// </summary>
        public string UserName
        {
            get
            {
                CheckObjectDisposed();
                return compositeNameValueDatabasePersistence.GetString(UserNameIdentifier);
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveString(UserNameIdentifier, value);
            }
        }

        /// <summary>
        /// the password of the user
        /// </summary>
        public SecureString UserPassword
        {
            get
            {
                CheckObjectDisposed();
                // Returns null when no bytes are stored. A CryptographicException while decrypting
                // replaces the stored entry with the encryption of an empty string, then falls
                // through to return null; other exceptions propagate unchanged.
                byte[] encryptedDataArray = compositeNameValueDatabasePersistence.GetBytes(UserPasswordIdentifier);
                try
                {
                    if (null != encryptedDataArray)
                    {
                        string password = EncryptionHelper.DecryptString(encryptedDataArray, EncryptionScope);
                        return SecureStringHelper.ToSecureString(password);
                    }
                }
                catch(System.Security.Cryptography.CryptographicException)
                {
                    //Ignore exception because there are two cases when we are here : one the data has not encrypted yet so it is decrypting error. another case
                    // is that the data is tampered with.  When this happens, we wipe out the config
                    try
                    {
                        //Reset the configuration value because it is corrupted.
                        compositeNameValueDatabasePersistence.SaveBytes(UserPasswordIdentifier, EncryptionHelper.EncryptString(String.Empty, EncryptionScope));
                    }
                    catch(Exception ex)
                    {
                        // Only a failure while resetting the entry surfaces. It is wrapped as
                        // ConfigurationReadException, naming the password key, with the original
                        // error as inner exception.
                        throw new ConfigurationReadException(String.Format(CultureInfo.InvariantCulture, Resource.ErrorInReadingConfiguration, UserPasswordIdentifier), ex, UserPasswordIdentifier);
                    }
                }
                return null;
            }
            set
            {
                CheckObjectDisposed();
                // A null password is rejected before any conversion or encryption.
                ErrorCheck.NotNull(value, "UserPassword");
                string password = SecureStringHelper.ToDecryptedString(value);
                byte[] encryptedDataArray;
                try
                {
                    encryptedDataArray = EncryptionHelper.EncryptString(password, EncryptionScope);
                }
                catch(System.Security.Cryptography.CryptographicException ex)
                {
                    // Only encryption failures are wrapped. The save below sits outside the try,
                    // so storage errors reach the caller unwrapped.
                    throw new ConfigurationWriteException(String.Format(CultureInfo.InvariantCulture, "Error in writing configuration: {0}", UserPasswordIdentifier), ex, UserPasswordIdentifier);
                }
                compositeNameValueDatabasePersistence.SaveBytes(UserPasswordIdentifier, encryptedDataArray);
            }
        }

        /// <summary>
        /// The user id of the user.
        /// </summary>
        public string UserId
        {
            get
            {
                CheckObjectDisposed();
                return compositeNameValueDatabasePersistence.GetString(UserIdIdentifier);
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveString(UserIdIdentifier, value);
            }
        }

        /// <summary>
        /// The OAuth refresh token for the user.
        /// </summary>
        public SecureString UserOAuthRefreshToken
        {
            get
            {
                CheckObjectDisposed();
                // Same decrypt-or-reset flow as UserPassword, except that an undecryptable token
                // is reset with SaveNullValue instead of an encrypted empty string.
                byte[] encryptedDataArray = compositeNameValueDatabasePersistence.GetBytes(UserOAuthRefreshTokenIdentifier);
                try
                {
                    if (null != encryptedDataArray)
                    {
                        string refreshToken = EncryptionHelper.DecryptString(encryptedDataArray, EncryptionScope);
                        return SecureStringHelper.ToSecureString(refreshToken);
                    }
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    //Ignore exception because there are two cases when we are here : one the data has not encrypted yet so it is decrypting error. another case
                    // is that the data is tampered with.  When this happens, we wipe out the config
                    try
                    {
                        //Reset the configuration value because it is corrupted.
                        compositeNameValueDatabasePersistence.SaveNullValue(UserOAuthRefreshTokenIdentifier);
                    }
                    catch (Exception ex)
                    {
                        throw new ConfigurationReadException(String.Format(CultureInfo.InvariantCulture, Resource.ErrorInReadingConfiguration, UserOAuthRefreshTokenIdentifier), ex, UserOAuthRefreshTokenIdentifier);
                    }
                }
                return null;
            }
            set
            {
                CheckObjectDisposed();
                // A null token is ignored, so this setter never clears a stored token; the
                // existing value stays in place.
                if (null == value)
                {
                    return;
                }
                string refreshToken = SecureStringHelper.ToDecryptedString(value);
                byte[] encryptedDataArray;
                try
                {
                    encryptedDataArray = EncryptionHelper.EncryptString(refreshToken, EncryptionScope);
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    throw new ConfigurationWriteException(String.Format(CultureInfo.InvariantCulture, "Error in writing configuration: {0}", UserOAuthRefreshTokenIdentifier), ex, UserOAuthRefreshTokenIdentifier);
                }
                compositeNameValueDatabasePersistence.SaveBytes(UserOAuthRefreshTokenIdentifier, encryptedDataArray);
            }
        }

        /// <summary>
        /// The url of the tellerix server. 
        /// </summary>
        public Uri ServerUrl
        {
            get
            {
                CheckObjectDisposed();
                // A null or empty stored string uses the constant default URL. A malformed stored
                // string is reported as ConfigurationReadException wrapping the
                // UriFormatException.
                string serverUrl = compositeNameValueDatabasePersistence.GetString(ServerUrlIdentifier);
                try
                {
                    if (string.IsNullOrEmpty(serverUrl))
                    {
                        serverUrl = DefaultServerUrl;
                    }
                    return new Uri(serverUrl);
                }
                catch(UriFormatException ex)
                {
                    throw new ConfigurationReadException(String.Format(CultureInfo.InvariantCulture, Resource.ErrorInReadingConfiguration, ServerUrlIdentifier), ex, ServerUrlIdentifier);
                }
            }
            set
            {
                CheckObjectDisposed();
                ErrorCheck.NotNull(value, "ServerUrl");
                // Stores the URI's string form, which the getter parses back with new Uri.
                compositeNameValueDatabasePersistence.SaveString(ServerUrlIdentifier, value.ToString());
            }
        }

        /// <summary>
        /// The OAuth client id.
        /// </summary>
        public string ClientId
        {
            get
            {
                CheckObjectDisposed();
                // A null or empty stored id falls back to the version-derived default; the setter
                // saves whatever it is given without checks.
                string clientId = compositeNameValueDatabasePersistence.GetString(ClientIdIdentifier);
                if(string.IsNullOrEmpty(clientId))
                {
                    clientId = this.defaultClientId;
                }
                return clientId;
            }
            set
            {
                CheckObjectDisposed();
                compositeNameValueDatabasePersistence.SaveString(ClientIdIdentifier, value);
            }
        }

        /// <summary>
        /// Disposes the object
        /// </summary>
        public void Dispose()
        {
            // Closes only the database store; after this, every accessor throws
            // ObjectDisposedException through CheckObjectDisposed.
            if(databaseNameValueDatabasePersistence != null)
            {
                databaseNameValueDatabasePersistence.Dispose();
            }
            disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guard run first by each property accessor.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("TellerixLogOnConfiguration");
            }
        }
    } 
    
}
