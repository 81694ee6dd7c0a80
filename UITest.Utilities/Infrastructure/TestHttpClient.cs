/*
 * Answers the app's service calls in memory: it implements ICEHttpClient by matching each request
 * URL against known prefixes and building replies from lists of ciders, cideries, places, reviews,
 * users and activity held in fields. The constructor builds the cideries from the cider lists,
 * seeds 110 check-ins and one review into the activity feed, and attaches menus, a tasting room
 * and shipping data. The GET, POST, PUT and DELETE handlers read and change these shared lists, so
 * a change made through one call shows in the replies to later calls. The token is the user name;
 * a GET of the current-user URL sets _user and _publicProfile, which the handlers that act for the
 * user read afterwards. Replies are serialized with Json.NET, and a request that matches no branch
 * throws NotImplementedException or returns a failed status.
 */
using DataAccessLayer;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.JsonModel.Notifications;
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using static CalleVo.DataAccessLayer.Data.FormsCiderRepository;

namespace UITest.Utilities.Infrastructure {
    /// <summary>
    /// Every ICEHttpClient call is routed on its URL alone. Per-instance state lives in instance
    /// fields, so each instance holds its own data. The URL templates, the four named places and
    /// the random generator are static and shared by all instances, so a change to one of those
    /// place objects shows in every instance.
    /// </summary>
    public class TestHttpClient : ICEHttpClient {
        /// <summary>
        /// The users the current user follows. The leaderboard-update POST adds and removes entries
        /// by user name. The profile, leaderboard and badge code, the current-user info and the
        /// cider details all match on each entry's userprofile.TargetId.
        /// </summary>
        private List<Leader> _personalLeaderBoard = new List<Leader>();
        /// <summary>
        /// Ids of deleted ciders, never cleared; the incremental cider list sends all of them as
        /// RemoveFromList on every fetch.
        /// </summary>
        private List<int> _removedCiders = new List<int>();
        /// <summary>
        /// Every activity item in insertion order. The feed handlers sort by Id descending, so the
        /// ids, not the list positions, set both the order and the paging.
        /// </summary>
        private List<RecentActivity> _activityFeed = new List<RecentActivity>();
        /// <summary>
        /// Static and read-only, so the mode is fixed for every instance. When it is true, the
        /// cider list, the rating list and the cidery details use the generated entries in
        /// _manyCiderTestObjects instead of the stock ciders.
        /// </summary>
        private static readonly bool _isTestForManyCiders = false;  // Set to "true" to test a list of many ciders
        /// <summary>
        /// Counts fetches of the first feed page. Even counts (0, 2, 4…) send a fresh set of
        /// featured events, and every fetch after the first adds a new cider, so the feed grows
        /// between refreshes.
        /// </summary>
        int _activityFeedFetchCount = 0;
        /// <summary>
        /// Starts at 99 and is pre-incremented, so the first item gets id 100. The 110 seeded
        /// check-ins take ids 100 to 209, the seeded review 210, and the top-rated item 211.
        /// </summary>
        int _lastActivityId = 99;  // activity ids are never reused, as the feed's paging by id needs
        /// <summary>
        /// Null until the current-user URL is fetched. Handlers that act for the user (merges,
        /// review edits and deletion, cidery follows and likes, new reviews, account edits)
        /// dereference it, so a token check must come before those calls.
        /// </summary>
        private User _user;
        /// <summary>
        /// The current user's profile from the last token check. It is null for the token
        /// "noprofile", in which case the leaderboard leaves the current user out.
        /// </summary>
        private PublicProfile _publicProfile;
        /// <summary>
        /// Registered user names mapped to their e-mail addresses, with names compared without
        /// case. Account creation checks both names and addresses against it, the password reset
        /// looks up addresses, and a rename may not take a name found here.
        /// </summary>
        private Dictionary<string, string> _registeredAccountEmails = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The other users (their reviews are in the ciders' review lists), the badges to earn, what the current user has seen
        // (badges by category, notifications up to a time), the messages to the users and the new ciders of followed cideries
        private List<PublicProfile> _otherUsers = new List<PublicProfile>() {
            new PublicProfile() { UserId = 20, Username = "Dana", Score = 42, CountryId = 1, State = "WA", City = "Seattle", Blog = "https://dana.example/blog", Statement = "Dry ciders from the Northwest.",
                DrunkList = new CiderRatingListEntryModel[] { new CiderRatingListEntryModel() { CiderId = 6, Rating = 5 }, new CiderRatingListEntryModel() { CiderId = 2, Rating = 3 } } },
            new PublicProfile() { UserId = 21, Username = "Alex", Score = 17, CountryId = 2, Statement = "Cidre from Normandy, and pears.",
                DrunkList = new CiderRatingListEntryModel[] { new CiderRatingListEntryModel() { CiderId = 3, Rating = 4 } } },
            new PublicProfile() { UserId = 22, Username = "Sam", Score = 8, CountryId = 1, State = "OR" }
        };
        /// <summary>
        /// Each entry holds a category and then its description. GetBadges indexes its earned flags
        /// in this order (0 joined, 1 wrote a review, 2 follows), so adding or reordering entries
        /// must change that array too.
        /// </summary>
        private static readonly string[][] _badgeKinds = { new[] { "Explorer", "Joined Cider Expert" }, new[] { "Reviewer", "Wrote a review" }, new[] { "Follower", "Follows another Cider Expert" } };
        /// <summary>
        /// Badge categories the current user has been notified of. An account update that carries
        /// NewBadgesSeenAt adds every earned category here, and from then on those badges report
        /// HasBeenNotified.
        /// </summary>
        private HashSet<string> _seenBadges = new HashSet<string>();
        /// <summary>
        /// Sent back as WhenRetrieved with the notifications on each token check. It stays MinValue
        /// until an account update sets NotificationsSeenAt.
        /// </summary>
        private DateTime _notificationsSeenAt = DateTime.MinValue;
        /// <summary>
        /// Four messages, one for each target kind: a cider, a cidery, a place, and none. They are
        /// dated one to four days before construction, and every token check returns all of them.
        /// </summary>
        private List<AdminMessageNotificationModel> _adminMessages = new List<AdminMessageNotificationModel>() {
            new AdminMessageNotificationModel() { Id = 1, CiderId = 6, Message = "Gold won a medal this week", NotificationDateStamp = DateTime.UtcNow.AddDays(-1) },
            new AdminMessageNotificationModel() { Id = 2, CideryId = 3, Message = "Schilling Cider opened a new tap room", NotificationDateStamp = DateTime.UtcNow.AddDays(-2) },
            new AdminMessageNotificationModel() { Id = 3, RetailPlaceId = 123, Message = "Cider week at Schilling Cider House", NotificationDateStamp = DateTime.UtcNow.AddDays(-3) },
            new AdminMessageNotificationModel() { Id = 4, Message = "Welcome to Cider Expert!", NotificationDateStamp = DateTime.UtcNow.AddDays(-4) }
        };
        /// <summary>
        /// AddCider fills it only when the verified user follows the new cider's cidery at that
        /// moment. It is never emptied, so every later token check returns all of its entries.
        /// </summary>
        private List<NewCiderNotificationModel> _newCiderNotifications = new List<NewCiderNotificationModel>();
        /// <summary>
        /// Sent as the user's AccountUpdate link. PutJsonAsync compares the URL to this exact
        /// string to apply profile edits.
        /// </summary>
        private string _accountUpdateLink = _baseUrl + "account/update";
        // Each account's edits by user name, replayed on each token check (a renamed account's old name maps to null: its
        // token is gone); the default profile pictures; the FAQ; the messages and issue reports sent to the service
        private Dictionary<string, List<Action<User, PublicProfile>>> _accountEdits = new Dictionary<string, List<Action<User, PublicProfile>>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Full image URLs built from four names. The profile-picture POST accepts only a value
        /// equal to one of these strings, and the default-images GET returns the whole list.
        /// </summary>
        private List<string> _defaultProfileImages = new[] { "apple", "pear", "barrel", "orchard" }.Select(n => NetworkConstants.UrlBase + "images/avatars/" + n + ".png").ToList();
        /// <summary>
        /// Each entry is question text and a path segment; the FAQ GET turns the segment into a URL
        /// of the form faq/&lt;platform&gt;/&lt;segment&gt;.
        /// </summary>
        private string[][] _faqEntries = { new[] { "How do I rate a cider?", "rate" }, new[] { "Who can see my ratings?", "privacy" }, new[] { "How do I add a missing cider?", "addcider" } };
        /// <summary>
        /// Public so tests can read what was submitted. The contact POST appends each message that
        /// is not blank, fills Username from the token when it is absent, and numbers its reply by
        /// the list's count.
        /// </summary>
        public List<ContactRequestModel> ContactRequests { get; } = new List<ContactRequestModel>();
        /// <summary>
        /// Public for tests. The issue-report POST appends a report only when its ObjectId, or the
        /// cider that id was merged into, is still in the cider list.
        /// </summary>
        public List<IssueReportModel> IssueReports { get; } = new List<IssueReportModel>();
        // Merged ciders' ids and the cider each was merged into: the service redirects the merged one's details there
        // (6221, Farmstead Cider, is the cider the debug page opens)
        private Dictionary<int, int> _mergedCiders = new Dictionary<int, int>() { { 6221, 4 } };
        /// <summary>
        /// Filled only while _isTestForManyCiders is true. The first cider-list fetch generates
        /// 8000 entries, and each later fetch appends one more stock cider not yet in it.
        /// </summary>
        private List<CiderListEntryModel> _manyCiderTestObjects = new List<CiderListEntryModel>();

        /// <summary>
        /// The cider list entries, which supply the ids, names and star ratings sent in the lists.
        /// _moreCiderDetailsTestObject holds a details object with the same Id for each entry.
        /// AddCider, DeleteCider and the name edit change both lists together. Only cider 7 has a
        /// nonzero Status.
        /// </summary>
        private List<CiderListEntryModel> _ciderTestObjects = new List<CiderListEntryModel>() {
            new CiderListEntryModel() { Id = 1, Name = "Blossom Nectar", CideryId = 1, Tagline = "", CideryName = "Tieton Cider Works", AvgLike = 0m, UserLike = 0 },
                new CiderListEntryModel() { Id = 2, Name = "Raspberry Hopped Cider", CideryId = 2, Tagline = "", CideryName = "Eaglemount Wine & Cider", AvgLike = 0m, UserLike = 0 },
                new CiderListEntryModel() { Id = 3, Name = "Precipice Perry Pear Cider", CideryId = 1, Tagline = "", CideryName = "Tieton Cider Works", AvgLike = 0m, UserLike = 0 },
                new CiderListEntryModel() { Id = 4, Name = "Homestead Semisweet Cider", CideryId = 2, Tagline = "", CideryName = "Eaglemount Wine & Cider", AvgLike = 0m, UserLike = 0 },
                new CiderListEntryModel() { Id = 5, Name = "Cyser", CideryId = 2, Tagline = "", CideryName = "Eaglemount Wine & Cider", AvgLike = 0m, UserLike = 0 },
                new CiderListEntryModel() { Id = 6, Name = "Gold", CideryId = 3, Tagline = "", CideryName = "Schilling Cider", AvgLike = 0m, UserLike = 0 },
                new CiderListEntryModel() { Id = 7, Name = "Oak Aged Cider", CideryId = 3, Tagline = "", CideryName = "Schilling Cider", AvgLike = 0m, UserLike = 0, Status = 1 }
        };

        /// <summary>
        /// Public so tests can name ciders. The values follow the Ids of _ciderTestObjects starting
        /// at 1, so a change to either one must be made in the other.
        /// </summary>
        public enum CiderIds {
            BlossomNector = 1, RasperryHopped, PrecipicePerry, HomesteadSemisweet, Cyser, Gold, OakAged
        }

        /// <summary>
        /// Matches the ids 1 to 3 that the constructor gives the three cideries.
        /// </summary>
        public enum CideryIds {
            Tieton = 1, Eaglemont, Schilling
        }

        /// <summary>
        /// The user's ratings sent with the cider lists. CreateUserRatingList adds an entry for
        /// each cider with a positive UserLike that has none yet, and never updates or removes one,
        /// so an entry keeps the Rating it was first given.
        /// </summary>
        private List<CiderRatingListEntryModel> _userRatingTestObjects = new List<CiderRatingListEntryModel>();
        /// <summary>
        /// The full details of each cider. Cidery.TargetId links each one to its cidery, and each
        /// ReviewList starts empty. UserTaste, AvgTaste and the action links are added by
        /// CreateInitialTasteProperties and CreateWebApiForCiderDetails the first time a cider's
        /// details are fetched. MetadataVersion 13 matches _ciderMetaData until AddCiderCategory
        /// raises both.
        /// </summary>
        private List<MoreCiderDetails> _moreCiderDetailsTestObject = new List<MoreCiderDetails>() {
            new MoreCiderDetails() { MetadataVersion = 13, Id = 1, Name = "Blossom Nectar", Cidery = new WebApiLinkModel() { Link = "cidery", TargetId = 1 },
                ABV = 7.0m, Category = 1, Organic = OrganicKind.Organic, Sulfites = SulfiteKind.NoSulfites, CideryReportedSweetness = SweetnessKind.SemiSweet,
                Gluten = GlutenKind.NoGluten, Availability = AvailabilityKind.National, ReviewList = new List<Review>() },
            new MoreCiderDetails() { MetadataVersion = 13, Id = 2, Name = "Raspberry Hopped Cider", Cidery = new WebApiLinkModel() { Link = "cidery", TargetId = 2 },
                ABV = 8.0m, Category = 5, Organic = OrganicKind.Organic, Sulfites = SulfiteKind.NoSulfites,
                CideryReportedSweetness = SweetnessKind.Sweet, Gluten = GlutenKind.NoGluten, Availability = AvailabilityKind.National, ReviewList = new List<Review>() },
            new MoreCiderDetails() { MetadataVersion = 13, Id = 3, Name = "Precipice Perry Pear Cider", Cidery = new WebApiLinkModel() { Link = "cidery", TargetId = 1 },
                ABV = 5.5m, Category = 2, Organic = OrganicKind.PartialOrganic, Sulfites = SulfiteKind.Unknown, CideryReportedSweetness = SweetnessKind.SemiDry, Gluten = GlutenKind.NoGluten, Availability = AvailabilityKind.Regional, ReviewList = new List<Review>() },
            new MoreCiderDetails() { MetadataVersion = 13, Id = 4, Name = "Homestead Semisweet Cider", Cidery = new WebApiLinkModel() { Link = "cidery", TargetId = 2 },
                ABV = 8.0m, Category = 1, Organic = OrganicKind.PartialOrganic, Sulfites = SulfiteKind.Unknown, CideryReportedSweetness = SweetnessKind.SemiSweet, Gluten = GlutenKind.Unknown, Availability = AvailabilityKind.Regional, ReviewList = new List<Review>() },
            new MoreCiderDetails() { MetadataVersion = 13, Id = 5, Name = "Cyser", Cidery = new WebApiLinkModel() { Link = "cidery", TargetId = 2 },
                ABV = 8.0m, Category = 4, Organic = OrganicKind.PartialOrganic, Sulfites = SulfiteKind.Unknown, CideryReportedSweetness = SweetnessKind.SemiSweetSweet, Gluten = GlutenKind.Unknown, Availability = AvailabilityKind.Regional, ReviewList = new List<Review>() },
            new MoreCiderDetails() { MetadataVersion = 13, Id = 6, Name = "Gold", Cidery = new WebApiLinkModel() { Link = "cidery", TargetId = 3 },
                ABV = 5.5m, Category = 4, Organic = OrganicKind.NotOrganic, Sulfites = SulfiteKind.Sulfites, CideryReportedSweetness = SweetnessKind.Sweet, Gluten = GlutenKind.NoGluten, JuiceSource = JuiceSourceKind.OnlyPressed, Availability = AvailabilityKind.Regional, ReviewList = new List<Review>(),
                IconUrl = "https://images.ciderexpert.example/cider/6.jpg" },
            new MoreCiderDetails() { MetadataVersion = 13, Id = 7, Name = "Oak Aged Cider", Cidery = new WebApiLinkModel() { Link = "cidery", TargetId = 3 },
                ABV = 6.5m, Category = 4, Organic = OrganicKind.NotOrganic, Sulfites = SulfiteKind.Sulfites, CideryReportedSweetness = SweetnessKind.Unknown, Gluten = GlutenKind.NoGluten, JuiceSource = JuiceSourceKind.OnlyPressed, Availability = AvailabilityKind.Regional, IsRetired = true, ReviewList = new List<Review>() }
        };

        /// <summary>
        /// Cidery list entries, filled by MakeCideryObject. The cidery-list GET also appends a
        /// cidery with a random name on every call, so the list and the highest id grow with each
        /// fetch.
        /// </summary>
        private List<CideryListEntryModel> _cideryTestObjects = new List<CideryListEntryModel>();

        /// <summary>
        /// Two countries, with a state list only for country 1. MakeCideryObject and the cidery
        /// edit use the state list to map between abbreviations and names; a cidery in a country
        /// without a state list keeps whatever state text it was given.
        /// </summary>
        private LocationMetadataApiModel _locationMetaDataApiModel = new LocationMetadataApiModel() {
            Version = 4,
            Countries = new List<CountryInfoModel>() {
                new CountryInfoModel() { Id = 1, Abbrev="US", Name="United States" },
                new CountryInfoModel() { Id = 2, Abbrev="FR", Name="France" }
            },
            States = new List<StatesInCountryInfoModel>() {
                new StatesInCountryInfoModel() {
                    CountryId=1, StateTerm="State",
                    States = new List<StatesInCountryInfoModel.StateInfo>() {
                        new StatesInCountryInfoModel.StateInfo() { Abbrev="CA", Name="California" },
                        new StatesInCountryInfoModel.StateInfo() { Abbrev="MN", Name="Minnesota" },
                        new StatesInCountryInfoModel.StateInfo() { Abbrev="OR", Name="Oregon" },
                        new StatesInCountryInfoModel.StateInfo() { Abbrev="WA", Name="Washington" }
                    }
                }
            }
        };

        /// <summary>
        /// The taste properties, categories and search options. The metadata GET adds level
        /// descriptions to the properties, and the rating PUT reads them, so it needs that fetch
        /// first. SearchByTaste maps a Category search option to a category by exact name, so the
        /// option text must equal a category's Name.
        /// </summary>
        private CiderMetadata _ciderMetaData = new CiderMetadata() {
            Version = 13, Properties = new List<CiderTasteInfo>() {
                new CiderTasteInfo(){ DisplayOrder = 1, Name = "Fruit Aroma", PropertyId = 11,
                    ShortDesc = "How strongly the fruit aroma (nose) comes through", MinValue = 1m, MaxValue = 5m, RaterLevel = 1, LongDesc = "" },
                new CiderTasteInfo(){ DisplayOrder = 2, Name = "Sweetness", PropertyId = 9, ShortDesc = "From dry to very sweet", MinValue = 1m,
                    MaxValue = 5m, RaterLevel = 1, LongDesc = "The way that you perceive sweetness." },
                new CiderTasteInfo(){ DisplayOrder = 3, Name = "Tartness", PropertyId = 4, ShortDesc = "An initial sharp, biting taste",
                    MinValue = 1m, MaxValue = 5m, RaterLevel = 2,
                    LongDesc = "This taste is primarily from the malic acid in 'sharp' traditional cider apples. Tartness in some kinds of fruit ciders may be caused by other acids." },
                new CiderTasteInfo(){ DisplayOrder = 4, Name = "Astringency", PropertyId = 1, ShortDesc = "Gives a dry, puckering feeling in mouth",
                    MinValue = 1m, MaxValue = 5m, RaterLevel = 2,
                    LongDesc = "This is technically a sensation, not a taste, and can leave your mouth feeling somewhat dry after swallowing. In traditional apple ciders, this is one result of higher levels of tannins. Other fruits, like blackthorn, quince and persimmon, as well as black tea, are typically astringent." },
                new CiderTasteInfo(){ DisplayOrder = 5, Name = "Body", PropertyId = 7, ShortDesc = "From thin to full-bodied", MinValue = 1m, MaxValue = 5m,
                    RaterLevel = 1, LongDesc = "A full-bodied cider will feel thicker, and even 'chewier' in your mouth, whereas a thin-bodied cider will not linger, and may even taste watery." },
                new CiderTasteInfo(){ DisplayOrder = 0, Name = "Avg", PropertyId = CiderTasteInfo.StarRatingPropId, ShortDesc = null, LongDesc = null, MinValue = 0, MaxValue = 0, RaterLevel = 30 }
            },
            Categories = new List<CiderCategory>() {
                new CiderCategory() { CategoryId = 1, Name = "Apple: Common/Draft", DisplayOrder = 1 },
                new CiderCategory() { CategoryId = 2, Name = "Pear Common/Draft", DisplayOrder = 2 },
                new CiderCategory() { CategoryId = 3, Name = "Apple: English", DisplayOrder = 3 },
                new CiderCategory() { CategoryId = 4, Name = "Apple: Cyser", DisplayOrder = 4 },
                new CiderCategory() { CategoryId = 5, Name = "Apple: Flavored", DisplayOrder = 5, HasCategoryDetails = true },
                new CiderCategory() { CategoryId = 6, Name = "Other", DisplayOrder = 6 },
                new CiderCategory() { CategoryId = 0, Name = "Unknown", DisplayOrder = 7 }
            },
            SearchDimensions = new List<CiderTasteSearchMetadata>() {
                new CiderTasteSearchMetadata() {Kind = CiderTasteSearchMetadata.SelectionKind.CountryDropDown, Name="Country", QueryName = "Country", Options = new List<string>(){ "United States", "France" } },
                new CiderTasteSearchMetadata() {Kind = CiderTasteSearchMetadata.SelectionKind.DropDown, Name="Category", Options = new List<string>(){ "No preference", "Apple: Common/Draft", "Pear Common/Draft" }, QueryName = "Category" },
                new CiderTasteSearchMetadata() {Kind = CiderTasteSearchMetadata.SelectionKind.Slider1to3, Name="Sweetness", Options = new List<string>(){ "No preference", "Dry", "Semi-Sweet", "Sweet" }, QueryName = "Sweetness" }
            }
        };


        /// <summary>
        /// The root of the service paths; each template below is this root plus a segment. Handlers
        /// read the id from the characters right after a template, so where one template is a
        /// prefix of another the order of the checks decides the branch: for example, the account
        /// prefix also starts the default-images URL.
        /// </summary>
        private static string _baseUrl = NetworkConstants.UrlBase + "api/v1/";
        private static string _ciderUrlTemplate = _baseUrl + "cider/";
        private static string _ciderReviewsUrlTemplate = _baseUrl + "cider/reviews/";
        private static string _ciderSetRatingUrlTemplate = _baseUrl + "Taste/";
        /// <summary>
        /// Ends in a query key, so the cider id is read right after "ciderId=".
        /// </summary>
        private static string _ciderNewReviewUrlTemplate = _baseUrl + "review?ciderId=";
        private static string _ciderWishListUrlTemplate = _baseUrl + "wish/";
        private static string _ciderRecommendFeedBackUrlTemplate = _baseUrl + "recommend/feedback/";
        private static string _followLinkUrl = _baseUrl + "account/follow/";
        private static string _reviewerLink = _baseUrl + "account/";
        /// <summary>
        /// Begins with _reviewerLink, which is why the profile branch in GetAsync skips URLs that
        /// contain "defaultimages".
        /// </summary>
        private static string _defaultImages = _reviewerLink + "defaultimages";
        /// <summary>
        /// Review GET, PUT and DELETE links take a cider id, not a review id: the handlers act on
        /// the current user's review of that cider. The vote URLs instead add upvote/ or clearvote/
        /// and a review id.
        /// </summary>
        private static string _readUpdateDeleteReviewLink = _baseUrl + "review/";
        private static string _featuredMenuUrl = _baseUrl + "menu/";
        private static string _cideryUrlTemplate = _baseUrl + "cidery/";
        private static string _cideryLikeTemplate = _baseUrl + "cidery/like/";
        private static string _cideryUnlikeTemplate = _baseUrl + "cidery/unlike/";
        private static string _cideryFollowTemplate = _baseUrl + "cidery/follow/";
        private static string _cideryUnfollowTemplate = _baseUrl + "cidery/unfollow/";

        /// <summary>
        /// These place objects are static. The constructor sets this one's Menu to cidery 3's
        /// ciders. The first featured event, the place list and the location searches all use this
        /// same object, so a change to it shows in all of their replies.
        /// </summary>
        private static Location _locationSchillingCiderHouse = new Location() {
            RetailPlaceId = 123, Latitude = 47.64959, Longitude = -122.3491, CideriesSeenHere = new List<int>() { 3, 2 }, Website = "https://schillingcider.example/ciderhouse",
            Name = "Schilling Cider House",
            Address = "708 N 34th St",
            City = "Seattle",
            State = "WA",
            CountryId = 1,
            IsBar = true,
            IsRetail = true,
            LocId = "123",
            LocKind = "test",
        };

        /// <summary>
        /// A shop with no bar. It is one of the three places the seeded check-ins cycle through.
        /// </summary>
        private static Location _locationPccStore = new Location() {
            RetailPlaceId = 125, Latitude = 47.6499, Longitude = -122.3495, CideriesSeenHere = new List<int>() { 1, 2, 3 },
            Name = "PCC Natural Markets",
            Address = "600 N 34th St",
            City = "Seattle",
            State = "WA",
            CountryId = 1,
            IsBar = false,
            IsRetail = true,
            LocId = "125",
            LocKind = "test",
        };

        /// <summary>
        /// An event-only place with no cideries listed; the third featured event is held here.
        /// </summary>
        private static Location _locationSomePark = new Location() {
            RetailPlaceId = 129, Latitude = 47.6494, Longitude = -122.3496,
            Name = "Some park",
            Address = "701 N 34th St",
            City = "Seattle",
            State = "WA",
            CountryId = 1,
            IsBar = false,
            IsRetail = false,
            IsEventOnly = true,
            LocId = "129",
            LocKind = "test",
        };

        /// <summary>
        /// The tasting room for cidery 1, with a fixed menu. The constructor makes it cidery 1's
        /// TastingRoom, and the second featured event uses it as its location.
        /// </summary>
        private static Location _locationTietonBar = new Location() {
            RetailPlaceId = 124, Latitude = 46.6021, Longitude = -120.5059, TastingRoomFor = new List<int>() { 1 }, CideriesSeenHere = new List<int>() { 1 },
            Menu = new TasteMenuDetailsObject() { Name = "Tieton Tasting Room Menu", MenuId = 4, ExternalUrl = "https://tietonciderworks.example/menu" },
            Name = "Tieton Cider Works Bar",
            Address = "619 West J Street",
            City = "Yakama",
            State = "WA",
            CountryId = 1,
            IsBar = true,
            IsRetail = true,
            LocId = "124",
            LocKind = "test",
        };

        /// <summary>
        /// One details object per cidery made by MakeCideryObject. The constructor replaces each
        /// Ciders list with a FindAll result, a new list that holds the same entry objects as
        /// _ciderTestObjects. Changes to an entry therefore show in both, but removing a cider has
        /// to touch each list, as DeleteCider does.
        /// </summary>
        private List<MoreCideryInfoObject> _cideryDetailsTestObjects = new List<MoreCideryInfoObject>();

        // The places (by RetailPlaceId): the bars and shops above, and the online retailers with the countries and US states they ship to
        private List<Location> _retailPlaces = new List<Location>() {
            _locationSchillingCiderHouse, _locationPccStore, _locationSomePark, _locationTietonBar,
            new Location() { RetailPlaceId = 127, LocId = "127", LocKind = "test", Name = "Red Star Taco Bar", Address = "513 N 36th St", City = "Seattle", State = "WA", CountryId = 1,
                IsRetail = true, Latitude = 47.6493, Longitude = -122.3487, CideriesSeenHere = new List<int>() { 3 } },
            new Location() { RetailPlaceId = 201, LocId = "201", LocKind = "online", IsOnline = true, Name = "Cider Cellar Online", Website = "https://cidercellar.example/",
                UsesShippingService = true, ShipToState = new List<string>() { "OR", "WA" }, ShipsToCountry = new List<int>() },
            new Location() { RetailPlaceId = 202, LocId = "202", LocKind = "online", IsOnline = true, Name = "Cidre Direct", Website = "https://cidredirect.example/",
                ShipToState = new List<string>() { "CA" }, ShipsToCountry = new List<int>() { 2 } }
        };
        /// <summary>
        /// An event URL ends in the event's CheckinLocId ("1" to "3" for the featured events). That
        /// text is compared as a whole string, not parsed as a number.
        /// </summary>
        private static string _eventUrlTemplate = _baseUrl + "event/";
        /// <summary>
        /// Click counts keyed "kind:key"; the tracking POST replies with the new count.
        /// </summary>
        private Dictionary<string, int> _shoppingLinkClicks = new Dictionary<string, int>();
        /// <summary>
        /// The featured events sent with the most recent even-numbered feed fetch. The older-page
        /// feed, the event GET and the menu GET read this copy, so they find no events until the
        /// first feed fetch has run.
        /// </summary>
        private List<CalleVo.DataAccessLayer.JsonModel.FeaturedActivity> _featuredEvents = new List<CalleVo.DataAccessLayer.JsonModel.FeaturedActivity>();

        /// <summary>
        /// Adds a review to a cider and logs a matching activity on both the cidery and the feed.
        /// The cider's details and its cidery's details must both exist, since First throws when
        /// either is missing.
        /// </summary>
        private void AddCiderReview(int ciderId, int userId, string userName, int userScore, decimal reviewerRating, string text, string atLocation) {
            MoreCiderDetails ciderInfo = _moreCiderDetailsTestObject.First(c => c.Id == ciderId);
            MoreCideryInfoObject cideryInfo = _cideryDetailsTestObjects.First(c => c.CideryId == ciderInfo.Cidery.TargetId);
            // The review id is the cider id times 1000 plus the number of reviews already there:
            // the first review of cider 6 gets 6000, and the second gets 6001.
            int revId = ciderId * 1000 + ciderInfo.ReviewList.Count();
            // The read, update and delete links carry the cider id, because DeleteAsync and the
            // review PUT find the review by that cider and the current user rather than by review
            // id.
            Review newRev = new Review() {
                ReviewId = revId,
                CiderId = ciderId,
                CiderName = ciderInfo.Name,
                ReviewerId = userId,
                ReviewerName = userName,
                ReviewerScore = userScore,
                ReviewerBadgetCount = 0,
                ReviewerRating = reviewerRating,
                ReviewerProfilePic = "",
                ReviewDate = DateTime.Now,
                ReviewerLink = ProfileLink(userId),
                ReadReviewLink = new WebApiLinkModel() { TargetId = ciderId, Verb = "GET", Link = _readUpdateDeleteReviewLink + ciderId.ToString() },
                UpdateReviewLink = new WebApiLinkModel() { TargetId = ciderId, Verb = "PUT", Link = _readUpdateDeleteReviewLink + ciderId.ToString() },
                DeleteReviewLink = new WebApiLinkModel() { TargetId = ciderId, Verb = "DELETE", Link = _readUpdateDeleteReviewLink + ciderId.ToString() },
                ReviewVoteLink = new WebApiLinkModel() { TargetId = ciderId, Verb = "PUT", Link = _readUpdateDeleteReviewLink + ciderId.ToString() + "/vote/" },
                ReportToAdminLink = new WebApiLinkModel() { TargetId = ciderId, Verb = "POST", Link = _readUpdateDeleteReviewLink + ciderId.ToString() + "/report" },
                ReviewText = text, Location = atLocation
            };
            // The review is added before the activity is built, so a count of 1 afterwards marks
            // the cider's first review and picks FirstRatePlusReview.
            ciderInfo.ReviewList.Add(newRev);
            RecentActivity activity = new RecentActivity() {
                Id = ++_lastActivityId,
                Kind = ciderInfo.ReviewList.Count() == 1 ? RecentActivity.ActivityKind.FirstRatePlusReview : RecentActivity.ActivityKind.NewReview,
                CiderId = ciderId,
                CiderName = ciderInfo.Name,
                CideryId = cideryInfo.CideryId,
                CideryName = cideryInfo.Name,
                UserName = userName, UserId = userId, UserLink = ProfileLink(userId),
                ReviewId = revId,
                Description = text,
                AtLocation = atLocation
            };
            // The same activity object goes into both lists, so a later change to it, such as a
            // merge repointing its cider, shows in the cidery's activity too.
            cideryInfo.RecentActivity.Add(activity);
            _activityFeed.Add(activity);
        }

        /// <summary>
        /// Registers a cidery in both cidery lists and returns its details object so the caller can
        /// add more data. The country id must be one listed in the location metadata, because its
        /// Name and Abbrev are read straight from the lookup.
        /// </summary>
        private MoreCideryInfoObject MakeCideryObject(int id, string name, int countryId, string city = null, string state = null, 
                                                      string url = null, string facebook = null, string twitter = null, string instagram = null) {
            var countryName = _locationMetaDataApiModel.Countries.FirstOrDefault(c => c.Id == countryId).Name;
            var countryAbbrev = _locationMetaDataApiModel.Countries.FirstOrDefault(c => c.Id == countryId).Abbrev;
            string abbrev = null;
            // The state text may be an abbreviation or a full name. "WA" matches by abbreviation,
            // so abbrev becomes "WA" and state becomes "Washington". "Washington" matches by name
            // and gets abbrev "WA". Text that matches neither stays as given, with no
            // abbreviation.
            var stateList = _locationMetaDataApiModel.States.FirstOrDefault(c => c.CountryId == countryId);
            if (stateList != null) {
                var stateInfo = stateList.States.FirstOrDefault(s => s.Abbrev == state);
                if (stateInfo != null) {
                    abbrev = state;
                    state = stateInfo.Name;
                } else {
                    stateInfo = stateList.States.FirstOrDefault(s => s.Name == state);
                    if (stateInfo != null) {
                        abbrev = stateInfo.Abbrev;
                    }
                }
            }
            // The list entry stores the abbreviation when one was found, otherwise the raw state
            // text, which is null when none was given.
            CideryListEntryModel cideryListModel = new CideryListEntryModel() {
                CideryId=id, Name = name, CountryId = countryId, City = city, State = abbrev ?? state
            };
            _cideryTestObjects.Add(cideryListModel);

            // The cidery starts with no ciders and Unknown availability, and the user may edit it
            // and add ciders. The follow, unfollow, like and unlike links embed the id, which
            // PutAsync reads back from the URL.
            MoreCideryInfoObject cideryMoreInfo = new MoreCideryInfoObject() {
                CideryId = id,
                Name = name,
                URL = url,
                Ciders = new List<CiderListEntryModel>(),
                LogoURL = null,
                City = city,
                State = state,
                StateAbbrev = abbrev,
                CountryId = countryId,
                CiderAvailability = AvailabilityKind.Unknown,
                Country = countryName,
                CountryAbbrev = countryAbbrev,
                FacebookPage = facebook,
                TwitterUsername = twitter,
                InstagramPage = instagram,
                UserCanEditCidery = true,
                UserCanAddCiders = true,
                UserCanEditCideryName = true,
                RecentActivity = new List<RecentActivity>(),
                FollowLink = new WebApiLinkModel() { Link = _cideryFollowTemplate + id.ToString(), TargetId = id, Verb="PUT" },
                UnfollowLink = new WebApiLinkModel() { Link = _cideryUnfollowTemplate + id.ToString(), TargetId = id, Verb="PUT" },
                LikeLink = new WebApiLinkModel() { Link = _cideryLikeTemplate + id.ToString(), TargetId = id, Verb="PUT" },
                UnlikeLink = new WebApiLinkModel() { Link = _cideryUnlikeTemplate + id.ToString(), TargetId = id, Verb="PUT" },
            };
            _cideryDetailsTestObjects.Add(cideryMoreInfo);
            return cideryMoreInfo;
        }


        /// <summary>
        /// The order of the steps matters: the cideries must exist before their cider lists are
        /// attached and before AddCiderReview looks up cidery 3's details.
        /// </summary>
        public TestHttpClient() {
            MakeCideryObject(1, "Tieton Cider Works", countryId: 1);
            MakeCideryObject(2, "Eaglemount Wine & Cider", countryId: 1, url: "http://eaglemountwinery.com/", facebook: "https://www.facebook.com/eaglemountwineandcider");
            MakeCideryObject(3, "Schilling Cider", countryId: 1,
                city: "Seattle", state: "WA",
                url: "http://schillingcider.com/",
                facebook: "http://www.facebook.com/SchillingCider", twitter: "SchillingCider", instagram: "https://www.instagram.com/schillingcider");

            // Each cidery's Ciders becomes a new list that holds the same entry objects as
            // _ciderTestObjects.
            var cideryTestObject1Ciders = _ciderTestObjects.FindAll(c => c.CideryId == 1);
            var cideryTestObject2Ciders = _ciderTestObjects.FindAll(c => c.CideryId == 2);
            var cideryTestObject3Ciders = _ciderTestObjects.FindAll(c => c.CideryId == 3);
            _cideryDetailsTestObjects.First(c => c.CideryId == 1).Ciders = cideryTestObject1Ciders;
            _cideryDetailsTestObjects.First(c => c.CideryId == 2).Ciders = cideryTestObject2Ciders;
            _cideryDetailsTestObjects.First(c => c.CideryId == 3).Ciders = cideryTestObject3Ciders;

            // Older activity, more than the feed's first page holds: the other users' check-ins at the places
            var places = new[] { _locationSchillingCiderHouse, _locationPccStore, _locationTietonBar };
            // Each of the 110 check-ins picks a user, a place and a cider by the index modulo
            // their counts. For i = 4, that is user 4 % 3 = 1, place 4 % 3 = 1 and cider 4 % 7 =
            // 4, the cider with Id 5. With 110 items the feed has more than its default first page
            // of 100, so older pages have items to load.
            for (int i = 0; i < 110; i++) {
                var (user, place, cider) = (_otherUsers[i % _otherUsers.Count], places[i % places.Length], _ciderTestObjects[i % _ciderTestObjects.Count]);
                _activityFeed.Add(new RecentActivity() { Id = ++_lastActivityId, Kind = RecentActivity.ActivityKind.CiderCheckin, CiderId = cider.Id, CiderName = cider.Name,
                    CideryId = cider.CideryId, CideryName = cider.CideryName, UserName = user.Username, UserId = user.UserId, UserLink = ProfileLink(user.UserId), UserScore = user.Score,
                    AtLocation = place.Name, AtLocationLink = new WebApiLinkModel() { TargetId = place.RetailPlaceId, Verb = "GET", Link = NetworkConstants.urlRetailPlaceInfo + "/" + place.RetailPlaceId } });
            }

            // User 20's review of cider 6 gets review id 6000 and activity id 210. Being the
            // cider's only review, it is logged as FirstRatePlusReview.
            AddCiderReview((int)CiderIds.Gold, 20, "Dana", 42, 5m, "Good!", "Schilling");
            // A top-rated item with no user; at id 211 it is the newest seeded activity.
            _activityFeed.Add(new RecentActivity() { Id = ++_lastActivityId, Kind = RecentActivity.ActivityKind.NewTopRated, CiderId = (int)CiderIds.Gold, CiderName = "Gold",
                CideryId = (int)CideryIds.Schilling, CideryName = "Schilling Cider", Description = "Overall" });

            // Cidery 1's tasting room is the same static place object, menu included.
            _cideryDetailsTestObjects.First(c => c.CideryId == 1).TastingRoom = _locationTietonBar;
            // The menu lists cidery 3's ciders as they are at construction; ciders added later do
            // not appear on it.
            var houseCiders = CreateTasteMenuItemModelListFromCiderListEntryModelList(_ciderTestObjects.FindAll(c => c.CideryId == (int)CideryIds.Schilling));
            _locationSchillingCiderHouse.Menu = new TasteMenuDetailsObject() { Name = "Schilling Cider House Menu", MenuId = 5, NumberOfCiders = houseCiders.Count, Ciders = houseCiders };
            // Cidery 2 ships to country 2 and to two states, using its own order URL. Cidery 3
            // ships to one state with no order URL. The shipping searches in GetAsync read these
            // values.
            var eaglemount = _cideryDetailsTestObjects.First(c => c.CideryId == 2);
            (eaglemount.ShipsToCountryIds, eaglemount.ShipsToUSStates, eaglemount.UrlForShippingOrders) = (new HashSet<int>() { 2 }, new HashSet<string>() { "CA", "WA" }, "https://eaglemountwinery.example/shop");
            _cideryDetailsTestObjects.First(c => c.CideryId == 3).ShipsToUSStates = new HashSet<string>() { "WA" };
        }

        /// <summary>
        /// Removes a cider from the list entries, the details, each cidery's list and the feed, and
        /// records its id so the incremental list tells clients to drop it. An unknown id is only
        /// recorded.
        /// </summary>
        public void DeleteCider(int ciderId) {
            _removedCiders.Add(ciderId);
            // Merge repoints feed items about the merged cider to the survivor before it calls
            // this, so only items still naming this id are removed.
            _activityFeed.RemoveAll(ra => ra.CiderId == ciderId);
            _ciderTestObjects.RemoveAll(c => c.Id == ciderId);
            _moreCiderDetailsTestObject.RemoveAll(c => c.Id == ciderId);
            foreach (var c in _cideryDetailsTestObjects) {
                c.Ciders.RemoveAll(ci => ci.Id == ciderId);
            };
        }

        // A merge of two ciders (or cideries): a user who may edit any cider merges at once (the merged one's ciders,
        // reviews and activity go to the survivor, and it leaves the lists); anyone else's request waits for review.
        private MergeResponseModel Merge(bool ciders, CiderApiMergeModel model) {
            // Both names are looked up in the list entries first, so a missing survivor or merged
            // id answers 404 before the same-id check. Merging an id into itself answers 400.
            string survivor = ciders ? _ciderTestObjects.FirstOrDefault(c => c.Id == model.SurvivorId)?.Name : _cideryTestObjects.FirstOrDefault(c => c.CideryId == model.SurvivorId)?.Name;
            string merged = ciders ? _ciderTestObjects.FirstOrDefault(c => c.Id == model.ToMergeId)?.Name : _cideryTestObjects.FirstOrDefault(c => c.CideryId == model.ToMergeId)?.Name;
            if (survivor == null || merged == null)
                throw new HttpRequestException("404 (Not Found)");
            if (model.SurvivorId == model.ToMergeId)
                throw new HttpRequestException("400 (Bad Request)");
            // A user without CanEditAnyCiders, which is the token "test", gets only the pending
            // message, and no data changes.
            if (!_user.CanEditAnyCiders)
                return new MergeResponseModel() { Message = "Changes submitted! Merging " + merged + " into " + survivor + " will be reviewed soon, so it might take a few days to see." };

            if (ciders) {
                // Reviews move first, because DeleteCider removes the merged cider's details, and
                // its ReviewList with them.
                _moreCiderDetailsTestObject.First(c => c.Id == model.SurvivorId).ReviewList.AddRange(_moreCiderDetailsTestObject.First(c => c.Id == model.ToMergeId).ReviewList);
                var survivorEntry = _ciderTestObjects.First(c => c.Id == model.SurvivorId);
                // Feed items are repointed to the survivor before DeleteCider runs; otherwise it
                // would remove every item about the merged cider.
                foreach (var ra in _activityFeed.Where(ra => ra.CiderId == model.ToMergeId))
                    (ra.CiderId, ra.CiderName, ra.CideryId, ra.CideryName) = (survivorEntry.Id, survivorEntry.Name, survivorEntry.CideryId, survivorEntry.CideryName);
                DeleteCider(model.ToMergeId);
                // From now on, a details GET for the merged id returns the survivor's details.
                _mergedCiders[model.ToMergeId] = model.SurvivorId;
            } else {
                var survivorDetails = _cideryDetailsTestObjects.First(c => c.CideryId == model.SurvivorId);
                var mergedDetails = _cideryDetailsTestObjects.First(c => c.CideryId == model.ToMergeId);
                // Each of the merged cidery's ciders moves to the survivor, both in its list entry
                // and in its details. The entries are shared objects, so the cider list shows the
                // new cidery too.
                foreach (var cider in mergedDetails.Ciders) {
                    cider.CideryId = survivorDetails.CideryId;
                    cider.CideryName = survivorDetails.Name;
                    _moreCiderDetailsTestObject.First(c => c.Id == cider.Id).Cidery.TargetId = survivorDetails.CideryId;
                }
                survivorDetails.Ciders.AddRange(mergedDetails.Ciders);
                survivorDetails.RecentActivity.AddRange(mergedDetails.RecentActivity);
                // The merged cidery leaves both cidery lists once its ciders and activity have
                // moved.
                _cideryDetailsTestObjects.Remove(mergedDetails);
                _cideryTestObjects.RemoveAll(c => c.CideryId == model.ToMergeId);
            }
            return new MergeResponseModel() { Message = merged + " was merged into " + survivor + "." };
        }

        // Where a cidery ships to: its order site (the cidery's own site unless another is given), US states and countries
        private static void SetShippingInfo(MoreCideryInfoObject details, EditCideryModel model) {
            // With CanShip off, the order URL is cleared. With it on, a blank OnlineOrderUrl falls
            // back to the cidery's own URL. The state and country sets are taken from the model
            // whatever CanShip is.
            details.UrlForShippingOrders = model.CanShip ? (string.IsNullOrWhiteSpace(model.OnlineOrderUrl) ? details.URL : model.OnlineOrderUrl) : null;
            details.ShipsToUSStates = model.ShipToState;
            details.ShipsToCountryIds = model.ShipsToCountry;
        }

        /// <summary>
        /// Creates a cider with the next id after the highest one listed, fills each absent
        /// optional field with its type's default, links the cider into its cidery, and logs a
        /// NewCider activity. CideryId must be set and must name a cidery that has both a list
        /// entry and details.
        /// </summary>
        public JsonResponseAddCider AddCider(EditCiderModel newCider) {
            // With ciders 1 to 7 listed, newId is 7 and the new cider gets 8.
            int newId = _ciderTestObjects.Max(c => c.Id);
            CiderListEntryModel newCiderInfo = new CiderListEntryModel() {
                Id = newId + 1,
                Name = newCider.Name,
                AvgLike = 0m,
                UserLike = 0,
                CideryId = newCider.CideryId.Value,
            };
            newCiderInfo.CideryName = _cideryTestObjects.First(c => c.CideryId == newCider.CideryId.Value).Name;

            MoreCiderDetails newMoreCider = new MoreCiderDetails() {
                MetadataVersion = 13,
                Id = newId + 1,
                Name = newCider.Name,
                Cidery = new WebApiLinkModel() { Link = "cidery", TargetId = newCider.CideryId.Value },
                CategoryDetails = newCider.CategoryDetails,
                ReviewList = new List<Review>()
                };
            // The taste entries and action links are built now, so the returned details are
            // complete without a details GET.
            CreateInitialTasteProperties(newMoreCider);
            CreateWebApiForCiderDetails(newMoreCider);
            // Each absent field takes its type's default: a missing ABV becomes 0, and a missing
            // IsRetired becomes false.
            newMoreCider.CideryReportedSweetness = newCider.Sweetness ?? default(SweetnessKind);
            newMoreCider.ABV = newCider.ABV ?? default(decimal);
            newMoreCider.Category = newCider.Category ?? default(int);
            newMoreCider.Organic = newCider.Organic ?? default(OrganicKind);
            newMoreCider.Sulfites = newCider.Sulfites ?? default(SulfiteKind);
            newMoreCider.Gluten = newCider.Gluten ?? default(GlutenKind);
            newMoreCider.Availability = newCider.Availability ?? default(AvailabilityKind);
            newMoreCider.JuiceSource = newCider.JuiceSource ?? default(JuiceSourceKind);
            newMoreCider.Sweetener = newCider.Sweetener ?? default(SweetenerKind);
            newMoreCider.Artificial = newCider.Artificial ?? default(ArtificialIngredientKind);
            newMoreCider.IsRetired = newCider.IsRetired ?? default(bool);
            newMoreCider.IsHomebrew = newCider.IsHomebrew ?? default(bool);
            _ciderTestObjects.Add(newCiderInfo);
            _moreCiderDetailsTestObject.Add(newMoreCider);

            var cideryDetails = _cideryDetailsTestObjects.FirstOrDefault(c => c.CideryId == newCider.CideryId.Value);
            cideryDetails.Ciders.Add(newCiderInfo);
            // The cidery's availability is the highest Availability value among its ciders,
            // recomputed with the new cider included.
            cideryDetails.CiderAvailability = _moreCiderDetailsTestObject.Where(c => c.Cidery.TargetId == cideryDetails.CideryId).Max(c => c.Availability);
            var activity = new RecentActivity() {
                Id = ++_lastActivityId,
                Kind = RecentActivity.ActivityKind.NewCider,
                CiderId = newCiderInfo.Id,
                CiderName = newCiderInfo.Name,
                CideryId = newCiderInfo.CideryId,
                CideryName = newCiderInfo.CideryName,
                UserName = "Dana", UserId = 20, UserLink = ProfileLink(20)
            };
            cideryDetails.RecentActivity.Add(activity);
            _activityFeed.Add(activity);
            // A notification is added only when a token check has run and the user follows the
            // cidery now; following the cidery later does not add one.
            if (_user != null && _user.IsFollowingCideryIds.Contains(newCiderInfo.CideryId))
                _newCiderNotifications.Add(new NewCiderNotificationModel() { CiderId = newCiderInfo.Id, NotificationDateStamp = DateTime.UtcNow });

            return new JsonResponseAddCider() {
                ciderId = newId + 1,
                link = $"{NetworkConstants.urlCiderList}/{(newId + 1).ToString()}",
                basicInfo = newCiderInfo,
                details = newMoreCider
            };
        }

        /// <summary>
        /// These events are raised with the parsed body of a check-in POST, a rating PUT and a
        /// leaderboard-update POST, before any data changes, so tests can check what the app sent.
        /// </summary>
        public event Action<DataAccessLayer.JsonModel.CheckInModel> OnUserCheckin;
        public event Action<UpdateRatingInfo> OnTasteRatingCall;
        public event Action<PersonalLeaderboardUpdate> OnPersonalLeaderboardUpdate;

        /// <summary>
        /// Only review deletion is handled. The id after the review prefix is a cider id, and the
        /// current user's review of that cider is removed. When there is no such review nothing is
        /// removed, and the call still succeeds; any other URL throws.
        /// </summary>
        Task<CEStatus<string>> ICEHttpClient.DeleteAsync(string url, string token) {
            if (url.StartsWith(_readUpdateDeleteReviewLink)) {
                int ciderId = GetObjectIdFromUrl(url, _readUpdateDeleteReviewLink.Length);
                MoreCiderDetails ciderDetails = _moreCiderDetailsTestObject.First(c => c.Id == ciderId);
                var review = ciderDetails.ReviewList.FirstOrDefault(r => r.ReviewerId == _user.UserId);
                ciderDetails.ReviewList.Remove(review);
                return Task.FromResult(new CEStatus<string>() { Succeeded = true, Result = "" });
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks the URL against each handled path in a fixed order. The first match builds the
        /// reply object and serializes it into Result. A URL that matches nothing returns Succeeded
        /// false with a NotImplementedException in Ex rather than throwing.
        /// </summary>
        async Task<CEStatus<string>> ICEHttpClient.GetAsync(string url, string token) {
            // The ABV of the cider that each later first-page feed fetch adds.
            const int ABV = 6;
            CEStatus<string> apiResponse = new CEStatus<string>() { Succeeded = true };
            // A token that a rename moved away from maps to null in _accountEdits, so its next
            // token check fails as unauthorized before any user is built.
            if (url == NetworkConstants.urlCurrentUserInfo && _accountEdits.TryGetValue(token, out var edits) && edits == null) {
                (apiResponse.Succeeded, apiResponse.ErrorCode, apiResponse.ErrorMessage) = (false, CEReturnCode.Unauthorized, "The user name " + token + " was changed");
            } else if (url == NetworkConstants.urlCurrentUserInfo) {
                // The token is the user name. "test" gets a test account that may not add cideries
                // or edit ciders, "admin" gets admin rights, and "noprofile" gets no public
                // profile; every user has id 1. Follows and likes of cideries carry over from the
                // previous _user, and the followed user ids come from the personal leaderboard.
                var tokenVerifyModel = new TokenVerificationInfoModel() {
                    UserInfo =
                        new User() { UserId = 1, Username = token, IsTestAccount = (token == "test"), CanAddCideries = (token != "test"), CanEditAnyCiders = (token != "test"),
                        IsAdmin = (token == "admin"), RaterLevel = 1, PublicProfile = new WebApiLinkModel() { TargetId = 1, Verb = "GET", Link = _reviewerLink + 1.ToString()},
                        IsFollowingCideryIds = _user?.IsFollowingCideryIds ?? new List<int>(), LikesCideryIds = _user?.LikesCideryIds ?? new List<int>(),
                        IsFollowingUserIds = _personalLeaderBoard.Select(l => l.userprofile.TargetId).ToList(), AccountUpdate = new WebApiLinkModel() { Verb = "PUT", Link = _accountUpdateLink },
                        InviteCode = token.ToUpper() + "-1", InviteRegistrationUrl = NetworkConstants.UrlBase + "register?invite=" + token.ToUpper() + "-1",
                        ReviewVotesReceived = CreateReviewListForPublicProfile(1).Sum(r => r.UpVotes) },
                    CiderMetadataVersion = 1, LastCiderUpdate = DateTime.MinValue, LastCideryUpdate = DateTime.MinValue, LocMetadataVersion = 1,
                    PublicProfile = token == "noprofile" ? null : new PublicProfile() {Username = token, UserId = 1, Score=0, BadgeCount=0, ProfilePic=null, Blog = null,
                        Statement = null, TwitterName = null, IsFollowing = false, Badges = new PublicProfile.UserBadge[] {}, Timestamp = DateTime.UtcNow }
                };
                // The new user and profile replace the old ones before the stored edits are
                // replayed. Each token check thus rebuilds the account from defaults plus its
                // saved edits, so a profile picture chosen earlier comes back after every check.
                _user = tokenVerifyModel.UserInfo;
                _publicProfile = tokenVerifyModel.PublicProfile;
                _accountEdits.GetValueOrDefault(token)?.ForEach(edit => edit(_user, _publicProfile));
                // Fills the reviews, badges, badge count and following flag on _publicProfile; the
                // returned object is that same profile.
                GetPublicProfile(_user.UserId);
                // Review-vote notifications are always empty. New-cider and admin notifications
                // are sent in full each time.
                tokenVerifyModel.Notifications = new UserNotificationsModel() { WhenRetrieved = _notificationsSeenAt, NewReviewVotes = new ReviewVoteNotificationModel[0],
                    RecentSeenReviewVotes = new ReviewVoteNotificationModel[0], NewCiderNotifications = _newCiderNotifications.ToArray(), AdminMessageNotifications = _adminMessages.ToArray() };
                apiResponse.Result = JsonConvert.SerializeObject(tokenVerifyModel);
            } else if (url.StartsWith(NetworkConstants.urlRecentActivity)) {
                List<CalleVo.DataAccessLayer.JsonModel.FeaturedActivity> featuredEvents = null;
                // Events are rebuilt on fetches 0, 2, 4 and so on. On odd fetches featuredEvents
                // stays null, the reply carries no events, and _featuredEvents keeps the previous
                // set.
                if (_activityFeedFetchCount % 2 == 0) {
                    // Dates use local time. The first event runs from 17:00 to 20:00 tomorrow, the
                    // second began an hour ago, and the third starts in an hour, giving one event
                    // later, one now and one soon.
                    var tomorrow = DateTime.Today.AddDays(1);
                    var (yr, mo, day) = (tomorrow.Year, tomorrow.Month, tomorrow.Day);
                    var timezone = TimeZoneInfo.Local;
                    featuredEvents = new List<CalleVo.DataAccessLayer.JsonModel.FeaturedActivity>() {
                    new CalleVo.DataAccessLayer.JsonModel.FeaturedActivity() {
                        Title = "Tieton Tasting Party", Description = "Get lots of Tieton cider here. It'll be great, you just see.", PlaceId = 1, Expiration = DateTime.UtcNow.AddDays(1),
                        EventStart = new DateTime(yr, mo, day, 17, 0, 0), EventEnd = new DateTime(yr, mo, day, 20, 0, 0),
                        TimezoneId = timezone.StandardName, TimezoneName = timezone.DisplayName, TimezoneOffset = timezone.BaseUtcOffset,
                        RetailLocation = _locationSchillingCiderHouse, CheckinLocKind = "testevent", CheckinLocId="1", SponsorCideryId = 1,
                        Kind = CalleVo.DataAccessLayer.JsonModel.FeaturedActivity.FeaturedKind.TodaysEvent,
                        MenuLink = new WebApiLinkModel() { Link = _featuredMenuUrl + 1.ToString(), TargetId = 1, Verb = "GET" }
                    },
                    new CalleVo.DataAccessLayer.JsonModel.FeaturedActivity() {
                        Title = "Tieton Cidery Event", Description = "Try the newest Tieton cider here.", PlaceId = 2, Expiration = DateTime.UtcNow.AddDays(1),
                        EventStart = DateTime.Now.AddHours(-1), EventEnd = DateTime.Now.AddHours(1),
                        TimezoneId = timezone.StandardName, TimezoneName = timezone.DisplayName, TimezoneOffset = timezone.BaseUtcOffset,
                        RetailLocation = _locationTietonBar, CheckinLocKind = "testevent", CheckinLocId="2", SponsorCideryId = 1,
                        Kind = CalleVo.DataAccessLayer.JsonModel.FeaturedActivity.FeaturedKind.FeaturedLocation,
                        MenuLink = new WebApiLinkModel() { Link = _featuredMenuUrl + 2.ToString(), TargetId = 2, Verb = "GET" }
                    },
                    new CalleVo.DataAccessLayer.JsonModel.FeaturedActivity() {
                        Title = "Cider at the Park Event", Description = "Drink cider at the park.", PlaceId = 3, Expiration = DateTime.UtcNow.AddDays(1),
                        EventStart = DateTime.Now.AddHours(1), EventEnd = DateTime.Now.AddHours(3),
                        TimezoneId = timezone.StandardName, TimezoneName = timezone.DisplayName, TimezoneOffset = timezone.BaseUtcOffset,
                        RetailLocation = _locationSomePark, CheckinLocKind = "testevent", CheckinLocId="3",
                        Kind = CalleVo.DataAccessLayer.JsonModel.FeaturedActivity.FeaturedKind.FeaturedLocation,
                        MenuLink = new WebApiLinkModel() { Link = _featuredMenuUrl + 3.ToString(), TargetId = 3, Verb = "GET" }
                    }
                };
                }
                if (featuredEvents != null)
                    _featuredEvents = featuredEvents;
                // From the second fetch on, each first-page fetch adds a cider named "Test Cider"
                // to the second entry of the cidery list. Stock cideries are 1 to 3 and list
                // fetches append at the end, so this is cidery 2 unless that entry was removed.
                if (_activityFeedFetchCount > 0)
                    AddCider(new EditCiderModel { Name = "Test Cider", ABV = ABV, CideryId = _cideryTestObjects[1].CideryId, Sweetness = SweetnessKind.SemiSweet });
                _activityFeedFetchCount++;

                // The newest n items, with n from the query and 100 when absent. On the first
                // fetch, with ids 100 to 211 and no n, items 211 down to 112 are sent.
                RecentActivityFeed activityFeed = new RecentActivityFeed() {
                    IsIncremental = false,
                    NewEvents = _activityFeed.OrderByDescending(ra => ra.Id).Take(QueryInt(url, "n", 100)).ToList(),
                    FeaturedEvents = featuredEvents,
                    ReviewUpVoteUrlTemplate = _readUpdateDeleteReviewLink + "upvote",
                    ReviewClearVoteUrlTemplate = _readUpdateDeleteReviewLink + "clearvote"
                };
                apiResponse.Result = JsonConvert.SerializeObject(activityFeed);
            } else if (url.StartsWith(NetworkConstants.urlPrevRecenActivity)) {
                // The older page holds items with ids below "before" (0 when absent, which yields
                // none), newest first, n of them with 50 by default. Following the example above,
                // before=112 yields items 111 down to 100, twelve in all.
                RecentActivityFeed activityFeed = new RecentActivityFeed() {
                    IsIncremental = true,
                    NewEvents = _activityFeed.Where(ra => ra.Id < QueryInt(url, "before", 0)).OrderByDescending(ra => ra.Id).Take(QueryInt(url, "n", 50)).ToList(),
                    FeaturedEvents = _featuredEvents,
                    ReviewUpVoteUrlTemplate = _readUpdateDeleteReviewLink + "upvote",
                    ReviewClearVoteUrlTemplate = _readUpdateDeleteReviewLink + "clearvote"
                };
                apiResponse.Result = JsonConvert.SerializeObject(activityFeed);
            } else if (url == NetworkConstants.urlLeaders) {
                // The leaderboard is rebuilt on every request from the users' current scores and
                // follows.
                apiResponse.Result = JsonConvert.SerializeObject(GetLeaderBoard(true));
            } else if (url.StartsWith(NetworkConstants.urlCiderList + "?")) {
                // With the flag on, the generated ciders are sent instead of the stock ones.
                if (_isTestForManyCiders) {
                    PopulateManyCiderTestObjectsList();
                }
                // The rating list is brought up to date from the ciders' UserLike values just
                // before it is sent.
                CreateUserRatingList();

                var result = new CiderListApiModel() {
                    Timestamp = DateTime.UtcNow, IsIncremental = false, Message = null, CiderInfoTemplate = _ciderUrlTemplate, CiderReviewsTemplate = _ciderReviewsUrlTemplate, CideryInfoTemplate = _cideryUrlTemplate,
                    Ciders = _isTestForManyCiders ? _manyCiderTestObjects : _ciderTestObjects,
                    Ratings = _userRatingTestObjects,
                    TopRatedLists = GetTopRatedLists(),
                    WishlistCiderIds = _wishlist.ToList(),
                    RecommendedCiderIds = GetRecommendedCiderIds()
                };
                apiResponse.Result = JsonConvert.SerializeObject(result);
            } else if (url.StartsWith(NetworkConstants.urlCiderListUpdates)) {
                // The incremental list sends the whole cider list again plus every removed id,
                // with the same ratings, top-rated lists, wishlist and recommendations as the full
                // list.
                var result = new CiderListApiModel() {
                    Timestamp = DateTime.UtcNow, IsIncremental = true, Message = null, CiderInfoTemplate = _ciderUrlTemplate, CiderReviewsTemplate = _ciderReviewsUrlTemplate, CideryInfoTemplate = _cideryUrlTemplate,
                    Ciders = _ciderTestObjects,
                    RemoveFromList = _removedCiders,
                    Ratings = _userRatingTestObjects,
                    TopRatedLists = GetTopRatedLists(),
                    WishlistCiderIds = _wishlist.ToList(),
                    RecommendedCiderIds = GetRecommendedCiderIds()
                };
                apiResponse.Result = JsonConvert.SerializeObject(result);
            } else if (url.StartsWith(NetworkConstants.urlCideryListUpdates) || url.StartsWith(NetworkConstants.urlCideryList + "?")) {
                // Each cidery-list fetch first adds a cidery with the next id, a random name and
                // country 1, so every fetch returns one more cidery than the last. Only a list
                // entry is made for it, no details.
                _cideryTestObjects.Add(new CideryListEntryModel() {
                    CideryId = _cideryTestObjects.Max(c => c.CideryId) + 1,
                    Name = RandomString(),
                    CountryId = 1
                });
                var result = new CideryListApiModel() {
                    CideryInfoTemplate = _cideryUrlTemplate,
                    Timestamp = DateTime.UtcNow, IsIncremental = false,
                    Cideries = _cideryTestObjects,
                    Remove = null,
                    LocationMetadata = _locationMetaDataApiModel
                };
                apiResponse.Result = JsonConvert.SerializeObject(result);
            } else if (url.StartsWith(NetworkConstants.urlSearchByTaste)) {
                apiResponse.Result = JsonConvert.SerializeObject(new TastePropSearchModel() { CiderIds = SearchByTaste(url) });
            } else if (url.StartsWith(_ciderUrlTemplate) && url.EndsWith("/image")) {
                // An image list is created empty the first time a cider's images are requested.
                int ciderId = GetObjectIdFromUrl(url, _ciderUrlTemplate.Length);
                apiResponse.Result = JsonConvert.SerializeObject(new ImageList() { Images = GetCiderImages(ciderId) });
            } else if (url.StartsWith(NetworkConstants.urlCiderList) && char.IsNumber(url[NetworkConstants.urlCiderList.Length + 1])) {
                // The id starts one character past the cider list URL, after its separator. A
                // merged id is then swapped for its survivor, so asking for 6221 returns cider 4's
                // details.
                int ciderId = GetObjectIdFromUrl(url, NetworkConstants.urlCiderList.Length + 1);
                ciderId = _mergedCiders.GetValueOrDefault(ciderId, ciderId);
                var details = _moreCiderDetailsTestObject.FirstOrDefault(c => c.Id == ciderId);
                // Taste entries and links are built once per cider and then kept, so ratings set
                // by the rating PUT survive later fetches.
                CreateInitialTasteProperties(details);
                CreateWebApiForCiderDetails(details);
                details.UserCanEditCider = _user?.CanEditAnyCiders ?? false;
                details.UserCanSetDefaultImage = _user?.CanEditAnyCiders ?? false;
                // Ratings by others come only from followed users' DrunkList entries for this
                // cider. For example, after following user 20, cider 6 shows that user's rating of
                // 5.
                details.RatingsByOthers = _otherUsers.Where(u => _personalLeaderBoard.Any(l => l.userprofile.TargetId == u.UserId))
                    .SelectMany(u => (u.DrunkList ?? new CiderRatingListEntryModel[0]).Where(r => r.CiderId == ciderId)
                        .Select(r => new RatingByOtherApiModel() { Username = u.Username, UserScore = u.Score, Rating = r.Rating, UserProfile = ProfileLink(u.UserId) })).ToList();
                apiResponse.Result = JsonConvert.SerializeObject(details);
            } else if (url.Equals(NetworkConstants.urlMetadata)) {
                // The level descriptions are added on the first metadata fetch and kept
                // afterwards.
                AddLevelDescriptionToTasteMetaData(_ciderMetaData);
                apiResponse.Result = JsonConvert.SerializeObject(_ciderMetaData);
            } else if (url.StartsWith(_ciderReviewsUrlTemplate)) {
                int ciderId = GetObjectIdFromUrl(url, _ciderReviewsUrlTemplate.Length);
                var cider = _moreCiderDetailsTestObject.First(c => c.Id == ciderId);
                apiResponse.Result = JsonConvert.SerializeObject(cider.ReviewList);
            } else if (url.StartsWith(_cideryUrlTemplate) && char.IsNumber(url[_cideryUrlTemplate.Length])) {
                int cideryId = GetObjectIdFromUrl(url, _cideryUrlTemplate.Length);

                var moreCideryDetails = _cideryDetailsTestObjects.FirstOrDefault(c => c.CideryId == cideryId);
                // In many-ciders mode, the cidery's Ciders list is replaced with the generated
                // ciders of that cidery, found on the thread pool.
                if (_isTestForManyCiders) {
                    moreCideryDetails.Ciders = await GetCidersbyCidery(cideryId).ConfigureAwait(false);
                }

                apiResponse.Result = JsonConvert.SerializeObject(moreCideryDetails);
            } else if (url.StartsWith(_reviewerLink) && !url.Contains("defaultimages")) {
                // The profile id is read after the account prefix. An unknown id fails with Gone,
                // and the result serializes null.
                PublicProfile profile = GetPublicProfile(GetObjectIdFromUrl(url, _reviewerLink.Length));
                if (profile == null)
                    (apiResponse.Succeeded, apiResponse.ErrorCode) = (false, CEReturnCode.Gone);
                apiResponse.Result = JsonConvert.SerializeObject(profile);
            } else if (url.Equals(_defaultImages)) {
                apiResponse.Result = JsonConvert.SerializeObject(_defaultProfileImages);
            } else if (url.StartsWith(NetworkConstants.urlFAQList + "?plat=")) {
                // The platform is everything after "?plat=", and it goes into each entry's URL
                // path: plat=ios gives faq/ios/rate for the first entry.
                string plat = url.Substring(url.IndexOf("?plat=") + 6);
                apiResponse.Result = JsonConvert.SerializeObject(new FAQListModel() {
                    Entries = _faqEntries.Select(e => new FAQEntryModel() { Desc = e[0], Url = NetworkConstants.UrlBase + "faq/" + plat + "/" + e[1] }).ToList() });
            } else if (url.StartsWith(_featuredMenuUrl)) {
                // The menu id follows the menu prefix. By default the reply is a menu with no
                // ciders that links to an external page.
                int menuId = GetObjectIdFromUrl(url, _featuredMenuUrl.Length);
                var tasteMenuDetailObject = new TasteMenuDetailsObject() {
                    Name = "Test Taste Menu", MenuId = menuId, FirstUsed = DateTime.UtcNow.ToString(), LastUsed = DateTime.UtcNow.ToString(),
                    ExternalUrl = "https://www.tastingnotes.example"
                };
                // An event sponsored by a cidery pours that cidery's ciders; the others link to their menu on the web
                var sponsoredEvent = _featuredEvents.FirstOrDefault(e => e.MenuLink?.TargetId == menuId && e.SponsorCideryId.HasValue);
                // Menus 1 and 2 belong to the two events sponsored by cidery 1, so they list
                // cidery 1's current ciders and drop the external link. Other menu ids, and any
                // menu requested before the first feed fetch, keep the default menu.
                if (sponsoredEvent != null) {
                    tasteMenuDetailObject.Ciders = CreateTasteMenuItemModelListFromCiderListEntryModelList(_ciderTestObjects.FindAll(c => c.CideryId == sponsoredEvent.SponsorCideryId.Value));
                    (tasteMenuDetailObject.Name, tasteMenuDetailObject.NumberOfCiders, tasteMenuDetailObject.ExternalUrl) = (sponsoredEvent.Title + " Menu", tasteMenuDetailObject.Ciders.Count, null);
                }
                apiResponse.Result = JsonConvert.SerializeObject(tasteMenuDetailObject);
            } else if (url.StartsWith(NetworkConstants.urlFetchLocations)) {
                (double lat, double lng, int dist) = (47.64959, -122.3491, 100);
                // Walks the query one '&'-separated pair at a time, replacing the defaults for
                // lat, lng and maxdist. The distance filter below reads maxdist from the query
                // again rather than using dist.
                int paramStart = url.IndexOf('?');
                while (true) {
                    int paramEnd = url.IndexOf('&', paramStart + 1);
                    if (paramEnd < 0) {
                        break;
                    }
                    string paramKeyVal = url.Substring(paramStart+1, paramEnd-paramStart-1);
                    int eqIndex = paramKeyVal.IndexOf('=');
                    string key = paramKeyVal.Substring(0, eqIndex);
                    string value = paramKeyVal.Substring(eqIndex+1);
                    if (key == "lat")
                        lat = double.Parse(value);
                    else if (key == "lng")
                        lng = double.Parse(value);
                    else if (key == "maxdist")
                        dist = int.Parse(value);
                    paramStart = paramEnd;
                }

                // At exactly (50, 50), three places are returned at and around the given point.
                // Anywhere else, four places (one more) are first offset from the point and then
                // moved to their stored coordinates below.
                LocationLists results =
                    (lat == 50 && lng == 50) ?
                    new LocationLists() {
                        Known = new List<Location>() {
                            new Location() {
                                Name = "Schilling Cider House",
                                Address = "708 N 34th St",
                                City = "Seattle",
                                State = "WA",
                                CountryId = 1,
                                IsBar = true,
                                IsRetail = true,
                                LocId = "123",
                                LocKind = "test",
                                Latitude = lat,
                                Longitude = lng,
                                DistancefromUser = "2",
                            },
                            new Location() {
                                Name = "PCC Natural Markets",
                                Address = "600 N 34th St",
                                City = "Seattle",
                                State = "WA",
                                CountryId = 1,
                                IsBar = false,
                                IsRetail = true,
                                LocId = "125",
                                LocKind = "test",
                                Latitude = lat+0.0001,
                                Longitude = lng+0.0001,
                                DistancefromUser = "23",
                            },
                            new Location() {
                                Name = "Some park",
                                Address = "701 N 34th St",
                                City = "Seattle",
                                State = "WA",
                                CountryId = 1,
                                IsBar = false,
                                IsRetail = false,
                                IsEventOnly = true,
                                LocId = "129",
                                LocKind = "test",
                                Latitude = lat-0.0001,
                                Longitude = lng-0.0001,
                                DistancefromUser = "25",
                            },
                        },
                        More = new List<Location>()
                    } :
                    new LocationLists() {
                        Known = new List<Location>() {
                            new Location() {
                                Name = "Schilling Cider House",
                                Address = "708 N 34th St",
                                City = "Seattle",
                                State = "WA",
                                CountryId = 1,
                                IsBar = true,
                                IsRetail = true,
                                LocId = "123",
                                LocKind = "test",
                                Latitude = lat,
                                Longitude = lng,
                                DistancefromUser = "2",
                            },
                            new Location() {
                                Name = "PCC Natural Markets",
                                Address = "600 N 34th St",
                                City = "Seattle",
                                State = "WA",
                                CountryId = 1,
                                IsBar = false,
                                IsRetail = true,
                                LocId = "125",
                                LocKind = "test",
                                Latitude = lat+0.0001,
                                Longitude = lng+0.0001,
                                DistancefromUser = "23",
                            },
                            new Location() {
                                Name = "Red Star Taco Bar",
                                Address = "513 N 36th St",
                                City = "Seattle",
                                State = "WA",
                                CountryId = 1,
                                IsBar = false,
                                IsRetail = true,
                                LocId = "127",
                                LocKind = "test",
                                Latitude = lat+0.0005,
                                Longitude = lng+0.0005,
                                DistancefromUser = "30",
                            },
                            new Location() {
                                Name = "Some park",
                                Address = "701 N 34th St",
                                City = "Seattle",
                                State = "WA",
                                CountryId = 1,
                                IsBar = false,
                                IsRetail = false,
                                IsEventOnly = true,
                                LocId = "129",
                                LocKind = "test",
                                Latitude = lat-0.0001,
                                Longitude = lng-0.0001,
                                DistancefromUser = "25",
                            },
                        },
                        More = new List<Location>()
                    };
                // Each place is matched by LocId to its stored place, which supplies the place id,
                // website, cideries, tasting room and menu. Away from (50, 50), the stored
                // coordinates replace the offsets.
                foreach (var loc in results.Known) {
                    var place = _retailPlaces.FirstOrDefault(p => p.LocId == loc.LocId);
                    if (place != null)
                        (loc.RetailPlaceId, loc.Website, loc.CideriesSeenHere, loc.TastingRoomFor, loc.Menu) = (place.RetailPlaceId, place.Website, place.CideriesSeenHere, place.TastingRoomFor, place.Menu);
                    if (place != null && !(lat == 50 && lng == 50))
                        (loc.Latitude, loc.Longitude) = (place.Latitude, place.Longitude);
                }
                // Away from the test position (50, 50) the places stay where they are: only those within maxdist meters answer
                var maxDistance = System.Web.HttpUtility.ParseQueryString(new Uri(url).Query)["maxdist"];
                // At (50, 50), or when maxdist is absent, every known place is returned. Otherwise
                // a place farther from the requested point than maxdist meters is removed.
                if (!(lat == 50 && lng == 50) && maxDistance != null)
                    results.Known.RemoveAll(l => FindDistance.DistanceFromInMeters(new Coordinates() { Latitude = lat, Longitude = lng }, l.LocationCoordinates) > int.Parse(maxDistance));
                apiResponse.Result = JsonConvert.SerializeObject(results);
            } else if (url.StartsWith(NetworkConstants.urlOnlineRetailerCountries)) {
                // The countries that any online retailer or any cidery ships to. The set removes
                // duplicates: country 2, listed by both retailer 202 and cidery 2, appears once.
                var countryIds = _retailPlaces.Where(p => p.IsOnline).SelectMany(p => p.ShipsToCountry).Concat(_cideryDetailsTestObjects.SelectMany(c => c.ShipsToCountryIds ?? new HashSet<int>()));
                apiResponse.Result = JsonConvert.SerializeObject(new DataAccessLayer.JsonModel.Retailers.OnlineRetailerCountryList() { CountryIds = new HashSet<int>(countryIds) });
            } else if (url.Equals(NetworkConstants.urlOnlineRetailers)) {
                // Only online places are listed, each turned into a retailer model.
                apiResponse.Result = JsonConvert.SerializeObject(new OnlineRetailerListApiModel() {
                    OnlineRetailerTemplate = NetworkConstants.urlRetailPlaceInfo + "/", OnlineRetailers = _retailPlaces.Where(p => p.IsOnline).Select(ToRetailerApiModel).ToList()
                });
            } else if (url.StartsWith(NetworkConstants.urlSearchCideriesThatShipToLocation)) {
                // When a state is given, only US-state lists are checked; otherwise only country
                // lists are. countryId must be present even when a state decides. For example,
                // state=WA finds cideries 2 and 3 and retailer 201, while countryId=2 alone finds
                // cidery 2 and retailer 202.
                var query = System.Web.HttpUtility.ParseQueryString(new Uri(url).Query);
                int countryId = int.Parse(query["countryId"]);
                string state = query["state"];
                Func<IEnumerable<int>, IEnumerable<string>, bool> shipsHere = (countries, states) => state != null ? (states?.Contains(state) ?? false) : (countries?.Contains(countryId) ?? false);
                apiResponse.Result = JsonConvert.SerializeObject(new ShippingSearchResponseApiModel() {
                    OnlineRetailerTemplate = NetworkConstants.urlRetailPlaceInfo + "/",
                    CideryIds = _cideryDetailsTestObjects.Where(c => shipsHere(c.ShipsToCountryIds, c.ShipsToUSStates)).Select(c => c.CideryId).Distinct().ToList(),
                    RetailerInfo = _retailPlaces.Where(p => p.IsOnline && shipsHere(p.ShipsToCountry, p.ShipToState)).Select(ToRetailerApiModel).ToList()
                });
            } else if (url.StartsWith(NetworkConstants.urlRetailPlaceInfo + "/")) {
                // Place details by RetailPlaceId, online retailers included. An unknown id fails
                // with DataNotFound and a null result.
                int placeId = GetObjectIdFromUrl(url, NetworkConstants.urlRetailPlaceInfo.Length + 1);
                var place = _retailPlaces.FirstOrDefault(p => p.RetailPlaceId == placeId);
                if (place == null)
                    (apiResponse.Succeeded, apiResponse.ErrorCode) = (false, CEReturnCode.DataNotFound);
                apiResponse.Result = JsonConvert.SerializeObject(place);
            } else if (url.StartsWith(NetworkConstants.locationByNameUrl + "?")) {
                // Searches physical places in one country. Name and city match as case-insensitive
                // substrings, and the state must match exactly; each test is skipped when its
                // parameter is absent. For example, countryId=1&retailName=cider returns places
                // 123 and 124.
                var query = System.Web.HttpUtility.ParseQueryString(new Uri(url).Query);
                Func<string, string, bool> matches = (value, wanted) => wanted == null || (value != null && value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0);
                var found = _retailPlaces.Where(p => !p.IsOnline && p.CountryId == int.Parse(query["countryId"]) && matches(p.Name, query["retailName"])
                                                     && matches(p.City, query["city"]) && (query["state"] == null || p.State == query["state"])).ToList();
                apiResponse.Result = JsonConvert.SerializeObject(new LocationLists() { Known = found, More = new List<Location>() });
            } else if (url.StartsWith(NetworkConstants.urlCiderySearchByState)) {
                // Cideries in a country, optionally limited to a state by the list entry's State,
                // which holds the abbreviation when one was found. countryId=1&state=WA returns
                // cidery 3.
                var query = System.Web.HttpUtility.ParseQueryString(new Uri(url).Query);
                var cideryIds = _cideryTestObjects.Where(c => c.CountryId == int.Parse(query["countryId"]) && (query["state"] == null || c.State == query["state"])).Select(c => c.CideryId);
                apiResponse.Result = JsonConvert.SerializeObject(new SearchByStateCideryListModel() { CideryIds = cideryIds.ToList() });
            } else if (url.StartsWith(_eventUrlTemplate)) {
                // The event is found by a CheckinLocId equal to the whole rest of the URL, so any
                // extra text after the id prevents a match.
                var featured = _featuredEvents.FirstOrDefault(e => e.CheckinLocId == url.Substring(_eventUrlTemplate.Length));
                if (featured == null)
                    (apiResponse.Succeeded, apiResponse.ErrorCode) = (false, CEReturnCode.DataNotFound);
                apiResponse.Result = JsonConvert.SerializeObject(featured);
            } else if (url.Equals(NetworkConstants.urlLocMetadataWithoutOauth)) {
                apiResponse.Result = JsonConvert.SerializeObject(_locationMetaDataApiModel);
            } else {
                // An unhandled GET is reported in the status instead of being thrown.
                apiResponse.Succeeded = false;
                apiResponse.Ex = new NotImplementedException();
            }
            return apiResponse;
        }

        /// <summary>
        /// Builds the user and average taste entries once per cider, all marked "Unrated": one for
        /// each metadata property, then one for the star rating. A cider that already has UserTaste
        /// is left as it is, so stored ratings persist.
        /// </summary>
        private void CreateInitialTasteProperties(MoreCiderDetails details) {
            if (details.UserTaste == null) {
                details.UserTaste = new UserTaste() { Ratings = new List<Ratings>() };
                details.AvgTaste = new AvgTaste() { Ratings = new List<Ratings>() };
                foreach (CiderTasteInfo prop in _ciderMetaData.Properties) {
                    details.UserTaste.Ratings.Add(new Ratings() { PropertyId = prop.PropertyId, RatingDesc = "Unrated" });
                    details.AvgTaste.Ratings.Add(new Ratings() { PropertyId = prop.PropertyId, RatingDesc = "Unrated" });
                }
                details.UserTaste.Ratings.Add(new Ratings() { PropertyId = CiderTasteInfo.StarRatingPropId, RatingDesc = "Unrated" });
                details.AvgTaste.Ratings.Add(new Ratings() { PropertyId = CiderTasteInfo.StarRatingPropId, RatingDesc = "Unrated" });
            }
        }

        Task<CEStatus<byte[]>> ICEHttpClient.GetImage(string urlImage, string token) {
            throw new NotImplementedException();
        }

        Task<string> ICEHttpClient.GetQRCode(string urlBase, string urlQRCode, string token) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Handles only the choice of a default profile picture. The text after "?d=" is unescaped
        /// and must equal one of the default image URLs exactly; it is then saved as an account
        /// edit, so it survives later token checks.
        /// </summary>
        Task<CEStatus<string>> ICEHttpClient.PostAsync(string url, string token) {
            if (url.StartsWith(NetworkConstants.urlUploadNewProfileImage + "?d=")) {
                string picture = Uri.UnescapeDataString(url.Substring(NetworkConstants.urlUploadNewProfileImage.Length + 3));
                if (!_defaultProfileImages.Contains(picture))
                    return Task.FromResult(new CEStatus<string>() { Succeeded = false, ErrorCode = CEReturnCode.BadServerRequest, ErrorMessage = "Not a default picture: " + picture });
                AddAccountEdit(token, (user, profile) => profile.ProfilePic = picture);
                return Task.FromResult(new CEStatus<string>() { Succeeded = true, Result = JsonConvert.SerializeObject(picture) });
            }
            throw new NotImplementedException();
        }

        // Applies an edit to the current user and keeps it for the account's next token checks
        private void AddAccountEdit(string token, Action<User, PublicProfile> edit) {
            // When the token has no list, or has the null left by a rename, a new list is started,
            // so a name freed by a rename can collect edits again.
            if (!_accountEdits.TryGetValue(token, out var edits) || edits == null)
                _accountEdits[token] = edits = new List<Action<User, PublicProfile>>();
            edits.Add(edit);
            // The edit is also applied at once to the current _user and _publicProfile, so a token
            // check must have set them first.
            edit(_user, _publicProfile);
        }

        /// <summary>
        /// Adds the cider's action links once, using a null Edit2 as the sign that none exist yet.
        /// Each link embeds the cider id that its handler reads back.
        /// </summary>
        private void CreateWebApiForCiderDetails(MoreCiderDetails details) {
            if (details.Edit2 == null) {
                details.Edit2 = new WebApiLinkModel() { TargetId = details.Id, Verb = "PUT", Link = _ciderUrlTemplate + details.Id.ToString() };
                details.SetUserRating = new WebApiLinkModel() { TargetId = details.Id, Verb = "PUT", Link = _ciderSetRatingUrlTemplate + details.Id.ToString() };
                details.NewReview = new WebApiLinkModel() { TargetId = details.Id, Verb = "POST", Link = _ciderNewReviewUrlTemplate + details.Id.ToString() };
                details.ImageList = new WebApiLinkModel() { TargetId = details.Id, Verb = "GET", Link = _ciderUrlTemplate + details.Id.ToString() + "/image" };
                details.AddImage = new WebApiLinkModel() { TargetId = details.Id, Verb = "POST", Link = _ciderUrlTemplate + details.Id.ToString() + "/image" };
                details.Wishlist = new WebApiLinkModel() { TargetId = details.Id, Verb = "PUT", Link = _ciderWishListUrlTemplate + details.Id.ToString() };
                details.CERecoFeedback = new WebApiLinkModel() { TargetId = details.Id, Verb = "PUT", Link = _ciderRecommendFeedBackUrlTemplate + details.Id.ToString() };
            }
        }

        private static RetailerApiModel ToRetailerApiModel(Location place) {
            // Only LocalDelivery produces a tagline.
            return new RetailerApiModel() { Name = place.Name, Website = place.Website, RetailPlaceId = place.RetailPlaceId, Tagline = place.LocalDelivery ? "Local delivery" : null };
        }

        // Adds or edits an online retailer: a new one takes every field, an edit only the fields it marks as changed
        private EditReponseModel EditOnlineRetailer(Location retailer, OnlineRetailerEditApiModel model, string verb) {
            // The verb is both the word in the reply and the switch between a new retailer and an
            // edit: only "added" counts as new, which sets every field.
            bool isNew = verb == "added";
            if (isNew || model.ChangeName)
                retailer.Name = model.Name;
            if (isNew || model.ChangeWebsite)
                retailer.Website = model.Website;
            if (isNew || model.ChangeShippingInfo) {
                (retailer.LocalDelivery, retailer.UsesShippingService) = (model.LocalDelivery, model.UsesShippingService);
                (retailer.ShipToState, retailer.ShipsToCountry) = (model.ShipToState.ToList(), model.ShipsToCountry.ToList());
            }
            // The reply names the retailer after the change, so a rename reports the new name.
            return new EditReponseModel() { RetailPlaceId = retailer.RetailPlaceId, Message = retailer.Name + " was " + verb + "." };
        }

        /// <summary>
        /// Wishlisted cider ids in the order they were added, without duplicates; both cider lists
        /// send them.
        /// </summary>
        private List<int> _wishlist = new List<int>();
        /// <summary>
        /// The feedback kind for each cider from the feedback PUT, keeping the latest one. Any
        /// entry removes that cider from the recommendations.
        /// </summary>
        private Dictionary<int, FeedbackKind> _recommendationFeedback = new Dictionary<int, FeedbackKind>();
        /// <summary>
        /// Uploaded images per cider id; each list is created on first use by GetCiderImages.
        /// </summary>
        private Dictionary<int, List<ImageCider>> _ciderImages = new Dictionary<int, List<ImageCider>>();

        // Top rated: every cider with an average rating, best first, overall and per category.
        private List<TopRatedList> GetTopRatedLists() {
            // Only ciders with a positive average appear. The rating PUT sets AvgLike to the
            // user's star rating, so these are the ciders the user has starred. For example,
            // starring cider 6 at 5 and cider 1 at 3 gives Overall [6, 1], "Apple: Common/Draft"
            // [1] and "Apple: Cyser" [6].
            var rated = _ciderTestObjects.Where(c => c.AvgLike > 0).OrderByDescending(c => c.AvgLike).ToList();
            var lists = new List<TopRatedList>() { new TopRatedList() { IsDefault = true, Label = "Overall", CiderIds = rated.Select(c => c.Id).ToList() } };
            // The category lists follow DisplayOrder, and categories with no rated cider are left
            // out.
            foreach (var category in _ciderMetaData.Categories.OrderBy(c => c.DisplayOrder)) {
                var ids = rated.Where(c => _moreCiderDetailsTestObject.Any(d => d.Id == c.Id && d.Category == category.CategoryId)).Select(c => c.Id).ToList();
                if (ids.Any())
                    lists.Add(new TopRatedList() { Label = category.Name, CiderIds = ids });
            }
            return lists;
        }

        // Recommended: ciders not yet rated, still made, in a category of a cider the user rated 4 stars or more, without feedback.
        private List<int> GetRecommendedCiderIds() {
            // The liked categories come from ciders the user rated 4 or more. For example, rating
            // cider 6 a 5 makes category 4 liked. Cider 5, also in category 4 and unrated, is then
            // recommended, while cider 7 is left out because it is retired.
            var likedCategories = _moreCiderDetailsTestObject.Where(d => _ciderTestObjects.Any(c => c.Id == d.Id && c.UserLike >= 4)).Select(d => d.Category).ToList();
            return _moreCiderDetailsTestObject.Where(d => !d.IsRetired && likedCategories.Contains(d.Category) && !_recommendationFeedback.ContainsKey(d.Id)
                && _ciderTestObjects.Any(c => c.Id == d.Id && c.UserLike == 0)).Select(d => d.Id).ToList();
        }

        // Taste search: ?Country=<id>&Category=<option index>&Sweetness=<1 dry, 2 semi-sweet, 3 sweet>; 0 or absent is no preference.
        private List<int> SearchByTaste(string url) {
            // Parses the query into a map from name to integer, dropping pairs that are not
            // name=integer. The three criteria then filter the ciders that have details.
            var query = url.Substring(url.IndexOf('?') + 1).Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2 && int.TryParse(p[1], out _))
                .ToDictionary(p => p[0], p => int.Parse(p[1]));
            var categoryOptions = _ciderMetaData.SearchDimensions.First(d => d.QueryName == "Category").Options;
            return _ciderTestObjects.Where(c => {
                var details = _moreCiderDetailsTestObject.FirstOrDefault(d => d.Id == c.Id);
                if (details == null)
                    return false;
                // The country is that of the cider's cidery, taken from its list entry.
                if (query.TryGetValue("Country", out int country) && country != 0 && _cideryTestObjects.First(y => y.CideryId == c.CideryId).CountryId != country)
                    return false;
                // Category is an index into the search options, mapped to a category by name. For
                // example, 1 picks "Apple: Common/Draft", which is category 1 and returns ciders 1
                // and 4. An index past the end of the options throws.
                if (query.TryGetValue("Category", out int option) && option != 0
                    && _ciderMetaData.Categories.FirstOrDefault(k => k.Name == categoryOptions[option])?.CategoryId != details.Category)
                    return false;
                if (query.TryGetValue("Sweetness", out int sweetness) && sweetness != 0) {
                    var kind = details.CideryReportedSweetness;
                    // Dry and SemiDry are level 1, SemiSweet is 2, Unknown is 0, and every other
                    // kind, such as Sweet or SemiSweetSweet, is 3. A cider of Unknown sweetness
                    // never matches, since a query value of 0 means no preference. Sweetness=3
                    // returns ciders 2, 5 and 6.
                    int level = kind == SweetnessKind.Dry || kind == SweetnessKind.SemiDry ? 1 : kind == SweetnessKind.SemiSweet ? 2 : kind == SweetnessKind.Unknown ? 0 : 3;
                    if (level != sweetness)
                        return false;
                }
                return true;
            }).Select(c => c.Id).ToList();
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that adds to it changes the stored images.
        /// </summary>
        private List<ImageCider> GetCiderImages(int ciderId) {
            if (!_ciderImages.ContainsKey(ciderId))
                _ciderImages[ciderId] = new List<ImageCider>();
            return _ciderImages[ciderId];
        }

        // An uploaded cider photo: the first one of a cider becomes its default image.
        private DataAccessLayer.JsonModel.ImageUploadResultApiModel AddCiderImage(int ciderId, byte[] image) {
            var images = GetCiderImages(ciderId);
            // The image id is the cider id times 1000 plus the current count plus one: cider 6's
            // first upload gets 6001 and its second 6002. The link includes the upload's byte
            // count.
            int imageId = ciderId * 1000 + images.Count + 1;
            string link = "https://images.tastingnotes.example/cider/" + ciderId + "/" + imageId + "-" + image.Length + ".jpg";
            // IsDefault is worked out before the Add, so only a cider's first image becomes the
            // default.
            images.Add(new ImageCider() { Id = imageId, LargeUrl = link, IsDefault = images.Count == 0 });
            var details = _moreCiderDetailsTestObject.First(c => c.Id == ciderId);
            // The first upload also becomes the cider's large image and its icon.
            if (images.Count == 1) {
                details.LargeImageUrl = link;
                details.IconUrl = link;
            }
            return new DataAccessLayer.JsonModel.ImageUploadResultApiModel() { imageId = imageId, altText = details.Name, imageLink = link, iconLink = link, isNewDefault = images.Count == 1 };
        }

        /// <summary>
        /// Reads the run of digits that starts at startIndex and converts it. For
        /// "…cider/42/image", starting right after "cider/", it reads 42. When no digit is there,
        /// the empty string fails to convert, and a run too long for an int overflows.
        /// </summary>
        private int GetObjectIdFromUrl(string url, int startIndex) {
            int idLength = 0;
            char[] arr = url.ToCharArray();

            for (int i = startIndex; i < url.Length; i++) {
                if (char.IsNumber(arr[i])) {
                    idLength++;
                } else {
                    break;
                }
            }

            return Convert.ToInt32(url.Substring(startIndex, idLength));
        }
        /// <summary>
        /// Adds a rating entry for each cider in the list currently being sent that has a positive
        /// UserLike and no entry yet. It runs before each full list is sent and after each star
        /// rating.
        /// </summary>
        private void CreateUserRatingList() {
            var ciderList = _isTestForManyCiders ? _manyCiderTestObjects : _ciderTestObjects;
            foreach (var cider in ciderList) {
                if (cider.UserLike > 0) {

                    if (!_userRatingTestObjects.Exists(o => o.CiderId == cider.Id)) {
                        _userRatingTestObjects.Add(new CiderRatingListEntryModel() { CiderId = cider.Id, Rating = cider.UserLike });
                    }
                }
            }
        }
        /// <summary>
        /// Gathers the user's reviews across all ciders, in the order of the details list.
        /// </summary>
        private List<Review> CreateReviewListForPublicProfile(int userId) {
            List<Review> listOfReviewsForThisUser = new List<Review>();
            foreach (MoreCiderDetails mcd in _moreCiderDetailsTestObject) {
                listOfReviewsForThisUser.AddRange(mcd.ReviewList.FindAll(r => r.ReviewerId == userId));
            }
            return listOfReviewsForThisUser;
        }
        /// <summary>
        /// The profile GET reads this id back from the text after the account prefix.
        /// </summary>
        private static WebApiLinkModel ProfileLink(int userId) {
            return new WebApiLinkModel() { TargetId = userId, Verb = "GET", Link = _reviewerLink + userId.ToString() };
        }

        private static int QueryInt(string url, string key, int fallback) {
            // The key must come right after '?' or '&', so asking for n in "?xn=5" gives the
            // fallback. For example, "?n=20" gives 20, and a missing key or a value that is not
            // all digits gives the fallback.
            var match = System.Text.RegularExpressions.Regex.Match(url, "[?&]" + key + "=(\\d+)");
            return match.Success ? int.Parse(match.Groups[1].Value) : fallback;
        }

        // A user's badges (earned or still to earn): joined; wrote a review; follows someone (the current user only)
        private PublicProfile.UserBadge[] GetBadges(int userId, bool earned) {
            // has[i] lines up with _badgeKinds[i]. Joining is always earned, reviewing needs at
            // least one review, and following counts only for the current user with a non-empty
            // personal leaderboard. For example, user 20, with one review, has earned the first
            // two badges.
            var has = new[] { true, CreateReviewListForPublicProfile(userId).Count > 0, userId == _user?.UserId && _personalLeaderBoard.Count > 0 };
            // The earned flag picks which side is returned: true gives the badges already earned,
            // false gives those still to earn.
            return Enumerable.Range(0, _badgeKinds.Length).Where(i => has[i] == earned).Select(i => new PublicProfile.UserBadge() {
                Category = _badgeKinds[i][0], Desc = _badgeKinds[i][1], Level = 1, ImageUrl = _baseUrl + "badge/" + _badgeKinds[i][0].ToLower() + ".png",
                HasBeenNotified = userId != _user?.UserId || _seenBadges.Contains(_badgeKinds[i][0]) }).ToArray();
        }

        // The public profile of the current user or of another user, as it stands now (null for an unknown user)
        private PublicProfile GetPublicProfile(int userId) {
            // The profile objects are changed in place. The current user's profile, which the
            // token check also sends, and each other user's stored profile carry these computed
            // fields in later replies.
            var profile = userId == _user?.UserId ? _publicProfile : _otherUsers.FirstOrDefault(u => u.UserId == userId);
            if (profile != null) {
                profile.Reviews = CreateReviewListForPublicProfile(userId);
                profile.Badges = GetBadges(userId, true);
                // Unearned badges are listed only for the current user.
                profile.UnearnedBadges = userId == _user?.UserId ? GetBadges(userId, false) : null;
                profile.BadgeCount = profile.Badges.Length;
                profile.IsFollowing = _personalLeaderBoard.Any(l => l.userprofile.TargetId == userId);
                profile.Timestamp = DateTime.UtcNow;
            }
            return profile;
        }

        // Everyone by score, and the users the current user follows
        private LeaderBoard GetLeaderBoard(bool success) {
            // Each profile is refreshed, then ranked by score with the highest first, and
            // positions count from 1. Ties keep list order: other users first, the current user
            // last. Scores 42, 17, 8 and 0 give positions 1 to 4.
            var users = _otherUsers.Select(u => GetPublicProfile(u.UserId)).ToList();
            if (_user != null && _publicProfile != null)
                users.Add(GetPublicProfile(_user.UserId));
            var entries = users.OrderByDescending(u => u.Score).Select((u, i) => new Leader() {
                username = u.Username, userprofile = ProfileLink(u.UserId), userprofilepic = u.ProfilePic, score = u.Score, badgecount = u.BadgeCount, position = i + 1 }).ToList();
            // personal holds the followed users' entries from the overall ranking, keeping their
            // overall positions rather than ranking them separately.
            return new LeaderBoard() { success = success, entries = entries,
                personal = entries.Where(l => _personalLeaderBoard.Any(p => p.userprofile.TargetId == l.userprofile.TargetId)).ToList() };
        }

        /// <summary>
        /// One menu item per cider, each sharing the cider's list entry and carrying a PUT link
        /// under menu/item/; PutAsync accepts that link and changes nothing.
        /// </summary>
        private List<TasteMenuItemModel> CreateTasteMenuItemModelListFromCiderListEntryModelList(List<CiderListEntryModel> ciderList) {
            List<TasteMenuItemModel> menuItems = new List<TasteMenuItemModel>();
            foreach (CiderListEntryModel ce in ciderList) {
                menuItems.Add(new TasteMenuItemModel() {
                    CiderId = ce.Id, CiderInfo = ce, ItemDesc = null,
                    LinkTrack = new WebApiLinkModel() { TargetId = ce.Id, Verb = "PUT", Link = _featuredMenuUrl + "item/" + ce.Id.ToString() }
                });
            }
            return menuItems;
        }

        /// <summary>
        /// On the first call it generates 8000 entries: 4000 passes, each adding one cidery-1 cider
        /// and one cidery-2 cider, with ids counting down from 8000 to 1. Each later call adds at
        /// most one stock cider.
        /// </summary>
        private void PopulateManyCiderTestObjectsList() {
            if (_manyCiderTestObjects.Count != 0) {
                var index = 0;
                // Skips the stock ciders already added, then adds the next one, if any remains.
                while (index < _ciderTestObjects.Count && _manyCiderTestObjects.Contains(_ciderTestObjects[index])) {
                    index++;
                }
                if (index < _ciderTestObjects.Count && !_manyCiderTestObjects.Contains(_ciderTestObjects[index])) {
                    _manyCiderTestObjects.Add(_ciderTestObjects[index]);
                }
                return;
            }
            var tieCount = 8000;
            var userLikedTurnCount = 500;
            var cyserCount = 4000;

            var eagleCount = 4000;

            while (cyserCount > 0 || eagleCount > 0) {
                var tieObject = new CiderListEntryModel() {
                    Id = tieCount,
                    Name = RandomString(),
                    CideryId = 1,
                    Tagline = "",
                    CideryName = "Tieton Cider Works",
                    AvgLike = 0m,
                    UserLike = 0
                };

                // userLikedTurnCount drops by one per entry, so the first 500 entries, ids 8000
                // down to 7501, get a rating: 1 for cidery-1 ciders and 2 for cidery-2 ciders.
                if (userLikedTurnCount > 0) {
                    tieObject.UserLike = 1;
                }
                tieCount--;
                userLikedTurnCount--;

                _manyCiderTestObjects.Add(tieObject);
                var eagleObject = new CiderListEntryModel() {
                    Id = tieCount,
                    Name = RandomString(),
                    CideryId = 2,
                    Tagline = "",
                    CideryName = "Eaglemount Wine & Cider",
                    AvgLike = 0m,
                    UserLike = 0
                };

                if (userLikedTurnCount > 0) {
                    eagleObject.UserLike = 2;
                }
                tieCount--;
                userLikedTurnCount--;
                _manyCiderTestObjects.Add(eagleObject);

                cyserCount--;
                eagleCount--;
            }
        }

        /// <summary>
        /// One generator shared by all instances, used for random cidery and cider names.
        /// </summary>
        private static readonly Random random = new Random();
        public static string RandomString() {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Random.Next excludes its upper bound, so names have 5 to 14 characters drawn from
            // upper-case letters and digits.
            int length = random.Next(5, 15);
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Runs the lookup on the thread pool and returns a new list of the generated ciders of
        /// that cidery.
        /// </summary>
        private async Task<List<CiderListEntryModel>> GetCidersbyCidery(int cideryId) {
            return await Task.Run(() => {
                return _manyCiderTestObjects.FindAll(c => c.CideryId == cideryId);
            }).ConfigureAwait(false);
        }
        private void AddLevelDescriptionToTasteMetaData(CiderMetadata metaData) {
            // Five level bands are added once, detected through the first property's LevelDescs.
            // Level n covers n − 0.5 to n + 0.5, so a Sweetness rating of 4 gets "Sweetness: 4". A
            // rating of 0 falls in no band.
            if (metaData.Properties[0].LevelDescs == null) {
                foreach (var p in metaData.Properties) {
                    p.LevelDescs = new List<CiderTasteLevelInfo>() {
                        new CiderTasteLevelInfo() { Desc = p.Name + ": 1", MinValue = 0.5m, MaxValue = 1.5m },
                        new CiderTasteLevelInfo() { Desc = p.Name + ": 2", MinValue = 1.5m, MaxValue = 2.5m },
                        new CiderTasteLevelInfo() { Desc = p.Name + ": 3", MinValue = 2.5m, MaxValue = 3.5m },
                        new CiderTasteLevelInfo() { Desc = p.Name + ": 4", MinValue = 3.5m, MaxValue = 4.5m },
                        new CiderTasteLevelInfo() { Desc = p.Name + ": 5", MinValue = 4.5m, MaxValue = 5.5m },
                    };
                }
            }
        }

        // A new cider category: the metadata goes to its next version, which the cider details then name
        public void AddCiderCategory(string name) {
            // The new id is one above the highest, and DisplayOrder is the count before the Add
            // plus one. With the seven stock categories, the new one gets id 7 and DisplayOrder 8.
            _ciderMetaData.Categories.Add(new CiderCategory() { CategoryId = _ciderMetaData.Categories.Max(c => c.CategoryId) + 1, Name = name, DisplayOrder = _ciderMetaData.Categories.Count + 1 });
            _ciderMetaData.Version++;
            // Every cider's MetadataVersion follows the new version, so clients can tell their
            // cached metadata is out of date.
            _moreCiderDetailsTestObject.ForEach(d => d.MetadataVersion = _ciderMetaData.Version);
        }

        /// <summary>
        /// A URL under the cider template stores a cider image. Any other URL gets a made-up image
        /// record, and an upload to the profile-image URL is also saved as an account edit. The
        /// reply comes after a 5-second delay.
        /// </summary>
        async Task<string> ICEHttpClient.UploadImageUser(string urlUploadImage, byte[] newImage, string token) {
            if (urlUploadImage.StartsWith(_ciderUrlTemplate))
                return JsonConvert.SerializeObject(AddCiderImage(GetObjectIdFromUrl(urlUploadImage, _ciderUrlTemplate.Length), newImage));
            // The id is one more than the number of stored account edits: with none, it is 1, and
            // the link ends in /1-<byte count>.jpg. Lists set to null by a rename count as 0.
            int imageId = _accountEdits.Values.Sum(e => e?.Count ?? 0) + 1;
            string imageLink = urlUploadImage + "/" + imageId + "-" + newImage.Length + ".jpg";
            DataAccessLayer.JsonModel.ImageUploadResultApiModel result = new DataAccessLayer.JsonModel.ImageUploadResultApiModel() {
                imageId = imageId, altText = token, imageLink = imageLink, iconLink = imageLink + "?icon", isNewDefault = false
            };
            if (urlUploadImage == NetworkConstants.urlUploadNewProfileImage)
                AddAccountEdit(token, (user, profile) => profile.ProfilePic = result.iconLink);
            await Task.Delay(5000);
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Each branch reads the JSON body, changes the stored data and sets result. Validation
        /// failures throw HttpRequestException with the status in its message.
        /// </summary>
        async Task<string> ICEHttpClient.PostJsonAsync(string url, StringContent jsonContent, string token) {
            object result = null;
            if (url.StartsWith(_ciderNewReviewUrlTemplate)) {
                string jsonString = await jsonContent.ReadAsStringAsync();
                var newReviewModel = JsonConvert.DeserializeObject<ReviewEditModel>(jsonString);
                int ciderId = GetObjectIdFromUrl(url, _ciderNewReviewUrlTemplate.Length);
                var cider = _moreCiderDetailsTestObject.First(c => c.Id == ciderId);
                // The review takes the user's current star rating. That needs the cider's details
                // to have been fetched once, since the taste entries are built then.
                var rating = cider.UserTaste.Ratings.FirstOrDefault(r => r.PropertyId == CiderTasteInfo.StarRatingPropId).Rating;
                // A place is tagged only when the request asks for it and its LocId is a known
                // place; otherwise the location is empty.
                string taggedAt = newReviewModel.TagLocWithReview == true ? _retailPlaces.FirstOrDefault(p => p.LocId == newReviewModel.LocId)?.Name : null;
                // The reviewer score is fixed at 10.
                AddCiderReview(ciderId, _user.UserId, _user.Username, 10, rating, newReviewModel.Text, taggedAt ?? "");
                result = new AddReviewResponseModel() { success = true, ciderurl = "https://www.tastingnotes.example" };
            } else if (url.Equals(NetworkConstants.urlCiderList)) {
                string content = await jsonContent.ReadAsStringAsync();
                var newCider = JsonConvert.DeserializeObject<EditCiderModel>(content);
                // The new name is trimmed and compared without case, only against ciders of the
                // same cidery, so another cidery may use the same name.
                if (_ciderTestObjects.Any(c => c.CideryId == newCider.CideryId && string.Equals(c.Name, newCider.Name?.Trim(), StringComparison.OrdinalIgnoreCase)))
                    throw new HttpRequestException("409 (Conflict)");   // the cidery already lists a cider of that name
                return JsonConvert.SerializeObject(AddCider(newCider));
            } else if (url.Equals(NetworkConstants.urlCideryList)) {
                string content = await jsonContent.ReadAsStringAsync();
                var newCideryModel = JsonConvert.DeserializeObject<EditCideryModel>(content);
                // Cidery names must be unique across every cidery, ignoring case, including those
                // with random names added by list fetches.
                if (_cideryTestObjects.Any(c => string.Equals(c.Name, newCideryModel.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new HttpRequestException("409 (Conflict)");   // a cidery of that name is listed
                int maxCideryId = _cideryTestObjects.Max(c => c.CideryId);
                // CountryId must be present. The new cidery gets the next id and its shipping data
                // from the same model, and the reply is its list entry.
                SetShippingInfo(MakeCideryObject(maxCideryId + 1, newCideryModel.Name, newCideryModel.CountryId.Value, newCideryModel.City, newCideryModel.State, 
                    newCideryModel.URL), newCideryModel);
                result = _cideryTestObjects.First(c => c.CideryId == maxCideryId + 1);
            } else if (url == NetworkConstants.urlCheckin) {
                string content = await jsonContent.ReadAsStringAsync();
                var checkinModel = JsonConvert.DeserializeObject<DataAccessLayer.JsonModel.CheckInModel>(content);
                // A check-in only raises the event; no activity or other data is recorded.
                OnUserCheckin?.Invoke(checkinModel);
                result = "";
            } else if (url.StartsWith(NetworkConstants.urlPersonalLeaderboardUpdate)) {
                string content = await jsonContent.ReadAsStringAsync();
                var model = JsonConvert.DeserializeObject<PersonalLeaderboardUpdate>(content);
                OnPersonalLeaderboardUpdate?.Invoke(model);

                // only a known user can be followed
                var followed = _otherUsers.FirstOrDefault(u => string.Equals(u.Username, model.entry, StringComparison.OrdinalIgnoreCase));
                // Action 0 follows a known user, and only once. Any other action unfollows by
                // name, even a name that was never followed.
                if (model.action == 0 && followed != null) {
                    var newFollowing = new Leader() { username = followed.Username, userprofile = ProfileLink(followed.UserId), score = followed.Score, position = 1 };

                    if (!_personalLeaderBoard.Any(l => l.username == followed.Username))
                        _personalLeaderBoard.Add(newFollowing);
                } else if (model.action != 0) {
                    var existingFollowing = _personalLeaderBoard.FirstOrDefault(l => string.Equals(l.username, model.entry, StringComparison.OrdinalIgnoreCase));
                    if (existingFollowing != null)
                        _personalLeaderBoard.Remove(existingFollowing);
                }

                // The success flag is false only when the request tries to follow an unknown user.
                result = GetLeaderBoard(model.action != 0 || followed != null);
            } else if (url.Equals(NetworkConstants.urlCreateAccount)) {
                string content = await jsonContent.ReadAsStringAsync();
                var registerModel = JsonConvert.DeserializeObject<RegisterApiModel>(content);
                var response = new RegisterApiResponseModel() { Code = RegisterApiResponseModel.RespKind.Success };
                // The checks run in order: a taken name (any case), then a used e-mail (any case),
                // then the password rule. Only an account that passes all three is stored.
                if (_registeredAccountEmails.ContainsKey(registerModel.UserName)) {
                    response.Code = RegisterApiResponseModel.RespKind.UsernameAlreadyUsed;
                    response.ErrorMessage = "The username " + registerModel.UserName + " is already taken";
                } else if (_registeredAccountEmails.Values.Any(e => string.Equals(e, registerModel.Email, StringComparison.OrdinalIgnoreCase))) {
                    response.Code = RegisterApiResponseModel.RespKind.EmailAlreadyUsed;
                    response.ErrorMessage = "There is already an account for " + registerModel.Email;
                } else if (registerModel.Password != registerModel.UserName) {
                    // the login rule: the password equals the user name
                    response.Code = RegisterApiResponseModel.RespKind.BadPassword;
                    response.ErrorMessage = "The password must be the same as the username";
                } else {
                    _registeredAccountEmails.Add(registerModel.UserName, registerModel.Email);
                }
                result = response;
            } else if (url.Equals(NetworkConstants.urlShoppingLinkTrack)) {
                var click = JsonConvert.DeserializeObject<Dictionary<string, string>>(await jsonContent.ReadAsStringAsync());
                // Clicks are counted per kind and key, and both must be in the body. The second
                // click on the same link replies with 2.
                string clicked = click["kind"] + ":" + click["key"];
                result = _shoppingLinkClicks[clicked] = _shoppingLinkClicks.GetValueOrDefault(clicked) + 1;
            } else if (url.Equals(NetworkConstants.urlOnlineRetailers)) {
                // A new online retailer gets the next place id, 203 with the stock places, and the
                // same value as its LocId. It is stored before EditOnlineRetailer fills in its
                // fields.
                var retailer = new Location() { RetailPlaceId = _retailPlaces.Max(p => p.RetailPlaceId) + 1, LocKind = "online", IsOnline = true };
                retailer.LocId = retailer.RetailPlaceId.ToString();
                _retailPlaces.Add(retailer);
                result = EditOnlineRetailer(retailer, JsonConvert.DeserializeObject<OnlineRetailerEditApiModel>(await jsonContent.ReadAsStringAsync()), "added");
            } else if (url.Equals(NetworkConstants.urlCiderMerge) || url.Equals(NetworkConstants.urlCideryMerge))
                result = Merge(url.Equals(NetworkConstants.urlCiderMerge), JsonConvert.DeserializeObject<CiderApiMergeModel>(await jsonContent.ReadAsStringAsync()));
            else if (url.Equals(NetworkConstants.urlSubmitContact)) {
                var contact = JsonConvert.DeserializeObject<ContactRequestModel>(await jsonContent.ReadAsStringAsync());
                // A blank or missing message answers 400. The reply numbers messages from 1, in
                // the order they arrive.
                if (string.IsNullOrWhiteSpace(contact.Message))
                    throw new HttpRequestException("400");
                contact.Username = contact.Username ?? token;
                ContactRequests.Add(contact);
                result = "Message " + ContactRequests.Count + " from " + contact.Username + " received";
            } else if (url.Equals(NetworkConstants.urlSubmitIssueReport)) {
                var report = JsonConvert.DeserializeObject<IssueReportModel>(await jsonContent.ReadAsStringAsync());
                // A merged id counts as its survivor, so a report on 6221 is accepted while cider
                // 4 exists. The stored report keeps the id that was sent.
                if (!_ciderTestObjects.Any(c => c.Id == _mergedCiders.GetValueOrDefault(report.ObjectId, report.ObjectId)))
                    throw new HttpRequestException("404");
                IssueReports.Add(report);
                result = "Issue report " + IssueReports.Count + " about cider " + report.ObjectId + " received";
            }

            // Every branch that matches either throws or sets a non-null result, empty strings
            // included, so reaching the throw means the URL was not handled.
            if(result != null)
                return JsonConvert.SerializeObject(result);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Parses the form body as text. The user name lies between "username=" and
        /// "&amp;password=", and the password is everything after; both are unescaped. They must be
        /// equal, and the access token returned is the user name itself, which GetAsync later
        /// treats as the account. For example, username=demo&amp;password=demo gives the token
        /// "demo".
        /// </summary>
        async Task<CEStatus<string>> ICEHttpClient.PostForLoginAsync(string url, StringContent jsonContent, string clientId) {
            if (url == NetworkConstants.urlOauthToken) {
                string content = await jsonContent.ReadAsStringAsync();

                // 9 and 10 are the lengths of "username=" and "&password=".
                int userIndex = content.IndexOf("username=") + 9;
                int userEndIndex = content.IndexOf("&password=");
                int pwIndex = userEndIndex + 10;
                string username = Uri.UnescapeDataString(content.Substring(userIndex, userEndIndex - userIndex));
                string password = Uri.UnescapeDataString(content.Substring(pwIndex));

                if (username != password)
                    throw new HttpRequestException("401");

                // The token type and lifetime are fixed values.
                TokenModel responseMsg = new TokenModel() { access_token = username, token_type = "password", expires_in = 12345, error = null, error_description = null };
                return new CEStatus<string>() { Succeeded = true, Result = JsonConvert.SerializeObject(responseMsg) };
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Handles PUTs without a body, by URL. Rater level, wishlist, feedback and menu-item
        /// tracking reply at once. Votes and cidery follows or likes set result and reach the
        /// shared reply at the end; a URL that matches nothing throws.
        /// </summary>
        Task<CEStatus<string>> ICEHttpClient.PutAsync(string url, string token) {
            object result = null;
            if (url.StartsWith(NetworkConstants.urlUpdateRaterLevel)) {
                return Task.FromResult(new CEStatus<string> { Succeeded = true });
            } else if (url.StartsWith(_ciderWishListUrlTemplate)) {
                int ciderId = GetObjectIdFromUrl(url, _ciderWishListUrlTemplate.Length);
                // Only a URL ending exactly in "?add=true" adds; anything else removes. The
                // cider's details flag is set to match, which needs the cider's details to exist.
                bool add = url.EndsWith("?add=true");
                if (add && !_wishlist.Contains(ciderId))
                    _wishlist.Add(ciderId);
                else if (!add)
                    _wishlist.Remove(ciderId);
                _moreCiderDetailsTestObject.First(c => c.Id == ciderId).IsInWishlist = add;
                return Task.FromResult(new CEStatus<string>() { Succeeded = true, Result = "" });
            } else if (url.StartsWith(_ciderRecommendFeedBackUrlTemplate)) {
                int ciderId = GetObjectIdFromUrl(url, _ciderRecommendFeedBackUrlTemplate.Length);
                // The kind is the integer after "?kind=", cast to FeedbackKind; repeated feedback
                // for a cider overwrites the earlier kind.
                _recommendationFeedback[ciderId] = (FeedbackKind)int.Parse(url.Substring(url.IndexOf("?kind=") + 6));
                return Task.FromResult(new CEStatus<string>() { Succeeded = true, Result = "" });
            } else if (url.Contains("/upvote/")) {
                // The review id starts 7 characters after the review prefix, the length of
                // "upvote/": for …review/upvote/6000 it reads 6000, matching the upvote template
                // the feed sends.
                int revId = GetObjectIdFromUrl(url, _readUpdateDeleteReviewLink.Length + 7);
                var ciderDetails = _moreCiderDetailsTestObject.FirstOrDefault(c => c.ReviewList.Any(r => r.ReviewId == revId));
                Review rev = null;
                if(ciderDetails != null)
                    rev = ciderDetails.ReviewList.FirstOrDefault(r => r.ReviewId == revId);
                if(rev != null) {
                    // Each upvote adds one to both the total and the user's own vote, and
                    // clearvote takes one from each.
                    rev.UpVotes++;
                    rev.UserVote++;
                } else
                    throw new HttpRequestException("404 (Not Found)");
                result = new ReviewVoteResponseModel() { reviewId = rev.ReviewId, votes = rev.UpVotes };
            } else if (url.Contains("/clearvote/")) {
                // 10 is the length of "clearvote/".
                int revId = GetObjectIdFromUrl(url, _readUpdateDeleteReviewLink.Length+10);
                var ciderDetails = _moreCiderDetailsTestObject.FirstOrDefault(c => c.ReviewList.Any(r => r.ReviewId == revId));
                Review rev = null;
                if (ciderDetails != null)
                    rev = ciderDetails.ReviewList.FirstOrDefault(r => r.ReviewId == revId);
                if (rev != null) {
                    rev.UpVotes--;
                    rev.UserVote--;
                } else
                    throw new HttpRequestException("404 (Not Found)");
                result = new ReviewVoteResponseModel() { reviewId = rev.ReviewId, votes = rev.UpVotes };
            } else {
                if (url.StartsWith(_featuredMenuUrl + "item/")) {
                    return Task.FromResult(new CEStatus<string>() { Succeeded = true, Result = "" });
                } else if (url.StartsWith(_cideryFollowTemplate)) {
                    int id = GetObjectIdFromUrl(url, _cideryFollowTemplate.Length);
                    var detail = _cideryDetailsTestObjects.First(c => c.CideryId == id);
                    // The count changes only when the user's set of followed cideries changes, so
                    // a second follow of the same cidery replies with the same count. Unfollow,
                    // like and unlike work the same way.
                    if (!_user.IsFollowingCideryIds.Contains(id)) {
                        _user.IsFollowingCideryIds.Add(id);
                        detail.NumFollowers++;
                    }
                    result = new CideryFollowResponseModel { NumFollowers = detail.NumFollowers };
                } else if (url.StartsWith(_cideryUnfollowTemplate)) {
                    int id = GetObjectIdFromUrl(url, _cideryUnfollowTemplate.Length);
                    var detail = _cideryDetailsTestObjects.First(c => c.CideryId == id);
                    if (_user.IsFollowingCideryIds.Contains(id)) {
                        _user.IsFollowingCideryIds.Remove(id);
                        detail.NumFollowers--;
                    }
                    result = new CideryFollowResponseModel { NumFollowers = detail.NumFollowers };
                } else if (url.StartsWith(_cideryLikeTemplate)) {
                    int id = GetObjectIdFromUrl(url, _cideryLikeTemplate.Length);
                    var detail = _cideryDetailsTestObjects.First(c => c.CideryId == id);
                    if (!_user.LikesCideryIds.Contains(id)) {
                        _user.LikesCideryIds.Add(id);
                        detail.NumLikes++;
                    }
                    result = new CideryLikeResponseModel { NumLikes = detail.NumLikes };
                } else if (url.StartsWith(_cideryUnlikeTemplate)) {
                    int id = GetObjectIdFromUrl(url, _cideryUnlikeTemplate.Length);
                    var detail = _cideryDetailsTestObjects.First(c => c.CideryId == id);
                    if (_user.LikesCideryIds.Contains(id)) {
                        _user.LikesCideryIds.Remove(id);
                        detail.NumLikes--;
                    }
                    result = new CideryLikeResponseModel { NumLikes = detail.NumLikes };
                }
                
            }
            if (result != null)
                return Task.FromResult(new CEStatus<string>() { Succeeded = true, Result = JsonConvert.SerializeObject(result) });
            throw new NotImplementedException();
        }

        /// <summary>
        /// A reset succeeds only for an e-mail registered through account creation in this
        /// instance, compared without case.
        /// </summary>
        async Task<CEStatus<string>> ICEHttpClient.PutJsonUnauthenticatedAsync(string url, StringContent jsonContent) {
            if (url == NetworkConstants.urlRecoverForgottenPassword) {
                string content = await jsonContent.ReadAsStringAsync();
                var resetRequest = JsonConvert.DeserializeObject<PasswordResetRequestModel>(content);
                if (_registeredAccountEmails.Values.Any(e => string.Equals(e, resetRequest.Email, StringComparison.OrdinalIgnoreCase)))
                    return new CEStatus<string>() { Succeeded = true, Result = JsonConvert.SerializeObject("A password reset mail was sent to " + resetRequest.Email) };
                return new CEStatus<string>() { Succeeded = false, ErrorCode = CEReturnCode.UserDoesntExist, ErrorMessage = "No account for " + resetRequest.Email };
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Handles PUTs with a JSON body, by URL. The image-default check comes first because its
        /// URL would also match the cider-edit branch below.
        /// </summary>
        async Task<string> ICEHttpClient.PutJsonAsync(string url, StringContent jsonContent, string token) {
            if (url.StartsWith(_ciderUrlTemplate) && url.Contains("/image/")) {
                int ciderId = GetObjectIdFromUrl(url, _ciderUrlTemplate.Length);
                // For …cider/6/image/6002, the cider id is 6 and the image id 6002, read after
                // "/image/".
                int imageId = GetObjectIdFromUrl(url, url.IndexOf("/image/") + 7);
                var setDefault = JsonConvert.DeserializeObject<SetDefaultCider>(await jsonContent.ReadAsStringAsync());
                var images = GetCiderImages(ciderId);
                // An unknown image id, or Default set to false, changes nothing, and the reply is
                // still an empty string.
                if (setDefault.Default && images.Any(i => i.Id == imageId)) {
                    images.ForEach(i => i.IsDefault = i.Id == imageId);
                    var details = _moreCiderDetailsTestObject.First(c => c.Id == ciderId);
                    details.LargeImageUrl = images.First(i => i.IsDefault).LargeUrl;
                    details.IconUrl = details.LargeImageUrl;
                }
                return "";
            }
            if (url == _accountUpdateLink) {
                var update = JsonConvert.DeserializeObject<AccountUpdateModel>(await jsonContent.ReadAsStringAsync());
                // Marks every badge earned so far as seen, whatever the timestamp's value.
                if (update.NewBadgesSeenAt.HasValue)
                    _seenBadges.UnionWith(GetBadges(_user.UserId, true).Select(b => b.Category));
                if (update.NotificationsSeenAt.HasValue)
                    _notificationsSeenAt = update.NotificationsSeenAt.Value;
                if (update.ChangeUsername == true) {
                    // A new name is refused when it is already used by saved edits, a registration
                    // or another user, with case ignored.
                    if (_accountEdits.ContainsKey(update.NewUsername) || _registeredAccountEmails.ContainsKey(update.NewUsername) ||
                        _otherUsers.Any(u => string.Equals(u.Username, update.NewUsername, StringComparison.OrdinalIgnoreCase)))
                        throw new HttpRequestException("409");
                    // The rename is stored as an edit under the old token. Then the whole edit
                    // list moves to the new name, and the old token maps to null. The next token
                    // check with the old name is refused, while one with the new name replays
                    // every edit, the rename included.
                    AddAccountEdit(token, (user, profile) => user.Username = profile.Username = update.NewUsername);
                    (_accountEdits[update.NewUsername], _accountEdits[token]) = (_accountEdits[token], null);
                    // The remaining edits in this request are filed under the new name.
                    token = update.NewUsername;
                }
                // The field edits are stored as one closure that reads the update's flags each
                // time it is replayed.
                AddAccountEdit(token, (user, profile) => {
                    if (update.ChangeBlogUrl == true) profile.Blog = update.NewBlogUrl;
                    if (update.ChangeStatement == true) profile.Statement = update.NewStatement;
                    if (update.ChangeTwitterName == true) profile.TwitterName = update.NewTwitterName;
                    if (update.ChangeCountry) profile.CountryId = update.NewCountryId;
                    if (update.ChangeState) profile.State = update.NewState;
                    if (update.ChangeCity) profile.City = update.NewCity;
                    if (update.ChangePrivacyOptions) user.ShowOnlyMyCountry = update.NewShowOnlyMyCountry;
                    if (update.ChangeDrunkListVisibility) user.DrunkListVisibility = update.NewDrunkListVisibility;
                });
                return JsonConvert.SerializeObject("");
            }
            if (url.StartsWith(_ciderSetRatingUrlTemplate)) {
                int ciderId = GetObjectIdFromUrl(url, _ciderSetRatingUrlTemplate.Length);
                string jsonString = await jsonContent.ReadAsStringAsync();
                var updateRatingInfo = JsonConvert.DeserializeObject<UpdateRatingInfo>(jsonString);
                OnTasteRatingCall?.Invoke(updateRatingInfo);
                // The rating is an integer, and it becomes both the user's value and the average
                // for that property; no other raters are kept.
                int newRatingAvg = updateRatingInfo.rating;
                var userRating = _moreCiderDetailsTestObject.FirstOrDefault(c => c.Id == ciderId).UserTaste.Ratings.FirstOrDefault(r => r.PropertyId == updateRatingInfo.kind);
                userRating.Rating = newRatingAvg;
              
                var avgRating = _moreCiderDetailsTestObject.FirstOrDefault(c => c.Id == ciderId).AvgTaste.Ratings.FirstOrDefault(r => r.PropertyId == updateRatingInfo.kind);
                avgRating.Rating = newRatingAvg;

                // The level bands come from a metadata fetch. A rating of 4 lies strictly between
                // 3.5 and 4.5 and gets that band's text, while 0 fits no band and shows "Unrated".
                var levelDes = _ciderMetaData.Properties.FirstOrDefault(p => p.PropertyId == updateRatingInfo.kind).LevelDescs.FirstOrDefault(d => d.MinValue < newRatingAvg && newRatingAvg < d.MaxValue);
                if (levelDes != null) {
                    userRating.RatingDesc = levelDes.Desc;
                    avgRating.RatingDesc = levelDes.Desc;
                } else {
                    userRating.RatingDesc = "Unrated";
                    avgRating.RatingDesc = "Unrated";
                }
                

                // Only the star rating updates the list entry's UserLike and AvgLike and the
                // rating list, which drive the top-rated lists and the recommendations.
                if (updateRatingInfo.kind == CiderTasteInfo.StarRatingPropId) {
                    _ciderTestObjects.FirstOrDefault(c => c.Id == ciderId).UserLike = newRatingAvg;
                    _ciderTestObjects.FirstOrDefault(c => c.Id == ciderId).AvgLike = newRatingAvg;
                    CreateUserRatingList();
                }

                SetRatingJsonResponse response = new SetRatingJsonResponse() { newAverage = newRatingAvg, success = true, newDesc = avgRating.RatingDesc, newUserDesc = userRating.RatingDesc };
                return JsonConvert.SerializeObject(response);
            } else if (url.StartsWith(_readUpdateDeleteReviewLink)) {
                string jsonString = await jsonContent.ReadAsStringAsync();
                var newReviewModel = JsonConvert.DeserializeObject<ReviewEditModel>(jsonString);
                int ciderId = GetObjectIdFromUrl(url, _readUpdateDeleteReviewLink.Length);
                var cider = _moreCiderDetailsTestObject.FirstOrDefault(c => c.Id == ciderId);
                // The review edited is the current user's review of the cider named in the URL.
                var rev = cider.ReviewList.FirstOrDefault(r => r.ReviewerId == _user.UserId);
                rev.ReviewText = newReviewModel.Text;
                if (newReviewModel.OverrideLocationOnEdit == true)   // tagged at the place sent, else untagged
                    rev.Location = newReviewModel.TagLocWithReview == true ? _retailPlaces.FirstOrDefault(p => p.LocId == newReviewModel.LocId)?.Name ?? "" : "";
                // The reply's activity update is an empty item.
                EditReviewResponseApiModel response = new EditReviewResponseApiModel() { ActivityUpdate = new RecentActivity(), CiderUrl = "https://www.tastingnotes.example" };
                return JsonConvert.SerializeObject(response);
            } else if (url.StartsWith(_ciderUrlTemplate) && char.IsNumber(url[_ciderUrlTemplate.Length])) {
                int ciderId = GetObjectIdFromUrl(url, _ciderUrlTemplate.Length);
                var moreDetails = _moreCiderDetailsTestObject.FirstOrDefault(c => c.Id == ciderId);
                string jsonString = await jsonContent.ReadAsStringAsync();
                var editModel = JsonConvert.DeserializeObject<EditCiderModel>(jsonString);
                // A new name must not match another cider of the same cidery. The trimmed name
                // goes to both the list entry and the details.
                if (editModel.Name != null) {
                    var entry = _ciderTestObjects.First(c => c.Id == ciderId);
                    if (_ciderTestObjects.Any(c => c.Id != ciderId && c.CideryId == entry.CideryId && string.Equals(c.Name, editModel.Name.Trim(), StringComparison.OrdinalIgnoreCase)))
                        throw new HttpRequestException("409 (Conflict)");
                    entry.Name = moreDetails.Name = editModel.Name.Trim();
                }
                // CategoryDetails is copied even when absent, so an edit without it clears it. The
                // other fields change only when present.
                moreDetails.CategoryDetails = editModel.CategoryDetails;
                if (editModel.Sweetness.HasValue) {
                    moreDetails.CideryReportedSweetness = editModel.Sweetness.Value;
                }
                if (editModel.ABV.HasValue) {
                    moreDetails.ABV = editModel.ABV.Value;
                }
                if (editModel.KCalPerServing.HasValue)
                    moreDetails.KCalPerServing = editModel.KCalPerServing.Value;
                if (editModel.ServingSize.HasValue) {
                    moreDetails.ServingSize = editModel.ServingSize.Value;
                    // The units are set only together with a serving size.
                    moreDetails.ServingSizeUnits = editModel.ServingSizeUnits;
                }
                if (editModel.SugarGramsPerServing.HasValue)
                    moreDetails.SugarGramsPerServing = editModel.SugarGramsPerServing;
                if (editModel.Category.HasValue) {
                    moreDetails.Category = editModel.Category.Value;
                }
                if (editModel.Organic.HasValue) {
                    moreDetails.Organic = editModel.Organic.Value;
                }
                if (editModel.Sulfites.HasValue) {
                    moreDetails.Sulfites = editModel.Sulfites.Value;
                }
                if (editModel.Gluten.HasValue) {
                    moreDetails.Gluten = editModel.Gluten.Value;
                }
                if (editModel.Availability.HasValue) {
                    moreDetails.Availability = editModel.Availability.Value;
                }
                if (editModel.JuiceSource.HasValue) {
                    moreDetails.JuiceSource = editModel.JuiceSource.Value;
                }
                if (editModel.Sweetener.HasValue) {
                    moreDetails.Sweetener = editModel.Sweetener.Value;
                }
                if (editModel.Artificial.HasValue) {
                    moreDetails.Artificial = editModel.Artificial.Value;
                }
                if (editModel.IsRetired.HasValue) {
                    moreDetails.IsRetired = editModel.IsRetired.Value;
                }
                if (editModel.IsHomebrew.HasValue) {
                    moreDetails.IsHomebrew = editModel.IsHomebrew.Value;
                }

                var cideryDetails = _cideryDetailsTestObjects.FirstOrDefault(c => c.CideryId == moreDetails.Cidery.TargetId);
                // The cidery's availability is recomputed as the highest among its ciders, as in
                // AddCider.
                cideryDetails.CiderAvailability = _moreCiderDetailsTestObject.Where(c => c.Cidery.TargetId == cideryDetails.CideryId).Max(c => c.Availability);

                var result = new JsonResponseEditCider() { message = "Happy!", details = moreDetails };
                return JsonConvert.SerializeObject(result);
            } else if (url.StartsWith(NetworkConstants.urlCideryList) && char.IsNumber(url[NetworkConstants.urlCideryList.Length + 1])) {
                // The id is read one character past the cidery list URL. An unknown id throws a
                // plain Exception.
                int cideryId = GetObjectIdFromUrl(url, NetworkConstants.urlCideryList.Length + 1);
                string jsonString = await jsonContent.ReadAsStringAsync();
                var editModel = JsonConvert.DeserializeObject<EditCideryModel>(jsonString);
                var cidery = _cideryTestObjects.FirstOrDefault(c => c.CideryId == cideryId);
                if (cidery == null)
                    throw new Exception("Not found");
                var details = _cideryDetailsTestObjects.FirstOrDefault(c => c.CideryId == cideryId);
                // A rename also updates the cidery name on each of its cider entries, which are
                // the same objects the cider list sends.
                if (editModel.EditName) {
                    cidery.Name = editModel.Name;
                    details.Name = editModel.Name;
                    details.Ciders.ForEach(cider => cider.CideryName = editModel.Name);
                }
                if (editModel.CountryId.HasValue) {
                    cidery.CountryId = editModel.CountryId.Value;
                    details.CountryId = editModel.CountryId.Value;
                }
                if (editModel.EditCity) {
                    cidery.City = editModel.City;
                    details.City = editModel.City;
                }
                if (editModel.EditState) {
                    // The country used is the one left after any change above. When that country
                    // has a state list, only a known abbreviation is accepted: the list entry
                    // stores the abbreviation and the details store the full name, while an
                    // unknown value changes nothing. A country without states stores the text in
                    // all three fields.
                    var stateList = _locationMetaDataApiModel.States.FirstOrDefault(c => c.CountryId == cidery.CountryId);
                    if (stateList == null) {
                        cidery.State = editModel.State;
                        details.State = editModel.State;
                        details.StateAbbrev = editModel.State;
                    } else if (stateList.States.Any(s => s.Abbrev == editModel.State)) {
                        var state = stateList.States.First(s => s.Abbrev == editModel.State);
                        cidery.State = state.Abbrev;
                        details.State = state.Name;
                        details.StateAbbrev = state.Abbrev;
                    }
                }
                if (editModel.EditURL) {
                    details.URL = editModel.URL;
                }
                if (editModel.EditOperatingStatus) {
                    // NoLongerOperating must be present when this flag is set; a missing month or
                    // year becomes 0.
                    details.NoLongerOperating = editModel.NoLongerOperating.Value;
                    details.NoLongerOperatingMonth = editModel.NoLongerOperatingMonth.HasValue ? editModel.NoLongerOperatingMonth.Value : default(int);
                    details.NoLongerOperatingYear = editModel.NoLongerOperatingYear.HasValue ? editModel.NoLongerOperatingYear.Value : default(int);
                }
                if (editModel.EditShippingInfo)
                    SetShippingInfo(details, editModel);

                var response = new EditCideryResponseModel() {
                    Message = "You did it!", Basic = cidery, Details = details
                };

                return JsonConvert.SerializeObject(response);
            } else if (url.StartsWith(NetworkConstants.urlOnlineRetailers + "/")) {
                // Edits an online retailer by place id. Physical places and unknown ids answer
                // 404.
                int placeId = GetObjectIdFromUrl(url, NetworkConstants.urlOnlineRetailers.Length + 1);
                var retailer = _retailPlaces.FirstOrDefault(p => p.IsOnline && p.RetailPlaceId == placeId) ?? throw new HttpRequestException("404");
                return JsonConvert.SerializeObject(EditOnlineRetailer(retailer, JsonConvert.DeserializeObject<OnlineRetailerEditApiModel>(await jsonContent.ReadAsStringAsync()), "changed"));
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the feed items newer than "after" as a JSON stream, newest first and with no
        /// limit. With after=0, or no after, the whole feed is returned.
        /// </summary>
        public Task<CEStatus<string>> GetStreamAsync(string url, string token) {
            if(url.StartsWith(NetworkConstants.urlRecentActivityUpdates)) {
                var activityUpdates = new RecentActivityFeed() {
                    IsIncremental = false,
                    ReviewUpVoteUrlTemplate = _readUpdateDeleteReviewLink + "upvote",
                    ReviewClearVoteUrlTemplate = _readUpdateDeleteReviewLink + "clearvote",
                    NewEvents = _activityFeed.Where(ra => ra.Id > QueryInt(url, "after", 0)).OrderByDescending(ra => ra.Id).ToList()
                };

                // The writer is flushed and the stream rewound, so the reader starts at the first
                // byte. The writer is not disposed, because that would close the stream the caller
                // still has to read.
                var stream = new MemoryStream();
                var sw = new StreamWriter(stream);
                sw.Write(JsonConvert.SerializeObject(activityUpdates));
                sw.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                var result = new CEStatus<string>() {
                    Succeeded = true,
                    ErrorCode = CEReturnCode.None,
                    StreamResult = stream
                };

                return Task.FromResult(result);
            }
            throw new NotImplementedException();
        }
    }
}
