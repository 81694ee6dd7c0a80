/*
 * Runs two login screens. The first shows a splash image and silently re-validates a cached access
 * token through the login manager each time it appears; it offers a retry panel on failure and
 * falls back to the credentials page after repeated failures or a rejected token. On success it
 * builds the repository and opens either the instruction pages or the main page, possibly replaced
 * by a pending photo-confirm page. The second hosts the external provider's login in a WebView,
 * watches each navigation for a denial or for the redirect carrying an access token, then
 * validates that token the same way.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using CalleVo.Infrastructure;
using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.Data;
using CalleVo.Pages.NewVersion;

namespace CalleVo.Pages.Account
{
    /// <summary>
    /// Receives the cached token from its creator and keeps it for every retry; login starts from
    /// OnAppearing, not the constructor.
    /// </summary>
    public class LoginPageWithUserCredentials : ContentPageBase
    {
        private ILoginManager _loginMgr;
        private Label _retryMessage;
        private StackLayout _retryLayout;
        private string _accessToken;

        public LoginPageWithUserCredentials(ILoginManager loginMgr, string accessToken) : base(nameof(LoginPageWithUserCredentials))
        {
            _loginMgr = loginMgr;
            _accessToken = accessToken;

            // iOS fits the whole splash image inside the screen; other platforms fill it and may
            // crop.
            Image image = new Image { Source = ImageSource.FromFile("SplashScreen.jpg"), Aspect = Device.RuntimePlatform == Device.iOS ? Aspect.AspectFit : Aspect.AspectFill };
            AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);

            var fontResource = (OnPlatform<string>)Application.Current.Resources["RalewayBold"];

            _retryMessage = new Label
            {
                Text = "There was a problem communicating with the server. Please try again later.",
                FontSize = 24,
                FontFamily = fontResource,
                HeightRequest = 100,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            var retryButton = new Button
            {
                Text = "Try again",
                HeightRequest = 50,
                Style = (Style)Application.Current.Resources["btnStylePrimary"],
            };
            // The handler reads _retryLayout only when clicked, after the constructor has assigned
            // it below. It hides the panel and shows the spinner before retrying, and TryLogin
            // either shows the panel again or replaces the page.
            retryButton.Clicked += async (sender, args) =>
            {
                _retryLayout.IsVisible = false;
                StartActivityIndicator();
                await TryLogin();
            };

            _retryLayout = new StackLayout
            {
                Spacing = 20,
                Padding = 50,
                Opacity = 0.5f,
                BackgroundColor = Color.White,
                IsVisible = false,
                Children = { _retryMessage, retryButton },
            };

            // Centred horizontally and three quarters of the way down, sized to its content.
            AbsoluteLayout.SetLayoutBounds(_retryLayout, new Rectangle(0.5, 0.75, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(_retryLayout, AbsoluteLayoutFlags.PositionProportional);

            var layout = new AbsoluteLayout()
            {
                BackgroundColor = Color.Black,
            };
            layout.Children.Add(image);
            layout.Children.Add(_retryLayout);

            // The true argument is passed so the page opens with its activity indicator running
            // during the first TryLogin.
            SetContentWithActivityIndicator(layout, true);
        }

        /// <summary>
        /// Called by the framework on every appearance, so returning to this page triggers a new
        /// validation attempt.
        /// </summary>
        protected async override void OnAppearing()
        {
            await TryLogin();
        }
        private async Task TryLogin()
        {
            // This call is outside the try block below, so an exception thrown here is not caught
            // by this method.
            LoginResult result = await _loginMgr.ValidateUserWithAccessToken(_accessToken, null);

            if (result != LoginResult.CompleteLogin)
            {
                StopActivityIndicator();
                // A failure other than rejected credentials is counted in local settings so it
                // persists across launches. Trace: no setting gives 0 and stores 1; each later
                // failure stores one more, until a stored 10 is read. That failure, the eleventh
                // in a row, deletes the counter and is treated as bad credentials.
                if (result != LoginResult.BadUsernameOrPassword)
                {
                    var tries = 0;
                    var triesString = CEServiceResolver.LocalSettings.LookupSetting("loginErrorCount");
                    // If the stored text fails to parse, TryParse leaves tries at 0 and counting
                    // restarts at 1.
                    if (triesString != null) int.TryParse(triesString, out tries);
                    if (tries == 10)
                    {
                        CEServiceResolver.LocalSettings.RemoveSetting("loginErrorCount");
                        result = LoginResult.BadUsernameOrPassword;
                    }
                    else
                    {
                        CEServiceResolver.LocalSettings.AddSetting("loginErrorCount", (tries + 1).ToString());
                        _retryLayout.IsVisible = true;
                    }
                }

                // Rejected or over-retried logins drop the cached token so the next launch does
                // not reuse it, then swap the whole app root to the credentials page.
                if (result == LoginResult.BadUsernameOrPassword)
                {
                    App.StoreCachedUserAccessToken(null);
                    Application.Current.MainPage = new LoginPageNew(_loginMgr);
                }
                return;
            }

            // A successful validation resets the failure count.
            CEServiceResolver.LocalSettings.RemoveSetting("loginErrorCount");

            try
            {
                // _data is inherited from the base page and is handed to the instruction, main and
                // photo-confirm pages.
                _data = await App.AllocateRepositoryAsync();
                if (InstructionPageFactory.NeedToShowInstructionPages())
                {
                    // Instruction pages take over navigation here; the main page is not built on
                    // this path.
                    InstructionPageFactory.StartInstructions(_data);
                    return;
                }

                var mainPage = await MainPage.CreateMainPage(_data);
                StopActivityIndicator();
                // A null main page is treated as a server problem: the retry panel reappears and
                // this page stays.
                if (mainPage == null)
                {
                    _retryLayout.IsVisible = true;
                    return;
                }

                var photoInProgress = App.GetInProgressPicture();
                var photoInProgressKind = App.GetInProgressPictureKind();
                if (photoInProgress != null && photoInProgressKind != null)
                {
                    // The pending photo is cleared before it is handled, so it is not offered
                    // again even if its cider or user lookup fails.
                    App.SetInProgressPicture(null, null);
                    if (photoInProgressKind.Equals("cider"))
                    {
                        // The cider id is the text after the last underscore; for "photo_42" this
                        // gives index 6 and parses 42. With no underscore, LastIndexOf returns -1,
                        // so the whole name is parsed.
                        var numberStartIndex = photoInProgress.LastIndexOf('_') + 1;
                        int ciderId;
                        if (int.TryParse(photoInProgress.Substring(numberStartIndex), out ciderId))
                        {
                            var cider = await _data.GetCider(ciderId);
                            if (cider != null)
                            {
                                var confirmPage = PhotoConfirmPage.CreatePage(_data, cider, null, photoInProgress, mainPage);
                                // If no confirm page is produced, the main page is shown
                                // unchanged; the confirm page also receives the main page.
                                if (confirmPage != null) mainPage = confirmPage;
                            }
                        }
                    }
                    else if (photoInProgressKind.Equals("user"))
                    {
                        // Fetches the current user's public profile so the photo can be confirmed
                        // for that user.
                        var user = await _data.CurrentUser.UpdateTokenAndGetPublicProfile(_data, false, false);
                        if (user != null)
                        {
                            var confirmPage = PhotoConfirmPage.CreatePage(_data, null, user, photoInProgress, mainPage);
                            if (confirmPage != null) mainPage = confirmPage;
                        }
                    }
                }

                Application.Current.MainPage = mainPage;
            }
            catch (Exception ex)
            {
                // Any failure from repository allocation through page building is reported, then
                // the user gets the retry panel instead of a crash.
                ReportException("CreateRepoAndMainNavPageFailure", ex);
                StopActivityIndicator();
                _retryLayout.IsVisible = true;
            }
        }
    }

    /// <summary>
    /// Must be built through CreatePage, which attaches the WebView navigation handlers; the
    /// constructor alone only loads the URL.
    /// </summary>
    public class LoginWithExternalServicePage : ContentPage
    {
        private ILoginManager _loginMgr;
        private WebView _webView;
        private ActivityIndicator _loadingIndicator;

        public LoginWithExternalServicePage(ILoginManager loginMgr, string url)
        {
            _loginMgr = loginMgr;

            _webView = new WebView
            {
                Source = url,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var cancelButton = new Button
            {
                Text = "Cancel",
            };
            cancelButton.Clicked += (object sender, EventArgs args) =>
            {
                HandleCancel();
            };

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            layout.Children.Add(_webView);
            layout.Children.Add(cancelButton);

            var activity_layout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Starts running because the WebView begins loading at once. HandleNavigating shows it
            // again and HandleNavigated hides it.
            _loadingIndicator = new ActivityIndicator
            {
                Color = Color.Black,
                IsVisible = true,
                IsEnabled = true,
                IsRunning = true,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            AbsoluteLayout.SetLayoutFlags(layout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(layout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(_loadingIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(_loadingIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            activity_layout.Children.Add(layout);
            activity_layout.Children.Add(_loadingIndicator);

            Content = activity_layout;
        }

        /// <summary>
        /// Abandons the external flow by replacing the app root with the credentials page.
        /// </summary>
        private void HandleCancel()
        {
            Application.Current.MainPage = new LoginPageNew(_loginMgr);
        }
        /// <summary>
        /// Runs for every URL the WebView is about to load. args.Cancel is set before the first
        /// await in both branches, because the WebView acts on it as soon as the event handler
        /// yields.
        /// </summary>
        public async Task HandleNavigating(object sender, WebNavigatingEventArgs args)
        {
            _loadingIndicator.IsVisible = true;
            _loadingIndicator.IsRunning = true;

            // A provider denial redirect, excluding API paths, is stopped, reported to analytics
            // with no exception object, and sends the user back to the credentials page after an
            // alert.
            if (args.Url.StartsWith("https://www.selmelor.com") && args.Url.Contains("access_denied") && !args.Url.Contains("/api/"))
            {
                args.Cancel = true;
                new AnalyticsCoordinator(CEServiceResolver.GetAnalyticsServices()).ReportException("FacebookLoginError", null, ErrorSeverity.Error);
                await DisplayAlert("Login Error", "Unable to login with facebook at the moment, try using other login credentials", "Ok");
                Application.Current.MainPage = new LoginPageNew(_loginMgr);
                return;
            }

            // Only URLs longer than the lowercased-compared base and containing the token field
            // are treated as the login result; all other navigations proceed normally.
            var accessTokenField = "access_token=";
            if ((args.Url.Length > NetworkConstants.UrlBase.Length) && (args.Url.ToLower().StartsWith(NetworkConstants.UrlBase)) && (args.Url.Contains(accessTokenField)))
            {
                // Trace: for base + "cb?access_token=abc&x=1", the substring from the field up to
                // the next '&' is "access_token=abc", and dropping the 13-character field name
                // leaves "abc". With no '&', the token runs to the end. Indices come from the
                // original URL, so the token keeps its case.
                var accessTokenIndex = args.Url.IndexOf(accessTokenField, StringComparison.Ordinal);
                var ampersandTokenIndex = args.Url.IndexOf("&", accessTokenIndex, StringComparison.Ordinal);
                if (ampersandTokenIndex < 0) ampersandTokenIndex = args.Url.Length;
                var tokenField = args.Url.Substring(accessTokenIndex, ampersandTokenIndex - accessTokenIndex);
                var token = tokenField.Substring(accessTokenField.Length);
                args.Cancel = true;

                // The token is cached before validation, so the splash page can reuse it on a
                // later launch.
                App.StoreCachedUserAccessToken(token);

                // The second argument labels this login as coming from the external provider; the
                // splash page passes null there.
                var result = await _loginMgr.ValidateUserWithAccessToken(token, "<via facebook>");

                Page nextPage;
                if (result == LoginResult.CompleteLogin)
                {
                    var data = await App.AllocateRepositoryAsync();
                    if (InstructionPageFactory.NeedToShowInstructionPages())
                    {
                        InstructionPageFactory.StartInstructions(data);
                        // Returns without setting MainPage, since instruction pages take over
                        // navigation.
                        return;
                    }

                    var mainPage = await MainPage.CreateMainPage(data);
                    // Unlike the splash page, a null main page here ends in an alert and the
                    // credentials page, not a retry.
                    if (mainPage == null)
                    {
                        await DisplayAlert("Network Error", "There was a problem communicating with the server. Please try again later.", "Ok");
                        nextPage = new LoginPageNew(_loginMgr);
                    }
                    else
                    {
                        nextPage = mainPage;
                    }
                }
                else if (result == LoginResult.BadUsernameOrPassword)
                {
                    await DisplayAlert("Login failure", "Received unrecognized response from Facebook. Please try again or use Username/Password to log in.", "Got it");
                    nextPage = new LoginPageNew(_loginMgr);
                }
                else
                {
                    await DisplayAlert("Login failure", "Something went wrong trying to talk to Facebook. Please try again or use Username/Password to log in.", "Got it");
                    nextPage = new LoginPageNew(_loginMgr);
                }

                // Every branch that reaches here has chosen nextPage, so the app root is always
                // replaced once the token URL is handled.
                Application.Current.MainPage = nextPage;
            }
        }
        /// <summary>
        /// Fires when a page finishes loading; this only stops and hides the spinner.
        /// </summary>
        public void HandleNavigated(object sender, WebNavigatedEventArgs args)
        {
            _loadingIndicator.IsVisible = false;
            _loadingIndicator.IsRunning = false;
        }

        public static LoginWithExternalServicePage CreatePage(ILoginManager loginMgr, string provider)
        {
            // The login manager decides the start URL for the named provider.
            var url = loginMgr.GetExternalLoginUrl(provider);
            var result = new LoginWithExternalServicePage(loginMgr, url);
            // The async lambda lets the WebView event call the Task-returning handler; the event
            // does not wait for it to complete.
            result._webView.Navigating += async (object sender, WebNavigatingEventArgs args) =>
            {
                await result.HandleNavigating(sender, args);
            };
            result._webView.Navigated += (object sender, WebNavigatedEventArgs args) =>
            {
                result.HandleNavigated(sender, args);
            };
            return result;
        }
    }
}
