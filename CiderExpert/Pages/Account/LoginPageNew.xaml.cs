/*
 * Shows the login screen and routes the user from it by replacing Application.Current.MainPage.
 * Each handler takes a shared one-slot semaphore before acting, so only one action runs at a time.
 * The email login path checks the form, validates the credentials through the login manager, and
 * allocates a data repository. It then stores the access token and opens either the instruction
 * pages or the main page. Other handlers open the external-login, account-creation,
 * password-recovery or info pages.
 */
using System;
using Xamarin.Forms;

using CalleVo.Model;
using CalleVo.Pages.NewVersion;

using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;

using System.Threading;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Pages.Account
{
    public partial class LoginPageNew : ContentPage
    {
        private ILoginManager _loginMgr;
        private LoginPageViewModel _model = new LoginPageViewModel();
        /// <summary>
        /// Taken with Wait(0), which returns false at once if another handler holds it, so a second
        /// tap during a running action is dropped rather than queued.
        /// </summary>
        private SemaphoreSlim _lock = new SemaphoreSlim(1);

        public LoginPageNew(ILoginManager loginMgr)
        {
            _loginMgr = loginMgr;
            // The view model becomes the binding target for the elements that InitializeComponent
            // builds from the XAML.
            BindingContext = _model;

            InitializeComponent();
        }

        void HandleFacebookLogin(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                Application.Current.MainPage = LoginWithExternalServicePage.CreatePage(_loginMgr, "Facebook");
                _lock.Release();
            }
        }

        async void HandleLoginClick(object sender, EventArgs e)
        {
            if (!_lock.Wait(0))
                return;
            try
            {
                Active.IsRunning = true;
                Active.IsVisible = true;

                // Returning here still runs the finally block, so the indicator is hidden and the
                // lock released while the prompt stays shown.
                if (!_model.IsValid())
                {
                    LoadingMsg.Text = "Please enter your username and password";
                    return;
                }

                LoadingMsg.Text = "Loading, please wait...";

                // On failure, Result carries the error text shown to the user below.
                CEStatus<TokenModel> validationResult = await _loginMgr.ValidateUser(_model);
                if (validationResult.Succeeded)
                {
                    LoadingMsg.Text = "Getting things ready for you...";

                    // The same repository goes to whichever page flow is chosen next.
                    IDataRepository data = await App.AllocateRepositoryAsync();

                    App.StoreCachedUserAccessToken(validationResult.Result.access_token);
                    if (InstructionPageFactory.NeedToShowInstructionPages())
                    {
                        InstructionPageFactory.StartInstructions(data);
                    }
                    else
                    {
                        var page = await MainPage.CreateMainPage(data);

                        // A null page leaves the user on this page with the message, free to
                        // retry.
                        if (page == null)
                        {
                            LoadingMsg.Text = "There was a problem communicating with the server. Please try again later.";
                        }
                        else
                        {
                            Application.Current.MainPage = page;
                        }
                    }
                }
                else
                {
                    LoadingMsg.Text = validationResult.Result.error;
                }
            }
            finally
            { 
                // Runs on every exit, including the early return and any thrown exception, so the
                // lock is always released.
                Active.IsRunning = false;
                Active.IsVisible = false;
                _lock.Release();
            }
        }
        
        async void HandleNewEmailAccount(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                Active.IsRunning = true;
                Active.IsVisible = true;

                var locRes = await _loginMgr.GetLocationMetadataWithoutOauth();
                if (locRes.Succeeded)
                {
                    Application.Current.MainPage = new CreateAccountPage(locRes.Result, _loginMgr);
                }
                else
                {
                    // On success the indicator is left running, because the page is replaced.
                    Active.IsRunning = false;
                    Active.IsVisible = false;
                    LoadingMsg.Text = "There was a problem communicating with the server. Please try again later.";
                }

                // Reached in both branches once the awaited call completes.
                _lock.Release();
            }
        }

        void HandleForgottenPassword(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                Application.Current.MainPage = RecoverPasswordContentPage.CreatePage(_loginMgr);
                _lock.Release();
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                Application.Current.MainPage = new NoFacebookLoginInfoPage();
                _lock.Release();
            }
        }
    }
}
