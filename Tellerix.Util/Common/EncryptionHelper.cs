using System.Security.Cryptography;
using System.Text;

namespace Tellerix.Util.Common
{
    /// <summary>Encrypts strings with the data protection API of the current user or machine.</summary>
    public static class EncryptionHelper
    {
        public static byte[] EncryptString(string value, DataProtectionScope scope)
        {
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? string.Empty), null, scope);
        }

        public static string DecryptString(byte[] encryptedData, DataProtectionScope scope)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(encryptedData, null, scope));
        }
    }
}
