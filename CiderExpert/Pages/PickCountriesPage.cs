/*
 * Page that wraps a PickCountriesView, built around one of two view models (cidery editing or
 * shipping business), and hands the view both this page and that model.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Infrastructure;

namespace CalleVo.Pages
{
    public class PickCountriesPage : ContentPageBase
    {
        public PickCountriesPage(IDataRepository data, EditCideryViewModel editCideryViewModel) : base("PickCountriesPage", data)
        {
            PickCountriesView pickCountriesView = new PickCountriesView(this, editCideryViewModel);
            SetContentWithActivityIndicator(pickCountriesView, false);
        }
        /// <summary>
        /// Mirrors the cidery constructor except for the view model passed on, so setup changes
        /// belong in both.
        /// </summary>
        public PickCountriesPage(IDataRepository data, AddShippingBusinessViewModel shippingBusinessViewModel) : base("PickCountriesPage", data)
        {
            PickCountriesView pickCountriesView = new PickCountriesView(this, shippingBusinessViewModel);
            SetContentWithActivityIndicator(pickCountriesView, false);
        }
    }
}
