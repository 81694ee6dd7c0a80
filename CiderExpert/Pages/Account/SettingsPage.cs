/*
 * Wraps a SettingsView in a ScrollView so a long settings form can scroll. The view gets the
 * repository, the profile and this page. Each time the page appears, the base handling runs first
 * and then the view's own OnAppearing.
 */
using CalleVo.DataAccessLayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.Infrastructure;
using CalleVo.Pages.NewVersion;
using Xamarin.Essentials;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.Interfaces;
using EmailValidation;
using CalleVo.Interfaces;
using CalleVo.Views;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Pages.Account
{
    public class SettingsPage : ContentPageBase 
    {
        SettingsView _content;

        public SettingsPage(IDataRepository data, PublicProfile prof) : base("SettingsPage", data)
        {
            _content = new SettingsView(data, prof, this);

            Content = new ScrollView
            {
                Content = _content
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view is not a page and gets no appearing event of its own, so the page forwards
            // it.
            _content.OnAppearing();
        }
    }
}
