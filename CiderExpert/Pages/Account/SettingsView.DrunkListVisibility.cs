/*
 * Adds to the SettingsView partial class a shared, static list of display labels for who may see a
 * user's drunk list.
 */
using System.Collections.Generic;
using CalleVo.DataAccessLayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.Infrastructure;
using CalleVo.Pages.NewVersion;
using Xamarin.Essentials;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.Interfaces;
using EmailValidation;
using FFImageLoading.Forms;
using CalleVo.Interfaces;
using CalleVo.Views;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Pages.Account
{
    public partial class SettingsView : ContentView
    {
        /// <summary>
        /// Three labels, from most restricted to most open; being public and mutable, any code can
        /// change this list.
        /// </summary>
        public static List<string> DrunkListVisibilityOptions = new List<string>() { "Nobody", "People You Follow", "Everybody" };
    }
}
