/*
 * Lets a user request a password-reset email or go back to the login page. Both handlers share one
 * semaphore slot taken with a zero timeout, so taps made while a request or navigation is running
 * are dropped rather than queued. The reset handler checks and trims the email, shows a spinner
 * during the login manager call, then replaces the main page with the login page on success or
 * shows an alert that tells an unknown user apart from other failures.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Pages.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecoverPasswordContentPage : ContentPage
    {
        private ILoginManager _loginMgr;

        /// <summary>
        /// Initial count of 1 allows only one handler to run at a time.
        /// </summary>
        private SemaphoreSlim _lock = new SemaphoreSlim(1);

        public RecoverPasswordContentPage(ILoginManager loginManager)
        {
            _loginMgr = loginManager;

            InitializeComponent();
        }

        public static RecoverPasswordContentPage CreatePage(ILoginManager loginManager)
        {
            return new RecoverPasswordContentPage(loginManager);
        }


        private async void HandleResetPasswordClick(object sender, EventArgs e)
        {
            // Wait(0) returns false at once when the slot is held, so a second tap does nothing.
            if (_lock.Wait(0))
            {
                if (string.IsNullOrWhiteSpace(EmailEntry.Text))
                {
                    await DisplayAlert("Error", "You did not enter an email address", "Ok");
                    // Released before the early return, otherwise every later tap would be
                    // ignored.
                    _lock.Release();

                    return;
                }

                Active.IsRunning = true;
                Active.IsVisible = true;

                var resetRequest = new PasswordResetRequestModel() { Email = EmailEntry.Text.Trim() };
                var result = await _loginMgr.RecoverForgottenPasswordAsync(resetRequest, NetworkConstants.urlRecoverForgottenPassword, "RequestNewPassword");

                Active.IsRunning = false;
                Active.IsVisible = false;

                if (result.Succeeded)
                {
                    await DisplayAlert("Success", "An email has been sent to your email address with instructions on how to update your password", "Ok");
                    // Replacing MainPage discards this page, so there is no back navigation to it.
                    App.Current.MainPage = new LoginPageNew(this._loginMgr);
                }
                else
                {
                    if (result.ErrorCode == CEReturnCode.UserDoesntExist)
                        await DisplayAlert("Error", "There is no Cider Expert account associated with that email address", "Ok");
                    else
                        await DisplayAlert("Network failure", "Unable to contact server. Please try again later", "Ok");
                }

                // Reached on both success and failure outcomes, freeing the page for a retry.
                _lock.Release();
            }
        }

        private void NavigateToLoginPage(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                App.Current.MainPage = new LoginPageNew(_loginMgr);

                _lock.Release();
            }
        }
    }
}
