/*
 * Shows a leaderboard list inside this page with an activity indicator, and serves as that list's
 * container by passing its navigation, alert, error-report, busy-indicator and tap-lock requests
 * on to the page's own members. Pages are built only through the static CreatePage factory,
 * because the constructor is private. RemoveFollowedLeader updates the server through the data
 * repository and then reloads the whole list instead of editing one row.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Infrastructure;
using CalleVo.Views;
using Xamarin.Forms;

namespace CalleVo.Pages
{
    public class LeaderPage : ContentPageBase, ITapLock, IListContainer
    {
        private readonly LeaderboardView _listView;

        /// <summary>
        /// Tap-lock state required by ITapLock, kept here so the page's tap-lock calls have
        /// somewhere to store it.
        /// </summary>
        TapLock ITapLock.TapLockVars { get; set; }

        private LeaderPage(IDataRepository repo)
            : base("LeaderPage", repo)
        {
            // Passing this lets the list view call back into the page through the IListContainer
            // members below.
            _listView = new LeaderboardView(repo, this);
            SetContentWithActivityIndicator(_listView, false);
        }

        public async Task RemoveFollowedLeader(Leader leader)
        {
            // Awaited before the refresh so the reloaded list already reflects the unfollow.
            await _data.FollowOrUnfollowUserByNameAsync(false, leader.username, leader.userprofile.TargetId);

            // lazy strat to update list - just refresh whole thing
            _listView.Refresh(null);
        }

        #region IListContainer implementation

        /// <summary>
        /// Uses the page's own Navigation stack, so pushed pages stack on top of the leaderboard.
        /// </summary>
        async Task IListContainer.PushAsync(Page page)
        {
            await Navigation.PushAsync(page);
        }

        async Task IListContainer.DisplayAlert(string title, string message, string cancel)
        {
            await DisplayAlert(title, message, cancel);
        }

        void IListContainer.ReportException(string name, Exception ex, ErrorSeverity severity)
        {
            this.ReportException(name, ex, severity);
        }

        void IListContainer.StartActivityIndicator()
        {
            StartActivityIndicator();
        }

        void IListContainer.StopActivityIndicator()
        {
            StopActivityIndicator();
        }

        /// <summary>
        /// Delegates to the page's own tap-lock call, so the list and the page share one lock.
        /// </summary>
        bool IListContainer.AcquireTapLock()
        {
            return this.AcquireTapLock();
        }

        void IListContainer.ReleaseTapLock()
        {
            this.ReleaseTapLock();
        }

        #endregion

        /// <summary>
        /// The only way to construct the page from outside, since the constructor is private.
        /// </summary>
        public static LeaderPage CreatePage(IDataRepository dataRepository)
        {
            return new LeaderPage(dataRepository);
        }
    }
}
