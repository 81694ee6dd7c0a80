/*
 * Builds the account settings panel that sits inside a SettingsPage, filling its labels from a
 * PublicProfile and the repository's current user and turning each layout row into a tap target.
 * Handlers open the contact, log, photo, about-text, about-us and FAQ pages, or log the user out.
 * One SemaphoreSlim is shared by the photo, logout, about and help handlers, so while one of them
 * is running, taps on the others are dropped. The enclosing page calls OnAppearing to refresh the
 * username, drunk-list and start-page labels.
 */
using CalleVo.Infrastructure;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        /// <summary>
        /// Initial count of 1, so only one guarded handler can hold it at a time; every handler
        /// that takes it releases it in a finally block.
        /// </summary>
        SemaphoreSlim _lock = new SemaphoreSlim(1);

        IDataRepository _data;
        PublicProfile _profile;
        SettingsPage _enclosingPage;

        /// <summary>
        /// Only loads the XAML: no fields are set and no tap recognizers are attached.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }

        public SettingsView(IDataRepository data, PublicProfile prof, SettingsPage enclosingPage)
        {
            // Fields and BindingContext are assigned before InitializeComponent, so bindings
            // declared in the XAML resolve against the profile as soon as it loads.
            _profile = prof;
            _data = data;
            BindingContext = _profile;
            _enclosingPage = enclosingPage;

            InitializeComponent();

            Username.Text = _profile.Username;
            Score.Text = prof.Score.ToString();
            BadgeCount.Text = prof.BadgeCount.ToString();

            var editPhotoGesture = new TapGestureRecognizer();
            editPhotoGesture.Tapped += EditPhoto_Tapped;
            EditPhotoLay.GestureRecognizers.Add(editPhotoGesture);
            var editAboutGesture = new TapGestureRecognizer();
            editAboutGesture.Tapped += EditAboutTap_Tapped;
            EditAboutLay.GestureRecognizers.Add(editAboutGesture);
            var recognizerHelp = new TapGestureRecognizer();
            recognizerHelp.Tapped += Help_Tapped;
            HelpLayout.GestureRecognizers.Add(recognizerHelp);
            var recognizerAbout = new TapGestureRecognizer();
            recognizerAbout.Tapped += About_Tapped;
            AboutLayout.GestureRecognizers.Add(recognizerAbout);

            var ContactRecognizer = new TapGestureRecognizer();
            ContactRecognizer.Tapped += ContactUsTap_Tapped;
            ContactLayout.GestureRecognizers.Add(ContactRecognizer);

            var LogoutRecognizer = new TapGestureRecognizer();
            LogoutRecognizer.Tapped += Logout_Tapped;
            LogoutLayout.GestureRecognizers.Add(LogoutRecognizer);




            UpdateStartPageOption();

            // The current user's DrunkListVisibility value is used directly as the key or index
            // into DrunkListVisibilityOptions to pick the label text.
            DrunkListLabel.Text = DrunkListVisibilityOptions[_data.CurrentUser.DrunkListVisibility];

            // The log row is hidden for non-admins, and its tap recognizer is attached only for
            // admins, so the row does nothing even if it were shown.
            ViewLogsFrameLayout.IsVisible = _data.CurrentUser.IsAdmin;

            if (_data.CurrentUser.IsAdmin)
            {
                var recognizerViewLogs = new TapGestureRecognizer();
                recognizerViewLogs.Tapped += ViewLogs_Tapped;
                ViewLogsLayout.GestureRecognizers.Add(recognizerViewLogs);
            }
        }


        private async void ContactUsTap_Tapped(object sender, EventArgs e)
        {
            ContactPage contactPage = new ContactPage(_data);
            await Navigation.PushAsync(contactPage);
        }

        async void ViewLogs_Tapped(object sender, EventArgs e)
        {
            var logger = CEServiceResolver.GetAnalyticsService<DebugTraceFileLogger>();
            await Navigation.PushAsync(new ViewDebugLogsPage(logger, _data));
        }

        async void EditPhoto_Tapped(object sender, EventArgs e)
        {
            // Wait(0) returns at once instead of blocking, so a second tap while a guarded handler
            // is awaiting is ignored rather than queued.
            if (_lock.Wait(0))
            {
                try
                {
                    var editPhotoPage = await EditProfilePicturePage.Create(_data, _profile);
                    // Create returns null when the profile data could not be fetched, and that
                    // case shows a network alert instead of opening the page.
                    if (editPhotoPage == null)
                    {
                        await _enclosingPage.DisplayAlert("Network failure", "Unable to retrieve information from server. Please try again later.", "Ok");
                    }
                    else
                    {
                        await _enclosingPage.Navigation.PushModalAsync(editPhotoPage);
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        private async void EditAboutTap_Tapped(object sender, EventArgs e)
        {
            var editAboutPage = new EditUserProfileDetails(_data, _profile);
            await Navigation.PushModalAsync(editAboutPage);
        }

        private async void Logout_Tapped(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                try
                {
                    // The cached access token is cleared first so a restart does not sign the user
                    // back in. The login page is then built from this repository's login manager
                    // before ClearRepository runs.
                    App.StoreCachedUserAccessToken(null);

                    Application.Current.MainPage = new LoginPageNew(_data.GetLoginMgr());

                    await App.ClearRepository();
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        async void About_Tapped(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                try
                {
                    var aboutUsPage = AboutUsPage.CreatePage();
                    await _enclosingPage.Navigation.PushAsync(aboutUsPage);
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        async void Help_Tapped(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                try
                {
                    // Shows the enclosing page's busy indicator while the FAQ content loads. It is
                    // stopped before the null check, so it is already hidden when the alert
                    // appears.
                    _enclosingPage.StartActivityIndicator();
                    var FAQList = await FAQListPage.CreatePage(_data);
                    _enclosingPage.StopActivityIndicator();

                    if (FAQList == null)
                    {
                        await _enclosingPage.DisplayAlert("Network failure", "Unable to retrieve information from server. Please try again later.", "Ok");
                    }
                    else
                    {
                        await _enclosingPage.Navigation.PushAsync(FAQList);
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        private void UpdateStartPageOption()
        {
            // Any stored value other than exactly "Activity", including a missing setting, shows
            // "Cider Home".
            string startPage = CEServiceResolver.LocalSettings.LookupSetting("StartPage");

            if (startPage == "Activity")
                StartPageLabel.Text = "Activity";
            else
                StartPageLabel.Text = "Cider Home";
        }

        /// <summary>
        /// Re-reads values that may have changed while another page was open. Score and badge count
        /// are set only in the constructor and are not refreshed here.
        /// </summary>
        public void OnAppearing()
        {
            DrunkListLabel.Text = DrunkListVisibilityOptions[_data.CurrentUser.DrunkListVisibility];
            Username.Text = _profile.Username;
            UpdateStartPageOption();
        }
    }
}
