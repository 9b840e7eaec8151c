/*
 * Contract for byte-array encryption and decryption, plus SecureString helpers for getting plain
 * text and converting to and from an encrypted string.
 */
using System.Security;

namespace PrireNia.Common.Services.Interfaces
{
    public interface IEncryptService
    {
        byte[] Encrypt(byte[] inBytes);

        byte[] Decrypt(byte[] inBytes);

        string GetPlainString(SecureString securePassword);

        string EncryptSecureString(SecureString text);

        SecureString DecryptSecureString(string base64EncText);
    }
}
