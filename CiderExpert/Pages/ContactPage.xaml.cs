/*
 * Lets the current user send a free-text message. A submit tap runs HandleSubmitClick, which
 * validates a ContactRequestModel against the user captured at construction. It then either shows
 * the first error or sends the request through the repository and confirms with an alert. The page
 * pops itself only when that returns true.
 */
using CalleVo.DataAccessLayer.Interfaces;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalleVo.Pages
{
    public partial class ContactPage : ContentPage
    {
        private readonly IDataRepository _repo;
        /// <summary>
        /// Taken with a zero timeout, so a tap during a running submission returns false at once
        /// instead of queuing a second send.
        /// </summary>
        private System.Threading.SemaphoreSlim _clickLock = new System.Threading.SemaphoreSlim(1);
        private readonly DataAccessLayer.PublicModel.User _currentUser;

        public ContactPage(IDataRepository repo)
        {
            _repo = repo;
            _currentUser = _repo.CurrentUser;
            InitializeComponent();
            NavigationPage.SetTitleIconImageSource(this, "NAVLogo");
            SubmitButton.Clicked += async (o, e) => {
                if (await HandleSubmitClick())
                {
                    await Navigation.PopAsync(); // move back since they wrote their comment
                }
            };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CommentEntry.Focus();
        }
        public async System.Threading.Tasks.Task<bool> HandleSubmitClick()
        {
            if (!_clickLock.Wait(0))
                return false;
            try
            {
                SubmitButton.IsEnabled = false;
                ErrorMessage.Text = "";
                var model = new DataAccessLayer.JsonModel.ContactRequestModel
                {
                    Message = CommentEntry.Text,
                };
                var errors = model.ValidateForSubmission(_currentUser);
                if (errors.Count() > 0)
                {
                    ErrorMessage.Text = errors[0];
                    // A validation failure returns false, so the page stays open with the message
                    // shown.
                    return false;
                }
                await _repo.SubmitContactRequest(model);
                await DisplayAlert("Submitted", "Thanks for the message, it has been sent. We will respond as soon as we can, but it might be a day or two.", "Ok");
            }
            finally
            {
                _clickLock.Release();
                // Runs even if sending throws, so the button is re-enabled; the exception still
                // propagates, so no pop follows.
                SubmitButton.IsEnabled = true;
            }
            return true;
        }
    }
}
