/*
 * Builds the app's tabbed root page from five NavigationPage tabs. The leaderboard tab starts as a
 * placeholder and its real page is built the first time that tab is selected. CreateMainPage
 * gathers the data and child pages first. It returns null when the cider or cidery list is
 * unavailable, and a message page when any child page fails to build. The profile tab's badge is
 * bound to NotificationCountModel, which the repository's NotificationCountChanged event keeps
 * current. Tab changes are broadcast through MessagingCenter as "TabSwitch" unless TabSwitch
 * suppresses the broadcast, and reselecting a tab pops its stack to the root.
 */
using System;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Pages.CideryPages;
using CalleVo.Pages.Account;
using Xamarin.Forms;
using System.Linq;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.Pages.NewVersion
{
    /// <summary>
    /// Binding source for the profile tab badge. Setting NotificationCount also raises a change for
    /// NotificationCountString, because that string is derived from the same field.
    /// </summary>
    public class NotificationCountModel : ViewModelBase
    {

        public int _notificationCount;
        public int NotificationCount
        {
            get => _notificationCount;
            set
            {
                SetMonitoredProperty(ref _notificationCount, value);
                OnPropertyChanged("NotificationCountString");
            }
        }

        public Color NotificationColor => (Color)Xamarin.Forms.Application.Current.Resources
            ["DarkGreen"];

        public string NotificationCountString
        {
            // A count of zero or less gives an empty string, so the badge shows no text. For
            // example, 3 gives "3" and 0 gives "".
            get => _notificationCount <= 0 ? string.Empty : _notificationCount.ToString();
        }
    }

    public class MainPage : TabbedPage
    {
        private NotificationCountModel _notificationCountModel;
        private IDataRepository _data;
        private NavigationPage _leaderboardNavPage;
        private bool _leaderboardPageInitialized;
        private CiderHomePage _ciderHomePage;
        /// <summary>
        /// One-shot flag that TabSwitch sets and OnCurrentPageChanged reads and then clears.
        /// </summary>
        private bool _supressTabSwitchAction = false;
        public MainPage(Page activityPage, Page ciderHomePage, Page profilePage, Page searchPage, IDataRepository data)
        {
            // Placeholder root for the leaderboard tab until MainPage_CurrentPageChanged builds
            // the real LeaderPage.
            var leaderboardPlaceholder = new ContentPage();
            // ciderHomePage must actually be a CiderHomePage. The field is used later in this
            // constructor and on every tab change.
            _ciderHomePage = ciderHomePage as CiderHomePage;
            NavigationPage.SetTitleIconImageSource(activityPage, "NAVLogo.png");
            NavigationPage.SetTitleIconImageSource(leaderboardPlaceholder, "NAVLogo.png");
            NavigationPage.SetTitleIconImageSource(_ciderHomePage, "NAVLogo.png");
            NavigationPage.SetTitleIconImageSource(profilePage, "NAVLogo.png");
            NavigationPage.SetTitleIconImageSource(searchPage, "NAVLogo.png");
            UnselectedTabColor = Color.FromHex("#ffffff");
            SelectedTabColor = Color.FromHex("#85C92D");
            var activityNavPage = new NavigationPage(activityPage)
            {
                IconImageSource = "NAVAct.png",
                BarTextColor = Color.White
            };

            
            _leaderboardNavPage = new NavigationPage(leaderboardPlaceholder)
            {
                IconImageSource = "NAVArrow.png",
                BarTextColor = Color.White
            };
            
            var ciderHomeNavPage = new NavigationPage(_ciderHomePage)
            {
                IconImageSource = "NAVApple.png",
                BarTextColor = Color.White
            };
            var searchNavPage = new NavigationPage(searchPage)
            {
                IconImageSource = "NAVMagnify.png",
                BarTextColor = Color.White
            };
            _data = data;
            //handle notifications
            _notificationCountModel = new NotificationCountModel()
            {
                NotificationCount = data.Notifications.Where(n => n.HaveSeen == false).Count()
            };
            // The badge starts at the number of unseen notifications. After that, the repository
            // event supplies the count directly.
            data.NotificationCountChanged += UpdateNotificationCount;
            var profileNavPage = new NavigationPage(profilePage)
            {
                IconImageSource = "NAVPerson.png",
                BarTextColor = Color.White
            };
            // These bindings resolve against _notificationCountModel, which is set as the
            // BindingContext just below.
            profileNavPage.SetBinding(Plugin.Badge.Abstractions.TabBadge.BadgeTextProperty, "NotificationCountString");
            profileNavPage.SetBinding(Plugin.Badge.Abstractions.TabBadge.BadgeColorProperty, "NotificationColor");
            profileNavPage.BindingContext = _notificationCountModel;
            if (Device.RuntimePlatform == Device.iOS)
            {
                activityNavPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["Orange"];
                _leaderboardNavPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["Orange"];
                ciderHomeNavPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["Orange"];
                profileNavPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["Orange"];
                searchNavPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources
                    ["Orange"];
            }
            // The order added here fixes the indices TabSwitch uses: 0 cider home, 1 activity, 2
            // leaderboard, 3 profile, 4 search.
            this.Children.Add(ciderHomeNavPage);
            this.Children.Add(activityNavPage);
            this.Children.Add(_leaderboardNavPage);
            this.Children.Add(profileNavPage);
            this.Children.Add(searchNavPage);
            // The activity tab opens first only when the StartPage setting is "Activity" and the
            // cider home tooltip is not pending. Otherwise the first tab, cider home, stays
            // selected.
            if (CEServiceResolver.LocalSettings.LookupSetting("StartPage")
                == "Activity" && !_ciderHomePage.ShowTooltipCiderHome)
                CurrentPage = activityNavPage;
            TabReselected += MainPage_TabReselected;
            this.CurrentPageChanged += MainPage_CurrentPageChanged;
        }

        private async void MainPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // Builds the leaderboard once. The flag is set before any await so a quick second tab
            // change cannot build it twice. If LeaderPage.CreatePage returns null, the flag is
            // reset so the next selection tries again.
            if (this.CurrentPage == _leaderboardNavPage && !_leaderboardPageInitialized)
            {
                _leaderboardPageInitialized = true;
                // LeaderPage is inserted beneath the placeholder, and PopToRootAsync then pops the
                // placeholder, leaving LeaderPage as the tab's root.
                Page placeholder = _leaderboardNavPage.Navigation.NavigationStack.First();
                LeaderPage leaderPage = LeaderPage.CreatePage(_data);
                if (leaderPage != null)
                {
                    //if the page successfully builds we need to insert the new page
                    _leaderboardNavPage.Navigation.InsertPageBefore(leaderPage, placeholder);
                    await _leaderboardNavPage.Navigation.PopToRootAsync();
                }
                else
                {
                    _leaderboardPageInitialized = false;
                }
            }
            // Tooltips on the cider home page are removed on every tab change.
            _ciderHomePage.RemoveTooltips();
        }

        async void MainPage_TabReselected()
        {
            // A reselected tab that is not a NavigationPage is ignored.
            var navpage = CurrentPage as NavigationPage;
            if( navpage != null)
            {
                await navpage.PopToRootAsync();
            }
        }

        public static async Task<Page> CreateMainPage(IDataRepository dataRepository)
        {
            Page profilePage = null;          

            var isAvailable = await dataRepository.IsCiderListAvailable();
            var isCideryAvailable = await dataRepository.IsCideryListAvailable();

            // If a position locator exists, the method waits for it to initialize before the
            // profile request starts.
            if (App.PositionLocator != null)
                await App.PositionLocator.WaitForInitializationAsync();
            // We are going to try and start the async in parallel to improve bandwidth
            var profileTask = dataRepository.CurrentUser.UpdateTokenAndGetPublicProfile(dataRepository);
            // The profile request started above runs while these availability checks are awaited.
            // If either list is unavailable, the method returns null without awaiting that
            // request.
            var isCiderListAvailable = await dataRepository.IsCiderListAvailable();
            var isCideryListAvailable = await dataRepository.IsCideryListAvailable();
            if (!isCiderListAvailable || !isCideryListAvailable) return null;

            var activityNavPage = RecentActivityMainPage.CreatePage(dataRepository);
            var ciderHomePage = CiderHomePage.CreatePage(dataRepository);
            var profile = await profileTask;
            // A null profile leaves profilePage null, which sends the method to the message page
            // below.
            if (profile != null) profilePage = UserPage.CreatePageForSelf(dataRepository, profile);
            var searchPage = await SearchPage.CreatePage(dataRepository);

            // If any child page failed to build, a message page with a fixed text is returned
            // instead of the tabs.
            if (activityNavPage!= null && ciderHomePage != null && profilePage != null && searchPage != null)
            {
                var mainPage = new MainPage(
                    activityNavPage,
                    ciderHomePage,
                    profilePage,
                    searchPage,
                    dataRepository);

                return mainPage;
            }
            else
            {
                return new ObsoleteVersionMessagePage("Unable to retrieve activity list from server. Please try again later or restart the app.");
            }
        }

        public event Action TabReselected;

        /// <summary>
        /// Raises TabReselected, which pops the current tab to its root.
        /// </summary>
        public void RegisterTabReselected()
        {
            TabReselected?.Invoke();
        }

        public void TabSwitch(int index, bool supressTabSwitchAct = false)
        {
            // Suppression applies only when the tab really changes. OnCurrentPageChanged, which
            // clears the flag, fires only on a change, so a flag left set would silence the next
            // real broadcast. For example, TabSwitch(1, true) while tab 1 is already current
            // leaves the flag false. An index outside 0 to 4 throws from the Children indexer.
            _supressTabSwitchAction = supressTabSwitchAct && CurrentPage != Children[index];
            CurrentPage = Children[index];
        }

        public void UpdateNotificationCount(int count)
        {
            // The setter raises property changes, so the bound badge text updates.
            _notificationCountModel.NotificationCount = count;
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // Sends the new NavigationPage as "TabSwitch" unless the change came from a suppressed
            // TabSwitch call. The flag is reset after every change either way.
            if (CurrentPage is NavigationPage && !_supressTabSwitchAction)
                MessagingCenter.Send<NavigationPage>(CurrentPage as NavigationPage, "TabSwitch");

            _supressTabSwitchAction = false;
        }
    }
}
