/*
 * Handles a boozemark tap by passing BoozemarkTap the inverse of the cider's current wishlist
 * flag.
 */
using System;
using CalleVo.Views;
using Sentry;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages.NewVersion
{
    public partial class CiderDetailsView : ContentView
    {
        private async void BoozemarkTapped(object sender, EventArgs e)
        { 
            // Because of the negation, a cider already in the wishlist passes false.
            await BoozemarkTap(!_cider.GetDetailsNoLoad().IsInWishlist);
        }
    }
}
