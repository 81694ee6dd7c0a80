namespace DataAccessLayer
{
    // Encrypts the local JSON caches; text in, text out, with a key derived from the user
    public interface ICryptoProvider
    {
        string ReadAndDecryptFileDotNet(string encryptedText, byte[] keyMaterial);
        string EncryptAndWriteFileDotNET(string plainText, byte[] keyMaterial);
    }
}
