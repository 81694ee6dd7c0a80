/*
 * A recent-activity list cell turns taps on a cider name or a user name into a pushed detail page,
 * using the enclosing list container for navigation, the busy indicator, alerts and exception
 * reporting. Each tap path runs only when the container grants its tap lock. It then tints the
 * tapped text orange, starts the indicator and loads and pushes the page. In finally it releases
 * the lock, stops the indicator and restores gray. Any failure is kept as an alert title and
 * description and shown only after that cleanup.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages.Account;
using CalleVo.Pages.NewVersion;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views
{
    public partial class RecentActivityCellCideryPage : ViewCell
    {
        /// <summary>
        /// Container that owns the tap lock, the activity indicator, navigation, alerts and
        /// exception reporting for both tap paths.
        /// </summary>
        private IListContainer _enclosingPage;
        private IDataRepository _data;

        public RecentActivityCellCideryPage(IListContainer enclosingPage, IDataRepository data)
        {
            InitializeComponent();

            // Sets up the caching for the cider icons since there are images here
            CiderIcon.CacheDuration = TimeSpan.FromDays(30);

            _enclosingPage = enclosingPage;
            _data = data;
        }
        /// <summary>
        /// Takes the activity from the cell's binding context, fetches the full cider by its id,
        /// and hands both to DisplayCiderDetailPage.
        /// </summary>
        public async void CiderName_Tapped(object sender, EventArgs e)
        {
            if (!(this.BindingContext is RecentActivity activity)) return;

            // Need to look up the actual object
            Cider clickedCider = await _data.GetCider(activity.CiderId);


            await DisplayCiderDetailPage(clickedCider, activity);
        }

        public async void UserName_Tapped(object sender, EventArgs e)
        {
            // Reads the activity from the tapped label's binding context rather than the cell's.
            if (!(sender is Label li)) return;
            if (!(li.BindingContext is RecentActivity activity)) return;

            await DisplayUserPage(activity);
        }

        public async Task DisplayUserPage(RecentActivity activity)
        {
            string errorTitle = null;
            string errorDescription = null;
            // If the lock is not granted, the tap is dropped with no colour change, indicator or
            // alert.
            if (_enclosingPage.AcquireTapLock())
            {
                UserNameSpan.ForegroundColor = (Color)Application.Current.Resources["DarkOrange"];
                _enclosingPage.StartActivityIndicator();
                try
                {
                    var profileResult = await activity.GetUserProfile(_data);

                    if (profileResult.Succeeded)
                    {
                        // Actually display the details page
                        var detailsPage = await UserPage.CreatePage(_data, profileResult.Result);
                        await _enclosingPage.PushAsync(detailsPage);
                    }
                    else
                    {
                        // A non-blank server error message replaces this default title.
                        errorTitle = "Problem loading user profile";
                        if (!String.IsNullOrWhiteSpace(profileResult.ErrorMessage))
                            errorTitle = profileResult.ErrorMessage;
                        errorDescription = "Please try again or restart the app";
                        // For an unvalidated user, the description slot holds "Okay", so the alert
                        // body reads "Okay" above the "Ok" button.
                        if (profileResult.ErrorCode == DataAccessLayer.Infrastructure.CEReturnCode.UserNotValidated)
                            errorDescription = "Okay";
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // TaskCanceledException derives from Exception, so this catch must come before
                    // the general one to report the case as a network timeout.
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _enclosingPage.ReportException("NetworkTimeout", ex);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading user profile";
                    errorDescription = "Please try again or restart the app";
                    _enclosingPage.ReportException("OtherLoadingProblem", ex);
                }
                finally
                {
                    // Runs on success and on every caught error, so the lock and indicator are
                    // never left held when the alert shows.
                    _enclosingPage.ReleaseTapLock();
                    _enclosingPage.StopActivityIndicator();
                    UserNameSpan.ForegroundColor = (Color)Application.Current.Resources["DarkGray"];
                }
                // If there was an issue, this will be set, so display an alert
                if (errorTitle != null)
                {
                    // The alert is awaited after cleanup, so the indicator is already stopped and
                    // the lock free while it is open.
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
        }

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
                    // A null cider pushes no page and raises no alert; the lock is still taken and
                    // released.
                    if (cider != null)
                    {
                        // A HasNewRev activity with ReviewId 42 passes 42 so the cider page
                        // scrolls to that review; other activity kinds pass 0.
                        int revToScrollToOnCiderPg = 0;
                        if (activity.Kind == RecentActivity.ActivityKind.HasNewRev)
                        {
                            // When tapping a review, scroll to that review
                            revToScrollToOnCiderPg = activity.ReviewId;
                        }

                        // Actually display the details page
                        var detailsPage = await CiderPage.CreateCiderPage(_data, cider, "CideryPageRecentActivityCell", revToScrollToOnCiderPg);
                        await _enclosingPage.PushAsync(detailsPage);
                    }
                }
                catch (TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _enclosingPage.ReportException("NetworkTimeout", ex);
                }
                catch (Exception ex)
                {
                    // Any non-cancellation failure while building or pushing the cider page ends
                    // here and is reported as a general loading problem.
                    errorTitle = "Problem loading cider";
                    errorDescription = "Please try again or restart the app";
                    _enclosingPage.ReportException("OtherLoadingProblem", ex);
                }
                finally
                {
                    _enclosingPage.ReleaseTapLock();
                    _enclosingPage.StopActivityIndicator();
                    CiderName.TextColor = (Color)Application.Current.Resources["DarkGray"];
                }
                // If there was an issue, this will be set, so display an alert
                if (errorTitle != null)
                {
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
        }

    }
}
