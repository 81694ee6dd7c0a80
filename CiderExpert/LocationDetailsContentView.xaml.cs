/*
 * Shows one location's details, with the Location as binding context and tap handlers for its
 * links. Address taps open the map app through the enclosing page, website taps record a click
 * through the repository and then open the location's URL, and the edit button pushes a modal
 * editing page.
 */
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;
using CalleVo.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationDetailsContentView : ContentView
    {
        public LocationDetailsContentView(Location loc, ContentPageBase enclosingPage, IDataRepository data)
        {
            _location = loc;
            _enclosingPage = enclosingPage;
            _data = data;
            BindingContext = loc;
            InitializeComponent();  
        }

        private async void Address_Tapped(object sender, EventArgs e)
        {
            await MapUtilities.LaunchMapApp(_location, _enclosingPage);
        }

        private async void Website_Tapped(object sender, EventArgs e)
        {
            await NavigateToWebsite(false); 
        }

        private async void ShippingWebsite_Tapped(object sender, EventArgs e)
        {
            await NavigateToWebsite(true);
        }

        /// <summary>
        /// Both website links open the same _location.Website; the flag only tells the repository
        /// which link was clicked.
        /// </summary>
        private async System.Threading.Tasks.Task NavigateToWebsite(bool isShippingBusinessClick)
        {
            // Started without awaiting, so the browser opens without waiting for the click to be
            // recorded.
            System.Threading.Tasks.Task.Run(async () =>
            {
                await _data.RegisterOnlineStoreClickAsync(_location.RetailPlaceId, false, isShippingBusinessClick);
            });
            string website = StringUtils.GetValidUrlFromString(_location.Website);
            // A null result means no usable URL, so nothing opens even though the click is still
            // registered.
            if (website != null)
                await Launcher.OpenAsync(new Uri(website));
        }

        private void USStateShippingSummary_Tapped(object sender, EventArgs e)
        {
            // Each tap flips the full list between shown and hidden.
            ShipsToUSStatesFullList.IsVisible = !ShipsToUSStatesFullList.IsVisible;
        }

        private async void Edit_Clicked(object sender, EventArgs e)
        {
            await _enclosingPage.Navigation.PushModalAsync(AddShippingBusinessPage.CreatePage(_location, _data, false));
          
        }

        private Location _location;
        private ContentPageBase _enclosingPage;
        IDataRepository _data;

   
    }
}
