/*
 * A Xamarin.Forms page that hosts a RecentActivityListView and switches it between public,
 * following and featured activity in response to tap gestures. The chosen list is recorded both in
 * the view model, for bindings, and on the list view's CurrentListKind. The page acts as the list
 * view's IListContainer, supplying navigation, alerts, exception logging, a busy indicator and a
 * non-blocking tap lock. OnRefresh recomputes whether featured items exist and falls back to the
 * public list if that changes while the featured list is shown. Each time the page appears, it
 * runs a location check.
 */
using CalleVo.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.DataAccessLayer.JsonModel;
using Xamarin.Essentials;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Views;
using SystemTasks = System.Threading.Tasks;
using CalleVo.Model;

namespace CalleVo.Pages
{
	public partial class RecentActivityMainPage : ContentPage, IListContainer
	{
        IDataRepository _data;
        RecentActivityListView _listView;
        RecentActivityMainPageViewModel _viewModel;
        UserLocationQuery _locationQuery;
        List<RecentActivity> _follList;

        /// <summary>
        /// Starts with one free slot, so only one tap can hold it at a time. A caller should
        /// release it only after a successful AcquireTapLock.
        /// </summary>
        SemaphoreSlim _tapLock = new SemaphoreSlim(1);

		public RecentActivityMainPage (IDataRepository repo)
		{
            _data = repo;

            // The page starts on the public list. HasFeatured stays false until OnRefresh finds
            // featured items.
            _viewModel = new RecentActivityMainPageViewModel
            {
                ActiveList = ActivityListKind.PublicList,
                HasFeatured = false
            };
            this.BindingContext = _viewModel;
            
            // The list view is built before InitializeComponent but attached afterwards, because
            // MainLayout only exists once the XAML has loaded.
            _listView = RecentActivityListView.CreateView(repo, this);
            _locationQuery = new UserLocationQuery(_data, this);
            
			InitializeComponent ();

            MainLayout.Children.Add(_listView);
        }

        public enum ActivityListKind { PublicList, FollowingList, FeaturedList };


        
        /// <summary>
        /// Returns a new list, a snapshot. Items added to the full list later appear only when the
        /// following list is filtered again.
        /// </summary>
        public static List<RecentActivity> FilterToFollowedActivity(IDataRepository data, BaseObservableCollection<RecentActivity> fullList)
        {
            return fullList.Where(a => a.IsFollowedActivity).ToList();
        }

        /// <summary>
        /// Tapping the list that is already active scrolls it to the top. Tapping another list
        /// switches to it.
        /// </summary>
        private void FollowGesture_Tapped(object sender, EventArgs e)
        {
            if (_viewModel.ActiveList != ActivityListKind.FollowingList)
            {
                _viewModel.ActiveList = ActivityListKind.FollowingList;
                _listView.CurrentListKind = ActivityListKind.FollowingList;

                // ActivityList can be null before the first load. In that case ItemsSource is left
                // unchanged and _follList stays null.
                if(_listView.ActivityList != null)
                { 
                    _follList = FilterToFollowedActivity(_data, _listView.ActivityList);
                    _listView.ItemsSource = _follList;

                    // An empty result shows an explanatory header instead of a blank list.
                    if (_follList.Count() == 0)
                        _listView.AddEmptyListHeaderLabel(ActivityListKind.FollowingList);
                    else
                        _listView.Header = null;
                    
                }
            }
            else
            {
                // _follList is null if the following list was never successfully filtered.
                if (_follList != null && _follList.Count() > 0)
                    _listView.ScrollTo(_follList[0], ScrollToPosition.Start, true);
            }
        }

        private void PublicGesture_Tapped(object sender, EventArgs e)
        {
            if (_viewModel.ActiveList != ActivityListKind.PublicList)
            {
                _viewModel.ActiveList = ActivityListKind.PublicList;
                _listView.CurrentListKind = ActivityListKind.PublicList;

                _listView.ItemsSource = _listView.ActivityList;
                _listView.Header = null;
            }
            else
            {
                if (_listView.ActivityList != null && _listView.ActivityList.Count > 0)
                    _listView.ScrollTo(_listView.ActivityList[0], ScrollToPosition.Start, true);
            }
        }

        /// <summary>
        /// Unlike the other lists, a repeat tap here does nothing.
        /// </summary>
        private void FeaturedGesture_Tapped(object sender, EventArgs e)
        {
            if (_viewModel.ActiveList != ActivityListKind.FeaturedList)
            {
                _viewModel.ActiveList = ActivityListKind.FeaturedList;
                _listView.CurrentListKind = ActivityListKind.FeaturedList;

                _listView.ItemsSource = _listView.FeaturedList;
                _listView.Header = null;
            }
        }

        public void OnRefresh()
        {
            bool wasFeatured = _viewModel.HasFeatured;
            _viewModel.HasFeatured = _listView.FeaturedList != null && _listView.FeaturedList.Count > 0;

            // Example: the featured list is shown with HasFeatured true, and a refresh returns
            // zero featured items. HasFeatured becomes false, so the page switches to the public
            // list. The sender and event arguments are never read, so nulls are fine.
            if (wasFeatured != _viewModel.HasFeatured && _listView.CurrentListKind == ActivityListKind.FeaturedList)
            {
                PublicGesture_Tapped(null, null);
            }
        }

        ///      IListContainer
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
            // Logging runs on a background task so the caller is not held up by the analytics
            // services.
            Task.Run(() =>
            {
                var analytics = CEServiceResolver.GetAnalyticsServices();

                foreach (var ana in analytics)
                {
                    ana.LogException(severity, name, ex);
                }
            });
        }

        void IListContainer.StartActivityIndicator()
        {
            _viewModel.IsLoading = true;
        }

        void IListContainer.StopActivityIndicator()
        {
            _viewModel.IsLoading = false;
        }

        bool IListContainer.AcquireTapLock()
        {
            // A timeout of zero means the call never blocks. It returns false at once if another
            // tap holds the lock.
            return _tapLock.Wait(0);
        }

        void IListContainer.ReleaseTapLock()
        {
            _tapLock.Release();
        }
        ///      End of IListContainer


        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The location check starts after base.OnAppearing has run, each time the page
            // appears.
            await _locationQuery.CheckForLocation();
        }


        public static RecentActivityMainPage CreatePage(IDataRepository dataRepository)
        {
            return new RecentActivityMainPage(dataRepository);
        }
    }
}
