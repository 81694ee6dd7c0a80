/*
 * Top bar that switches between two search modes: each tap handler gives its own tab the app-wide
 * ActiveBackgroundColor, gives the other tab InactiveBackgroundColor, then tells the owning
 * SearchPage which mode to show.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace CalleVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPageTopView
    {
        /// <summary>
        /// Set once by the constructor; every tap is forwarded to this page.
        /// </summary>
        private readonly SearchPage _mainContent;

        public SearchPageTopView(SearchPage mainContent)
        {
            InitializeComponent();

            _mainContent = mainContent;
        }

        private void NameSearch_Tapped(object sender, EventArgs eventArgs)
        {
            // The cast fails unless the application resources hold a Color under this key.
            NameSearch.BackgroundColor = (Color)Application.Current.Resources["ActiveBackgroundColor"];
            TastePropSearch.BackgroundColor = (Color) Application.Current.Resources["InactiveBackgroundColor"];
            _mainContent.NameSearchTap();
        }

        public void TastePropSearch_Tapped(object sender, EventArgs eventArgs)
        {
            NameSearch.BackgroundColor = (Color)Application.Current.Resources["InactiveBackgroundColor"]; 
            TastePropSearch.BackgroundColor = (Color) Application.Current.Resources["ActiveBackgroundColor"];
            // Page is notified only after both tab colors are updated.
            _mainContent.TastePropTap();
        }
    }
}
