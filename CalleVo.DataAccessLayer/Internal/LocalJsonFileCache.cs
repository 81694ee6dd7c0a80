using DataAccessLayer;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using CalleVo.DataAccessLayer.Infrastructure;
using Newtonsoft.Json;

namespace CalleVo.DataAccessLayer.Internal
{
    /// <summary>
    /// caches and manages the Json cached lists of data.  also can read from local embedded resource initial startup files
    /// </summary>
    /// <remarks>
    /// there is encryption of the data using a key derived from the user
    /// </remarks>
    public class LocalJsonFileCache<CacheFormat> where CacheFormat : class
    {
        /// <summary>
        /// the key used for encryption built from the user's name and ID
        /// </summary>
        byte[] _keyMaterial;
        /// <summary>
        /// the current user name
        /// </summary>
        string _userName;

        /// <summary>
        /// this is the localFileHandler needed for this class to read and write files
        /// </summary>
        ILocalFile _localFileHandler;
        /// <summary>
        /// this is the local analytics sink needed for this class to report exceptions
        /// </summary>
        private AnalyticsCoordinator _telemetry;
        /// <summary>
        /// this is the localSettings handler needed for this class to read and write files
        /// </summary>
        private ILocalSettings _localSettings;

        /// <summary>
        /// this is the crypto provider used to encrypt and decrypt the JSON local caches
        /// </summary>
        ICryptoProvider _pclCrypto;
        /// <summary>
        /// the name of the embedded JSON resource used as the initial cache
        /// </summary>
        string _initialJsonResourceCache;

        /// <summary>
        /// the base file name for the stored local JSON cache
        /// </summary>
        string _storedJsonFileName;


        /// <summary>
        /// constructs this local file cache class
        /// </summary>
        /// <param name="dataSourceInfo">an interface that reports information about the file names for data in the cache</param>
        /// <param name="fileHandler">the initialized local file handler implementation from the PCL project</param>
        /// <param name="localSettings">the initialized local settings handler implementation from the PCL project</param>
        /// <param name="pclCrypto">the crypto provider to use for implementing the encrypt / decrypt of the local JSON cache</param>
        /// <param name="telemetry">the analytics coordinator used to record any exceptions</param>
        /// <param name="userName">the current userName (used for encryption key)</param>
        /// <param name="userId">the currentusers user ID (used in encryption key)</param>
        public LocalJsonFileCache(IDataSource dataSourceInfo, ILocalFile fileHandler, ILocalSettings localSettings, ICryptoProvider pclCrypto, AnalyticsCoordinator telemetry, string userName, int userId)
        {
            _userName = userName;
            _localFileHandler = fileHandler;
            _pclCrypto = pclCrypto;
            _telemetry = telemetry;
            _localSettings = localSettings;
            // The key material is the UTF-16 bytes of the user name followed by the decimal id:
            // "user" and 42 give "user42", which is 12 bytes. A file written for one user is
            // therefore decrypted with a different key for another user.
            _keyMaterial = Encoding.Unicode.GetBytes(userName + userId.ToString());

            _initialJsonResourceCache = dataSourceInfo.GetInitalJsonFileName<CacheFormat>();
            _storedJsonFileName = dataSourceInfo.GetStoredJsonBaseFileName<CacheFormat>();
        }

        /// <summary>
        /// reads the JSON text from a local cached file stored in a platform-dependenanct local directory
        /// </summary>
        /// <param name="where"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        string ReadAndDecryptFile(DirectoryKind where,string fileName)
        {
            //directories are implemented inside the platforms
            var encryptedContent = _localFileHandler.ReadTextFile(where, null, fileName);
            return _pclCrypto.DecryptText(encryptedContent, _keyMaterial);
        }

        /// <summary>
        /// encrypts and writes JSON text to a local cached file stored in a platform-dependenanct local directory
        /// </summary>
        /// <param name="where"></param>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        bool EncryptAndWriteFileFromString(DirectoryKind where, string fileName, string content)
        {
            //directories are implemented inside the platforms
            var encryptedContent = _pclCrypto.EncryptText(content, _keyMaterial);
            return _localFileHandler.SaveTextFile(where, null, fileName, encryptedContent);
        }

