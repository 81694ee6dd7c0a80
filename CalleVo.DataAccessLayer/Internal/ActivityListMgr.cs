/*
 * Keeps a cached feed of recent activity events and a list of featured events, loaded from a web
 * service and merged with later updates. The constructor starts the first request at once, and
 * GetRecentActivityFeed awaits it under a one-slot semaphore. Later calls do one of three things:
 * fetch newer events, fetch an earlier page, or reload from scratch when the cache is too large or
 * a reload is forced. Up-vote, cider and cidery events from other managers patch the cached
 * collection in place.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CalleVo.Data.Internal;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalleVo.DataAccessLayer.Internal
{
    public class ActivityListMgr
    {
        /// <summary>
        /// Number of events asked for on the first load and on every full reload.
        /// </summary>
        const int InitialFeedSize = 100;
        const int GetEarlierFeedSize = 50;
        /// <summary>
        /// Once the cache holds more than this many events, the next refresh or earlier-page
        /// request drops it and reloads InitialFeedSize events.
        /// </summary>
        const int MaxFeedSize = 1000;

        private WebServiceWrapper _serviceWrapper;
        private User _user;

        /// <summary>
        /// Pending request, awaited only when _activityFeed is null.
        /// </summary>
        private Task<CEStatus<string>> _activityFeedTask;
        /// <summary>
        /// Null until the first successful load; setting it to null is how a full reload is
        /// triggered.
        /// </summary>
        private BaseObservableCollection<RecentActivity> _activityFeed;
        private List<FeaturedActivity> _featuredActivity;
        /// <summary>
        /// Passed to DataUtilities.ShouldRefreshList to decide whether a refresh request is
        /// allowed.
        /// </summary>
        private DateTime _lastActivityFeedRefresh;

        public string ReviewUpVoteUrlTemplate { get; private set; }
        public string ReviewClearVoteUrlTemplate { get; private set; }

        /// <summary>
        /// Serialises loads and merges so concurrent callers do not send duplicate requests or
        /// merge into the feed at the same time.
        /// </summary>
        private SemaphoreSlim _preloadingLock = new SemaphoreSlim(1);
        private JsonSerializer _deserializer = new JsonSerializer();
        private FormsCiderRepository.InvokeOnMainThread<Action> _invokeOnUIThread;

        public ActivityListMgr(WebServiceWrapper serviceWrapper, CurrentUserReviewUpVoteManager reviewUpVoteManager, CiderListMgr ciderListMgr, CideryListMgr cideryListMgr, FormsCiderRepository.InvokeOnMainThread<Action> invokeOnUIThread)
        {
            _serviceWrapper = serviceWrapper;
            _user = serviceWrapper.CurrentUser;
            _invokeOnUIThread = invokeOnUIThread;
            // Starting the request here lets the first GetRecentActivityFeed call await a request
            // that is already under way.
            _activityFeedTask = _serviceWrapper.GetAsync(NetworkConstants.urlRecentActivity + "?n=" + InitialFeedSize.ToString());
            _lastActivityFeedRefresh = DateTime.UtcNow;
            reviewUpVoteManager.OnLike += HandleLikeReviewOnActivityFeed;
            ciderListMgr.OnRemoveCiders += RemoveEventsForCiders;
            cideryListMgr.OnRemoveCideries += RemoveEventsForCideries;
        }
        
        /// <summary>
        /// Sets ReviewUpvote on the first cached event with the given review id and returns a
        /// completed task, since no asynchronous work is done.
        /// </summary>
        private Task HandleLikeReviewOnActivityFeed(int ciderId, int revId, bool upVote)
        {
            if (_activityFeed == null) return Task.FromResult((object)null);

            RecentActivity activity = _activityFeed.FirstOrDefault(r => r.ReviewId == revId);
            if (activity != null)
            {
                activity.ReviewUpvote = upVote;
            }

            return Task.FromResult((object)null);
        }

        /// <summary>
        /// With no argument, this works on the cached feed; it does nothing if both are null.
        /// </summary>
        public void SetFollowedActivityFlag(IEnumerable<RecentActivity> list = null)
        {
            if (list == null) list = _activityFeed;
            if (list == null) return;

            foreach(var entry in list)
            {
                // An entry counts as followed if it is the user's own, comes from a followed user,
                // or concerns a followed cidery. For example, an entry by an unfollowed user about
                // a followed cidery is true.
                entry.IsFollowedActivity = !(_user.UserId != entry.UserId && !_user.IsFollowingUserIds.Contains(entry.UserId))
                                            || _user.IsFollowingCideryIds.Contains(entry.CideryId);
            }
        }

        /// <summary>
        /// Returns the cached feed after at most one of three actions: a full load, a refresh for
        /// newer events, or a request for an earlier page. Failures are reported rather than
        /// thrown, and the feed is returned as it then stands.
        /// </summary>
        public async Task<BaseObservableCollection<RecentActivity>> GetRecentActivityFeed(bool refresh, bool getEarlierFeed, bool forceReload)
        {
            // Too soon after the last request, a refresh request is quietly downgraded to a plain
            // read.
            if (!DataUtilities.ShouldRefreshList(_lastActivityFeedRefresh)) refresh = false;

            // Kept so that a failed reload can put the previous collection back.
            var oldFeed = _activityFeed;
            // Example: with 1001 cached events and refresh true, the cache is dropped and 100
            // events are requested again.
            if (forceReload || ((refresh || getEarlierFeed) && _activityFeed != null && _activityFeed.Count > MaxFeedSize))
            {
                _activityFeed = null;
                _activityFeedTask = _serviceWrapper.GetAsync(NetworkConstants.urlRecentActivity + "?n=" + InitialFeedSize.ToString());
            }

            if (_activityFeed == null)
            {
                await _preloadingLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Checked again after taking the lock, because another caller may have
                    // finished the load while this one waited.
                    if (_activityFeed == null)
                    {
                        DateTime requestTime = DateTime.UtcNow;

                        var getResponse = await _activityFeedTask.ConfigureAwait(false);
                        if (!getResponse.Succeeded) throw getResponse.Ex;
                        RecentActivityFeed feed = JsonConvert.DeserializeObject<RecentActivityFeed>(getResponse.Result);
                        // Events whose Kind is not a defined ActivityKind are dropped.
                        List<RecentActivity> actFeed = feed.NewEvents.Where(ra => Enum.IsDefined(typeof(RecentActivity.ActivityKind), ra.Kind)).ToList();
                        _activityFeed = new BaseObservableCollection<RecentActivity>(actFeed);
                        SetFollowedActivityFlag(_activityFeed);
                        // Featured events are filtered the same way and sorted by start time.
                        if (feed.FeaturedEvents != null) _featuredActivity = feed.FeaturedEvents.Where(f => Enum.IsDefined(typeof(FeaturedActivity.FeaturedKind), f.Kind)).OrderBy(f => f.EventStart).ToList();
                        else _featuredActivity = null;
                        _lastActivityFeedRefresh = requestTime;
                        ReviewUpVoteUrlTemplate = feed.ReviewUpVoteUrlTemplate;
                        ReviewClearVoteUrlTemplate = feed.ReviewClearVoteUrlTemplate;
                    }
                }
                catch (Exception ex)
                {
                    _serviceWrapper.ReportException("ActivityFeedLoadFailure", ex);
                    // On a failed first load, oldFeed is null, so the feed stays null and the next
                    // call tries again.
                    _activityFeed = oldFeed;
                }
                finally { _preloadingLock.Release(); }
            }
            else if (refresh || getEarlierFeed)
            {
                // Index 0 holds the newest event and the last item the oldest. These ids are read
                // before waiting on the lock and read again inside it, so a request is skipped if
                // another caller changed either end meanwhile.
                int firstId = _activityFeed.Count > 0 ? _activityFeed.Last().Id : 0;
                int mostRecentId = _activityFeed.Count > 0 ? _activityFeed[0].Id : 0;

                await _preloadingLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    RecentActivityFeed updatedFeed = null;

                    int currentfirstId = _activityFeed.Count > 0 ? _activityFeed.Last().Id : 0;
                    int currentRecentId = _activityFeed.Count > 0 ? _activityFeed[0].Id : 0;

                    if (refresh && mostRecentId == currentRecentId)
                    {
                        DateTime requestTime = DateTime.UtcNow;

                        // Asks for events newer than mostRecentId and passes the oldest cached id,
                        // so the server can report removals and updates within the cached range.
                        var getResponse = await _serviceWrapper.GetStreamAsync(NetworkConstants.urlRecentActivityUpdates + "?after=" + mostRecentId.ToString() + "&firstCached=" + firstId.ToString()).ConfigureAwait(false);
                        if (!getResponse.Succeeded) throw getResponse.Ex;
                        var stream = getResponse.StreamResult;
                        // Clearing StreamResult hands the stream to the using block below, which
                        // disposes it.
                        getResponse.StreamResult = null;
                        using (stream)
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            using (var json = new JsonTextReader(reader))
                            {
                                updatedFeed = _deserializer.Deserialize<RecentActivityFeed>(json);
                            }
                        }

                        // Only a refresh moves the timestamp; fetching an earlier page does not.
                        _lastActivityFeedRefresh = requestTime;
                    }
                    else if (getEarlierFeed && currentfirstId == firstId)
                    {
                        // Asks for GetEarlierFeedSize events older than firstId and sends both
                        // ends of the cached range.
                        string getEarlierFeedUrl = NetworkConstants.urlPrevRecenActivity + "?n=" + GetEarlierFeedSize.ToString() + "&before=" + firstId.ToString() + "&firstCached=" + firstId.ToString() + "&lastCached=" + currentRecentId.ToString();
                        var getResponse = await _serviceWrapper.GetAsync(getEarlierFeedUrl).ConfigureAwait(false);
                        if (!getResponse.Succeeded) throw getResponse.Ex;
                        updatedFeed = JsonConvert.DeserializeObject<RecentActivityFeed>(getResponse.Result);
                    }

                    // Stays null when the ids moved while waiting or when neither flag was set.
                    if (updatedFeed != null)
                    {
                        foreach (var rId in updatedFeed.RemovedEvents)
                        {
                            var existing = _activityFeed.FirstOrDefault(ra => ra.Id == rId);
                            if (existing != null) _activityFeed.Remove(existing);
                        }

                        // Fields are copied onto the existing objects instead of replacing them,
                        // so holders of those items see the changes; updates for events not in the
                        // cache are ignored.
                        foreach (var update in updatedFeed.UpdatedEvents)
                        {
                            var existing = _activityFeed.FirstOrDefault(ra => ra.Id == update.Id);
                            if (existing != null)
                            {
                                existing.AtLocation = update.AtLocation;
                                existing.CiderId = update.CiderId;
                                existing.CiderName = update.CiderName;
                                existing.ReviewId = update.ReviewId;
                                existing.Description = update.Description;
                                existing.ImageURL = update.ImageURL;
                                existing.Kind = update.Kind;
                                existing.UserId = update.UserId;
                                existing.UserLink = update.UserLink;
                                existing.UserName = update.UserName;
                                existing.UserProfilePic = update.UserProfilePic;
                                existing.UserScore = update.UserScore;
                            }
                        }

                        List<RecentActivity> newEvents = updatedFeed.NewEvents.Where(ra => Enum.IsDefined(typeof(RecentActivity.ActivityKind), ra.Kind)).ToList();
                        SetFollowedActivityFlag(newEvents);
                        // A refresh puts new events ahead of the cached ones in a new collection,
                        // so callers must use the returned object. Example: 3 new plus 100 cached
                        // gives 103, with the new ones first.
                        if (refresh)
                        {
                            newEvents.AddRange(_activityFeed);
                            _activityFeed = new BaseObservableCollection<RecentActivity>(newEvents);
                        }
                        else if (getEarlierFeed)
                        {
                            // Earlier events are appended on the UI thread, and the call is
                            // awaited so the lock is held until they are added.
                            await _invokeOnUIThread.Invoke(() =>
                            {
                                foreach (var p in newEvents) { _activityFeed.Add(p); }
                            });
                        }
                        ReviewUpVoteUrlTemplate = updatedFeed.ReviewUpVoteUrlTemplate;
                        ReviewClearVoteUrlTemplate = updatedFeed.ReviewClearVoteUrlTemplate;

                        if (updatedFeed.FeaturedEvents != null) _featuredActivity = updatedFeed.FeaturedEvents.Where(f => Enum.IsDefined(typeof(FeaturedActivity.FeaturedKind), f.Kind)).OrderBy(f => f.EventStart).ToList();
                        else _featuredActivity = null;
                    }
                }
                catch (Exception ex)
                {
                    // When both flags are set, the failure is labelled as a refresh failure.
                    string exInfo = refresh ? "ActivityFeedRefreshFailure" : "GetEarlierActFeedFailure";
                    _serviceWrapper.ReportException(exInfo, ex);
                }
                finally { _preloadingLock.Release(); }
            }

            // Up-vote state is applied again on every call, even when no request was made; a
            // failure here is reported and the feed is still returned.
            try
            {
                if (_activityFeed != null)
                {
                    foreach (var ra in _activityFeed)
                    {
                        ra.ReviewUpvote = UserVotedReviews.UpVoteManager.IsReviewUpvoted(ra.ReviewId);
                    }
                }
            }
            catch (Exception ex) { _serviceWrapper.ReportException("UpVoteManager.IsReviewUpvotedFailure", ex); }
            return _activityFeed;
        }

        /// <summary>
        /// Matches are collected first and then removed on the UI thread. The invocation is not
        /// awaited, so removal may finish after this method returns.
        /// </summary>
        public void RemoveEventsForCiders(IEnumerable<int> ciderIds)
        {
            if (_activityFeed != null)
            {
                // ToList fixes the matches before removal, so the collection is not changed while
                // it is being enumerated.
                IEnumerable<RecentActivity> toRemove = _activityFeed.Where(ra => ciderIds.Contains(ra.CiderId)).ToList();
                _invokeOnUIThread.Invoke(() =>
                {
                    foreach (var p in toRemove) { _activityFeed.Remove(p); }
                });
            }
        }

        public void RemoveEventsForCideries(IEnumerable<int> cideryIds)
        {
            if (_activityFeed != null)
            {
                IEnumerable<RecentActivity> toRemove = _activityFeed.Where(ra => cideryIds.Contains(ra.CideryId)).ToList();
                _invokeOnUIThread.Invoke(() =>
                {
                    foreach (var p in toRemove) { _activityFeed.Remove(p); }
                });
            }
        }

        /// <summary>
        /// Null before the first load, or when the last response carried no featured events.
        /// </summary>
        public List<FeaturedActivity> GetFeaturedActivityFeed()
        {
            return _featuredActivity;
        }

        /// <summary>
        /// Returns the cache without loading anything; null before the first successful load.
        /// </summary>
        public BaseObservableCollection<RecentActivity> GetRecentActivityFeed()
        {
            return _activityFeed;
        }
    }
}
