/*
 * Supplies an IDataSource that maps each cache model type to a fixed JSON base name, while the
 * database path and stored JSON base name both come back as null.
 */
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.Interfaces;

namespace UITest.Utilities.Infrastructure
{
    public class TestDataSource : IDataSource
    {
        private const string _dbName = "ciderexpert.db";

        /// <summary>
        /// These base names carry no file extension, and each one is matched to one model type in
        /// GetInitalJsonFileName.
        /// </summary>
        private const string _jsonCacheCiderBaseName = "ciderdb";
        private const string _jsonCacheCideryBaseName = "ciderydb";
        private const string _jsonCachePrivateCiderMenu = "privateMenudb";
      
        public string GetDatabasePath() 
        {
            return null;
        }

        /// <summary>
        /// Compares the type argument against three model types; any other type, such as string,
        /// matches none of them and yields null.
        /// </summary>
        public string GetInitalJsonFileName<CacheFormat>()
        {
            string initialFileName = null;

            if (typeof(CacheFormat) == typeof(CiderListApiModel))
                initialFileName = _jsonCacheCiderBaseName;
            else if (typeof(CacheFormat) == typeof(CideryListApiModel))
                initialFileName = _jsonCacheCideryBaseName;
            else if (typeof(CacheFormat) == typeof(PrivateMenus))
                initialFileName = _jsonCachePrivateCiderMenu;

            return initialFileName;
        }

        public string GetStoredJsonBaseFileName<CacheFormat>()
        {
          return null;
        }
    }
}
