/*
 * Keeps the current user's followed-user and followed-cidery id lists in step after a follow or
 * unfollow, changing them on the calling thread. It then runs an action through the supplied
 * UI-thread invoker that refreshes the activity feed's followed flags. For a cidery, that same
 * action also writes the new follower count and follow state into the bound details object.
 */
using System;
using System.Collections.Generic;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.Internal
{
    // Keeps the current user's followed users and cideries, and the activity feed's "followed" flags, in step after a follow or unfollow.
    public class FollowMgr
    {
        User _user;
        ActivityListMgr _activityManager;
        FormsCiderRepository.InvokeOnMainThread<Action> _invokeOnUIThread;

        public FollowMgr(User user, ActivityListMgr activityManager, FormsCiderRepository.InvokeOnMainThread<Action> invokeOnUIThread)
        {
            _user = user;
            _activityManager = activityManager;
            _invokeOnUIThread = invokeOnUIThread;
        }

        public void SetFollowUserFlag(int userId, bool follow)
        {
            SetFlag(_user.IsFollowingUserIds, userId, follow);
            _invokeOnUIThread(() => _activityManager.SetFollowedActivityFlag());
        }

        public void SetFollowCideryFlag(MoreCideryInfoObject details, int numFollowers, bool follow)
        {
            SetFlag(_user.IsFollowingCideryIds, details.CideryId, follow);
            _invokeOnUIThread(() =>
            {
                details.NumFollowers = numFollowers;
                details.UserFollows = follow;
                _activityManager.SetFollowedActivityFlag();
            });
        }

        /// <summary>
        /// Unfollowing removes the id and does nothing if it is absent. Following adds the id only
        /// when it is missing, so calls from here never create duplicates.
        /// </summary>
        static void SetFlag(List<int> ids, int id, bool follow)
        {
            if (!follow)
                ids.Remove(id);
            else if (!ids.Contains(id))
                ids.Add(id);
        }
    }
}
