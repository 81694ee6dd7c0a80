using CalleVo.DataAccessLayer.Interfaces;

namespace CalleVo.DataAccessLayer.Utility
{
    // The local database that the list managers use; the app sets it at start.
    public static class SQLDatabase
    {
        /// <summary>
        /// Null until AllocateRepositoryAsync sets it; each allocation replaces it.
        /// </summary>
        public static ILocalDatabase Current { get; set; }
    }
}
