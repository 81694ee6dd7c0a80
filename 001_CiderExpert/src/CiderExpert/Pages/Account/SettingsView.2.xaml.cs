using System.Collections.Generic;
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
using FFImageLoading.Forms;
using CalleVo.Interfaces;
using CalleVo.Views;
using CalleVo.Pages.Discover;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Pages.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        public static List<string> DrunkListVisibilityOptions = new List<string>() { "Nobody", "People You Follow", "Everybody" };
    }
}
