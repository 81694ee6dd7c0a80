/*
 * Saves or deletes the user's review through _cider, reports the outcome in alerts on
 * _containingPage and sends failures to _data.ReportException. The same file switches
 * instructional tooltips between the default view and rate mode. Showing rate-mode tooltips first
 * removes the default ones. Removing rate-mode tooltips clears _showRateToolTips, so later show
 * calls return early.
 */
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Model;
using CalleVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Infrastructure;
using CalleVo.Effects;
using System;
using System.Threading.Tasks;

namespace CalleVo.Pages.NewVersion
{
    public partial class CiderDetailsView : ContentView
    {
        #region Review methods
        /// <summary>
        /// Handles editing a review.
        /// success will be true if the edit was successful, false if there was an error
        /// link is the link returned when the review is saved.
        /// </summary>
        async Task<Tuple<bool, string>> EditReview(Review review)
        {
            // success becomes true only when the service call returns without throwing, and both
            // the final alert and the returned tuple read it.
            bool success = false;
            string link = null;

            try
            {
                // When the text held in Review is empty or whitespace, an error alert is shown and
                // (false, null) is returned at once, skipping the "Problem saving" alert below.
                if (!string.IsNullOrWhiteSpace(Review.Text))
                {
                    // check if we need to override our current location check in, or pass null to use current location
                    bool overridePrevLoc = false;
                    ILocationCheckIn tagLocation = null;
                    // With an existing location that the view model is not told to keep, the call
                    // gets overridePrevLoc true and a null tagLocation. For example, HasLocation
                    // true, KeepPreviousLocationCheckin false and no current check-in give (null,
                    // true).
                    if (review.HasLocation == true && !_viewModel.KeepPreviousLocationCheckin)
                        overridePrevLoc = true;
                    // A current check-in with UpdateCheckedinLocation set always overrides and is
                    // sent as the location, whatever the previous branch decided.
                    if (_viewModel.CurrentLocationCheckin != null && _viewModel.UpdateCheckedinLocation == true)
                    {
                        overridePrevLoc = true;
                        tagLocation = _viewModel.CurrentLocationCheckin;
                    }

                    // The text is trimmed before sending, and link keeps whatever the service
                    // returns.
                    link = await _cider.EditReview(Review.Text.Trim(), tagLocation, overridePrevLoc, review.UpdateReviewLink, review.ReviewerId);
                }
                else
                {
                    await _containingPage.DisplayAlert("Error!", "You did not enter a review", "Ok");
                    return new Tuple<bool, string>(success, link);
                }

                success = true;
            }
            catch (Exception ex)
            {
                // A thrown exception leaves success false and link null, so the failure alert
                // follows.
                _data.ReportException("EditReviewFailure", ex);
            }

            if (success)
            {
                await _containingPage.DisplayAlert("Success!", "Your review has been sent!", "Ok");
            }
            else
            {
                await _containingPage.DisplayAlert("Problem saving", "There was a problem trying to save the review. Please make sure your phone is on the network and try again", "Ok");
            }

            return new Tuple<bool, string>(success, link);
        }

        async Task<bool> DeleteReview(Review review)
        {
            bool success = false;

            // Cancel returns false without calling the service or showing another alert.
            bool delete = await _containingPage.DisplayAlert("Are you sure", "Do you want to delete this review? There is no undo.", "Delete it", "Cancel");

            if (delete)
            {
                try
                {
                    await _cider.DeleteReview(review.DeleteReviewLink, review.ReviewerId);
                    success = true;
                }
                catch (Exception ex)
                {
                    _data.ReportException("DeleteReviewFailure", ex);
                    // The failure alert here reuses the save-failure wording.
                    await _containingPage.DisplayAlert("Problem saving", "There was a problem trying to save the review. Please make sure your phone is on the network and try again", "Ok");
                }
            }

            return success;
        }
        #endregion Review methods

        #region Tooltip code

        void ShowTooltipsForDefaultView()
        {
            // Only while _showDefaultToolTips is set are the default tooltips shown.
            if (!_showDefaultToolTips)
                return;

            TooltipEffect.DisplayTooltipOnSizeChanged(MyRatingBar, RateWithStarsTooltip, TooltipPosition.Left);
            TooltipEffect.DisplayTooltipOnSizeChanged(RateLabelLayout, RateCheckboxTooltip, TooltipPosition.Bottom);
        }

        void RemoveTooltipsForDefaultView()
        {
            TooltipEffect.SetShowTooltip(MyRatingBar, false);
            TooltipEffect.SetShowTooltip(RateLabelLayout, false);
        }

        void ShowTooltipsForRateMode()
        {
            // Default-view tooltips are cleared even when rate-mode tooltips are then skipped.
            RemoveTooltipsForDefaultView();
            if (!_showRateToolTips)
                return;

            // The anchor views differ by platform, and RemoveTooltipsForRateMode must make the
            // same platform choice to hide the same views.
            if (Device.RuntimePlatform == Device.iOS)
            {
                TooltipEffect.DisplayTooltip(UserStarRatingLayout, DoneButtonTooptip, TooltipPosition.Top);
                TooltipEffect.DisplayTooltip(AddOrEditReviewLabel, ReviewButtonTooptip, TooltipPosition.Top);
            }
            else
            {
                TooltipEffect.DisplayTooltip(CiderSpotLayout, DoneButtonTooptip, TooltipPosition.Top);
                TooltipEffect.DisplayTooltip(SliderInfoLayout, ReviewButtonTooptip, TooltipPosition.Right);
            }

            // Mark them seen (this is just a list of which ones we'll show on the first few times)
            InstructionalTooltipMgr.MarkTooltipSeen(InstructionalTooltipMgr.CiderRateViewTooltips);
        }

        void RemoveTooltipsForRateMode()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                TooltipEffect.SetShowTooltip(UserStarRatingLayout, false);
                TooltipEffect.SetShowTooltip(AddOrEditReviewLabel, false);
            }
            else
            {
                TooltipEffect.SetShowTooltip(CiderSpotLayout, false);
                TooltipEffect.SetShowTooltip(SliderInfoLayout, false);
            }

            // After this, ShowTooltipsForRateMode shows nothing until _showRateToolTips is set
            // again.
            _showRateToolTips = false;
        }

        public void RemoveAllTooltips()
        {
            // Calling this also turns off rate-mode tooltips for later show calls, because
            // RemoveTooltipsForRateMode clears its flag.
            RemoveTooltipsForDefaultView();
            RemoveTooltipsForRateMode();
        }
        #endregion Tooltip code
    }
}
