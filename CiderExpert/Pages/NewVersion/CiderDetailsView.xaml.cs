/*
 * Shows one cider's details and lets the user rate it, add it to or remove it from a wishlist,
 * check in at a location, and add, edit or delete a review that can also be tweeted. The
 * constructor builds the view model with SwitchRateMode as a callback, starts a location-list
 * refresh without awaiting it, and sets up the star bar, bookmark icon and review area. The
 * location, submit, delete and quick-rate handlers share one SemaphoreSlim taken with Wait(0), so
 * a tap that arrives while another of them runs is dropped, not queued. The image and edit taps
 * use the containing page's tap lock instead. SetupReviewLayout switches the review area between
 * display and editing, and is run again after each review change.
 */
using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using Plugin.Toasts;
using CalleVo.Interfaces;
using CalleVo.Model;
using CalleVo.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalleVo.Pages.NewVersion
{
    public partial class CiderDetailsView : ContentView
    {
        /// <summary>
        /// Also serves as the BindingContext. Its constructor receives SwitchRateMode, so rate-mode
        /// changes reach this view through that callback.
        /// </summary>
        private CiderDetailsViewModel _viewModel;
        /// <summary>
        /// Raised with (IsInRateMode, IsInQuickRateMode) from SwitchRateMode and after the
        /// quick-rate toggle completes.
        /// </summary>
        public event Action<bool, bool> EnableTastePropertyRate_Changed;
        private IDataRepository _data;
        private Cider _cider;
        private CiderPage _containingPage;
        /// <summary>
        /// Offered as a one-tap choice in PresentLocationOptions, and re-read from
        /// _data.GetCurrentEvent() after every check-in change.
        /// </summary>
        private ILocationCheckIn _perviousLocationCheckIn;
        /// <summary>
        /// Pending location-list refresh. It is started here or in Location_Tapped, awaited once
        /// there, then reset to null so the next tap starts a new one.
        /// </summary>
        private Task _locTask;
        /// <summary>
        /// Last list fetched from the server. PresentLocationOptions also uses it to map a chosen
        /// display name back to its check-in object.
        /// </summary>
        private List<ILocationCheckIn> _locList;
        /// <summary>
        /// Initial count 1. Each holder calls Wait(0), which returns false at once when the count
        /// is taken, so only one guarded handler runs at a time.
        /// </summary>
        private SemaphoreSlim _lock = new SemaphoreSlim(1);

        /// <summary>
        /// Also restored on the CiderSpot label whenever the check-in is cleared.
        /// </summary>
        private const string InitialCheckinButtonText = "Tap to check in";
        /// <summary>
        /// Recomputed on every size change and used as the width of both the submit and delete
        /// labels when both are shown. Example: a width of 380 gives (380 - 20) / 3 - 6 = 114. It
        /// holds 0 until the first SizeChanged.
        /// </summary>
        private double _btnWidthForEditReview;
        private ITwitterSharing _twitterSharing;
        /// <summary>
        /// Absolute URI of the picture when its source is a UriImageSource, handed to the tweet.
        /// Otherwise it stays null.
        /// </summary>
        private string _cacheCiderImg;
        private bool _showDefaultToolTips;
        private bool _showRateToolTips;

        private const string RateWithStarsTooltip = "Have you had this cider? Tap the stars to rate now";
        private const string RateCheckboxTooltip = "Or select the Rate check box to start rating";
        private const string DoneButtonTooptip = "When you finish rating, tap the Done button or uncheck the Rate check box";
        private const string ReviewButtonTooptip = "Tap the Review bar to add or edit a Review";

        public CiderDetailsView(CiderPage containingPage, IDataRepository data, Cider cider, bool showDefaultToolTips, bool showRateToolTips)
        {
            _viewModel = new CiderDetailsViewModel(cider, data, SwitchRateMode);
            BindingContext = _viewModel;
            _data = data;
            _cider = cider;
            _containingPage = containingPage;
            _showDefaultToolTips = showDefaultToolTips;
            _showRateToolTips = showRateToolTips;

            //Normally we would await here, but it destroys our renderer issue logic.
            if (_data.CanRetrieveLocationsNearMe())
                _locTask = data.ForceLocationListRefresh();
            _twitterSharing = DependencyService.Get<ITwitterSharing>();

            // Must run before any named element (CiderPicture, Boozemark, DoneRateBtn and the
            // rest) is touched below.
            InitializeComponent();

            CiderPicture.CacheDuration =  TimeSpan.FromDays(30); 

            // The icon starts from the stored wishlist flag.
            SetBoozemarkImage(_cider.GetDetailsNoLoad().IsInWishlist);
            Boozemark.Clicked += async (a, b) =>
            {
                // Each click passes the opposite of the current flag, so repeated clicks alternate
                // between adding and removing.
                await BoozemarkTap(!_cider.GetDetailsNoLoad().IsInWishlist);
            };

            DoneRateBtn.Text = "✓ Done ";
            InitializeUserRatingBar();

            _perviousLocationCheckIn = _data.GetCurrentEvent();
            // Users without cider-edit rights never see the edit icon.
            if (!data.CurrentUser.CanEditAnyCiders) EditIcon.IsVisible = false;
            
            SizeChanged += (sender, e) =>
            {
                // Splits the width less 20 into three parts and subtracts 6 from each. The value
                // is only stored here; SetupReviewLayout applies it the next time the editor opens
                // over an existing review.
                this._btnWidthForEditReview = ((sender as ContentView).Width - 20.0) / 3.0 - 6.0;
                CiderName.Text = this._viewModel.Name;
            };

            // Same width SetupReviewLayout uses when not editing.
            SubmitLabel.WidthRequest = DeleteLabel.WidthRequest = 125;
            if (Device.RuntimePlatform == Device.iOS)
            {
                MyRatingBar.Scale = 1.5;
                MyRatingBar.Margin = new Thickness(0,0,25,0);
                DoneRateBtn.Text = "  ✓ Done  ";
            }

            // Restored from the saved preference; SubmitReviewTapped saves the switch back in its
            // finally block.
            TwitterSwitch.IsToggled = App.CheckTurnOnTwitterShare();
            ImageSource imgSrc = this.CiderPicture.Source;
            if (imgSrc is UriImageSource)
                this._cacheCiderImg = (imgSrc as UriImageSource).Uri.AbsoluteUri;

            // Start in display mode, with the user's existing review (if any) shown read-only.
            SetupReviewLayout(false);

            ShowTooltipsForDefaultView();
        }

        public void DisplayEditReviewLayout()
        {
            // Turns on rate mode before opening the review editor.
            _viewModel.IsInRateMode = true;
            SetupReviewLayout(true);
        }

        private void RateTasteProperty_CheckedChanged(object sender, EventArgs e)
        {
            // Flips the view-model flag instead of reading the check box's own state.
            this._viewModel.IsInRateMode = !this._viewModel.IsInRateMode;
        }

        /// <summary>
        /// On entering rate mode it only shows the rate tooltips. On leaving, it also closes any
        /// open review editor. Either way, listeners are then told both mode flags.
        /// </summary>
        private void SwitchRateMode(bool switchToRateMode)
        {
            if (switchToRateMode)
            {
                ShowTooltipsForRateMode();
            }
            else
            {
                SetupReviewLayout(false);
                RemoveTooltipsForRateMode();
            }

            EnableTastePropertyRate_Changed?.Invoke(switchToRateMode, _viewModel.IsInQuickRateMode);
        }

        private async void QuickRateTasteProperty_CheckedChanged(object sender, EventArgs e)
        {
            //If we already have acquired the lock for this, just withdraw
            if (!_lock.Wait(0))
                return;

            try
            {
                // Waits for the rater level to toggle; quick-rate mode is then on exactly when the
                // level is 1.
                await _data.CurrentUser.ToggleRaterLevel(_data);
                this._viewModel.IsInQuickRateMode = _data.CurrentUser.RaterLevel == 1;

                EnableTastePropertyRate_Changed?.Invoke(_viewModel.IsInRateMode, _viewModel.IsInQuickRateMode);
            }
            finally
            {
                _lock.Release();
            }
        }

        private void InitializeUserRatingBar()
        {
            // Picks the user's star-rating entry out of the taste ratings by its property id.
            var starRating = _cider.GetDetailsNoLoad().UserTaste.Ratings.FirstOrDefault(o => o.PropertyId == DataAccessLayer.JsonModel.CiderTasteInfo.StarRatingPropId);

            var starRatingLabel = new Label()
            {
                Text = (starRating.Rating == Decimal.Zero) ? "" : starRating.RatingDesc,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["DarkGray"],
                FontSize = 15d,
                FontAttributes = FontAttributes.Italic
            };

            // The label is handed to the bar as well as being shown under it.
            var userStarRatingBar = new CiderPropertyRatingBar(_cider, _data, starRatingLabel);
            userStarRatingBar.OnSetRating += RatingBarUser_OnSetRating;
            userStarRatingBar.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // Initial star count from UserLike, truncated to an int.
            userStarRatingBar.Rating = (int)_viewModel.UserLike;

            var userstarlayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Children = { userStarRatingBar, starRatingLabel }
            };
            // Index 0 places the stars ahead of any children the layout already has.
            UserStarRatingLayout.Children.Insert(0, userstarlayout);
        }

        private void RatingBarUser_OnSetRating(DataAccessLayer.JsonModel.SetRatingResult res)
        {
            // After each star rating, the current check-in, if there is one, is recorded against
            // this cider.
            if (_viewModel.CurrentLocationCheckin != null)
                _data.SetLocation(_viewModel.CurrentLocationCheckin, _cider);
            RemoveTooltipsForRateMode();
        }

        /// <summary>
        /// Tap the main image for the cider displays a larger version
        /// </summary>
        private async void CiderImage_Tapped(object sender, EventArgs e)
        {
            // The containing page's tap lock keeps a second tap from opening a second page while
            // this one loads.
            if (!_containingPage.AcquireTapLock())
                return;

            try
            {
                _containingPage.StartActivityIndicator();
                CiderImagesPage imgPage = await CiderImagesPage.CreatePage(_data, _cider, this.CiderPicture.Source);
                await _containingPage.Navigation.PushModalAsync(imgPage);
            }
            finally
            {
                // Runs even if creating or pushing the page throws, so the indicator and the lock
                // never stay on.
                _containingPage.StopActivityIndicator();
                _containingPage.ReleaseTapLock();
            }
        }


        private async void EditImage_Tapped(object sender, EventArgs e)
        {
            //Prevent rapid taps or potential race conditions - if we cannot ensure there is not another tap in front of it, just return
            if (!_containingPage.AcquireTapLock())
                return;

            try
            {
                //If we are logged in as a rater and have this cider displayed, offer to edit it
                var editCider = await EditCiderPage.CreatePage(_cider, _data);
                await _containingPage.Navigation.PushModalAsync(editCider);
            }
            finally
            {
                //Make sure to release tap lock
                _containingPage.ReleaseTapLock();
            }
        }

        private void SetBoozemarkImage(bool currentState)
        {
            this.Boozemark.Source = currentState ?
                ImageSource.FromFile("boozemarkFilled.png") :
                ImageSource.FromFile("boozemark.png");
        }

        private async Task BoozemarkTap(bool addToWishList)
        {
            // Icon and toast update before the flag is saved, so the UI changes even while the
            // save is still pending.
            this.SetBoozemarkImage(addToWishList);

            var boozeMarkText = addToWishList ? "Boozemark added" : "Boozemark removed";
            var notificator = DependencyService.Get<IToastNotificator>();
            await notificator.Notify(ToastNotificationType.Info, boozeMarkText, "", TimeSpan.FromSeconds(3));

            // ConfigureAwait(false) is safe here because nothing after it touches the UI.
            await _cider.SetWishlistFlag(addToWishList).ConfigureAwait(false);
        }

        private async void CERecommendTap(object sender, EventArgs e)
        {
            // The chosen button text selects the feedback kind. The thanks alert follows any
            // result other than "Cancel".
            var action = await _containingPage.DisplayActionSheet("Recommendation Feedback",
                "Cancel", null, "Not available here", "Doesn't sound good");
            if (action != "Cancel")
            {
                if (action == "Not available here")
                {
                    await _cider.SendRecommendationFeedback(DataAccessLayer.JsonModel.FeedbackKind.NotAvailable);
                }
                else if (action == "Doesn't sound good")
                {
                    await _cider.SendRecommendationFeedback(DataAccessLayer.JsonModel.FeedbackKind.Disliked);
                }
                await _containingPage.DisplayAlert("Feedback sent",
                    "Thanks, that will help us do a better job finding ciders for you!",
                    "Ok");
            }
        }
        /// <summary>
        /// If already checked in, offers to cancel the check-in. Otherwise it makes sure a location
        /// list is loaded, lets the user pick or search, and records the choice.
        /// </summary>
        private async void Location_Tapped(object sender, EventArgs e)
        {
            //If we already have acquired the lock for this, just withdraw
            if (!_lock.Wait(0))
                return;

            try
            {
                if (_viewModel.CurrentLocationCheckin != null)
                {
                    var cancelCheckIn = await _containingPage.DisplayAlert("Cancel Check In", "Cancel Check in at " + _viewModel.CurrentLocationCheckin.DisplayName + "?", "Yes", "No");
                    if (cancelCheckIn)
                    {
                        CiderSpot.Text = InitialCheckinButtonText;
                        _viewModel.CurrentLocationCheckin = null;
                        // Re-read so the previous check-in offer reflects the current event after
                        // cancelling.
                        _perviousLocationCheckIn = _data.GetCurrentEvent();
                    }
                }
                else
                {
                    // Starts a fresh refresh only when the earlier one has been consumed and
                    // locations can be retrieved.
                    if (_locTask == null && _data.CanRetrieveLocationsNearMe())
                    {
                        _locTask = _data.ForceLocationListRefresh();
                    }
                    if (_locTask != null)
                    {
                        _containingPage.StartActivityIndicator();
                        try
                        {
                            await _locTask;
                            _locList = _data.GetLatestLocationListFromServer();
                        }
                        catch (Exception ex)
                        {
                            // Failures are reported, not rethrown. _locList then keeps its
                            // previous value, and the options are built from that list.
                            _data.ReportException("LocationListRefreshFailure", ex);
                        }
                        finally
                        {
                            _containingPage.StopActivityIndicator();
                            // Cleared in every case so the next tap starts a new refresh.
                            _locTask = null;
                        }
                    }

                    // The first label is the accept button of the "no locations" alert; the second
                    // is the cancel entry of the action sheet.
                    await PresentLocationOptions(_locList, "Search by name", "Somewhere else");

                    // If the user chose to search, the check-in is still null here. That path
                    // finishes in LocationSearchDone.
                    if (_viewModel.CurrentLocationCheckin != null)
                        _data.SetLocation(_viewModel.CurrentLocationCheckin, _cider);
                    _perviousLocationCheckIn = _data.GetCurrentEvent();
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task PresentLocationOptions(List<ILocationCheckIn> locationList, string searchQuestionIfNone, string searchQuestionIfSome)
        {
            //If we have a previous lock-in, give the option now to choose it
            if (_perviousLocationCheckIn != null)
            {
                // Answering "No" falls through to the list or the search.
                var checkinAtPrevLoc = await _containingPage.DisplayAlert("Check In",
                    "Check in at " + _perviousLocationCheckIn.DisplayName + "?",
                    "Yes",
                    "No, search for locations near me");

                if (checkinAtPrevLoc)
                {
                    CiderSpot.Text = _perviousLocationCheckIn.DisplayName;
                    _viewModel.CurrentLocationCheckin = _perviousLocationCheckIn;
                    return;
                }
            }

            var doSearch = false;
            // A list whose entries all lack a display name is treated like an empty list.
            if (locationList == null || !locationList.Any(l => l.DisplayName != null))
            {
                //If the user previously refused location finding ability, or we cannot retrieve a location for whatever reason
                var message = _data.CanRetrieveLocationsNearMe() ? "No cideries, cider stores or pubs found near you" : "Cannot resolve your current location";
                // DisplayAlert returns true for the accept button, which here is the search
                // option.
                doSearch = await _containingPage.DisplayAlert("No locations found",
                    message,
                    searchQuestionIfNone, "Ok");

            }
            else
            {
                var locations = locationList.Where(l => l.DisplayName != null).Select(l => l.DisplayName).ToArray();

                // The search label is passed as the cancel button, so tapping it returns that
                // label. Dismissing the sheet some other way gives null.
                string selectedLocation = await _containingPage.DisplayActionSheet("Check In", searchQuestionIfSome, null, locations);
                if (selectedLocation != null && selectedLocation != searchQuestionIfSome)
                {
                    CiderSpot.Text = selectedLocation;
                    // Looks the name up in _locList, which is the same list the single caller
                    // passes in, comparing against the trimmed selection.
                    _viewModel.CurrentLocationCheckin = _locList.FirstOrDefault(l => l.DisplayName.Equals(selectedLocation.Trim()));
                }
                else
                {
                    CiderSpot.Text = InitialCheckinButtonText;
                    _viewModel.CurrentLocationCheckin = null;
                    // Only picking the search entry leads to a search. A null result just clears
                    // the check-in.
                    doSearch = selectedLocation == searchQuestionIfSome;
                }
            }

            if (doSearch)
            {
                var searchPage = LocationSearchPage.CreateSearchLocByNamePage(_data);
                await this.Navigation.PushModalAsync(searchPage);
                // LocationSearchDone unsubscribes on its first message, so each search handles
                // exactly one result.
                MessagingCenter.Subscribe<LocationSearchPage, ILocationCheckIn>(this, "LocationSearchDone", LocationSearchDone);
            }
        }

        private void LocationSearchDone(LocationSearchPage searchPage, ILocationCheckIn location)
        {
            MessagingCenter.Unsubscribe<LocationSearchPage, ILocationCheckIn>(this, "LocationSearchDone");

            //Will be null if user cancelled
            _viewModel.CurrentLocationCheckin = location;
            // A null location means the search was cancelled, and the label goes back to the
            // prompt text.
            if (location != null)
                CiderSpot.Text = location.DisplayName;
            else
                CiderSpot.Text = InitialCheckinButtonText;

            if (_viewModel.CurrentLocationCheckin != null)
                _data.SetLocation(_viewModel.CurrentLocationCheckin, _cider);
            _perviousLocationCheckIn = _data.GetCurrentEvent();
        }

        private void SetupReviewLayout(bool isUserEditingReview)
        {
            _viewModel.IsUserEditingReview = isUserEditingReview;
            // The user's own review, or null when there is none or Reviews is null.
            _viewModel.SubmittedReview = _cider.Reviews?.FirstOrDefault(r => r.ReviewerId == _data.CurrentUser.UserId);

            if (!_viewModel.IsUserEditingReview)
            {
                this.EditReviewHeaderIcon.Text = "＋";
                this.Review.Unfocus();
                // Both labels return to 125 when not editing.
                this.SubmitLabel.WidthRequest = this.DeleteLabel.WidthRequest = 125.0;
                this.Review.Text = _viewModel.SubmittedReview?.ReviewText;
                this.ShareTwitterLayout.IsVisible = false;

                //Hack to get this to re-position right for devices presented horizontally
                AbsoluteLayout.SetLayoutBounds(SubmitLabel, new Rectangle(0.5, 0.5, -1, -1));
            }
            else
            {
                this.EditReviewHeaderIcon.Text = "−";
                
                //Hack to get this to re-position right for devices presented horizontally
                AbsoluteLayout.SetLayoutBounds(SubmitLabel, new Rectangle(0.5, 0.5, -1, -1));

                if (_viewModel.SubmittedReview != null)
                {
                    // Two buttons share the row, so both take the width computed in SizeChanged.
                    SubmitLabel.WidthRequest = DeleteLabel.WidthRequest = _btnWidthForEditReview;
                    
                    //Shift the submit button accordingly since two buttons are now visible
                    AbsoluteLayout.SetLayoutBounds(SubmitLabel, new Rectangle(0.9, 0.5, -1, -1));

                    //Similarly, position delete button
                    AbsoluteLayout.SetLayoutBounds(DeleteLabel, new Rectangle(0.1, 0.5, -1, -1)); ;
                }

                // The share row appears only when Twitter sharing is available.
                if (_twitterSharing.IsTwitterAvailable())
                    this.ShareTwitterLayout.IsVisible = true;
                // Puts the cursor in the review box ready for typing.
                this.Review.Focus();
            }
        }

        private async Task<string> GetTweetText(string link)
        {
            var tweetText = "I reviewed #cider " + _cider.Name +
                " by " + _cider.CideryName + " " + link + " @ciderexpert ";
            var cideryDetails = await _cider.Cidery.GetDetailsAsync("RatePage", false);
            if (cideryDetails.HasTwitterUsername)
                tweetText += "@" + cideryDetails.TwitterUsername;

            return tweetText;
        }

        private void EditOrAddReviewTapped(object sender, EventArgs e)
        {
            RemoveTooltipsForRateMode();
            // Any state other than Enabled opens the editor; Enabled closes it.
            if (_viewModel.ReviewButtonState != ReviewButtonState.Enabled)
            {
                SetupReviewLayout(true);
            }
            else
            {
                SetupReviewLayout(false);
            }
        }

        /// <summary>
        /// Requires a star rating first. It then re-fetches the reviews to choose between adding
        /// and editing, tweets when asked, refreshes the page, closes the editor and scrolls to the
        /// user's review.
        /// </summary>
        private async void SubmitReviewTapped(object sender, EventArgs e)
        {
            //If we already have acquired the lock for this, just withdraw
            if (!_lock.Wait(0))
                return;

            try
            {
                Review.Unfocus();

                if (_cider.UnratedByUser)
                {
                    await _containingPage.DisplayAlert("Must rate first",
                        "Please rate the the cider (1 - 5 stars) before submitting your review",
                        "Ok");
                    // Returning inside try still runs finally, so the lock is released and the
                    // switch state saved, and the indicator is stopped even though it was never
                    // started.
                    return;
                }

                _containingPage.StartActivityIndicator();

                // Fetched fresh rather than taken from SubmittedReview, so the add-or-edit choice
                // uses the latest server state.
                var reviews = await _cider.GetReviewsAsync();
                var rev = reviews.FirstOrDefault(r => r.ReviewerId == _data.CurrentUser.UserId);
                if (rev == null)
                {
                    var result = await SubmitReview();
                    
                    await TweetReview(result);
                }
                else
                {
                    var result = await EditReview(rev);

                    await TweetReview(result);
                }

                // The containing page must implement IReviewListContainerPage; otherwise the cast
                // throws InvalidCastException.
                await ((IReviewListContainerPage)_containingPage).Refresh();

                SetupReviewLayout(false);

                // Looks the user's review up again after the refresh to find its id for scrolling.
                var addedOrEditedReview = _cider.Reviews.FirstOrDefault(r => r.ReviewerId == _data.CurrentUser.UserId);
                if (addedOrEditedReview != null)
                    _containingPage.ScrollToReview(addedOrEditedReview.ReviewId);
            }
            finally
            {
                // The switch state is saved whether the submit succeeded or failed.
                App.SetTurnOnTwitterShare(TwitterSwitch.IsToggled);
                _containingPage.StopActivityIndicator();
                _lock.Release();
            }
        }

        private async Task TweetReview(Tuple<bool,string> submitRevRes)
        {
            // Tweets only when the save succeeded, a non-blank link came back and the Twitter
            // switch is on.
            if (submitRevRes.Item1)
            {
                if (!String.IsNullOrWhiteSpace(submitRevRes.Item2) && TwitterSwitch.IsToggled)
                {
                    var tweetText = await GetTweetText(submitRevRes.Item2);

                    await _twitterSharing.Tweet(tweetText, _cacheCiderImg, _data);
                }
            }
        }

        private async void DeleteReviewTapped(object sender, EventArgs eventArgs)
        {
            //If we already have acquired the lock for this, just withdraw
            if (_lock.Wait(0))
            {
                try
                {
                    _containingPage.StartActivityIndicator();
                    var reviews = await _cider.GetReviewsAsync();
                    var rev = reviews.FirstOrDefault(r => r.ReviewerId == _data.CurrentUser.UserId);

                    // The page is refreshed and the editor closed only when DeleteReview returns
                    // true.
                    if (await DeleteReview(rev))
                    {
                        await ((IReviewListContainerPage)_containingPage).Refresh();
                        SetupReviewLayout(false);
                    }
                }
                finally
                {
                    _containingPage.StopActivityIndicator();
                    _lock.Release();
                }
            }
        }

        /// <summary>
        /// Returns (success, link). Blank text gives an error alert and (false, null) without the
        /// network-problem alert. An exception is reported and leads to the problem alert with
        /// success false.
        /// </summary>
        private async Task<Tuple<bool,string>> SubmitReview()
        {
            var success = false;
            string link = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Review.Text))
                {
                    // Tags the review with the check-in only when the location row is shown and
                    // its switch is on.
                    ILocationCheckIn tagLocation = (_viewModel.DisplayLocationLayoutForNewReview &&
                                                    LocationForNewReviewSwitch.IsToggled) ?
                        _viewModel.CurrentLocationCheckin :
                        null;
                    link = await _cider.AddReview(Review.Text.Trim(), tagLocation);
                }
                else
                {
                    await _containingPage.DisplayAlert("Error!", "You did not enter a review", "Ok");
                    return new Tuple<bool,string>(success, link);
                }

                success = true;
            }
            catch (Exception ex)
            {
                _data.ReportException("AddReviewFailure", ex);
            }

            if (success)
            {
                await _containingPage.DisplayAlert("Success!", "Your review has been sent!", "Ok");
            }
            else
            {
                await _containingPage.DisplayAlert("Problem saving",
                    "There was a problem trying to save the review. Please make sure your phone is on the network and try again",
                    "Ok");
            }

            // The link stays null whenever the save did not complete.
            return new Tuple<bool, string>(success, link);
        }
    }
}
