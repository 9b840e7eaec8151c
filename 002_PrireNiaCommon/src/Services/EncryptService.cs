/*
 * Encrypts bytes with machine-scope data protection and turns secure strings into Base64 text and
 * back; EncryptSecureString and DecryptSecureString are the matching pair, with GetPlainString
 * giving the plain text in between.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using PrireNia.Common.Services.Interfaces;

namespace PrireNia.Common.Services
{
    /// <summary>
    /// Encrypts with the data protection API at machine scope, so the service and the dashboard
    /// read what the other wrote on the same machine.
    /// </summary>
    public class EncryptService : IEncryptService
    {
        public byte[] Encrypt(byte[] inBytes)
        {
            return ProtectedData.Protect(inBytes, null, DataProtectionScope.LocalMachine);
        }

        public byte[] Decrypt(byte[] inBytes)
        {
            return ProtectedData.Unprotect(inBytes, null, DataProtectionScope.LocalMachine);
        }

        public string GetPlainString(SecureString securePassword)
        {
            if (securePassword == null)
                return string.Empty;

            // The secure content is copied to unmanaged memory so a managed string can be read
            // from it; finally zeroes and frees that buffer even when the read fails.
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        public string EncryptSecureString(SecureString text)
        {
            // Plain text goes to UTF-8 bytes, then encryption, then Base64; a null input encrypts
            // an empty string.
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(GetPlainString(text))));
        }

        public SecureString DecryptSecureString(string base64EncText)
        {
            var secure = new SecureString();
            // Null or empty text gives an empty read-only SecureString without decrypting.
            if (!string.IsNullOrEmpty(base64EncText))
            {
                foreach (var c in Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(base64EncText))))
                    secure.AppendChar(c);
            }

            secure.MakeReadOnly();
            return secure;
        }
    }
}
