/*
 * A cell that shows a featured activity's DisplayName and Description, bound to its BindingContext
 * and styled from application resources. A tap takes the enclosing page's tap lock, so the page
 * handles one tap at a time. It then looks up the sponsor cidery if there is one and pushes
 * EventDetailsPage. Failures are reported to the page, and the lock is always released.
 */
using System;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages;
using Xamarin.Forms;

namespace CalleVo.Views
{
    /// <summary>
    /// A featured event or place at the top of the activity feed; a tap opens its details.
    /// </summary>
    public class FeaturedActivityViewCell : ViewCell
    {
        private readonly IListContainer _enclosingPage;
        private readonly IDataRepository _data;

        public FeaturedActivityViewCell(IListContainer enclosingPage, IDataRepository data)
        {
            _enclosingPage = enclosingPage;
            _data = data;

            // Each resource key must exist and hold this type, or building the cell fails.
            var title = new Label { FontSize = 17, FontFamily = (OnPlatform<string>)Application.Current.Resources["RalewayBold"], TextColor = (Color)Application.Current.Resources["Orange"] };
            title.SetBinding(Label.TextProperty, nameof(FeaturedActivity.DisplayName));
            var description = new Label { FontSize = 14, TextColor = (Color)Application.Current.Resources["DarkGray"] };
            description.SetBinding(Label.TextProperty, nameof(FeaturedActivity.Description));

            var layout = new StackLayout { Padding = 8, BackgroundColor = (Color)Application.Current.Resources["LightGray"], Children = { title, description } };
            var tap = new TapGestureRecognizer();
            tap.Tapped += Featured_Tapped;
            layout.GestureRecognizers.Add(tap);
            View = layout;
        }

        private async void Featured_Tapped(object sender, EventArgs e)
        {
            var activity = BindingContext as FeaturedActivity;
            // An unbound cell returns before touching the lock; while another tap holds the lock,
            // AcquireTapLock returns false and this tap is dropped.
            if (activity == null || !_enclosingPage.AcquireTapLock())
                return;
            try
            {
                // Without a SponsorCideryId no lookup is made, and the details page gets a null
                // sponsor.
                Cidery sponsor = activity.SponsorCideryId.HasValue ? await _data.GetCidery(activity.SponsorCideryId.Value) : null;
                await _enclosingPage.PushAsync(new EventDetailsPage(activity, _data, sponsor));
            }
            catch (Exception ex)
            {
                _enclosingPage.ReportException("FeaturedActivityTapFailure", ex);
            }
            finally
            {
                // In finally, so a failed lookup or push still frees the page for later taps.
                _enclosingPage.ReleaseTapLock();
            }
        }
    }
}
