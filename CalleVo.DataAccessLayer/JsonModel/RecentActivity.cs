/*
 * Holds one activity feed item as deserialized from the API and adds display-only properties
 * computed from it. The JsonIgnore members are never read from or written to JSON; they derive
 * text, icons and flags from Kind, ImageURL, UserScore and AtLocation. ReviewUpvote is the only
 * member here that raises change notifications, and it also refreshes LikeIcon. GetUserProfile
 * follows UserLink through the supplied repository and rewraps the outcome.
 */
namespace CalleVo.DataAccessLayer.JsonModel
{
    using System;

    /// <summary>
    /// Type definitions for Activity Feed API JSON responses.
    /// </summary>
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using CalleVo.DataAccessLayer.Infrastructure;
    using CalleVo.DataAccessLayer.Interfaces;
    using CalleVo.DataAccessLayer.PublicModel;

    /// <summary>
    /// A single activity feed notification from the API.
    /// </summary>
    public class RecentActivity : ViewModelBase, IListGroup
    {
        /// <summary>
        /// Aliases reuse existing values, so an item whose Kind is 8 compares equal to
        /// CiderCheckin, CreatedBeverage and NewEvent alike, and every check below against one of
        /// them matches all of them.
        /// </summary>
        public enum ActivityKind
        {
            NewCider = 0,
            NewReview = 1,
            FirstRating = 2,
            NewTopRated = 5,
            FirstRatePlusReview = 6,
            UpdatedReview = 7,
            CiderCheckin = 8,
            HasNewRev = NewReview, AddedToTopRatedList = NewTopRated, CreatedBeverage = CiderCheckin, NewEvent = CiderCheckin
        };

        public int Id { set; get; }
        public ActivityKind Kind { set; get; }
        public string ImageURL { set; get; }
        public int CiderId { set; get; }
        public int CideryId { set; get; }
        public string CideryName { set; get; }
        public string CiderName { set; get; }
        public int ReviewId { set; get; }
        public int UserId { set; get; }
        public string UserName { set; get; }
        public int UserScore { set; get; }
        public string UserProfilePic { set; get; }
        public WebApiLinkModel UserLink { get; set; }
        public string Description { set; get; }
        public string AtLocation { set; get; }
        public WebApiLinkModel AtEventLink { set; get; }
        public WebApiLinkModel AtLocationLink { get; set; }

        [JsonIgnore]
        public bool IsFollowedActivity { set; get; }

        [JsonIgnore]
        public bool HasReviewText
        {
            get
            {
                // True for values 1, 6 and 7; FirstRating alone carries no review text.
                return (Kind == ActivityKind.NewReview || Kind == ActivityKind.UpdatedReview) 
                    || (Kind == ActivityKind.FirstRatePlusReview); 
            }
        }

        private bool _reviewUpVote;
        [JsonIgnore]
        public bool ReviewUpvote
        {
            get { return _reviewUpVote; }
            set
            {
                // LikeIcon has no setter of its own, so a binding to it only refreshes because
                // this extra notification is raised when the stored value actually changes.
                if (SetMonitoredProperty(ref _reviewUpVote, value))
                {
                    OnPropertyChanged("LikeIcon");
                } 
            }
        }

        [JsonIgnore]
        public string LikeIcon { get { return ReviewUpvote ? "thumbs4full.png" : "thumbs4.png"; } }

        [JsonIgnore]
        public string DisplayScore
        {
            get
            {
                var readableDesc = "";
                // Zero or negative scores produce an empty string; a score of 42 produces " (42)".
                if (UserScore > 0)
                {
                    readableDesc = " (" + UserScore.ToString() + ")";
                }
                return readableDesc;
            }
        }

        [JsonIgnore]
        public string BriefDescription
        {
            get
            {
                var s = "";
                // Kinds with no branch, such as NewTopRated, yield an empty string, and
                // FirstRating and FirstRatePlusReview share one phrase.
                if (Kind == ActivityKind.NewCider)
                    s = " added a new cider";
                else if (Kind == ActivityKind.NewReview)
                    s = " wrote a review about";
                else if (Kind == ActivityKind.FirstRating
                    || Kind == ActivityKind.FirstRatePlusReview)
                    s = " was the first to rate";
                else if (Kind == ActivityKind.UpdatedReview)
                    s = " updated their review";
                else if (Kind == ActivityKind.CiderCheckin)
                    s = " checked in ";
                return s;
            }
        }

        string _iconSource;

        [JsonIgnore]
        public string IconSource
        {
            get
            {
                // The choice is made once and cached, so changing ImageURL after the first read
                // does not change the icon.
                if (_iconSource == null)
                {
                    if (!string.IsNullOrWhiteSpace(ImageURL) && ImageURL.Contains("https://") && !ImageURL.Contains("/ciderpintsq.png"))
                        _iconSource = ImageURL;
                    else
                        _iconSource = "ciderpint.png";
                }
                return _iconSource;
            }
        }

        [JsonIgnore]
        public string ActivityLocationString
        {
            get
            {
                // Check-in items get no location line even when AtLocation is set.
                if (AtLocation != null && Kind != ActivityKind.CiderCheckin)
                    return "Found at " + AtLocation;
                else
                    return "";
            }
        }

        /// <summary>
        /// Used to get the profile info associated with the activity
        /// </summary>
        /// <param name="data"></param>
        /// <returns>on success a PublicProfile is created</returns>
        public async Task<CEStatus<PublicProfile>> GetUserProfile(IDataRepository data)
        {
            var result = new CEStatus<PublicProfile>();
            // ConfigureAwait(false) lets the rest of this method run off the caller's context, so
            // the caller must marshal back before touching UI state.
            var getResult = await data.GetPublicProfileAsync(this.UserLink).ConfigureAwait(false);
            if (getResult.Succeeded)
            {
                // Success copies the profile across; failure copies only the error code and
                // message, leaving Result unset.
                result.Succeeded = true;
                result.Result = getResult.Result;
            }
            else
            {
                result.ErrorCode = getResult.ErrorCode;
                result.ErrorMessage = getResult.ErrorMessage;
            }
            return result;
        }
    }
}
