/*
 * Wraps one cider for the pages. The list entry supplies its identity and ratings; a
 * MoreCiderDetails object supplies everything else and is fetched through the repository on first
 * need, then cached. Both inner objects' PropertyChanged events are forwarded, with the entry's
 * names mapped to the Cider properties computed from them. Swapping in new details raises every
 * detail-backed property at once. Each action first calls GetDetailsAsync to get the link it needs
 * and then calls the repository with that link; several of them reload the details afterwards so
 * the cache matches the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    /// <summary>
    /// A cider: its list entry (BasicInfo), plus the details loaded on demand. The per-cider calls go through the
    /// repository with the links of the details. Changes of the entry and of the details are re-raised.
    /// </summary>
    public class Cider : ViewModelBase, IDisplayCider, IComparable, ICachedListElem, IListGroup
    {
        private IDataRepository _repo;
        private CiderListEntryModel _basicInfo;
        private MoreCiderDetails _details;
        private string _iconUrl;
        private bool _isInPrivateMenu;
        private bool _ceRecommends;
        private DateTime _whenRated;

        // The properties that come from the details, raised when the details arrive
        private static readonly string[] DetailProperties = {
            nameof(ABV), nameof(Category), nameof(CategoryDetails), nameof(Organic), nameof(Sulfites), nameof(Gluten), nameof(Availability),
            nameof(JuiceSource), nameof(Sweetener), nameof(Artificial), nameof(CideryReportedSweetness), nameof(IsRetired), nameof(KCalPerServing),
            nameof(ServingSize), nameof(ServingSizeUnits), nameof(SugarGramsPerServing), nameof(AvgTaste), nameof(Reviews), nameof(RatingsByOthers), nameof(IconUrl) };

        /// <summary>
        /// BasicInfo is set through its setter so the change handler is hooked from the start. A
        /// null entry would make the id and name properties throw.
        /// </summary>
        public Cider(CiderListEntryModel basicInfo, IDataRepository repo)
        {
            _repo = repo;
            BasicInfo = basicInfo;
        }

        public CiderListEntryModel BasicInfo
        {
            get => _basicInfo;
            private set
            {
                // Unhooks the old entry before hooking the new one, so a replaced entry can no
                // longer raise events on this Cider. Assigning the same entry again changes
                // nothing.
                if (_basicInfo != null && _basicInfo != value)
                    _basicInfo.PropertyChanged -= BasicInfoPropertyChangedHandler;
                if (value != null && _basicInfo != value)
                    value.PropertyChanged += BasicInfoPropertyChangedHandler;
                _basicInfo = value;
            }
        }

        /// <summary>
        /// Maps entry property names onto the Cider properties computed from them. For example, a
        /// UserLike change from 0 to 4 raises IsRatedByUser, UnratedByUser, Rating and
        /// TextDisplayRating, because the shown rating switches from the average to the user's own.
        /// Any name not listed is forwarded unchanged.
        /// </summary>
        private void BasicInfoPropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            // Tagline maps to TagLine, whose casing differs, and Status maps to IsRetired, which
            // reads it. AvgLike affects only Rating.
            if (args.PropertyName == nameof(CiderListEntryModel.UserLike))
                PropertyChangedHandler(sender, args, new List<string>() { nameof(IsRatedByUser), nameof(UnratedByUser), nameof(Rating), nameof(TextDisplayRating) });
            else if (args.PropertyName == nameof(CiderListEntryModel.AvgLike))
                PropertyChangedHandler(sender, args, new List<string>() { nameof(Rating) });
            else if (args.PropertyName == nameof(CiderListEntryModel.Tagline))
                PropertyChangedHandler(nameof(TagLine));
            else if (args.PropertyName == nameof(CiderListEntryModel.Status))
                PropertyChangedHandler(nameof(IsRetired));
            else
                PropertyChangedHandler(sender, args);
        }

        /// <summary>
        /// Uses the same unhook-then-hook order as BasicInfo. Every assignment, including the null
        /// from ClearCachedDetails, raises all DetailProperties, so bound views re-read either the
        /// new values or the defaults.
        /// </summary>
        private MoreCiderDetails Details
        {
            get => _details;
            set
            {
                if (_details != null && _details != value)
                    _details.PropertyChanged -= PropertyChangedHandler;
                if (value != null && _details != value)
                    value.PropertyChanged += PropertyChangedHandler;
                _details = value;
                foreach (var name in DetailProperties)
                    OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// The next GetDetailsAsync call fetches again; until then the detail properties return
        /// their defaults.
        /// </summary>
        public void ClearCachedDetails()
        {
            Details = null;
        }

        public int CiderId => BasicInfo.Id;
        int ICachedListElem.Id => BasicInfo.Id;
        public string Name => BasicInfo.Name;
        public int CideryId => BasicInfo.CideryId;
        public string CideryName => BasicInfo.CideryName;
        public string TagLine => BasicInfo.Tagline;
        public decimal UserLike => BasicInfo.UserLike;
        public decimal AvgLike => BasicInfo.AvgLike;
        /// <summary>
        /// A UserLike of 0 means unrated. For example, UserLike 0 with AvgLike 3.7 gives Rating 3.7
        /// and "Average Rating", while UserLike 4 gives 4 and "Your Rating".
        /// </summary>
        public bool IsRatedByUser => BasicInfo.UserLike > 0;
        public bool UnratedByUser => !IsRatedByUser;
        public decimal Rating => IsRatedByUser ? UserLike : AvgLike;
        public string TextDisplayRating => IsRatedByUser ? "Your Rating" : "Average Rating";

        public bool IsInPrivateMenu
        {
            get => _isInPrivateMenu;
            set => SetMonitoredProperty(ref _isInPrivateMenu, value);
        }

        // Cider Expert recommends it to the user
        public bool CERecommends
        {
            get => _ceRecommends;
            set => SetMonitoredProperty(ref _ceRecommends, value);
        }

        public DateTime WhenRated
        {
            get => _whenRated;
            set => SetMonitoredProperty(ref _whenRated, value);
        }

        /// <summary>
        /// The getter prefers the details' IconUrl and falls back to _iconUrl when there are no
        /// details or their icon is null. The setter stores the value in both places, so it
        /// survives ClearCachedDetails, and the change is raised once either way.
        /// </summary>
        public string IconUrl
        {
            get => _details?.IconUrl ?? _iconUrl;
            set
            {
                _iconUrl = value;
                if (_details != null)
                    _details.IconUrl = value;   // raises IconUrl through the details
                else
                    OnPropertyChanged(nameof(IconUrl));
            }
        }

        // From the details (default values until they are loaded)
        public decimal ABV => _details?.ABV ?? 0m;
        public int Category => _details?.Category ?? 0;
        public string CategoryDetails => _details?.CategoryDetails;
        public OrganicKind Organic => _details?.Organic ?? OrganicKind.Unknown;
        public SulfiteKind Sulfites => _details?.Sulfites ?? SulfiteKind.Unknown;
        public GlutenKind Gluten => _details?.Gluten ?? GlutenKind.Unknown;
        public AvailabilityKind Availability => _details?.Availability ?? AvailabilityKind.Unknown;
        public JuiceSourceKind JuiceSource => _details?.JuiceSource ?? JuiceSourceKind.Unknown;
        public SweetenerKind Sweetener => _details?.Sweetener ?? SweetenerKind.Unknown;
        public ArtificialIngredientKind Artificial => _details?.Artificial ?? ArtificialIngredientKind.Unknown;
        public SweetnessKind CideryReportedSweetness => _details?.CideryReportedSweetness ?? SweetnessKind.Unknown;
        /// <summary>
        /// A cider counts as retired when either the entry's Status is 1 or the loaded details say
        /// so; with no details, only Status counts.
        /// </summary>
        public bool IsRetired => BasicInfo.Status == 1 || (_details?.IsRetired ?? false);
        /// <summary>
        /// A calorie value of zero or less becomes null, so it looks the same as having no details
        /// at all.
        /// </summary>
        public int? KCalPerServing => _details != null && _details.KCalPerServing > 0 ? _details.KCalPerServing : (int?)null;
        public decimal ServingSize => _details?.ServingSize ?? 0m;
        public string ServingSizeUnits => _details?.ServingSizeUnits;
        public decimal? SugarGramsPerServing => _details?.SugarGramsPerServing;
        public AvgTaste AvgTaste => _details?.AvgTaste;
        public List<Review> Reviews => _details?.ReviewList;
        public List<RatingByOtherApiModel> RatingsByOthers => _details?.RatingsByOthers;

        // Set by GetCideryAsync
        public Cidery Cidery { get; private set; }

        /// <summary>
        /// Orders ciders by name, ignoring case under the current culture, and then by id, so two
        /// ciders with the same name still sort in a fixed order. Any other object is compared by
        /// name against its ToString(), and a null obj compares as a null string.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Cider b)
            {
                int cmp = string.Compare(Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
                if (cmp != 0)
                    return cmp;
                return CiderId.CompareTo(b.CiderId);
            }
            else
                return string.Compare(Name, obj?.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        public async Task<MoreCiderDetails> GetDetailsAsync(string fromInfoString, bool forceReload = false)
        {
            // Builds a single empty details object and keeps it, so later calls return that same
            // object. Its links are null, so actions that need a link, such as UpdateStarRating,
            // report failure.
            if (CiderId == 0)   // a cider being added: the service knows nothing of it yet
                return _details ?? (Details = new MoreCiderDetails());
            // A failed fetch returns null and leaves the old details in place. A forced reload
            // that fails therefore returns the cached copy, which may itself be null.
            if (_details == null || forceReload)
            {
                var details = await _repo.GetMoreCiderDetails(fromInfoString, this).ConfigureAwait(false);
                if (details != null)
                {
                    // Fills in this cider's Name on each review that has no CiderName and keeps
                    // any name already set.
                    if (details.ReviewList != null)
                    {
                        foreach (var r in details.ReviewList)
                            r.CiderName = r.CiderName ?? Name;
                    }
                    Details = details;
                }
            }
            return _details;
        }

        public MoreCiderDetails GetDetailsNoLoad()
        {
            return _details;
        }

        /// <summary>
        /// The cidery is fetched once by CideryId and kept. A null result is not kept, so the next
        /// call asks again.
        /// </summary>
        public async Task<Cidery> GetCideryAsync()
        {
            if (Cidery == null)
                Cidery = await _repo.GetCidery(CideryId).ConfigureAwait(false);
            return Cidery;
        }

        // The reviews, fresh from the service
        public async Task<List<Review>> GetReviewsAsync()
        {
            // Forces a reload so the list includes reviews added since the details were cached.
            // When nothing can be loaded, it returns an empty list rather than null.
            await GetDetailsAsync(nameof(GetReviewsAsync), forceReload: true).ConfigureAwait(false);
            return Reviews ?? new List<Review>();
        }

        public async Task<List<RatingByOtherApiModel>> GetOthersRatingsAsync()
        {
            await GetDetailsAsync(nameof(GetOthersRatingsAsync)).ConfigureAwait(false);
            return RatingsByOthers ?? new List<RatingByOtherApiModel>();
        }

        public async Task<List<ImageCider>> AdditionalImagesAsync()
        {
            var details = await GetDetailsAsync(nameof(AdditionalImagesAsync)).ConfigureAwait(false);
            // Returns an empty list when there are no details, no image-list link, or a null
            // answer from the repository.
            if (details?.ImageList == null)
                return new List<ImageCider>();
            return await _repo.GetMoreImages(details.ImageList.Link).ConfigureAwait(false) ?? new List<ImageCider>();
        }

        // Returns the cider's link for sharing
        public async Task<string> AddReview(string review, ILocationCheckIn tagLocation)
        {
            var details = await GetDetailsAsync(nameof(AddReview)).ConfigureAwait(false);
            // The other actions return quietly when details are missing, but this one throws,
            // because the review needs the NewReview link.
            if (details == null)
                throw new Exception("AddReview: the details of cider " + CiderId.ToString() + " could not be loaded");
            string link = await _repo.PostReview(review, tagLocation, details.NewReview).ConfigureAwait(false);
            await GetDetailsAsync(nameof(AddReview), forceReload: true).ConfigureAwait(false);
            return link;
        }

        public async Task<string> EditReview(string review, ILocationCheckIn tagLocation, bool overrideLoc, WebApiLinkModel editLink, int reviewerId)
        {
            string link = await _repo.UpdateCiderReview(review, tagLocation, overrideLoc, editLink).ConfigureAwait(false);
            // Patches the cached review text at once and then reloads; if the reload fails, the
            // patched text stays.
            var existing = Reviews?.FirstOrDefault(r => r.ReviewerId == reviewerId);
            if (existing != null)
                existing.ReviewText = review;
            await GetDetailsAsync(nameof(EditReview), forceReload: true).ConfigureAwait(false);
            return link;
        }

        public async Task DeleteReview(WebApiLinkModel deleteLink, int reviewerId)
        {
            await _repo.DeleteAsync(deleteLink).ConfigureAwait(false);
            // Removes the reviewer's review from the cached list in place and raises Reviews, with
            // no reload. A reviewer with no cached review changes nothing locally.
            var existing = Reviews?.FirstOrDefault(r => r.ReviewerId == reviewerId);
            if (existing != null)
            {
                Reviews.Remove(existing);
                OnPropertyChanged(nameof(Reviews));
            }
        }

        /// <summary>
        /// Success stays false unless the service reports success. On success, the entry's UserLike
        /// and AvgLike change, which raises the rating properties through the entry handler, and
        /// the star rating is also written into the taste lists.
        /// </summary>
        public async Task<SetRatingResult> UpdateStarRating(int rating)
        {
            var details = await GetDetailsAsync(nameof(UpdateStarRating)).ConfigureAwait(false);
            var result = new SetRatingResult() { Success = false };
            if (details?.SetUserRating == null)
                return result;
            var response = await _repo.SetRating(this, rating, details.SetUserRating).ConfigureAwait(false);
            // A failed call or an empty result leaves every field at its default. A call that
            // completes but reports success false still copies the average and the count.
            if (response.Succeeded && response.Result != null)
            {
                result.Success = response.Result.success;
                result.NewRatingAvg = response.Result.newAverage;
                result.UserRatedCiderCount = response.Result.NumberOfUserRatedCiders;
                if (result.Success)
                {
                    BasicInfo.UserLike = rating;
                    BasicInfo.AvgLike = response.Result.newAverage;
                    WhenRated = DateTime.Now;
                    SetTasteRatings(CiderTasteInfo.StarRatingPropId, rating, response.Result);
                }
            }
            return result;
        }

        // Returns success, then the new average and user ratings of the property
        public async Task<Tuple<bool, Ratings, Ratings>> UpdateTasteRating(int propId, int rating)
        {
            var details = await GetDetailsAsync(nameof(UpdateTasteRating)).ConfigureAwait(false);
            if (details?.SetUserRating == null)
                return new Tuple<bool, Ratings, Ratings>(false, null, null);
            var response = await _repo.SetTasteRating(propId, rating, details.SetUserRating).ConfigureAwait(false);
            if (!response.Succeeded || response.Result == null || !response.Result.success)
                return new Tuple<bool, Ratings, Ratings>(false, null, null);
            var updated = SetTasteRatings(propId, rating, response.Result);
            return new Tuple<bool, Ratings, Ratings>(true, updated.Item1, updated.Item2);
        }

        /// <summary>
        /// Writes the new average, both descriptions and the user's value into the details' taste
        /// lists. For example, propId 5 with rating 3 and a response carrying newAverage 2.8 sets
        /// the average entry to 2.8 and the user entry to 3.
        /// </summary>
        private Tuple<Ratings, Ratings> SetTasteRatings(int propId, int rating, SetRatingJsonResponse response)
        {
            var avg = FindOrAddRating(_details?.AvgTaste?.Ratings, propId);
            var user = FindOrAddRating(_details?.UserTaste?.Ratings, propId);
            avg.Rating = response.newAverage;
            avg.RatingDesc = response.newDesc;
            user.Rating = rating;
            user.RatingDesc = response.newUserDesc;
            return new Tuple<Ratings, Ratings>(avg, user);
        }

        /// <summary>
        /// Returns the matching entry or a new one. The new entry is added only when the list
        /// exists; with no list, the caller still gets an object to fill, but it is stored nowhere.
        /// </summary>
        private static Ratings FindOrAddRating(List<Ratings> ratings, int propId)
        {
            var r = ratings?.FirstOrDefault(x => x.PropertyId == propId);
            if (r == null)
            {
                r = new Ratings() { PropertyId = propId };
                ratings?.Add(r);
            }
            return r;
        }

        public async Task SetWishlistFlag(bool toState)
        {
            var details = await GetDetailsAsync(nameof(SetWishlistFlag)).ConfigureAwait(false);
            if (details == null)
                return;
            // IsInWishlist is set only after the repository call finishes, so a call that throws
            // leaves it unchanged.
            await _repo.SetWishlistState(this, toState, details.Wishlist).ConfigureAwait(false);
            details.IsInWishlist = toState;
        }

        public async Task SendRecommendationFeedback(FeedbackKind kind)
        {
            var details = await GetDetailsAsync(nameof(SendRecommendationFeedback)).ConfigureAwait(false);
            if (details == null)
                return;
            await _repo.SendRecommendationFeedback(kind, details.CERecoFeedback.Link).ConfigureAwait(false);
        }

        // Sends the changes; on success the result is the service's message and the cider shows the new details
        public async Task<CEStatus<string>> SubmitEdit(EditCiderModel model)
        {
            var details = await GetDetailsAsync(nameof(SubmitEdit)).ConfigureAwait(false);
            if (details == null)
                return new CEStatus<string>() { Succeeded = false };
            var response = await _repo.EditCider(details.Edit2, model).ConfigureAwait(false);
            // Copies the status, error code, message and exception from the repository answer; the
            // result string is set only on success.
            var result = new CEStatus<string>() { Succeeded = response.Succeeded, ErrorCode = response.ErrorCode, ErrorMessage = response.ErrorMessage, Ex = response.Ex };
            if (response.Succeeded)
            {
                result.Result = response.Result.Item1;
                var newDetails = response.Result.Item2;
                if (newDetails != null)
                {
                    // Keeps the old reviews when the answer carries none, so the page does not
                    // lose them.
                    newDetails.ReviewList = newDetails.ReviewList ?? details.ReviewList;
                    Details = newDetails;
                    // A new non-blank name is also written to the entry, which raises Name through
                    // the handler. When there are no new details, a non-null Name from the request
                    // is used instead.
                    if (!string.IsNullOrWhiteSpace(newDetails.Name))
                        BasicInfo.Name = newDetails.Name;
                }
                else if (model.Name != null)
                    BasicInfo.Name = model.Name;
            }
            return result;
        }
    }
}
