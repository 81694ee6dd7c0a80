namespace DataAccessLayer
{
    // Encrypts the local JSON caches; text in, text out, with a key derived from the user
    public interface ICryptoProvider
    {
        /// <summary>
        /// Key bytes are passed raw on every call; this contract fixes no key length.
        /// </summary>
        string DecryptText(string encryptedText, byte[] keyMaterial);
        string EncryptText(string plainText, byte[] keyMaterial);
    }
}
