/*
 * Shows a user's public profile inside a user page: score, badge count, location, an expandable
 * reviews list and an about section, plus a follow toggle when the profile is not the current
 * user's. The constructor fills the labels from the profile and wires the follow tap. The other
 * tap handlers toggle sections or navigate through the data repository and the enclosing page. The
 * reviews list is a ListView owned elsewhere and handed in through UserPageListView.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages.NewVersion;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public partial class UserPageView : ContentView
    {
        /// <summary>
        /// Set from outside the view; while it is null, tapping recent activity does nothing.
        /// </summary>
        public ListView UserPageListView { get; set; } 

        /// <summary>
        /// Used with Wait(0), so a follow tap that arrives while a previous follow request is still
        /// awaited is dropped, not queued.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _lock = new System.Threading.SemaphoreSlim(1);

        private IDataRepository _data;
        private PublicProfile _profile;
        private UserPage _enclosingPage;
        private bool _isFollowing;
        private readonly bool _isCurrUser;

        public UserPageView(PublicProfile profile, IDataRepository data, UserPage enclosingPage, bool isFollowedByUser)
        {
            _profile = profile;
            _data = data;
            _enclosingPage = enclosingPage;

            BindingContext = _profile;

            // Determine if we are looking at our own profile
            _isCurrUser = profile.UserId == data.CurrentUser.UserId;

            // Initialize components
            InitializeComponent();

            // Set overall values
            Score.Text = profile.Score.ToString();
            BadgeCount.Text = profile.BadgeCount.ToString();
            string locString = _profile.GetLocationString(_data);
            // Hide country box if unspecified
            if (string.IsNullOrWhiteSpace(locString))
            {
                CountryLabel.IsVisible = false;
            }
            else
            {
                CountryLabel.Text = locString;
            }

            // On the user's own profile the follow layout is removed from MainLayout and no tap
            // handler is added, so _isFollowing stays false.
            if (_isCurrUser)
            {
                ReviewLabel.Text = "My Reviews";
                // Hide follow option on own profile
                MainLayout.Children.Remove(FollowLayout);
            }
            else
            {
                // Set follow option
                _isFollowing = isFollowedByUser;
                FollowLabel.Text = _isFollowing ? "Unfollow" : "Follow";
                TapGestureRecognizer tapFollow = new TapGestureRecognizer();
                tapFollow.Tapped += FollowTap_Tapped;
                FollowLayout.GestureRecognizers.Add(tapFollow);
            }

            // The header is hidden both when the drunk list is null and when it is empty.
            if (profile.DrunkList == null || profile.DrunkList.Count() == 0)
                HeaderDrunkListLayout.IsVisible = false;
        }

        private async void Badge_Tapped(object sender, EventArgs e)
        {
            BadgePage page = new BadgePage(_data, _profile, false);
            await _enclosingPage.Navigation.PushModalAsync(page);
        }

        private async void DrunkList_Tapped(object sender, EventArgs e)
        {
            IObservableCollection<IDisplayCider> drunkList = await _profile.GetDrunkList(_data);
            CiderListPageWithSortingOption followersDrunkList = CiderListPageWithSortingOption.CreateFollowersRatedCidersPage(_data, _profile, drunkList);
            await Navigation.PushAsync(followersDrunkList);
        }

        private void RecentActivity_Tapped(object sender, EventArgs e)
        {
            if (UserPageListView != null)
            {

                // The label can only become visible while expanding (ItemsSource still null) with
                // zero reviews; collapsing always hides it.
                NoRevsLabel.IsVisible = UserPageListView.ItemsSource == null && _profile.Reviews.Count == 0;
                if (_isCurrUser) NoRevsLabel.Text = "You have not reviewed any ciders yet";

                RecentActArrow.Source = UserPageListView.ItemsSource == null ? ImageSource.FromFile("arrowOrangeDown.png") : ImageSource.FromFile("arrowOrange.png");

                // A null ItemsSource means collapsed, so a tap expands it with reviews sorted by
                // upvotes, newest first on ties, and the next tap collapses it. For upvotes 5, 2,
                // 5, both 5s come first, the more recent one leading.
                UserPageListView.ItemsSource = UserPageListView.ItemsSource == null ?
                    _profile.Reviews.OrderByDescending(r => r.UpVotes).ThenByDescending(r => r.ReviewDate).ToList() :
                    null;
            }
        }

        private async void Blog_Tapped(object sender, EventArgs e)
        {
            // The link is shown in bold while the launcher call is awaited and set back to regular
            // once it completes.
            Blog.FontFamily = (OnPlatform<string>)App.Current.Resources["RalewayBold"];
            await Launcher.OpenAsync(new Uri(_profile.Blog));
            Blog.FontFamily = (OnPlatform<string>)App.Current.Resources["RalewayRegular"];
        }

        private void About_Tapped(object sender, EventArgs e)
        {
            AboutLayout.IsVisible = !AboutLayout.IsVisible;
            AboutArrow.Source = AboutLayout.IsVisible ? ImageSource.FromFile("arrowOrangeDown.png") : ImageSource.FromFile("arrowOrange.png");
        }

        private async void FollowTap_Tapped(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                try
                {
                    // The flag and label flip before the request, so the UI shows the new state at
                    // once, and the new value tells the repository whether to follow or unfollow.
                    _isFollowing = !_isFollowing;
                    FollowLabel.Text = _isFollowing ? "Unfollow" : "Follow";
                    await _data.FollowOrUnfollowUserByNameAsync(_isFollowing, _profile.Username, _profile.UserId);
                }finally
                {
                    // Releasing in finally lets later taps through even when the repository call
                    // throws.
                    _lock.Release();
                }
            }
        }

        private void UserImage_Tapped(object sender, System.EventArgs e)
        {
            _enclosingPage.DisplayImage(_profile.Username, ProfilePicture.Source);
        }
    }
}
