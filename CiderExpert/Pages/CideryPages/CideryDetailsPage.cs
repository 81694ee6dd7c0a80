/*
 * Shows a cidery's detail screen: a green "CIDERY" title bar, a main details view, and a list with
 * a header that holds two groups, the cidery's ciders and its recent activity. CreatePage awaits
 * the details, the cider list and the image URL before the constructor runs, so the constructor
 * has nothing to await. The page is also the container its child views call back into, through
 * ICiderListContainerPage and IListContainer, for alerts, the activity indicator, navigation and a
 * single-slot tap lock. OnAppearing reads IsCreatingCider and CreatedCiderId, which are set from
 * outside, to open and list a newly created cider.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Pages.NewVersion;
using CalleVo.Views.CideryViews;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using NavPage = Xamarin.Forms.NavigationPage;
using Sentry;
using CalleVo.Pages.Account;
using CalleVo.Interfaces;
using Color = Xamarin.Forms.Color;
using Rectangle = Xamarin.Forms.Rectangle;

namespace CalleVo.Pages.CideryPages
{
    public class CideryDetailsPage : ContentPageBase, ICiderListContainerPage, IListContainer
    {

        #region Members

        Cidery _cidery;
        CideryPageListView _listView;
        ToolbarItem _doneButton;
        CideryMainDetailsView _mainView;

        /// <summary>
        /// Single-permit semaphore used as a non-blocking tap lock. AcquireTapLock calls Wait(0),
        /// so a second tap while the first is being handled gets false at once instead of waiting.
        /// Every successful acquire must be paired with ReleaseTapLock, or all later taps are
        /// refused.
        /// </summary>
        private SemaphoreSlim _tapLock = new SemaphoreSlim(1);
        #endregion

        public CideryDetailsPage(Cidery cidery, MoreCideryInfoObject details, IDataRepository repo, ImageSource img) : base("CideryDetailsPage", repo)
        {
            _doneButton = new ToolbarItem { Text = "DONE " };
            _doneButton.Clicked += _doneButton_Clicked;

            _cidery = cidery;
            _mainView = new CideryMainDetailsView(cidery, details,img, repo, this);
            var headerView = new HeaderCideryPage(cidery, details, repo, this);

            // A null Ciders or RecentActivity falls back to an empty collection, so both list
            // groups always have a backing list.
            var newCiderList = cidery.Ciders ?? new SortedObservableSet<Cider>();          
            var ciderListGroup = new ListGroup<IListGroup>("Ciders", null, new BaseObservableCollection<IListGroup>(newCiderList));

            var activityList = details.RecentActivity ?? new List<RecentActivity>();
            var recentActivityGroup = new ListGroup<IListGroup>("Recent Activity", null, new BaseObservableCollection<IListGroup>(activityList));

            _listView = CideryPageListView.CreateViewWithHeaderAndFooter(details, cidery, ciderListGroup, recentActivityGroup, headerView, repo, this);
            // Pull-to-refresh reloads through RefreshCiderList below.
            _listView.SetPullToRefresh(RefreshCiderList);
            _listView.OnKeyboardShown += _listView_OnKeyboardShown;

            var section = new AbsoluteLayout
            {
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["BrightGreen"],
                Padding = 5
            };

            var titleLabel = new Label
            {
                Text = "CIDERY",
                TextColor = Color.White,
                FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources
                    ["RalewayBold"],
                FontSize = 17
            };
            AbsoluteLayout.SetLayoutFlags(titleLabel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(titleLabel, new Rectangle(0.5, 0.5,
                AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            section.Children.Add(titleLabel);


            var globalLayout = new StackLayout
            {
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["MediumGray"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            globalLayout.Children.Add(section);
            globalLayout.Children.Add(_mainView);

            globalLayout.Children.Add(new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(8, 0, 8, 0),
                Padding = new Thickness(10, 10, 10, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    _listView
                }
            });

            SetContentWithActivityIndicator(globalLayout, false);
        }

        /// <summary>
        /// Reloads the cider list by passing true to GetCiderListAsync. Any exception is reported
        /// under a fixed name and null is returned, so the pull-to-refresh caller must handle a
        /// null result.
        /// </summary>
        public async Task<IObservableCollection<Cider>> RefreshCiderList()
        {
            IObservableCollection<Cider> retVal = null;
            try
            {
                retVal = await _cidery.GetCiderListAsync(true);
            }
            catch (Exception e)
            {
                _data.ReportException("RefreshCiderListOnCideryPageFailure", e);
            }

            return retVal;
        }

        private void _listView_OnKeyboardShown()
        {
            // The Contains check stops repeated keyboard events from adding the DONE button more
            // than once. Index 0 puts it first in the toolbar.
            if (!this.ToolbarItems.Contains(_doneButton))
                this.ToolbarItems.Insert(0, _doneButton);
        }

        private void _doneButton_Clicked(object sender, EventArgs e)
        {
            // Dismisses the keyboard and removes the button, so it reappears only on the next
            // keyboard event.
            _listView.DismissKeyboard();
            this.ToolbarItems.Remove(_doneButton);
        }

        #region Create Page

        public static async Task<CideryDetailsPage> CreatePage(Cidery cidery, IDataRepository repo
            , string fromPageInfo)
        {
            // The result of GetCiderListAsync is not kept here; the constructor reads
            // cidery.Ciders instead.
            MoreCideryInfoObject details = await cidery.GetDetailsAsync(fromPageInfo, false);
            await cidery.GetCiderListAsync();
            var imgStr = await cidery.ImageAsync();
            ImageSource img = null;
            // An empty or whitespace image string leaves img null. Any other string goes through
            // new Uri, which throws if the string is not a valid absolute URI.
            if (!string.IsNullOrWhiteSpace(imgStr)){
                img = ImageSource.FromUri(new Uri(imgStr));
            }
            return new CideryDetailsPage(cidery, details, repo, img);
        }

        #endregion
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Unsubscribe<EditCiderPage, int>(this, "CiderCreated");
            // Runs only when the flag is set and the id is nonzero. It pushes the new cider's page
            // first and then adds the cider to this list. Both fields are reset afterwards, so the
            // next appearance, such as returning from the pushed page, takes the plain refresh
            // branch.
            if (IsCreatingCider && CreatedCiderId != 0)
            {
                var newCider = await _data.GetCider(CreatedCiderId);
                var detailsPage = await CiderPage.CreateCiderPage(_data, newCider, "CideryDetailsPageNewCider", 0);
                await Navigation.PushAsync(detailsPage);
                _listView.AddCiderToList(newCider);
            }
            else
            {
                _listView.OnAppearing();
            }
            IsCreatingCider = false;
            CreatedCiderId = 0;
        }
        public bool IsCreatingCider { get; set; }
        public int CreatedCiderId { get; set; }

        /// <summary>
        /// The explicit interface members below forward to this page's own alert, activity
        /// indicator and navigation, so child views never reach the page directly.
        /// </summary>
        async Task ICiderListContainerPage.DisplayAlert(string title, string message, string cancel) => await DisplayAlert(title, message, cancel);

        void ICiderListContainerPage.StartActivityIndicator() => this.StartActivityIndicator();

        void ICiderListContainerPage.StopActivityIndicator() => this.StopActivityIndicator();

        bool IListContainer.AcquireTapLock() => _tapLock.Wait(0);

        void IListContainer.ReleaseTapLock() => _tapLock.Release();

        async Task IListContainer.PushAsync(Page page) => await Navigation.PushAsync(page);

        Task IListContainer.DisplayAlert(string title, string message, string cancel) => base.DisplayAlert(title, message, cancel);
    }
}
