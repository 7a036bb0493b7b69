// Stand-in for MiraLor.Utils' StringCipher: decrypts strings stored encrypted with a password (e.g. the sign-in token).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MiraLor.Utils
{
    /// <summary>
    /// Password-based string decryption.
    /// Format (the stand-in's own): <c>base64( salt[16] || iv[16] || ciphertext )</c>, where the ciphertext is
    /// AES-256-CBC with PKCS7 padding of the UTF-8 plain text, and the key is
    /// PBKDF2-HMAC-SHA256(password, salt, 10000 iterations, 32 bytes).
    /// </summary>
    public static class StringCipher
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 10000;

        /// <summary>
        /// Decrypts <paramref name="cipherText"/> with <paramref name="password"/>. Throws
        /// <see cref="FormatException"/> when the text is not base64 or too short, and
        /// <see cref="CryptographicException"/> when the password is wrong or the data is damaged.
        /// </summary>
        public static string Decrypt(string cipherText, string password)
        {
            if (cipherText == null)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            byte[] data = Convert.FromBase64String(cipherText);
            if (data.Length < SaltSize + IvSize + 16 || (data.Length - SaltSize - IvSize) % 16 != 0)
            {
                throw new FormatException("The encrypted text is too short or not a whole number of AES blocks.");
            }

            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);

            using (var derive = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256))
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = derive.GetBytes(KeySize);
                aes.IV = iv;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                using (var input = new MemoryStream(data, SaltSize + IvSize, data.Length - SaltSize - IvSize))
                using (var crypto = new CryptoStream(input, decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, new UTF8Encoding(false, true)))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
