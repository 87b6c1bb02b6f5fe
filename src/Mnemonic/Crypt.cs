using System;
using System.Security.Cryptography;
using System.Text;

namespace Mnemonic
{
    /// <summary>
    ///     AES helpers. Encrypt and Decrypt keep values in memory in a form that cannot be found and
    ///     edited by a memory scanner. EncryptPHP makes the data parameter of the server requests, in
    ///     the form PHP's openssl_encrypt(data, 'AES-256-CBC', key, 0, iv) gives.
    /// </summary>
    public static class Crypt
    {
        /// <summary>
        ///     AES-256-CBC with a key derived from the key string (SHA-256 of its UTF-8 bytes) and a
        ///     random IV, which is written in front of the cipher text. Result in Base64.
        /// </summary>
        public static string Encrypt(string plain, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                aes.GenerateIV();
                byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain ?? string.Empty), aes.IV, PaddingMode.PKCS7);
                byte[] result = new byte[aes.IV.Length + data.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                Buffer.BlockCopy(data, 0, result, aes.IV.Length, data.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        ///     Gives back the string that Encrypt was given with the same key.
        /// </summary>
        public static string Decrypt(string cipher, string key)
        {
            byte[] all = Convert.FromBase64String(cipher);
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                int ivLength = aes.BlockSize / 8;
                byte[] iv = new byte[ivLength];
                byte[] data = new byte[all.Length - ivLength];
                Buffer.BlockCopy(all, 0, iv, 0, ivLength);
                Buffer.BlockCopy(all, ivLength, data, 0, data.Length);
                return Encoding.UTF8.GetString(aes.DecryptCbc(data, iv, PaddingMode.PKCS7));
            }
        }

        /// <summary>
        ///     AES-256-CBC with PKCS7 padding. The key is the UTF-8 bytes of key, zero-padded or cut
        ///     to 32 bytes; the IV the UTF-8 bytes of iv, zero-padded or cut to 16 bytes. Result in
        ///     Base64, as openssl_encrypt with options 0 gives it.
        /// </summary>
        public static string EncryptPHP(string data, string key, string iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = FitBytes(key, 32);
                byte[] ivBytes = FitBytes(iv, 16);
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(data ?? string.Empty), ivBytes, PaddingMode.PKCS7));
            }
        }

        private static byte[] DeriveKey(string key)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
        }

        // The UTF-8 bytes of text, zero-padded or cut to length.
        private static byte[] FitBytes(string text, int length)
        {
            byte[] source = Encoding.UTF8.GetBytes(text ?? string.Empty);
            byte[] result = new byte[length];
            Buffer.BlockCopy(source, 0, result, 0, Math.Min(source.Length, length));
            return result;
        }
    }
}
