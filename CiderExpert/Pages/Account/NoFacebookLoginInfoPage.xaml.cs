/*
 * Shows two buttons that replace the app's main page with either the login page or the password
 * recovery page, both given App.LoginMgr.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace CalleVo.Pages.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoFacebookLoginInfoPage : ContentPage
    {
        /// <summary>
        /// One-slot gate shared by both handlers; a second tap during a page swap is dropped.
        /// </summary>
        System.Threading.SemaphoreSlim _lock = new System.Threading.SemaphoreSlim(1);
        public NoFacebookLoginInfoPage()
        {
            InitializeComponent();
        }

        private void LoginButton_Clicked(object sender, EventArgs e)
        {
            // Wait(0) returns false at once if the gate is held, so the tap is ignored instead of
            // queued.
            if (_lock.Wait(0))
            {
                Application.Current.MainPage = new LoginPageNew(App.LoginMgr);
                _lock.Release();
            }
        }

        private void SetPasswordButton_Clicked(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                Application.Current.MainPage = new RecoverPasswordContentPage(App.LoginMgr);
                _lock.Release();
            }
        }
    }
}
