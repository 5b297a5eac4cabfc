using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace eBinderPrinterV3.Utilities
{
    /// <summary>
    /// Keeps credentials as SecureStrings in memory and DPAPI-protected (current user) text in the
    /// user settings.
    /// </summary>
    public static class SecureIt
    {
        private static readonly byte[] entropy = Encoding.Unicode.GetBytes("eBinderPrinterV3.Settings");

        /// <summary>
        /// Protects the value for the current user and returns it as base64 text.
        /// </summary>
        public static string EncryptString(SecureString input)
        {
            byte[] encryptedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(ToInsecureString(input) ?? string.Empty), entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Reverses EncryptString. Blank text, or text that cannot be unprotected, gives an empty value.
        /// </summary>
        public static SecureString DecryptString(string encryptedData)
        {
            if (string.IsNullOrEmpty(encryptedData))
                return new SecureString();
            try
            {
                byte[] decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), entropy, DataProtectionScope.CurrentUser);
                return ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                return new SecureString();
            }
        }

        /// <summary>
        /// A null input gives an empty SecureString.
        /// </summary>
        public static SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// A null input gives null.
        /// </summary>
        public static string ToInsecureString(SecureString input)
        {
            if (input == null)
                return null;
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                return Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }
        }
    }
}
