/*
 * Turns strings into Base64 AES-CBC text and back. The key and IV are derived from fixed strings,
 * so the same input always gives the same output. A tag inside the plaintext lets Decrypt reject
 * input it did not make.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Shared
{
    /// <summary>
    /// The app's local obfuscation: AES with a fixed key, Base64 text. Decrypt throws on text it did not make.
    /// </summary>
    public static class Encrypter
    {
        /// <summary>
        /// The tag is added before encrypting and checked and removed after decrypting.
        /// </summary>
        private const string Tag = "enc1:";
        /// <summary>
        /// SHA-256 gives 32 bytes, which selects AES-256. MD5 gives 16 bytes, the AES block size
        /// that CBC needs for an IV.
        /// </summary>
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("launch-trial-key"));
        private static readonly byte[] IV = MD5.HashData(Encoding.UTF8.GetBytes("launch-trial-iv"));

        private static Aes Create()
        {
            var aes = Aes.Create();
            aes.Key = Key;
            return aes;
        }

        public static string Encrypt(string text)
        {
            using var aes = Create();
            // EncryptCbc pads with PKCS7 by default, so an empty string still yields one full
            // block.
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(Tag + text), IV));
        }

        public static string Decrypt(string text)
        {
            using var aes = Create();
            // Bad Base64 throws FormatException. A wrong key or damaged bytes usually fail at
            // padding with CryptographicException, before the tag check.
            var plain = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), IV));
            if (!plain.StartsWith(Tag)) throw new CryptographicException("Not made by Encrypter");
            return plain.Substring(Tag.Length);
        }
    }
}
