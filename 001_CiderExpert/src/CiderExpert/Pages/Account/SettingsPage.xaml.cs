using CalleVo.DataAccessLayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.Models;
using CalleVo.Infrastructure;
using CalleVo.Pages.NewVersion;
using CalleVo.ViewModels;
using Xamarin.Essentials;
using CalleVo.Behaviors;
using CalleVo.DataAccessLayer.Database;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.Accounts;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Accounts.Providers;
using EmailValidation;
using static CalleVo.Interfaces.Constants;
using CalleVo.Interfaces;
using CalleVo.Views;
using CalleVo.Pages.Discover;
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
            _content.OnAppearing();
        }
    }
}
