/*
 * A list cell that shows another user's rating entry and opens that user's profile when the name
 * is tapped. OnBindingContextChanged fills the name and score spans from the bound
 * RatingByOtherApiModel. UserName_Tapped takes the model from the tapped label and passes it to
 * DisplayUserPage. DisplayUserPage runs only while it holds the enclosing page's tap lock, loads
 * the profile through the data repository, and either pushes the user page or shows an alert.
 */
using System;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Interfaces;
using CalleVo.Pages.Account;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingByOthersViewCell : ViewCell
    {

        IReviewListContainerPage _enclosingPage;
        IDataRepository _data;


        public RatingByOthersViewCell(IReviewListContainerPage enclosingPage, IDataRepository data)
        {

            _enclosingPage = enclosingPage;
            _data = data;

            InitializeComponent();
        }

        /// <summary>
        /// Taps from anything but a Label, or on a label not bound to a RatingByOtherApiModel, are
        /// ignored.
        /// </summary>
        public async void UserName_Tapped(object sender, EventArgs e)
        {
            Label senderLabel = (sender as Label);
            if (senderLabel == null) return;
            var othersRatingModel = (senderLabel.BindingContext as RatingByOtherApiModel);
            if (othersRatingModel == null) return;

            await DisplayUserPage(othersRatingModel);
        }


        public async Task DisplayUserPage(RatingByOtherApiModel othersRatingModel)
        {
            string errorTitle = null;
            string errorDescription = null;

            // If the lock is already held, the method returns with no feedback, so a second tap
            // cannot push a duplicate page.
            if (_enclosingPage.AcquireTapLock())
            {
                // The name turns orange while loading, and the finally block sets it back to gray
                // whatever the outcome.
                UserNameSpan.ForegroundColor = (Color)Application.Current.Resources["DarkOrange"];
                _enclosingPage.StartActivityIndicator();
                try
                {
                    var profileResult = await othersRatingModel.GetUserProfile(_data);
                    if (profileResult.Succeeded)
                    {
                        var detailsPage = await UserPage.CreatePage(_data, profileResult.Result);
                        await _enclosingPage.PushAsync(detailsPage);
                    }
                    else
                    {
                        errorTitle = "Problem loading user profile";
                        // A non-blank server message replaces the generic title, and a removed
                        // profile gets the one-word description under it.
                        if (string.IsNullOrWhiteSpace(profileResult.ErrorMessage) == false) errorTitle = profileResult.ErrorMessage;
                        errorDescription = "Please try again or restart the app";
                        if (profileResult.ErrorCode == DataAccessLayer.Infrastructure.CEReturnCode.ProfileRemovedErrorFromServiceCall) errorDescription = "Okay";
                    }
                }
                catch (TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _data.ReportException("NetworkTimeout", ex);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading user profile";
                    errorDescription = "Please try again or restart the app";
                    _data.ReportException("OtherLoadingProblem", ex);
                }
                finally
                {
                    _enclosingPage.ReleaseTapLock();
                    _enclosingPage.StopActivityIndicator();
                    UserNameSpan.ForegroundColor = (Color)Application.Current.Resources["DarkGray"];
                }

                // The alert comes after the finally block, so the lock is already released and the
                // spinner stopped when it appears.
                if (errorTitle != null)
                {
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }

            }
        }



        protected override void OnBindingContextChanged()
        {
            try
            {

                var othersReview = BindingContext as RatingByOtherApiModel;

                // Any other context leaves the spans with the text they last held.
                if (othersReview != null)
                {
                    UserNameSpan.Text = othersReview.Username;
                    // A score of 42 is shown as " (42)" after the name.
                    DisplayScoreSpan.Text = " (" + othersReview.UserScore + ")";
                }

                base.OnBindingContextChanged();
            }
            catch (Exception ex)
            {
                // Errors here, including from the base call, are reported and not rethrown.
                _data.ReportException("OnBindingContextChangedRatingByOthersCell", ex);
            }
        }
    }
}
