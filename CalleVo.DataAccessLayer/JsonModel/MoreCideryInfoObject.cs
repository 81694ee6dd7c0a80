/*
 * Holds a cidery's details as the service returns them, together with display helpers derived from
 * those fields. The fields that change after loading raise PropertyChanged. The setters of the two
 * shipping collections also raise the derived text and visibility properties, so bindings refresh
 * together. FollowMgr rewrites NumFollowers and UserFollows inside its UI-thread action. Update
 * copies a newly fetched instance into this one, so the object the pages are bound to stays the
 * same.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// The details of a cidery (CideryInfoUrlTemplate + id). UserFollows, UserLikes and ShipsToCountryNameList are
    /// filled by the client; the follow/like counts change on the UI thread, so they signal their changes.
    /// </summary>
    public class MoreCideryInfoObject : ViewModelBase
    {
        int _numFollowers;
        int _numLikes;
        bool _userFollows;
        bool _userLikes;
        HashSet<string> _shipsToUSStates;
        List<string> _shipsToCountryNameList;

        public int CideryId { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
        public string LogoURL { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string StateAbbrev { get; set; }
        public int CountryId { get; set; }
        public string Country { get; set; }
        public string CountryAbbrev { get; set; }
        public AvailabilityKind CiderAvailability { get; set; }
        public string FacebookPage { get; set; }
        public string TwitterUsername { get; set; }
        public string InstagramPage { get; set; }
        public bool UserCanEditCidery { get; set; }
        public bool UserCanAddCiders { get; set; }
        public bool UserCanEditCideryName { get; set; }
        public List<CiderListEntryModel> Ciders { get; set; }
        public List<RecentActivity> RecentActivity { get; set; }
        public Location TastingRoom { get; set; }
        public List<Location> OtherTapRooms { get; set; }
        public string Owner { get; set; }
        public string OwnerUrl { get; set; }

        /// <summary>
        /// There is a separate link for each direction, so the caller picks a link by the action
        /// rather than sending a flag.
        /// </summary>
        public WebApiLinkModel FollowLink { get; set; }
        public WebApiLinkModel UnfollowLink { get; set; }
        public WebApiLinkModel LikeLink { get; set; }
        public WebApiLinkModel UnlikeLink { get; set; }

        /// <summary>
        /// The service sets this, and FollowMgr.SetFollowCideryFlag rewrites it with the count it
        /// is given.
        /// </summary>
        public int NumFollowers
        {
            get { return _numFollowers; }
            set { SetMonitoredProperty(ref _numFollowers, value); }
        }

        public int NumLikes
        {
            get { return _numLikes; }
            set { SetMonitoredProperty(ref _numLikes, value); }
        }

        /// <summary>
        /// JsonIgnore keeps this out of JSON in both directions, so a freshly fetched instance has
        /// it false. Update copies neither this flag nor UserLikes, so the bound instance keeps its
        /// own values.
        /// </summary>
        [JsonIgnore]
        public bool UserFollows
        {
            get { return _userFollows; }
            set { SetMonitoredProperty(ref _userFollows, value); }
        }

        [JsonIgnore]
        public bool UserLikes
        {
            get { return _userLikes; }
            set { SetMonitoredProperty(ref _userLikes, value); }
        }

        public bool NoLongerOperating { get; set; }
        public int NoLongerOperatingMonth { get; set; }
        public int NoLongerOperatingYear { get; set; }

        public string UrlForShippingOrders { get; set; }
        /// <summary>
        /// The service sends the country ids, but the display text reads ShipsToCountryNameList
        /// instead.
        /// </summary>
        public HashSet<int> ShipsToCountryIds { get; set; }

        /// <summary>
        /// Replacing the set raises this property and the two display properties derived from it.
        /// Adding to the existing set raises nothing.
        /// </summary>
        public HashSet<string> ShipsToUSStates
        {
            get { return _shipsToUSStates; }
            set
            {
                _shipsToUSStates = value;
                OnPropertyChanged(nameof(ShipsToUSStates));
                OnPropertyChanged(nameof(ShipsToUSStatesTextToDisplay));
                OnPropertyChanged(nameof(DisplayShipsToUSStateList));
            }
        }

        [JsonIgnore]
        public List<string> ShipsToCountryNameList
        {
            get { return _shipsToCountryNameList; }
            // Unlike ShipsToUSStates, this setter does not raise its own name, only the two
            // derived display properties.
            set
            {
                _shipsToCountryNameList = value;
                OnPropertyChanged(nameof(ShipsToCountriesTextToDisplay));
                OnPropertyChanged(nameof(DisplayShipsToCountryList));
            }
        }

        /// <summary>
        /// These are true only for a non-null, non-empty collection; otherwise the text properties
        /// below return an empty string.
        /// </summary>
        [JsonIgnore]
        public bool DisplayShipsToUSStateList => ShipsToUSStates != null && ShipsToUSStates.Count > 0;
        [JsonIgnore]
        public bool DisplayShipsToCountryList => ShipsToCountryNameList != null && ShipsToCountryNameList.Count > 0;
        /// <summary>
        /// Sorts with the default string order and joins the entries with commas, so {"WA", "CA",
        /// "OR"} becomes "CA, OR, WA".
        /// </summary>
        [JsonIgnore]
        public string ShipsToUSStatesTextToDisplay => DisplayShipsToUSStateList ? string.Join(", ", ShipsToUSStates.OrderBy(s => s)) : "";
        [JsonIgnore]
        public string ShipsToCountriesTextToDisplay => DisplayShipsToCountryList ? string.Join(", ", ShipsToCountryNameList.OrderBy(c => c)) : "";
        [JsonIgnore]
        public bool DisplayShippingUrl => !string.IsNullOrWhiteSpace(UrlForShippingOrders);
        [JsonIgnore]
        public string UrlForShippingDisplay => DisplayShippingUrl ? UrlForShippingOrders.Replace("https://", "").Replace("http://", "").TrimEnd('/') : "";

        /// <summary>
        /// Each Has* flag is false for null, empty or whitespace-only text.
        /// </summary>
        [JsonIgnore]
        public bool HasUrl => !string.IsNullOrWhiteSpace(URL);
        [JsonIgnore]
        public bool HasFacebookPage => !string.IsNullOrWhiteSpace(FacebookPage);
        [JsonIgnore]
        public bool HasTwitterUsername => !string.IsNullOrWhiteSpace(TwitterUsername);
        [JsonIgnore]
        public bool HasInstagramPage => !string.IsNullOrWhiteSpace(InstagramPage);
        [JsonIgnore]
        public bool HasTastingRoom => TastingRoom != null;
        /// <summary>
        /// This is false when there is no tasting room or the room has no menu; the ?. keeps a
        /// missing room from throwing.
        /// </summary>
        [JsonIgnore]
        public bool HasTastingRoomMenu => TastingRoom?.Menu != null;
        [JsonIgnore]
        public bool HasOwnershipDetails => !string.IsNullOrWhiteSpace(Owner);

        // Copies another instance's values into this one (the instance bound to the pages stays the same)
        public void Update(MoreCideryInfoObject other)
        {
            // Most of these are auto-properties, so assigning them raises nothing. Only
            // NumFollowers, NumLikes and ShipsToUSStates go through notifying setters.
            CideryId = other.CideryId;
            Name = other.Name;
            URL = other.URL;
            LogoURL = other.LogoURL;
            City = other.City;
            State = other.State;
            StateAbbrev = other.StateAbbrev;
            CountryId = other.CountryId;
            Country = other.Country;
            CountryAbbrev = other.CountryAbbrev;
            CiderAvailability = other.CiderAvailability;
            FacebookPage = other.FacebookPage;
            TwitterUsername = other.TwitterUsername;
            InstagramPage = other.InstagramPage;
            UserCanEditCidery = other.UserCanEditCidery;
            UserCanAddCiders = other.UserCanAddCiders;
            UserCanEditCideryName = other.UserCanEditCideryName;
            // Lists, sets and links are assigned by reference, so afterwards this instance and
            // other share them.
            Ciders = other.Ciders;
            RecentActivity = other.RecentActivity;
            TastingRoom = other.TastingRoom;
            OtherTapRooms = other.OtherTapRooms;
            Owner = other.Owner;
            OwnerUrl = other.OwnerUrl;
            FollowLink = other.FollowLink;
            UnfollowLink = other.UnfollowLink;
            LikeLink = other.LikeLink;
            UnlikeLink = other.UnlikeLink;
            NumFollowers = other.NumFollowers;
            NumLikes = other.NumLikes;
            NoLongerOperating = other.NoLongerOperating;
            NoLongerOperatingMonth = other.NoLongerOperatingMonth;
            NoLongerOperatingYear = other.NoLongerOperatingYear;
            UrlForShippingOrders = other.UrlForShippingOrders;
            ShipsToCountryIds = other.ShipsToCountryIds;
            // ShipsToUSStates is always reassigned, even to null, so its text clears.
            // ShipsToCountryNameList is kept when other has none, which is always the case for a
            // freshly deserialized instance.
            ShipsToUSStates = other.ShipsToUSStates;
            if (other.ShipsToCountryNameList != null)
                ShipsToCountryNameList = other.ShipsToCountryNameList;
        }
    }
}
