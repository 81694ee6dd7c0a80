/*
 * Builds an about page whose labels open external web pages in the device browser when tapped, and
 * shows the app's platform and version read from local settings. InitializeComponent runs first so
 * the named views exist before the helper attaches one tap recognizer to each.
 */
#region Using directives

using CalleVo.DataAccessLayer.Infrastructure;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace CalleVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUsPage : ContentPage
    {
        private void CreateTapRecognizerToBrowser(View obj, string url)
        {
            // The Uri is built only when the tap fires, not when the recognizer is attached.
            obj.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await Launcher.OpenAsync(new Uri(url)))
            });
        }

        public AboutUsPage()
        {
            InitializeComponent();
            NavigationPage.SetTitleIconImageSource(this, "NAVLogo");
            CreateTapRecognizerToBrowser(WebLink, "https://www.app-site.example");
            CreateTapRecognizerToBrowser(FacebookLink, "https://www.facebook.com/apppage");
            CreateTapRecognizerToBrowser(TwitterLink, "https://twitter.com/apppage");
            CreateTapRecognizerToBrowser(PrivacyPolicyLink, "https://www.app-site.example/About/Privacy");
            CreateTapRecognizerToBrowser(FreepikLbl, "http://www.freepik.com/");
            CreateTapRecognizerToBrowser(FreepikLicenseLbl, "http://creativecommons.org/licenses/by/3.0/");
            CreateTapRecognizerToBrowser(SelvifenAndCoLbl, " https://www.design-studio.example/");

            var platform = CEServiceResolver.LocalSettings.LookupSetting("ceAppPlatform");
            var version = CEServiceResolver.LocalSettings.LookupSetting("ceAppVersion");
            // Both settings must be found, else the label is left unchanged; platform "Android"
            // and version "2.1" give "Cider Expert for Android version 2.1".
            if (platform != null && version != null)
                VersionLabel.Text = $"Cider Expert for {platform} version {version}";
        }

        public static AboutUsPage CreatePage() => new AboutUsPage();
    }
}
