/*
 * Holds the signed-in user's roles, permissions and follow lists, and sends account changes
 * through an IDataRepository. Each change builds an AccountUpdateModel and posts it to the
 * AccountUpdate link. The public profile is cached together with its fetch time: SetPublicUser
 * stores both. UpdateTokenAndGetPublicProfile returns the cache while it is fresh. Otherwise it
 * asks the repository to refresh the verification model and returns whatever the cache then holds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public sealed class User
    {
        /// <summary>
        /// LikesCideryIds is not created here and starts as null, unlike the three lists set up
        /// below.
        /// </summary>
        public User()
        {
            IsFollowingUserIds = new List<int>();
            IsFollowingCideryIds = new List<int>();
            ReviewsUpvoted = new List<int>();
        }

        public int UserId { get; set; }

        public string Username { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsModerator { get; set; }

        public bool IsFeatureTester { get; set; }

        public bool IsTestAccount { get; set; }

        public bool CanAddCideries { get; set; }

        public bool CanEditAnyCideries { get; set; }

        public bool CanEditAnyCiders { get; set; }

        public bool CanAddAnyCiders { get; set; }

        public bool CanAddLocations { get; set; }

        public bool HasNewBadges { get; set; }

        public int RaterLevel { get; set; }

        public bool CantUpgradeRaterLevel { get; set; }

        public string InviteCode { get; set; }

        public string InviteRegistrationUrl { get; set; }

        public List<int> IsFollowingUserIds { get; set; }

        public List<int> IsFollowingCideryIds { get; set; }

        public List<int> LikesCideryIds { get; set; }

        public List<int> ReviewsUpvoted { get; set; }

        public bool ShowOnlyMyCountry { get; set; }

        public DrunkListVisibility DrunkListVisibility { get; set; }

        public int ReviewVotesReceived { get; set; }

        public int ContributionViews { get; set; }


        private PublicProfile _publicProfile;

        private DateTime _publicProfileLastFetched;

        public JsonModel.WebApiLinkModel PublicProfile { get; set; }

        public JsonModel.WebApiLinkModel AccountUpdate { get; set; }

        /// <summary>
        /// Swaps levels 1 and 2: 1 gives 2 and 2 gives 1. Other values give 3 minus themselves, so
        /// 0 gives 3.
        /// </summary>
        public int GetUpdatedRaterLevel()
        {
            return 3 - RaterLevel;
        }

        /// <summary>
        /// Only sends the new level to the repository. RaterLevel on this object is not changed
        /// here.
        /// </summary>
        public async Task ToggleRaterLevel(IDataRepository repo)
        {
            await repo.SetCurrentUserRaterLevelAsync(GetUpdatedRaterLevel()).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends only the visibility pair. It passes true as the last argument, where the badge and
        /// notification calls pass false.
        /// </summary>
        public async Task<CEReturnCode> UpdateDrunkListVisibility(IDataRepository repo, DrunkListVisibility newDrunkListVisibility, PublicProfile profile)
        {
            var updateModel = new JsonModel.AccountUpdateModel
            {
                ChangeDrunkListVisibility = true,
                NewDrunkListVisibility = newDrunkListVisibility,
            };
            return await repo.UpdateUserAccountAsync(AccountUpdate, updateModel, profile, true).ConfigureAwait(false);
        }


        /// <summary>
        /// Marks every badge on the given profile as notified locally before the update is sent.
        /// HasNewBadges is cleared only after the update call completes, so it stays set if that
        /// call throws.
        /// </summary>
        public async Task MarkBadgesSeen(IDataRepository repo, PublicProfile profile)
        {
            foreach (var b in profile.Badges)
            {
                b.HasBeenNotified = true;
            }
            var updateModel = new JsonModel.AccountUpdateModel
            {
                NewBadgesSeenAt = profile.Timestamp,
            };
            await repo.UpdateUserAccountAsync(AccountUpdate, updateModel, profile, false).ConfigureAwait(false);
            HasNewBadges = false;
        }

        /// <summary>
        /// Unlike MarkBadgesSeen, this changes no local state and only sends the profile's
        /// timestamp.
        /// </summary>
        public async Task MarkNotificationsSeen(IDataRepository repo, PublicProfile profile)
        {
            var updateModel = new JsonModel.AccountUpdateModel
            {
                NotificationsSeenAt = profile.Timestamp,
            };
            await repo.UpdateUserAccountAsync(AccountUpdate, updateModel, profile, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Stamps the fetch time in UTC, which the age check in UpdateTokenAndGetPublicProfile
        /// compares against.
        /// </summary>
        public void SetPublicUser(PublicProfile profile)
        {
            _publicProfile = profile;
            _publicProfileLastFetched = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the cache without checking its age. The value is null until SetPublicUser has
        /// been called.
        /// </summary>
        public PublicProfile GetPublicProfileNoLoad()
        {
            return _publicProfile;
        }

        /// <summary>
        /// Administrator takes precedence over Moderator. A user with neither role gets null, not
        /// an empty string.
        /// </summary>
        public string GetUserKind()
        {
            if (IsAdmin)
            {
                return "Administrator";
            }
            else if (IsModerator)
            {
                return "Moderator";
            }
            else
            {
                return null;
            }
        }

        public async Task<PublicProfile> UpdateTokenAndGetPublicProfile(IDataRepository data, bool dontReload = false, bool forceReload = false)
        {
            // If we have a copy of the model and it was created in the last 5 minutes, then don't reload.
            if (!forceReload && _publicProfile != null && (_publicProfileLastFetched.CompareTo(DateTime.UtcNow.AddMinutes(-5)) > 0 | dontReload))
            {
                return _publicProfile;
            }

            // This method never assigns _publicProfile itself. It returns the cache as it stands
            // after the repository call, which may still be null.
            await data.UpdateUserVerificationModel().ConfigureAwait(false);
            return _publicProfile;
        }
    }
}
