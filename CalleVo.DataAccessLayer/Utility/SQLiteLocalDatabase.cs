/*
 * Stores ciders and cideries in two sqlite-net tables and keeps the lists' other data (timestamps,
 * templates, id lists, ratings, location metadata) as JSON strings in a key/value table. The
 * constructor opens the connection and starts creating the tables, and every access goes through
 * Db(), which waits for that step, so no query runs before the tables exist. Get and Set convert
 * values to and from JSON with Json.NET. SaveUserRatings writes both the stored ratings list and
 * the UserLike column of the cider rows. Filter builds parameterized LIKE queries for search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.JsonModel;
using Newtonsoft.Json;
using SQLite;

namespace CalleVo.DataAccessLayer.Utility
{
    // ILocalDatabase on sqlite-net: one table of ciders, one of cideries, and a key/value table for the lists' metadata (JSON values).
    public class SQLiteLocalDatabase : ILocalDatabase
    {
        /// <summary>
        /// One row per key, and the primary key lets InsertOrReplace overwrite a key's earlier
        /// value and FindAsync look it up.
        /// </summary>
        class MetadataEntry
        {
            [PrimaryKey]
            public string Key { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Keys of the metadata table; renaming one leaves the data saved under the old key unread.
        /// </summary>
        const string CiderTimestampKey = "CiderTimestamp";
        const string CiderInfoTemplateKey = "CiderInfoTemplate";
        const string CiderReviewsTemplateKey = "CiderReviewsTemplate";
        const string UserRatingsKey = "UserRatings";
        const string WishlistKey = "Wishlist";
        const string RecommendedKey = "Recommended";
        const string TopRatedKey = "TopRated";
        const string CideryTimestampKey = "CideryTimestamp";
        const string CideryInfoTemplateKey = "CideryInfoTemplate";
        const string LocationMetadataKey = "LocationMetadata";

        readonly SQLiteAsyncConnection _db;
        /// <summary>
        /// Table creation begun in the constructor; if it fails, the exception is rethrown to every
        /// later Db() caller that awaits it.
        /// </summary>
        readonly Task _tablesReady;

        public SQLiteLocalDatabase(string databasePath)
        {
            // Without FullMutex sqlite-net serializes the connection's calls itself: two lists written at once (InsertAll's
            // savepoints) would otherwise break each other's transaction.
            _db = new SQLiteAsyncConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
            _tablesReady = CreateTables();
        }

        async Task CreateTables()
        {
            await _db.CreateTableAsync<MetadataEntry>().ConfigureAwait(false);
            await _db.CreateTableAsync<CiderListEntryModel>().ConfigureAwait(false);
            await _db.CreateTableAsync<CideryListEntryModel>().ConfigureAwait(false);
        }

        async Task<SQLiteAsyncConnection> Db()
        {
            await _tablesReady.ConfigureAwait(false);
            return _db;
        }

        /// <summary>
        /// A missing key returns defaultValue itself, so callers such as GetCiderWishList receive
        /// the fresh list they passed in.
        /// </summary>
        async Task<T> Get<T>(string key, T defaultValue = default(T))
        {
            var entry = await (await Db()).FindAsync<MetadataEntry>(key).ConfigureAwait(false);
            return entry == null ? defaultValue : JsonConvert.DeserializeObject<T>(entry.Value);
        }

        async Task Set<T>(string key, T value)
        {
            await (await Db()).InsertOrReplaceAsync(new MetadataEntry { Key = key, Value = JsonConvert.SerializeObject(value) }).ConfigureAwait(false);
        }

        /// <summary>
        /// A null value leaves the stored one unchanged instead of writing JSON null over it.
        /// </summary>
        async Task SetIfGiven<T>(string key, T value) where T : class
        {
            if (value != null)
                await Set(key, value).ConfigureAwait(false);
        }

        // Keeps only the entries whose every term is found in one of the given columns.
        async Task<List<T>> Filter<T>(string[] searchTerms, string orderBy, params string[] columns) where T : new()
        {
            // A null array acts as empty; blank terms are dropped and the rest trimmed, so with no
            // terms every row is returned in order.
            var terms = (searchTerms ?? new string[0]).Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).ToList();
            // Each term becomes (col1 LIKE ? OR col2 LIKE ?), and the terms are joined by AND, so
            // every term must match some column.
            var conditions = terms.Select(t => "(" + string.Join(" OR ", columns.Select(c => c + " LIKE ? ESCAPE '\\'")) + ")");
            // Arguments follow placeholder order, term by term and then column by column;
            // backslash is escaped first so the escapes added for % and _ are not doubled, e.g.
            // "50%" becomes "%50\%%".
            var args = terms.SelectMany(t => columns.Select(c => (object)("%" + t.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%")));
            // The table name comes from the type name, and orderBy and the column names go into
            // the SQL as text, which is why the callers pass only fixed names.
            string sql = "SELECT * FROM " + typeof(T).Name + (terms.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "") + " ORDER BY " + orderBy;
            return await (await Db()).QueryAsync<T>(sql, args.ToArray()).ConfigureAwait(false);
        }

        #region ciders

        public Task<DateTime> GetLastServerCiderUpdateTime()
        {
            return Get(CiderTimestampKey, DateTime.MinValue);
        }

        public Task<string> GetCiderInfoTemplate()
        {
            return Get<string>(CiderInfoTemplateKey);
        }

        public Task<string> GetCiderReviewInfoTemplate()
        {
            return Get<string>(CiderReviewsTemplateKey);
        }

        public async Task SaveCiderMetadata(CiderListApiModel ciderListApiModel)
        {
            // The timestamp is always written, while the templates and lists are written only when
            // the model carries them.
            await Set(CiderTimestampKey, ciderListApiModel.Timestamp);
            await SetIfGiven(CiderInfoTemplateKey, ciderListApiModel.CiderInfoTemplate);
            await SetIfGiven(CiderReviewsTemplateKey, ciderListApiModel.CiderReviewsTemplate);
            await SetIfGiven(WishlistKey, ciderListApiModel.WishlistCiderIds);
            await SetIfGiven(RecommendedKey, ciderListApiModel.RecommendedCiderIds);
            await SetIfGiven(TopRatedKey, ciderListApiModel.TopRatedLists);
        }

        // A full list replaces the user's ratings, an incremental one changes those it names. The ciders' UserLike follows.
        public async Task SaveUserRatings(CiderListApiModel ciderListApiModel)
        {
            if (ciderListApiModel.Ratings == null)
                return;
            // An incremental save starts from the stored ratings, and a full one starts from an
            // empty list.
            var ratings = ciderListApiModel.IsIncremental ? await GetUserRatedList() : new List<CiderRatingListEntryModel>();
            foreach (var rating in ciderListApiModel.Ratings)
            {
                // Removing first keeps one entry per cider, and a rating of 0 or below only
                // removes it: a stored rating for cider 5 plus an incremental rating 0 for cider 5
                // leaves no entry and sets its UserLike to 0.
                ratings.RemoveAll(r => r.CiderId == rating.CiderId);
                if (rating.Rating > 0)
                    ratings.Add(rating);
            }
            await Set(UserRatingsKey, ratings);
            var db = await Db();
            await db.RunInTransactionAsync(conn =>
            {
                // For a full list, clearing every UserLike first leaves ciders absent from the new
                // list at 0.
                if (!ciderListApiModel.IsIncremental)
                    conn.Execute("UPDATE CiderListEntryModel SET UserLike = 0");
                foreach (var rating in ciderListApiModel.Ratings)
                    conn.Execute("UPDATE CiderListEntryModel SET UserLike = ? WHERE Id = ?", rating.Rating, rating.CiderId);
            });
        }

        public async Task<List<int>> GetCiderWishList()
        {
            return await Get(WishlistKey, new List<int>());
        }

        public async Task UpdateCiderWishList(int ciderId, bool toState)
        {
            var wishlist = await GetCiderWishList();
            // Removing then inserting at index 0 moves a wished cider to the front without
            // duplicating it; false only removes it.
            wishlist.Remove(ciderId);
            if (toState)
                wishlist.Insert(0, ciderId);
            await Set(WishlistKey, wishlist);
        }

        public async Task<List<int>> GetCiderRecommendedList()
        {
            return await Get(RecommendedKey, new List<int>());
        }

        public async Task<List<TopRatedList>> GetCiderTopRatedList()
        {
            return await Get(TopRatedKey, new List<TopRatedList>());
        }

        public async Task<List<CiderRatingListEntryModel>> GetUserRatedList()
        {
            return await Get(UserRatingsKey, new List<CiderRatingListEntryModel>());
        }

        public Task InsertCiders(IEnumerable<CiderListEntryModel> ciders)
        {
            return InsertOrUpdateCiders(ciders);
        }

        public async Task InsertOrUpdateCiders(IEnumerable<CiderListEntryModel> ciders)
        {
            if (ciders != null)
                await (await Db()).InsertAllAsync(ciders, "OR REPLACE");
        }

        public async Task<int> CiderCount()
        {
            return await (await Db()).Table<CiderListEntryModel>().CountAsync();
        }

        public async Task<CiderListEntryModel> GetCider(int id)
        {
            return await (await Db()).FindAsync<CiderListEntryModel>(id);
        }

        public async Task InsertNewCider(CiderListEntryModel ciderListEntry)
        {
            await (await Db()).InsertOrReplaceAsync(ciderListEntry);
        }

        public async Task UpdateUserRating(int ciderId, int rating)
        {
            // Routes a single rating through the incremental path, so rating 0 removes it from the
            // list and clears the cider's UserLike.
            await SaveUserRatings(new CiderListApiModel
            {
                IsIncremental = true,
                Ratings = new List<CiderRatingListEntryModel> { new CiderRatingListEntryModel { CiderId = ciderId, Rating = rating } }
            });
        }

        public async Task DeleteCider(int ciderId)
        {
            await (await Db()).DeleteAsync<CiderListEntryModel>(ciderId);
        }

        public async Task ClearCiderTable()
        {
            await (await Db()).DeleteAllAsync<CiderListEntryModel>();
        }

        public Task<List<CiderListEntryModel>> FilterCiderList(string[] searchTerms)
        {
            // Searches cider and cidery names, ordered by cider name.
            return Filter<CiderListEntryModel>(searchTerms, "Name", "Name", "CideryName");
        }

        #endregion

        #region cideries

        public Task<LocationMetadataApiModel> GetLocationMetadata()
        {
            return Get<LocationMetadataApiModel>(LocationMetadataKey);
        }

        public Task<DateTime> GetLastServerCideryUpdateTime()
        {
            return Get(CideryTimestampKey, DateTime.MinValue);
        }

        public Task<string> GetCideryInfoTemplate()
        {
            return Get<string>(CideryInfoTemplateKey);
        }

        public async Task SaveCideryMetadata(CideryListApiModel cideryListApiModel)
        {
            await Set(CideryTimestampKey, cideryListApiModel.Timestamp);
            await SetIfGiven(CideryInfoTemplateKey, cideryListApiModel.CideryInfoTemplate);
            // Location metadata is kept only as JSON and read back by GetLocationMetadata, which
            // returns null if none was ever saved.
            await SetIfGiven(LocationMetadataKey, cideryListApiModel.LocationMetadata);
        }

        public async Task ClearCideryTable()
        {
            await (await Db()).DeleteAllAsync<CideryListEntryModel>();
        }

        public Task InsertCideries(IEnumerable<CideryListEntryModel> cideries)
        {
            return InsertOrUpdateCideries(cideries);
        }

        public async Task InsertOrUpdateCideries(IEnumerable<CideryListEntryModel> cideries)
        {
            if (cideries != null)
                await (await Db()).InsertAllAsync(cideries, "OR REPLACE");
        }

        public async Task<int> CideryCount()
        {
            return await (await Db()).Table<CideryListEntryModel>().CountAsync();
        }

        public async Task<CideryListEntryModel> GetCidery(int id)
        {
            return await (await Db()).FindAsync<CideryListEntryModel>(id);
        }

        public async Task InsertNewCidery(CideryListEntryModel cideryListEntry)
        {
            await (await Db()).InsertOrReplaceAsync(cideryListEntry);
        }

        public Task UpdateCidery(CideryListEntryModel cideryListEntry)
        {
            // Replaces the whole row by id, so fields left unset on the passed entry overwrite the
            // stored ones.
            return InsertNewCidery(cideryListEntry);
        }

        public async Task DeleteCidery(int cideryId)
        {
            await (await Db()).DeleteAsync<CideryListEntryModel>(cideryId);
        }

        public Task<List<CideryListEntryModel>> FilterCideryList(string[] searchTerms)
        {
            // Searches name, city and state, ordered by name.
            return Filter<CideryListEntryModel>(searchTerms, "Name", "Name", "City", "State");
        }

        #endregion
    }
}
