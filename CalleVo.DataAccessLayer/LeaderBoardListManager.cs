/*
 * Holds one LeaderBoard fetched from the web service and keeps it current. The constructor starts
 * the first load in the background and keeps that task, which the personal-board add and delete
 * await. The first successful load stores the deserialized board; later loads and the add reply
 * copy their fields into that same object on the UI thread, so references already handed out stay
 * valid. A failed first load leaves an empty board rather than null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace DataAccessLayer
{
    public class LeaderBoardListManager
    {
        DateTime _lastRefreshTime;
        LeaderBoard _leaderBoard;
        WebServiceWrapper _serviceWrapper;
        FormsCiderRepository _repo;
        Task _firstLoad;    // the board a follow or unfollow updates must be there first

        public LeaderBoardListManager (WebServiceWrapper serviceWrapper, FormsCiderRepository repo)
        {
            _repo = repo;
            _serviceWrapper = serviceWrapper;
            _firstLoad = Task.Run(async () => { await LoadLeaderBoard().ConfigureAwait(false); });
        }

        async Task LoadLeaderBoard ()
        {
            try {
                var getResponse = await _serviceWrapper.GetAsync (NetworkConstants.urlLeaders).ConfigureAwait (continueOnCapturedContext: false);
                // A timeout returns quietly; any other failure is rethrown into the catch and
                // reported as a warning. Neither case updates _lastRefreshTime.
                if (!getResponse.Succeeded) {
                    if (getResponse.ErrorCode != CEReturnCode.NetworkTimeout) {
                        throw getResponse.Ex;
                    }
                    return;
                }
                var newLeaderboard = JsonConvert.DeserializeObject<LeaderBoard> (getResponse.Result);
                if (_leaderBoard == null) {
                    _leaderBoard = newLeaderboard;
                    UpdateIsPersonalLeaderFlag ();
                } else {
                    UpdateLeaderboard (newLeaderboard);
                }
                _lastRefreshTime = DateTime.UtcNow;
            } catch (Exception ex) {
                _repo.ReportException("LoadLeaderBoardFailure", ex, ErrorSeverity.Warning, null, null);
            } finally {
                // Runs on every path, so after any load attempt _leaderBoard is non-null, with
                // empty lists at worst.
                if (_leaderBoard == null) {
                    _leaderBoard = new LeaderBoard () { entries = new List<Leader> (), personal = new List<Leader> () };
                }
            }
        }

        void UpdateLeaderboard (LeaderBoard newLeaderboard)
        {
            // The UI-thread work is started but not awaited, so the copy may land after this
            // returns and after _lastRefreshTime is set.
            _repo.InvokeOnUIThread(() => {
                DoLeaderBoardUpdate (newLeaderboard);
            });
        }

        void DoLeaderBoardUpdate(LeaderBoard newLeaderboard)
        {
            // Fields are copied into the existing object instead of replacing it, so a board got
            // from GetLeaderBoardNoLoad shows the new data.
            _leaderBoard.entries = newLeaderboard.entries;
            _leaderBoard.kind = newLeaderboard.kind;
            _leaderBoard.personal = newLeaderboard.personal;
            _leaderBoard.success = newLeaderboard.success;
            UpdateIsPersonalLeaderFlag ();
        }

        void UpdateIsPersonalLeaderFlag ()
        {
            if (_leaderBoard != null && _leaderBoard.personal != null) {
                foreach (var currLeader in _leaderBoard.personal) {
                    // Set on every refresh, because the personal entries arrive as new objects
                    // with each reply.
                    currLeader.onPersonalBoard = true;
                }
            }
        }

        public async Task<LeaderBoard> GetLeaderBoardAsync (bool forceReload = false)
        {
            if (forceReload || _leaderBoard == null || DataUtilities.ShouldRefreshList (_lastRefreshTime)) {
                await LoadLeaderBoard ();
            }
            return _leaderBoard;
        }

        public LeaderBoard GetLeaderBoardNoLoad ()
        {
            return _leaderBoard;
        }

        public async Task<List<Leader>> AddNewUserToPersonalLeaderBoard(string user, int userId = 0)
        {
            await _firstLoad;
            // Sends action 0; the reply is a whole board and is applied like a refresh. A reply
            // with success false is still applied, but null is returned, as on a failed request.
            var leaderBoardUpdateObj = new PersonalLeaderboardUpdate () { action = 0, entry = user, entryId = userId };
            var response = await _serviceWrapper.PostNewObject<PersonalLeaderboardUpdate>(NetworkConstants.urlPersonalLeaderboardUpdate, leaderBoardUpdateObj, true);
            if (!response.Succeeded)
                return null;
            var newLeaderboard = JsonConvert.DeserializeObject<LeaderBoard>(response.Result);
            UpdateLeaderboard (newLeaderboard);
            _lastRefreshTime = DateTime.UtcNow;
            if (!newLeaderboard.success) {
                return null;
            }
            return newLeaderboard.personal;
        }

        public async Task<List<Leader>> DeleteUserFromPersonalLeaderBoard (string user, int userId)
        {
            await _firstLoad.ConfigureAwait (continueOnCapturedContext: false);
            // Sends action 3, then removes the entry locally by username instead of applying a
            // reply; if no entry matches, Find returns null and Remove(null) just returns false.
            var leaderBoardUpdateObj = new PersonalLeaderboardUpdate () { action = 3, entry = user, entryId = userId };
            var response = await _serviceWrapper.PostNewObject<PersonalLeaderboardUpdate>(NetworkConstants.urlPersonalLeaderboardUpdate, leaderBoardUpdateObj, true).ConfigureAwait (continueOnCapturedContext: false);
            if (!response.Succeeded)
                return null;

            await _repo.InvokeOnUIThread(() => _leaderBoard.personal.Remove (_leaderBoard.personal.Find(l => string.Equals(l.username, user))));
            // Returns the live personal list, the same object the board holds.
            return _leaderBoard.personal;
        }

        public void UpdateImageUrlForCurrentUser (PublicProfile currentUser)
        {
            // update main leaderboard
            foreach (var leader in _leaderBoard.entries) {
                // Reads _leaderBoard without awaiting _firstLoad; in both the main and the
                // personal list, each entry whose profile TargetId equals the user's id gets the
                // new picture.
                if (leader.userprofile.TargetId == currentUser.UserId)
                    leader.userprofilepic = currentUser.ProfilePic;
            }
            // update personal leaderboard
            foreach (var leader in _leaderBoard.personal) {
                if (leader.userprofile.TargetId == currentUser.UserId)
                    leader.userprofilepic = currentUser.ProfilePic;
            }
        }
    }
}
