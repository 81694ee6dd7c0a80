/*
 * Declares the single data contract the app talks to: it holds the signed-in user, the
 * notifications list and the current location. It also offers calls for ciders, cideries, ratings,
 * reviews, taste menus, activity feeds, locations, online retailers and support requests. Nearly
 * all server work is Task-based, with many results wrapped in CEStatus<T>, while a few lists come
 * back synchronously as BaseObservableCollection. Many calls take a WebApiLinkModel or url string
 * rather than an id, so a caller must already hold that link before calling. Two events report
 * notification-count and leader board changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.Interfaces
{
    public interface IDataRepository
    {
        /// <summary>
        /// ILoginManager declares its own User CurrentUser too; neither contract says the two
        /// return the same object.
        /// </summary>
        ILoginManager GetLoginMgr();

        string CiderInfoUrlTemplate { get; }
        string CiderReviewsUrlTemplate { get; }
        string CideryInfoUrlTemplate { get; }

        /// <summary>
        /// Carries only an int; the Notifications collection next to it is a separate
        /// ObservableCollection whose own change events fire when its items change.
        /// </summary>
        event Action<int> NotificationCountChanged;
        User CurrentUser { get; }
        ObservableCollection<NotificationModel> Notifications { get; }

        Task<bool> SetCurrentUserRaterLevelAsync(int toLevel);
        Task<CEStatus<PublicProfile>> GetPublicProfileAsync(WebApiLinkModel profileLink);
        /// <summary>
        /// userId defaults to 0 for callers that know only the name; the result is a plain
        /// List&lt;Leader&gt; rather than a CEStatus.
        /// </summary>
        Task<List<Leader>> FollowOrUnfollowUserByNameAsync(bool follow, string user, int userId = 0);
        Task<LoginResult> UpdateUserVerificationModel();
        Task<bool> FollowOrUnfollowCideryAsync(Cidery cidery, bool follow);
        Task<bool> LikeOrUnlikeCideryAsync(Cidery cidery, bool like);
        /// <summary>
        /// awaitServerResponse defaults to true. Defaults declared here are compiled into every
        /// call made through IDataRepository, so changing one changes those callers even if an
        /// implementation declares another default; the same holds for every optional parameter in
        /// this interface.
        /// </summary>
        Task<CEReturnCode> UpdateUserAccountAsync(WebApiLinkModel link, AccountUpdateModel model, PublicProfile profile, bool awaitServerResponse = true);
        Task<LoginResult> RevalidateUserWithCachedToken();
        Task<CEStatus<IEnumerable<string>>> GetDefaultProfileImageOptions();
        Task SetProfilePictureToDefault(string defaultPictureUrl);
        Task UploadNewProfileImage(byte[] image);

        void StartBackgroundListRefresh();

        Task<bool> IsCiderListAvailable(bool forceDownload = false);
        Task<CEStatus<IEnumerable<Cider>>> GetFilteredListOfCidersAsync(string[] searchTerms);
        /// <summary>
        /// Returns without awaiting, as do the private menu, wishlist, recommended and user-rated
        /// list getters below, unlike most other lists here.
        /// </summary>
        BaseObservableCollection<TopRatedViewModel> GetTopRatedCiders();
        Task<Cider> GetCider(int ciderId);
        Task<BaseObservableCollection<Cider>> GetCiderList(List<int> ciderIds);
        Task<CEStatus<Cider>> AddCider(Cidery cidery, MoreCideryInfoObject cideryDetails, EditCiderModel ciderModel);
        /// <summary>
        /// The success value is a pair: Item1 is a string, Item2 the MoreCiderDetails.
        /// </summary>
        Task<CEStatus<Tuple<string, MoreCiderDetails>>> EditCider(WebApiLinkModel editLink, EditCiderModel ciderModel);
        Task<CEStatus<string>> MergeCider(int survivorId, int mergeId);
        Task<MoreCiderDetails> GetMoreCiderDetails(string fromInfoString, Cider cider);
        Task<List<ImageCider>> GetMoreImages(string url);
        Task SetDefaultCiderImage(Cider cider, ImageCider img);

        BaseObservableCollection<Cider> GetPrivateDefaultCiderMenu();
        Task<BaseObservableCollection<Cider>> GetListOfCiderTastePropertySearch(string query);
        /// <summary>
        /// Synchronous and returns a bool, while the wishlist setter below is async and takes the
        /// wanted state and the link explicitly.
        /// </summary>
        bool AddToOrRemoveFromDefaultMenuList(Cider cider);
        BaseObservableCollection<Cider> GetCiderWishlist();
        Task SetWishlistState(Cider cider, bool toState, WebApiLinkModel wishlistUrl);
        BaseObservableCollection<Cider> GetRecommendedCiderList();
        /// <summary>
        /// FeedbackKind.None is 0, the value a FeedbackKind field holds until set.
        /// </summary>
        Task SendRecommendationFeedback(FeedbackKind kind, string feedbackUrl);

        Task<CiderCategoryMetaData> GetCiderCategoryMetadataAsync(bool forceReload = false);
        Task<CiderTasteMetaData> GetTastePropertyMetadataAsync(bool forceReload = false);
        string GetDescriptionForTasteLevel(int propId, int level);

        IEnumerable<CountryInfoModel> GetCountryList();
        StatesInCountryInfoModel GetStatesForCountry(int countryId);
        string GetCountryName(int countyId);
        Task<IEnumerable<CiderTasteSearchMetadata>> GetTasteSearchMetadata();
 
        Task<bool> IsCideryListAvailable(bool forceDownload = false);
        Task<CEStatus<IEnumerable<Cidery>>> GetFilteredListOfCideriesAsync(string[] searchTerms);
        Task<IObservableCollection<Cidery>> SearchCideriesByState(int countryId, string state);

        Task<Cidery> GetCidery(int cideryId);
        Task<Cidery> GetCideryNoLoad(int cideryId);

        Task<MoreCideryInfoObject> GetMoreCideryDetails(string fromInfoString, int cideryId);
        Task<CEStatus<Cidery>> AddCidery(EditCideryModel editInfo);
        Task<CEStatus<Cidery>> EditCidery(EditCideryModel editInfo);
        Task<CEStatus<string>> MergeCidery(int survivorId, int mergeId);

        Task RegisterOnlineStoreClickAsync(int clickedObjectId, bool isCidery, bool isShippingBusinessClick);
       
        /// <summary>
        /// Takes CiderListEntryModel, the same entry type ILocalDatabase stores and returns, and
        /// yields Cider objects.
        /// </summary>
        Task<IObservableCollection<Cider>> ToCiderList(List<CiderListEntryModel> basicInfoList);
        Task<IObservableCollection<IDisplayCider>> GetOthersCiders(CiderRatingListEntryModel[] ciderRatingListEntries);
        Task<CEStatus<List<TasteMenu>>> GetTasteMenuListAsync();
        Task<TasteMenuDetailsObject> GetTasteMenuDetailsAsync(string urlTasteMenuDetails);
        Task<TasteMenuDetailsObject> GetQRCodeTasteMenuAsync(string urlQRCode);
        Task RegisterMenuClickThru(WebApiLinkModel itemLink);
        Task<string> PostReview(string review, ILocationCheckIn tagLocation, WebApiLinkModel newReviewLink);
        Task<string> UpdateCiderReview(string review, ILocationCheckIn tagLocation, bool overrideLoc, WebApiLinkModel editLink);
        /// <summary>
        /// Two overloads: by review and cider ids, or by a Review object; both yield
        /// CEStatus&lt;int&gt;.
        /// </summary>
        Task<CEStatus<int>> LogReviewVote(bool upVote, int reviewId, int ciderId);
        Task<CEStatus<int>> LogReviewVote(bool upVote, Review rev);
        
        BaseObservableCollection<IDisplayCider> GetListOfUserRatedCiders();
        Task<CEStatus<SetRatingJsonResponse>> SetRating(Cider cider, int rating, WebApiLinkModel urlSetRating, int menuId=0);    
        /// <summary>
        /// Like SetRating, but keyed by a taste property id instead of a Cider; menuId also
        /// defaults to 0.
        /// </summary>
        Task<CEStatus<SetRatingJsonResponse>> SetTasteRating(int propID, int rating, WebApiLinkModel urlSetRating, int menuId=0);
        Task UploadImage(MoreCiderDetails ciderDetails, byte[] image);

        event Action<LeaderBoard> OnLeaderBoardUpdate;
        /// <summary>
        /// Four positional bools; name them at call sites, since swapped arguments still compile.
        /// </summary>
        Task<BaseObservableCollection<RecentActivity>> GetRecentActivityFeed(bool refresh, bool getEarlierFeed, bool forceReload, bool refreshLeaderBoard);
        List<FeaturedActivity> GetFeaturedActivityFeed();
        Task<LeaderBoard> GetLeaderBoard();

        Task<CEStatus<EditReponseModel>> AddOnlineRetailBusiness(OnlineRetailerEditApiModel editApiModel);
        Task<CEStatus<EditReponseModel>> EditOnlineRetailBusiness(string retailerId, OnlineRetailerEditApiModel editApiModel);
        Task<CEStatus<HashSet<int>>> GetCountriesWithOnlineRetailBusinesses();

        Task<CEStatus<List<FAQEntryModel>>> GetFAQEntries();
        Task SubmitIssueReportRequest(IssueReportModel model);
        Task SubmitContactRequest(ContactRequestModel model);
        void ReportException(string name, Exception ex, ErrorSeverity severity = ErrorSeverity.Error, string key = null, string value = null);
        /// <summary>
        /// Use this overload to attach several key/value pairs; its severity has no default, unlike
        /// the one above, which defaults to ErrorSeverity.Error and takes at most one pair.
        /// </summary>
        void ReportException(string name, Exception ex, ErrorSeverity severity, Dictionary<string,string> keyValues);

        Task<string> DeleteAsync(WebApiLinkModel deleteLink);

        List<ILocationCheckIn> GetLatestLocationListFromServer();
        Task<LocationLists> GetListOfLocationsNearMe(int dist);
        Task<CEStatus<Location>> GetLocationDetails(string url);
        /// <summary>
        /// Overload of the one above that looks a location up by an online retailer id instead of a
        /// url.
        /// </summary>
        Task<CEStatus<Location>> GetLocationDetails(int onlineRetailerId);
        Task<CEStatus<List<RetailerApiModel>>> GetAllOnlineRetailers();
        Task<LocationLists> GetListOfLocationsByName(string name, string city, string state, int countryId);
        Task ForceLocationListRefresh();
        /// <summary>
        /// Synchronous and void; cider defaults to null, so a location can be set without one.
        /// </summary>
        void SetLocation(ILocationCheckIn loc, Cider cider = null);
        Location GetCurrentLocation();
        Task<LocationAddressModel> GetCurrentLocationAddressInfo();
        FeaturedActivity GetCurrentEvent();
        Task<CEStatus<FeaturedActivity>> GetEvent(string url);
        Coordinates GetCurrentPosition();
        bool IsCheckedIntoEvent(FeaturedActivity tastingEvent);
        bool CanRetrieveLocationsNearMe();
        Task<CEStatus<Location>> AddNewLocation(LocationBaseModel model);
        /// <summary>
        /// The result pairs cideries (Item1) with online retailers (Item2) for a country id and a
        /// state string.
        /// </summary>
        Task<CEStatus<Tuple<List<Cidery>, List<RetailerApiModel>>>> GetListOfCideriesThatShipToLocation(int countryId, string usState);
        
    }
}
