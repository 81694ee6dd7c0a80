using System.IO;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Internal;

namespace CalleVo.Infrastructure
{
    /// <summary>
    /// Where the data layer keeps its database and JSON caches: the data folder (setting CIDEREXPERT_DATA).
    /// </summary>
    public class DataSource : IDataSource
    {
        private const string _dbName = "ciderexpert.db";

        private const string _jsonCacheCiderBaseName = "ciderdb";
        private const string _jsonCacheCideryBaseName = "ciderydb";
        private const string _jsonCachePrivateCiderMenu = "privateMenudb";

        private readonly ILocalFile _localFile;

        public DataSource(ILocalFile localFile)
        {
            _localFile = localFile;
        }

        public string GetDatabasePath()
        {
            return Path.Combine(_localFile.GetPath(DirectoryKind.AppStorage, null), _dbName);
        }

        /// <summary>
        /// Maps a cache model type to its base file name. Any other type gives null, so a new cache
        /// type needs its own line here.
        /// </summary>
        public string GetStoredJsonBaseFileName<CacheFormat>()
        {
            if (typeof(CacheFormat) == typeof(CiderListApiModel))
                return _jsonCacheCiderBaseName;
            if (typeof(CacheFormat) == typeof(CideryListApiModel))
                return _jsonCacheCideryBaseName;
            if (typeof(CacheFormat) == typeof(PrivateMenus))
                return _jsonCachePrivateCiderMenu;
            return null;
        }

        // No initial caches are embedded in this build: the lists come from the service
        public string GetInitalJsonFileName<CacheFormat>()
        {
            return null;
        }
    }
}
