/*
 * Turns taps on a recent-activity list cell into actions: toggling a review vote, or opening a
 * top-rated list, an event or location page, a user profile or a cider detail page. Each handler
 * reads the RecentActivity from the binding context of the cell or of the tapped view, then builds
 * the target page through the data repository and pushes it via the enclosing page. A tap lock
 * held by the enclosing page guards every action: the code acquires it before work, releases it in
 * a finally block, and does nothing if it cannot be acquired. While a page loads, the tapped label
 * is tinted DarkOrange, then reset to DarkGray. Failures are reported and shown as alerts.
 */
using CalleVo.DataAccessLayer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Pages.NewVersion;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages.Account;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Infrastructure;

namespace CalleVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecentActivityViewCell : ViewCell
    {
        /// <summary>
        /// Supplies the tap lock, the activity indicator, navigation, exception reporting and
        /// alerts; every handler depends on it.
        /// </summary>
        IListContainer _enclosingPage;
        /// <summary>
        /// Repository used to fetch ciders, record votes and build the pages this cell opens.
        /// </summary>
        IDataRepository _data;

        public RecentActivityViewCell(IListContainer enclosingPage, IDataRepository data)
        {
            InitializeComponent();
            // Keeps the icon image cached for 30 days.
            CiderIcon.CacheDuration = TimeSpan.FromDays(30);
            _enclosingPage = enclosingPage;
            _data = data;
        }

        public void Like_Tapped(object sender, EventArgs e)
        {
            // If the lock is already held, the tap is dropped rather than queued.
            if (_enclosingPage.AcquireTapLock())
            {
                try
                {
                    var image = sender as Image;
                    if (image == null) return;
                    var activity = image.BindingContext as RecentActivity;
                    if (activity == null) return;
                    // Sends the opposite of the current upvote state, so a review that is upvoted
                    // gets its vote withdrawn and one that is not gets upvoted.
                    var likeState = UserVotedReviews.UpVoteManager.IsReviewUpvoted(activity.ReviewId);
                    _data.LogReviewVote(!likeState, activity.ReviewId, activity.CiderId);
                }
                finally
                {
                    _enclosingPage.ReleaseTapLock();
                }
            }
        }
        

        /// <summary>
        /// Takes no tap lock itself because DisplayLocationPage acquires it.
        /// </summary>
        public async void Location_Tapped(object sender, EventArgs e)
        {
            var recentAct = this.BindingContext as RecentActivity;
            // Returns early unless at least one link is set, so DisplayLocationPage is only
            // entered with an event or location link.
            if (recentAct == null || 
                (recentAct.AtLocationLink == null && recentAct.AtEventLink == null))
                return;

            await DisplayLocationPage(recentAct);
        }

        public async void TopRated_Tapped(object sender, EventArgs e)
        {
            if (_enclosingPage.AcquireTapLock())
            {
                try
                {
                    var img = sender as Image;
                    if (img == null) return;
                    var activity = img.BindingContext as RecentActivity;
                    if (activity == null) return;

                    // The activity's Description is what CreateTopCiderListPage receives to build
                    // the top-rated list.
                    var topRatedPage = Pages.CiderListPage.CreateTopCiderListPage(_data, activity.Description);

                    await _enclosingPage.PushAsync(topRatedPage);
                }
                finally
                {
                    _enclosingPage.ReleaseTapLock();
                }
            }
        }

        public async void DescriptionTapped(object sender, EventArgs e)
        {
            var activity = this.BindingContext as RecentActivity;
            if (activity == null) return;
            
            // NewEvent activities open the event or location page; every other kind opens the
            // cider detail page.
            if (activity.Kind == RecentActivity.ActivityKind.NewEvent)
            {
                if (activity.AtLocationLink == null && activity.AtEventLink == null) return;

                // The orange tint marks the description as loading until DisplayLocationPage
                // completes.
                LongDescription.TextColor = (Color)Application.Current.Resources["DarkOrange"];
                await DisplayLocationPage(activity);
                LongDescription.TextColor = (Color)Application.Current.Resources["DarkGray"];
            }
            else
            {
                // The cider is fetched before any tap lock is taken; the lock is acquired inside
                // DisplayCiderDetailPage.
                var clickedCider = await _data.GetCider(activity.CiderId);
                await DisplayCiderDetailPage(clickedCider, activity);
            }
        }

        public async void CiderName_Tapped(object sender, EventArgs e)
        {
            var activity = this.BindingContext as RecentActivity;
            if (activity == null) return;

            var clickedCider = await _data.GetCider(activity.CiderId);

            await DisplayCiderDetailPage(clickedCider, activity);
        }

        public async void UserName_Tapped(object sender, EventArgs e)
        {
            Label label = sender as Label;
            if (label == null) return;

            var activity = label.BindingContext as RecentActivity;
            if (activity == null) return;

            await DisplayUserPage(activity);
        }

        /// <summary>
        /// An event link takes precedence over a location link, both in the alert title and in
        /// which page is built.
        /// </summary>
        public async Task DisplayLocationPage(RecentActivity activity)
        {
            var errorTitle = (activity.AtEventLink != null ? "Problem loading event details" :
                "Problem loading location details");
            // Stays null only if neither link is set, which the callers rule out before calling.
            CEStatus<Page> eventOrLocPage = null;

            if (_enclosingPage.AcquireTapLock())
            {

                try
                {
                    // Exceptions from either CreatePage call are not caught here; the finally
                    // block still stops the indicator and releases the lock before they propagate.
                    _enclosingPage.StartActivityIndicator();

                    if (activity.AtEventLink != null)
                    {
                        eventOrLocPage = await Pages.EventDetailsPage.CreatePage(_data,
                            activity.AtEventLink.Link);
                    }
                    else if (activity.AtLocationLink != null)
                    {
                        eventOrLocPage = await LocationDetailsPage.CreatePage(_data,
                            activity.AtLocationLink.Link);
                    }
                }
                finally
                {
                    _enclosingPage.StopActivityIndicator();
                    _enclosingPage.ReleaseTapLock();
                }

                // The page is pushed only after the lock is released, so its push happens outside
                // the guarded section.
                if (eventOrLocPage.Succeeded && (eventOrLocPage.Result != null))
                {
                    await _enclosingPage.PushAsync(eventOrLocPage.Result);
                }
                else
                {
                    // Reporting and alerting are independent: a failure with no exception and a
                    // blank message passes silently.
                    if (eventOrLocPage.Ex != null)
                        _enclosingPage.ReportException("FailedToGetLocationOrEventDetails", eventOrLocPage.Ex, ErrorSeverity.Error);
                    if (!String.IsNullOrWhiteSpace(eventOrLocPage.ErrorMessage))
                        await _enclosingPage.DisplayAlert(errorTitle, eventOrLocPage.ErrorMessage, "Ok");
                }
            }
        }

        /// <summary>
        /// A non-null errorTitle after the try block is the failure signal; the alert waits until
        /// the finally block has released the lock and stopped the indicator.
        /// </summary>
        public async Task DisplayUserPage(RecentActivity activity)
        {
            string errorTitle = null;
            string errorDescription = null;

            if (_enclosingPage.AcquireTapLock())
            {
                UserNameSpan.ForegroundColor = (Color)Application.Current.Resources["DarkOrange"];
                _enclosingPage.StartActivityIndicator();

                try
                {
                    var profileResult = await activity.GetUserProfile(_data);
                    if (profileResult.Succeeded)
                    {
                        var detailsPage = await UserPage.CreatePage(_data, profileResult.Result);
                        await _enclosingPage.PushAsync(detailsPage);
                    }
                    else
                    {
                        errorTitle = "Problem loading user profile";
                        // A non-blank message from the profile lookup replaces the generic title.
                        if (!String.IsNullOrWhiteSpace(profileResult.ErrorMessage))
                            errorTitle = profileResult.ErrorMessage;
                        errorDescription = "Please try again or restart the app";
                        // For SecureAPIFailure the description becomes just "Okay", so the alert
                        // shows the server message with a plain acknowledgement.
                        if (profileResult.ErrorCode == CEReturnCode.SecureAPIFailure) errorDescription = "Okay";
                    }
                }
                catch (TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _enclosingPage.ReportException("NetworkTimeout", ex, ErrorSeverity.Information);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading cider";
                    errorDescription = "Please try again or restart the app";
                    _enclosingPage.ReportException("OtherLoadingProblem", ex, ErrorSeverity.Information);
                }
                finally
                {
                    // Runs on success and failure alike, so the lock, indicator and span colour
                    // are always restored.
                    _enclosingPage.ReleaseTapLock();
                    _enclosingPage.StopActivityIndicator();
                    UserNameSpan.ForegroundColor = (Color)Application.Current.Resources["DarkGray"];
                }

                if (errorTitle != null)
                {
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
        }


        /// <summary>
        /// A null cider leaves errorTitle null, so nothing is pushed and no alert appears; only the
        /// tint and indicator flicker.
        /// </summary>
        public async Task DisplayCiderDetailPage(Cider cider, RecentActivity activity)
        {
            string errorTitle = null;
            string errorDescription = null;

            if (_enclosingPage.AcquireTapLock())
            {
                CiderName.TextColor = (Color)Application.Current.Resources["DarkOrange"];
                _enclosingPage.StartActivityIndicator();

                try
                {
                    if (cider != null)
                    {
                        // For a NewReview activity with ReviewId 57 the cider page gets 57 as the
                        // review to scroll to; every other kind passes 0.
                        int revToScrollToOnCiderPg = 0;
                        if (activity.Kind == RecentActivity.ActivityKind.NewReview)
                        {
                            revToScrollToOnCiderPg = activity.ReviewId;
                        }

                        var detailsPage = await CiderPage.CreateCiderPage(
                            _data, cider, fromPageName: "RecentActivityPage",
                            reviewIdToScrollTo: revToScrollToOnCiderPg);
                        await _enclosingPage.PushAsync(detailsPage);
                    }
                }
                catch (TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _enclosingPage.ReportException("NetworkTimeout", ex, ErrorSeverity.Information);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading cider";
                    errorDescription = "Please try again or restart the app";
                    _enclosingPage.ReportException("OtherLoadingProblem", ex, ErrorSeverity.Information);
                }
                finally
                {
                    // Restores the lock, indicator and label colour before any alert is awaited,
                    // so a failed load does not leave the list locked behind the alert.
                    _enclosingPage.ReleaseTapLock();
                    _enclosingPage.StopActivityIndicator();
                    CiderName.TextColor = (Color)Application.Current.Resources["DarkGray"];
                }

                if (errorTitle != null)
                {
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
        }
    }
}
