/*
 * Shows one user's profile as a green title bar above a ListView of reviews, with the profile view
 * used as the list's scrolling header. In editable mode the profile is the signed-in user's: the
 * page uses PersonalUserPageView, adds Settings and Refresh toolbar items and listens for badge
 * updates. Otherwise it uses UserPageView, and CreatePage works out from the leaderboard whether
 * the user is followed. Either view gets the ListView so it can drive the list. The page handles
 * IReviewListContainerPage calls by passing them on to Navigation, the tap lock and alerts.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.Infrastructure;
using CalleVo.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CalleVo.Views;
using CalleVo.Pages.NewVersion;
using CalleVo.DataAccessLayer.Interfaces;
using System.Linq;

namespace CalleVo.Pages.Account
{
    public class UserPage : ContentPageBase, ITapLock, IReviewListContainerPage
    {
        ListView _listView;
        PublicProfile _publicProfile;
        ContentView _content;
        /// <summary>
        /// Storage for the tap lock state, kept on each page instance for ITapLock.
        /// </summary>
        TapLock ITapLock.TapLockVars { get; set; }

        public UserPage(IDataRepository data, PublicProfile publicProfile, bool isFollowedByUser, bool isPersonalEditable) : base("UserPage", data)
        {
            // Stays "PROFILE" for other users; the editable branch changes it to "MY PROFILE".
            var headerText = "PROFILE";

            if (isPersonalEditable)
            {
                _content = new PersonalUserPageView(publicProfile, data, this);

                // When BadgePage sends "UserSeenBadges", the badge header text is rebuilt; the
                // null-conditional call does nothing if the content is not a PersonalUserPageView.
                MessagingCenter.Subscribe<BadgePage>(this, "UserSeenBadges", (e) => {

                    var content = _content as PersonalUserPageView;
                    content?.UpdateBadgeHeaderText();
                });

                var settingsButton = new ToolbarItem()
                {
                    IconImageSource = "settings.png",
                    Text = "Settings"
                };

                settingsButton.Clicked += async (sender, e) =>
                {
                    await Navigation.PushAsync(new SettingsPage(data, publicProfile));
                };

                ToolbarItems.Add(settingsButton);

                var refreshButton = new ToolbarItem()
                {
                    IconImageSource = "reload.png",
                    Text = "Refresh"
                };

                refreshButton.Clicked += async (sender, e) =>
                {
                    // Storing the refreshed profile means later RefreshNoLoad calls sort its
                    // reviews rather than the ones passed to the constructor.
                    _publicProfile = await (_content as PersonalUserPageView).HandleRefresh();
                };

                ToolbarItems.Add(refreshButton);

                headerText = "MY PROFILE";
            }
            else
            {
                _content = new UserPageView(publicProfile, data, this, isFollowedByUser);
            }

            _publicProfile = publicProfile;
            _listView = new ListView
            {
                ItemsSource = null,
                ItemTemplate = new DataTemplate(() =>
                {
                    // One review cell per item, each given the repository and this page as its
                    // container so taps and navigation go back through this page.
                    return new ReviewCellCiderPagePublicUser(data, null, this, null, false);
                }),
                HasUnevenRows = true,
                Margin = new Thickness(8, 0, 8, 0),
                BackgroundColor = Color.White,
                Header = _content,
                Footer = new StackLayout()
            };

            // Clearing the selection at once makes rows act as taps rather than staying
            // highlighted.
            _listView.ItemSelected += (sender, e) => 
            {
                ((ListView)sender).SelectedItem = null;
            };

            // Exact type checks, so a subclass of either view would not be given the list.
            if (_content.GetType() == typeof(UserPageView))
                (_content as UserPageView).UserPageListView = _listView;
            else if (_content.GetType() == typeof(PersonalUserPageView))
                (_content as PersonalUserPageView).UserPageListView = _listView;

            AbsoluteLayout headerLayout = new AbsoluteLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["BrightGreen"],
                Padding = 5
            };

            Label header = new Label()
            {
                Text = headerText,
                TextColor = Color.White,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"],
                FontSize = 17,
            };

            AbsoluteLayout.SetLayoutFlags(header, AbsoluteLayoutFlags.PositionProportional);
            // Proportional position 0.5, 0.5 centres the label, and width and height of -1
            // (AutoSize) let it size itself to its text.
            AbsoluteLayout.SetLayoutBounds(header, new Rectangle(0.5, 0.5, -1, -1));

            headerLayout.Children.Add(header);

            var pageLayout = new StackLayout 
            { 
                BackgroundColor = (Color)Application.Current.Resources["MediumGray"], 
                Spacing = 0,
                Children = {
                    headerLayout,
                    _listView
                }
            };

            SetContentWithActivityIndicator(pageLayout, false);
        }

        public void DisplayImage(string name, ImageSource userImage)
        {
            ShowImage(name, userImage);
        }

        /// <summary>
        /// A page for the signed-in user: editable, and never marked as followed.
        /// </summary>
        public static UserPage CreatePageForSelf(IDataRepository data, PublicProfile publicProfile)
        {
            return new UserPage(data, publicProfile, isFollowedByUser: false, isPersonalEditable: true);
        }

        public static async Task<UserPage> CreatePage(IDataRepository data, PublicProfile publicProfile)
        {
            var leaderBoard = await data.GetLeaderBoard();

            // Followed means any entry in the leaderboard's personal list has the same username,
            // compared by ordinal, case-sensitive string.Equals, so "Ann" does not match "ann".
            bool isFollowedByUser = leaderBoard.personal.Exists(l => string.Equals(l.username, publicProfile.Username));

            return new UserPage(data, publicProfile, isFollowedByUser: isFollowedByUser, isPersonalEditable: false);
        }

        /// <summary>
        /// Each time the page appears, the review list is sorted again, and for the user's own
        /// profile the text spans and the badge and notification headers are updated.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (this as IReviewListContainerPage).RefreshNoLoad();

            if (_content.GetType() == typeof(PersonalUserPageView))
            {
                var content = _content as PersonalUserPageView;
                content.UpdateTextSpans();
                content.UpdateBadgeHeaderText();
                content.UpdateNotificationsHeaderText();
            }
        }

        bool IReviewListContainerPage.AcquireTapLock() { return this.AcquireTapLock(); }

        Task IReviewListContainerPage.PushAsync(Page page) { return this.Navigation.PushAsync(page); }

        Task IReviewListContainerPage.PushModalAsync(Page page) { return this.Navigation.PushModalAsync(page); }

        void IReviewListContainerPage.ReleaseTapLock() { this.ReleaseTapLock(); }

        Task IReviewListContainerPage.DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, cancel);
        Task<bool> IReviewListContainerPage.DisplayAlert(string title, string message, string accept, string cancel) => DisplayAlert(title, message, accept, cancel);

        Task IReviewListContainerPage.Refresh()
        {
            (this as IReviewListContainerPage).RefreshNoLoad();
            // The re-sort is synchronous, so the task is already complete when it returns.
            return Task.CompletedTask;
        }

        void IReviewListContainerPage.RefreshNoLoad() 
        {
            // The constructor leaves ItemsSource null, so this does nothing until some code has
            // filled the list; a null profile is skipped too.
            if (_listView.ItemsSource != null && _publicProfile != null)
            {
                // Clearing first makes the ListView rebind to the new list. The new list puts the
                // most upvoted first and breaks ties by newest date: reviews with 7, 5 (newer) and
                // 5 (older) upvotes appear in that order.
                _listView.ItemsSource = null;
                _listView.ItemsSource = _publicProfile.Reviews.OrderByDescending(r => r.UpVotes).ThenByDescending(r => r.ReviewDate).ToList();
            }
        }
    }
}
