/*
 * Builds a pull-to-refresh list that shows the full recent activity feed, only followed users'
 * activity, or featured items, picking a row layout per item type. The constructor sets up the
 * list, starts the page's activity indicator and loads the first feed on a background task.
 * Pull-to-refresh, the RefreshList event and the first load each fetch from the repository with
 * different flag sets and all end in Refresh. Refresh swaps ItemsSource by CurrentListKind and
 * then calls the page's OnRefresh. The page is cast to RecentActivityMainPage there, so it must be
 * that type or the cast throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Pages;
using Xamarin.Forms;

namespace CalleVo.Views
{
    /// <summary>
    /// FeaturedActivity items get the featured cell and every other item gets the recent-activity
    /// cell; both templates are built once and reused for every row.
    /// </summary>
    public class RecentActivityListTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _featuredActivityTemplate;
        private readonly DataTemplate _recentActivityTemplate;

        public RecentActivityListTemplateSelector(IListContainer page, IDataRepository data)
        {
            // Each cell the template creates receives the same page and repository that were
            // passed here.
            _featuredActivityTemplate = new DataTemplate(() => new FeaturedActivityViewCell(page, data));
            _recentActivityTemplate = new DataTemplate(() => new RecentActivityViewCell(page, data));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is FeaturedActivity ? _featuredActivityTemplate : _recentActivityTemplate;
        }
    }

    public class RecentActivityListView : ListViewWithScrollInfo
    {

        #region Properties
        private IDataRepository _data;
        private IListContainer _page;

        public BaseObservableCollection<RecentActivity> ActivityList { get; set; }
        public List<FeaturedActivity> FeaturedList { get; set; }

        public RecentActivityMainPage.ActivityListKind CurrentListKind { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from CreateView.
        /// </summary>
        private RecentActivityListView(IDataRepository dataRepository, IListContainer enclosingPage)
        {
            _data = dataRepository;
            _page = enclosingPage;

            ActivityList = new BaseObservableCollection<RecentActivity>();
            CurrentListKind = RecentActivityMainPage.ActivityListKind.PublicList;
            FeaturedList = new List<FeaturedActivity>();

            HasUnevenRows = true;
            IsPullToRefreshEnabled = true;
            // Starts bound to the empty ActivityList; Refresh later replaces both the collection
            // and ItemsSource.
            ItemsSource = ActivityList;
            BackgroundColor = Color.White;
            Margin = new Thickness(8, 0, 8, 0);
            ItemTemplate = new RecentActivityListTemplateSelector(_page, _data);
            RefreshCommand = new Command(async () => { await RefreshActivityFeed(dataRepository, enclosingPage); });
            RefreshList += GetPreviousRecentActivity;
            // Clearing the selection lets a tap on the same row raise ItemSelected again; the
            // extra event raised by setting null just sets null again.
            ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
            
            //iOs only. This makes the list not block the toolbar when scrolling upwards.
            if (Device.RuntimePlatform == Device.iOS) Footer = new StackLayout();

            // The matching StopActivityIndicator runs in the finally block inside
            // InitializeRecentActivityFeed, on the main thread.
            _page.StartActivityIndicator();
            // Runs on a worker thread so the constructor returns without waiting for the network
            // fetch.
            Task.Run(async () => { await InitializeRecentActivityFeed(); });
        }
        #endregion

        #region RecentActivityMethods

        /// <summary>
        /// Any failure is reported to the page, and EndRefresh sits in finally so the
        /// pull-to-refresh spinner stops even on error; StartBackgroundListRefresh runs only after
        /// Refresh succeeds.
        /// </summary>
        private async Task RefreshActivityFeed(IDataRepository dataRepository, IListContainer enclosingPage)
        {
            try
            {
                var newFeed = await dataRepository.GetRecentActivityFeed(false, false, true, true);
                var featuredFeed = dataRepository.GetFeaturedActivityFeed();
                Refresh(enclosingPage as RecentActivityMainPage, newFeed, featuredFeed);
                dataRepository.StartBackgroundListRefresh();
            }
            catch (Exception ex)
            {
                enclosingPage.ReportException("ActivityFeedRefreshFailure", ex);
            }
            finally
            {
                EndRefresh();
            }
        }
        
        /// <summary>
        /// Only FollowingList gets a header here; any other kind leaves Header as it was.
        /// </summary>
        public void AddEmptyListHeaderLabel(RecentActivityMainPage.ActivityListKind listKind)
        {
            if (listKind == RecentActivityMainPage.ActivityListKind.FollowingList)
            {
                var stackLayout = new StackLayout { Padding = new Thickness(5, 10, 5, 0) };
                stackLayout.Children.Add(new Label
                {
                    Text = "It's lonely here... Follow more Cider Experts to see what they're drinking!",
                    FontSize = 20, HorizontalTextAlignment = TextAlignment.Center
                });
                Header = stackLayout;
            }
        }

        private async Task InitializeRecentActivityFeed()
        {
            var newFeed = await _data.GetRecentActivityFeed(true, false, false, false);
            var featuredFeed = _data.GetFeaturedActivityFeed();
            // Refresh changes ItemsSource and Header, so it is marshalled onto the UI thread after
            // the fetch finishes off it.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Refresh(_page as RecentActivityMainPage, newFeed, featuredFeed);
                }
                catch (Exception ex)
                {
                    _page.ReportException("ActivityFeedLoadFailure", ex);
                }
                finally
                {
                    _page.StopActivityIndicator();
                }
            });
        }

        public async void GetPreviousRecentActivity()
        {
            // Remembers the last row so the view can return to it after reloading. With 25 rows
            // the index is 24; with an empty list it is -1 and no scroll happens; at 1000 or more
            // rows it stays 0, the first item.
            var scrollToPosAfterRef = 0;
            if (ActivityList.Count < 1000) scrollToPosAfterRef = (ActivityList.Count - 1);
            var newFeed = await _data.GetRecentActivityFeed(false, true, false, false);
            var featuredFeed = _data.GetFeaturedActivityFeed();
            Refresh(_page as RecentActivityMainPage, newFeed, featuredFeed);
            // The index is applied to the new ActivityList, so the bounds check guards against a
            // shorter reloaded list.
            if (scrollToPosAfterRef >= 0 && scrollToPosAfterRef < ActivityList.Count) ScrollTo(ActivityList[scrollToPosAfterRef], ScrollToPosition.Center, true);
            EndRefresh();
        }
        
        /// <summary>
        /// Replaces the ActivityList and FeaturedList references with the passed collections, then
        /// chooses what to show; the lock serializes callers that arrive from different refresh
        /// paths.
        /// </summary>
        public void Refresh(
            RecentActivityMainPage enclosingPage, 
            BaseObservableCollection<RecentActivity> activity, 
            List<FeaturedActivity> featured)
        {
            ActivityList = activity;
            FeaturedList = featured;
            lock (this)
            {
                if (CurrentListKind == RecentActivityMainPage.ActivityListKind.FollowingList)
                {
                    var list = RecentActivityMainPage.FilterToFollowedActivity(_data, ActivityList);
                    ItemsSource = list;
                    // An empty filtered result shows the lonely-here header; a non-empty one
                    // removes any header left from before.
                    if (list.Count() == 0) AddEmptyListHeaderLabel(RecentActivityMainPage.ActivityListKind.FollowingList);
                    else Header = null;
                }
                else if (CurrentListKind == RecentActivityMainPage.ActivityListKind.FeaturedList)
                {
                    Header = null;
                    ItemsSource = FeaturedList;
                }
                else 
                {
                    Header = null;
                    ItemsSource = ActivityList;
                }
                
                ((RecentActivityMainPage)_page).OnRefresh();
            }
        }

        #endregion

        #region Static Methods
        
        public static RecentActivityListView CreateView(IDataRepository dataRespoitory, IListContainer enclosingPage)
        {
            return new RecentActivityListView(dataRespoitory, enclosingPage);
        }

        #endregion
    }
}
