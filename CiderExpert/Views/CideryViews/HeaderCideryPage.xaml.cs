/*
 * Builds the header section of a cidery page. It shows the like and follower counts and wires tap
 * handlers for like, follow, the tasting-room menu and the social links, and it moves the social
 * block into the menu's space when there is no menu. Like and follow change the count on screen
 * first, then call the repository, and undo the change with an alert if the call fails. Each
 * action is guarded by a SemaphoreSlim tried with a zero timeout, so a tap that arrives while the
 * same action is still running is dropped rather than queued.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Infrastructure;
using CalleVo.Pages;
using CalleVo.DataAccessLayer.Interfaces;

using Sentry;

namespace CalleVo.Views.CideryViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderCideryPage : Grid
    {
        private readonly MoreCideryInfoObject _details;
        private readonly Cidery _cidery;
        private readonly IDataRepository _data;
        private readonly ContentPageBase _enclosingPage;
        /// <summary>
        /// Shared by all social-link taps and the menu button, so only one of these runs at a time.
        /// Like and follow each have their own lock and are not blocked by navigation.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1);
        private readonly SemaphoreSlim _likeLock = new SemaphoreSlim(1);
        private readonly SemaphoreSlim _followLock = new SemaphoreSlim(1);
        /// <summary>
        /// Put in front of the stored Twitter username to form a profile address. The Facebook and
        /// Instagram values are opened as stored, with an empty prefix.
        /// </summary>
        private const string twitterPrefix = "https://twitter.com/";

        public HeaderCideryPage(
            Cidery cidery,
            MoreCideryInfoObject details,
            IDataRepository data,
            ContentPageBase enclosingPage
        )
        {
            _details = details;
            _cidery = cidery;
            _data = data;
            _enclosingPage = enclosingPage;

            BindingContext = _details;
            InitializeComponent();

            // The counts are written into the labels directly rather than bound, so Like_Tapped
            // and Follow_Tapped rewrite these labels by hand each time a count changes.
            UserLikeCount.Text = details.NumLikes.ToString();
            UserFollCount.Text = details.NumFollowers.ToString();

            var likeTapGestureRecognizer = new TapGestureRecognizer();
            likeTapGestureRecognizer.Tapped += Like_Tapped;
            LikeLayout.GestureRecognizers.Add(likeTapGestureRecognizer);

            var followTapGestureRecognizer = new TapGestureRecognizer();
            followTapGestureRecognizer.Tapped += Follow_Tapped;
            FollowLayout.GestureRecognizers.Add(followTapGestureRecognizer);

            // The menu tap is wired only when there is a tasting room that has a menu. Otherwise
            // the social block moves to column 0 and spans 4 columns, taking over the menu's
            // space.
            if (details.TastingRoom != null && details.HasTastingRoomMenu)
            {
                var menuTapGestureRecognizer = new TapGestureRecognizer();
                menuTapGestureRecognizer.Tapped += MenuBtn_Clicked;
                MenuBtn.GestureRecognizers.Add(menuTapGestureRecognizer);
            }
            else
            {
                Grid.SetColumn(SocialMedia, 0);
                Grid.SetColumnSpan(SocialMedia, 4);
            }

            // Only the block is hidden. The buttons below are still wired, and a tap whose value
            // is null or empty opens nothing.
            if (!details.HasTwitterUsername && !details.HasFacebookPage && !details.HasInstagramPage)
            {
                SocialMedia.IsVisible = false;
            }

            SetupContactButton(
                FacebookImg,
                d => d.FacebookPage
            );

            SetupContactButton(
                TwitterImg,
                d => d.TwitterUsername,
                urlPrefix: twitterPrefix
            );

            SetupContactButton(
                InstagramImg,
                d => d.InstagramPage
            );
        }

        /// <summary>
        /// urlFunc is read at tap time, so the current contents of _details are used. If a tracker
        /// is given, it is started on the thread pool without awaiting, before the launcher opens.
        /// None of the three calls above passes one.
        /// </summary>
        private void SetupContactButton(
            View button,
            Func<MoreCideryInfoObject, string> urlFunc,
            string urlPrefix = "",
            Func<MoreCideryInfoObject, Task> backgroundTracker = null
        ) {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (object sender, EventArgs e) =>
            {
                // Wait(0) returns false at once if another social or menu action holds the lock,
                // and the tap is then ignored.
                if (_lock.Wait(0))
                {
                    try
                    {
                        string url = urlFunc(_details);
                        if (!String.IsNullOrEmpty(url))
                        {
                            if (backgroundTracker != null)
                            {
                                Task.Run(async () => { await backgroundTracker(_details); });
                            }
                            await Launcher.OpenAsync(new Uri($"{urlPrefix}{url}"));
                        }
                        url = null; // allow garbage collector to free.
                    }
                    finally
                    {
                        _lock.Release();
                    }
                }
            };
            button.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private async void Like_Tapped(object sender, EventArgs e)
        {
            if (_likeLock.Wait(0))
            {
                try
                {
                    // For example, with NumLikes 10 and UserLikes false, the count becomes 11 and
                    // UserLikes becomes true. The request then sends true, the new state.
                    _details.NumLikes += _details.UserLikes ? -1 : 1;
                    UserLikeCount.Text = _details.NumLikes.ToString();
                    _details.UserLikes = !_details.UserLikes;
                    bool success = await _data.LikeOrUnlikeCideryAsync(_cidery, _details.UserLikes);
                    if (!success)
                    {
                        await _enclosingPage.DisplayAlert("Network failure", "Unable to retrieve information from server. Please try again later.", "Ok");
                        // The flag was already flipped, so applying the same toggle again restores
                        // the count and the flag: 11 and true go back to 10 and false. The lock is
                        // held while the alert is shown, so taps are ignored until it is
                        // dismissed.
                        _details.NumLikes += _details.UserLikes ? -1 : 1;
                        UserLikeCount.Text = _details.NumLikes.ToString();
                        _details.UserLikes = !_details.UserLikes;
                    }
                }
                finally
                {
                    _likeLock.Release();
                }
            }
        }

        /// <summary>
        /// Works like Like_Tapped, but for the follower count and follow flag, under its own lock.
        /// </summary>
        private async void Follow_Tapped(object sender, EventArgs e)
        {
            if (_followLock.Wait(0))
            {
                try
                {
                    _details.NumFollowers += _details.UserFollows ? -1 : 1;
                    UserFollCount.Text = _details.NumFollowers.ToString();
                    _details.UserFollows = !_details.UserFollows;
                    bool success = await _data.FollowOrUnfollowCideryAsync(_cidery, _details.UserFollows);
                    if (!success)
                    {
                        await _enclosingPage.DisplayAlert("Network failure", "Unable to retrieve information from server. Please try again later.", "Ok");
                        _details.NumFollowers += _details.UserFollows ? -1 : 1;
                        UserFollCount.Text = _details.NumFollowers.ToString();
                        _details.UserFollows = !_details.UserFollows;
                    }
                }
                finally
                {
                    _followLock.Release();
                }
            }
        }

        private async void MenuBtn_Clicked(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                Page menuPage;
                try
                {
                    // The indicator is stopped and the lock released in finally, even if building
                    // the page throws. Navigation happens only after both.
                    _enclosingPage.StartActivityIndicator();

                    var menu = new CiderMenu(_details.TastingRoom.Menu, _data);

                    menuPage = await TasteMenuDetailsPage.CreatePage(menu, _data);
                }
                finally
                {
                    _enclosingPage.StopActivityIndicator();
                    _lock.Release();
                }

                // A null page from CreatePage means nothing is pushed.
                if (menuPage != null)
                {
                    await Navigation.PushAsync(menuPage);
                }
            }
        }
    }
}