        /// <summary>
        /// reads the JSON text from a local app storage cached file and deserializes that file to the requested format
        /// </summary>
        public CacheFormat ReadListFromCache()
        {

            CacheFormat cachedList = null;
            // With no stored file name for this format there is no local cache, and null is
            // returned.
            if (_storedJsonFileName == null)
                return cachedList;

            //verify that the last user name to use the app is the same;otherwise, this local app storage cache
            //should be considered invalid
            var lastUser = _localSettings.LookupSetting("lastUser");
            if (lastUser == null)
            {
                return cachedList;
            }
            // Ordinal, case-sensitive comparison. lastUser is only written after a successful
            // store, so a cache that was never stored returns null.
            if (!lastUser.Equals(_userName))
            {
                return cachedList;
            }

            if (_localFileHandler.FileExists(DirectoryKind.AppStorage, null, _storedJsonFileName + ".json"))
            {
                try
                {
                    // A file that fails to read, decrypt or parse is reported, and null is
                    // returned; nothing is thrown from here.
                    var textToProcess = ReadAndDecryptFile(DirectoryKind.AppStorage, _storedJsonFileName + ".json");
                    cachedList = JsonConvert.DeserializeObject<CacheFormat>(textToProcess);
                }
                catch (Exception ex)
                {
                    _telemetry.ReportException("DeserializeCachedListFile:" + _storedJsonFileName, ex, ErrorSeverity.Error);
                }
            }
            return cachedList;
        }

        /// <summary>
        /// read the json text from an embedded resource and deserialize that file into the requested format
        /// </summary>
        /// <returns></returns>
        public CacheFormat ReadFileFromJsonResource()
        {
            CacheFormat cachedList = null;
            if (_initialJsonResourceCache == null)
                return cachedList;
            try
            {
                //initial files are embedded in the main project DataAccessLayer
                var assembly = typeof(FormsCiderRepository).GetTypeInfo().Assembly;
                using Stream stream = assembly.GetManifestResourceStream(_initialJsonResourceCache);
                byte[] gzipBytes;
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    gzipBytes = ms.ToArray();
                }

                //note this JSON file has been compressed - this method also decompresses into text
                var textToProcess = DecompressByteArray(gzipBytes);
                cachedList = JsonConvert.DeserializeObject<CacheFormat>(textToProcess);
            }
            catch (Exception ex)
            {
                _telemetry.ReportException("DeserializeCachedListFromJsonResource:" + _initialJsonResourceCache, ex, ErrorSeverity.Error);
            }
            return cachedList;
        }

        /// <summary>
        /// used to decompress the JSON resource file before deserializing it
        /// </summary>
        /// <param name="compressedText"></param>
        /// <returns></returns>
        string DecompressByteArray(byte[] compressedText)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    // The resource holds a 4-byte length of the decompressed text, in the
                    // platform's byte order, followed by the gzip data. For 1,000 bytes of JSON
                    // the header reads 1000, and the buffer is 1,000 bytes.
                    int msgLength = BitConverter.ToInt32(compressedText, 0);
                    ms.Write(compressedText, 4, compressedText.Length - 4);

                    byte[] buffer = new byte[msgLength];

                    // Rewinds after writing, so the gzip stream reads from the start of the copied
                    // data.
                    ms.Position = 0;
                    using (var zip = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        int offset = 0;
                        int read;
                        // Read may return fewer bytes than asked, so this loops until the buffer
                        // is full or the stream ends. An early end leaves the tail of the buffer
                        // as zeros.
                        while (offset < buffer.Length && (read = zip.Read(buffer, offset, buffer.Length - offset)) > 0)
                            offset += read;
                    }

                    // The text must have been UTF-8 before compression for this decoding to hold.
                    return Encoding.UTF8.GetString(buffer);
                }
            }
            catch (Exception ex)
            {
                _telemetry.ReportException("DecompressByteArray:" + _initialJsonResourceCache, ex, ErrorSeverity.Error);
            }
            return null;
        }

        /// <summary>
        /// encrypts the JSON file and stores it to the local app storage cache on the device
        /// </summary>
        /// <param name="jsonString"></param>
        public void StoreListToCache(string jsonString)
        {
            try
            {
                // The data is written to .tmp first and renamed to .json only when the write
                // reports success, so a failed write leaves the previous .json untouched.
                if (EncryptAndWriteFileFromString(DirectoryKind.AppStorage, _storedJsonFileName + ".tmp", jsonString))
                {
                    _localFileHandler.RenameFile(DirectoryKind.AppStorage, _storedJsonFileName + ".tmp", _storedJsonFileName + ".json");
                    // Records whose cache this is; ReadListFromCache accepts the file only for
                    // this user name.
                    _localSettings.AddSetting("lastUser", _userName);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported, not thrown, so callers keep running without a stored
                // cache.
                _telemetry.ReportException("StoreListToCache:" + _storedJsonFileName, ex, ErrorSeverity.Error);
            }
        }

    }
}
