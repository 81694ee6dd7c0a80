/*
 * Local store for ciders and cideries. Each has its own table with insert, insert-or-update,
 * count, get, add, delete and clear calls, plus saved server metadata such as the last server
 * update time and info templates. The cider side also holds user ratings and the wishlist,
 * recommended and top-rated lists as id or entry lists. Search goes through FilterCiderList and
 * FilterCideryList, which each take an array of terms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.Interfaces
{
    public interface ILocalDatabase
    {
        Task<DateTime> GetLastServerCiderUpdateTime();
        Task<string> GetCiderInfoTemplate();
        Task<string> GetCiderReviewInfoTemplate();
        Task SaveCiderMetadata(CiderListApiModel ciderListApiModel);
        Task SaveUserRatings(CiderListApiModel ciderListApiModel);
        Task<List<int>> GetCiderWishList();
        /// <summary>
        /// Takes the target wishlist state as a bool rather than toggling, matching
        /// IDataRepository.SetWishlistState.
        /// </summary>
        Task UpdateCiderWishList(int ciderId, bool toState);
        Task<List<int>> GetCiderRecommendedList();
        Task<List<TopRatedList>> GetCiderTopRatedList();
        Task<List<CiderRatingListEntryModel>> GetUserRatedList();
        Task InsertCiders(IEnumerable<CiderListEntryModel> ciders);
        Task InsertOrUpdateCiders(IEnumerable<CiderListEntryModel> ciders);
        Task<int> CiderCount();
        Task<CiderListEntryModel> GetCider(int id);
        Task InsertNewCider(CiderListEntryModel ciderListEntry);
        Task UpdateUserRating(int ciderId, int rating);
        Task DeleteCider(int ciderId);
        Task ClearCiderTable();

        // cideries
        Task<LocationMetadataApiModel> GetLocationMetadata();
        Task<DateTime> GetLastServerCideryUpdateTime();
        Task<string> GetCideryInfoTemplate();
        Task SaveCideryMetadata(CideryListApiModel cideryListApiModel);

        Task ClearCideryTable();

        Task InsertCideries(IEnumerable<CideryListEntryModel> cideries);
        Task InsertOrUpdateCideries(IEnumerable<CideryListEntryModel> cideries);
        Task<int> CideryCount();
        Task<CideryListEntryModel> GetCidery(int id);
        Task InsertNewCidery(CideryListEntryModel cideryListEntry);
        /// <summary>
        /// Cideries can be updated in place; the cider side has no matching call, only
        /// UpdateUserRating.
        /// </summary>
        Task UpdateCidery(CideryListEntryModel cideryListEntry);
        Task DeleteCidery(int cideryId);

        Task<List<CideryListEntryModel>> FilterCideryList(String[] searchTerms);
        Task<List<CiderListEntryModel>> FilterCiderList(String[] searchTerms);
    }
}
