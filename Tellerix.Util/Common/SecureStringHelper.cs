/*
 * Converts between plain strings and SecureString, passing null through as null. ToSecureString
 * copies the text character by character and makes the result read-only; ToDecryptedString reads
 * it through an unmanaged BSTR that is zeroed and freed even if reading fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Tellerix.Util.Common
{
    public static class SecureStringHelper
    {
        public static SecureString ToSecureString(string value)
        {
            if (value == null)
                return null;
            var secure = new SecureString();
            foreach (char c in value)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToDecryptedString(SecureString value)
        {
            if (value == null)
                return null;
            IntPtr pointer = Marshal.SecureStringToBSTR(value);
            try
            {
                return Marshal.PtrToStringBSTR(pointer);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(pointer);
            }
        }
    }
}
