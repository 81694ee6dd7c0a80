using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DataAccessLayer;

namespace CalleVo.Infrastructure
{
    /// <summary>
    /// Encrypts the local JSON caches with AES; the key is the SHA-256 of the user's key material.
    /// The text is base64 of the IV followed by the cipher text.
    /// </summary>
    public class CryptoProvider : ICryptoProvider
    {
        public string EncryptText(string plainText, byte[] keyMaterial)
        {
            using (var aes = Aes.Create())
            {
                // Hashing turns key material of any length into the 32-byte key that AES-256
                // needs.
                aes.Key = SHA256.HashData(keyMaterial);
                // Aes.Create gives a fresh random IV, so equal texts encrypt differently. The IV
                // is put first so that decryption can find it.
                byte[] cipherText = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(cipherText).ToArray());
            }
        }

        public string DecryptText(string encryptedText, byte[] keyMaterial)
        {
            if (encryptedText == null)
                return null;
            byte[] data = Convert.FromBase64String(encryptedText);
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(keyMaterial);
                // BlockSize is 128 bits, so the first 16 bytes are the IV. Bad base64 or bad
                // padding throws.
                int ivLength = aes.BlockSize / 8;
                byte[] plainText = aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength));
                return Encoding.UTF8.GetString(plainText);
            }
        }
    }
}
