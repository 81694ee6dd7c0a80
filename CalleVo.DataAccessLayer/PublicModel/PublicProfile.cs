using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    /// <summary>
    /// A user's public profile (profile links, and embedded in the token verification).
    /// The editable fields signal their changes, since account updates change them in place.
    /// </summary>
    public class PublicProfile : ViewModelBase
    {
        string _username;
        string _profilePic;
        string _blog;
        string _statement;
        string _twitterName;
        bool _isFollowing;
        int _countryId;
        string _state;
        string _city;

        public int UserId { get; set; }
        public int Score { get; set; }
        public int BadgeCount { get; set; }

        // Server time of the profile, sent back as the "seen at" time of badges and notifications
        public DateTime Timestamp { get; set; }

        public UserBadge[] Badges { get; set; }
        public UserBadge[] UnearnedBadges { get; set; }
        public List<Review> Reviews { get; set; }
        public CiderRatingListEntryModel[] DrunkList { get; set; }

        public string Username
        {
            get { return _username; }
            set { SetMonitoredProperty(ref _username, value); }
        }

        public string ProfilePic
        {
            get { return _profilePic; }
            set { SetMonitoredProperty(ref _profilePic, value); }
        }

        public string Blog
        {
            get { return _blog; }
            set { SetMonitoredProperty(ref _blog, value); }
        }

        public string Statement
        {
            get { return _statement; }
            set { SetMonitoredProperty(ref _statement, value); }
        }

        public string TwitterName
        {
            get { return _twitterName; }
            set { SetMonitoredProperty(ref _twitterName, value); }
        }

        public bool IsFollowing
        {
            get { return _isFollowing; }
            set { SetMonitoredProperty(ref _isFollowing, value); }
        }

        public int CountryId
        {
            get { return _countryId; }
            set { SetMonitoredProperty(ref _countryId, value); }
        }

        public string State
        {
            get { return _state; }
            set { SetMonitoredProperty(ref _state, value); }
        }

        public string City
        {
            get { return _city; }
            set { SetMonitoredProperty(ref _city, value); }
        }

        // "City, State, Country" with the parts that are known
        public string GetLocationString(IDataRepository data)
        {
            // City and State come first. A blank part is dropped below rather than leaving an
            // empty slot.
            var parts = new List<string>() { City, State };
            // CountryId 0 means no country, so no name is looked up.
            if (CountryId != 0)
                parts.Add(data.GetCountryName(CountryId));
            // With City "X", State "" and CountryId 0, the result is just "X".
            return string.Join(", ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        // The ciders of the user's drunk list, each with the user's rating
        public async Task<IObservableCollection<IDisplayCider>> GetDrunkList(IDataRepository data)
        {
            // A missing drunk list is sent as an empty array, so the call always gets a non-null
            // list.
            return await data.GetOthersCiders(DrunkList ?? new CiderRatingListEntryModel[0]).ConfigureAwait(false);
        }

        public class UserBadge
        {
            public string Category { get; set; }
            public string Desc { get; set; }
            public string ImageUrl { get; set; }
            public int Level { get; set; }
            public bool HasBeenNotified { get; set; }

            // Set by the client for the badges still to earn
            public bool Unearned { get; set; }
        }
    }
}
