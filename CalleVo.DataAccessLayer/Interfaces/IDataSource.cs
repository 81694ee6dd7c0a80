/*
 * Supplies the database path and JSON cache file names, chosen by the CacheFormat type argument
 * alone.
 */
namespace CalleVo.DataAccessLayer.Interfaces
{
    public interface IDataSource
    {
        string GetDatabasePath();

        string GetStoredJsonBaseFileName<CacheFormat>();
        string GetInitalJsonFileName<CacheFormat>();
    }
}
