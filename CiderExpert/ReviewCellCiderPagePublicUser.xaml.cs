/*
 * Shows one review as a list cell, set up in one of two ways by isCiderPage. On a cider's page it
 * shows the reviewer's name, which opens that reviewer's profile, plus an optional edit action.
 * Elsewhere it shows the cider's name, and tapping that name or the review text opens the cider's
 * page. Both navigation handlers share the containing page's tap lock and activity indicator, so a
 * second tap is ignored while one is in progress. When the cell is bound to a Review,
 * OnBindingContextChanged copies its vote state and ownership onto the controls.
 */
using System;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Interfaces;
using CalleVo.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewCellCiderPagePublicUser : ViewCell
    {
        /// <summary>
        /// Provides the tap lock, the activity indicator, navigation (PushAsync) and alerts for
        /// both navigation handlers.
        /// </summary>
        protected IReviewListContainerPage _containingPage;
        protected IDataRepository _data;
        protected Grid _cellLayout;
        protected RatingBarView _ratingBar;
                
        public ReviewCellCiderPagePublicUser  (IDataRepository data, Cider cider, IReviewListContainerPage containingPage, Action editReviewTapped, bool isCiderPage)
        {
            InitializeComponent();
            
            _containingPage = containingPage;
            _data = data;
            _cellLayout = CellLayout;
            _ratingBar = RatingBarUser;
            
            LikeBtn.LinkedLabel = LikeCount;
            // The "." path binds LinkedReview to the whole binding context, the Review itself,
            // rather than to one of its properties.
            LikeBtn.SetBinding(LikeButton.LinkedReviewProperty, ".");
            var likeButtonTapRecognizer = new TapGestureRecognizer();
            // The flag passed to HandleClick is the inverse of isCiderPage: false on a cider page,
            // true elsewhere.
            likeButtonTapRecognizer.Tapped += async (sender, args) =>
            {
                if (isCiderPage)
                {
                    await LikeBtn.HandleClick(_data, false);
                }
                else
                {
                    await LikeBtn.HandleClick(_data, true);
                }
            };
            LikeBtn.GestureRecognizers.Add(likeButtonTapRecognizer);
            
            if (isCiderPage)
            {
                RaterOrCiderLabel.SetBinding(Label.TextProperty, "ReviewerName");
                var userTap = new TapGestureRecognizer();
                userTap.Tapped += DisplayUserPage;
                RaterOrCiderLabel.GestureRecognizers.Add(userTap);
                
                // The edit icon gets a handler only when a callback is supplied; otherwise
                // clicking it does nothing.
                if (editReviewTapped != null)
                    EditIcon.Clicked += (sender, args) => editReviewTapped();
            }
            else
            {
                RaterOrCiderLabel.SetBinding(Label.TextProperty, "CiderName");
                var ciderTap = new TapGestureRecognizer();
                ciderTap.Tapped += ShowCiderDetailPage;
                RaterOrCiderLabel.GestureRecognizers.Add(ciderTap);
            
                var reviewTextTap = new TapGestureRecognizer();
                reviewTextTap.Tapped += ShowCiderDetailPage;
                ReviewTextLabel.GestureRecognizers.Add(reviewTextTap);
            }
		}
		
		/// <summary>
		/// Reads the Review from the tapped label's binding context and asks the repository for the
		/// reviewer's profile. It pushes the profile page on success, or builds an alert title and
		/// text from the result or the exception.
		/// </summary>
		public async void DisplayUserPage(object sender, EventArgs e)
        {
            var label = sender as Label;
            var review = label.BindingContext as Review;

            string errorTitle = null;
            string errorDescription = null;
            
            // If another tap already holds the lock, the whole load is skipped, but the colour
            // reset at the end still runs.
            if (_containingPage.AcquireTapLock())
            {
                RaterOrCiderLabel.TextColor = (Color) Application.Current.Resources["DarkOrange"];
                _containingPage.StartActivityIndicator();
                
                try
                {
                    var profileResult = await review.GetReviewerProfile(_data);
                    
                    if (profileResult.Succeeded)
                    {
                        var detailsPage = await Pages.Account.UserPage.CreatePage(_data, profileResult.Result);
                        await _containingPage.PushAsync(detailsPage);
                    }
                    else
                    {
                        errorTitle = "Problem loading user profile";
                        // A non-blank error message from the result replaces the default title;
                        // for example, "Not found" becomes the title.
                        if (!string.IsNullOrWhiteSpace(profileResult.ErrorMessage))
                            errorTitle = profileResult.ErrorMessage;
                            
                        errorDescription = "Please try again or restart the app";
                        // When the profile does not exist, the description becomes just "Okay"
                        // instead of the retry advice.
                        if (profileResult.ErrorCode == CEReturnCode.DataNotFound)
                            errorDescription = "Okay";
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // Internet connectivity issue
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _data.ReportException("NetworkTimeout",
                        ex, ErrorSeverity.Log);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading cider";
                    errorDescription = "Please try again or restart the app";
                    _data.ReportException("NetworkTimeout",
                        ex, ErrorSeverity.Log);
                }
                finally
                {
                    // The lock is released and the indicator stopped before any alert is shown, so
                    // an open alert never blocks further taps.
                    _containingPage.ReleaseTapLock();
                    _containingPage.StopActivityIndicator();
                }
                
                // Only the failure branches and the catch blocks set errorTitle, so a successful
                // push shows no alert.
                if (errorTitle != null)
                {
                    await _containingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
            
            // Restores the label's normal colour in every case, including when the tap lock was
            // not acquired.
            RaterOrCiderLabel.TextColor = (Color)Application.Current.Resources["DarkGray"];
        }
        
        /// <summary>
        /// Opens the detail page for the tapped review's cider, with the same lock, indicator and
        /// alert handling as DisplayUserPage.
        /// </summary>
        public async void ShowCiderDetailPage(object sender, EventArgs e)
        {
            string errorTitle = null;
            string errorDescription = null;
            
            var label = (Label) sender;
		    var review = label.BindingContext as Review;

		    // The cider lookup runs before the lock check and outside the try block, so it happens
		    // even when another tap holds the lock.
		    var cider = await _data.GetCider(review.CiderId);
		    
            if (_containingPage.AcquireTapLock())
            {
                RaterOrCiderLabel.TextColor = (Color) Application.Current.Resources["DarkOrange"];
                _containingPage.StartActivityIndicator();

                try
                {
                    // If the lookup returns null, nothing is pushed and no alert appears; only the
                    // lock release and colour reset follow.
                    if (cider != null)
                    {
                        var detailsPage = await Pages.NewVersion.CiderPage.CreateCiderPage(_data, cider, "ReviewCellCiderPagePublicUser");
                        await _containingPage.PushAsync(detailsPage);
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // Internet connectivity issue
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _data.ReportException("NetworkTimeout",
                        ex, ErrorSeverity.Log);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading cider";
                    errorDescription = "Please try again or restart the app";
                    // Unexpected failures are reported with Error severity, while timeouts are
                    // logged at Log severity.
                    _data.ReportException("FailedToCreateCiderDetails",
                        ex, ErrorSeverity.Error);
                }
                finally
                {
                    _containingPage.ReleaseTapLock();
                    _containingPage.StopActivityIndicator();
                }
                
                if (errorTitle != null)
                {
                    await _containingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
            
            RaterOrCiderLabel.TextColor = (Color) Application.Current.Resources["DarkGray"];
		}
		
		/// <summary>
		/// Runs on every rebind, which matters when a list reuses cells, so the like and rating
		/// state always match the current review.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
		    // base.OnBindingContextChanged sits inside this check, so it runs only when the new
		    // context is a Review.
		    if (BindingContext is Review review)
		    {
		        LikeBtn.UserVote = review.UserVote;
                LikeCount.LikeCount = review.UpVotes;
                
                // Sets the rating bar flag when the signed-in user wrote this review.
                _ratingBar.isUserRated = review.ReviewerId == _data.CurrentUser.UserId;
                base.OnBindingContextChanged();
            }
		}
    }
}
