/*
 * Shows a PickStatesView for either a cidery-edit model or a shipping-business model, registering
 * the page with its base under the name "PickStatesPage".
 */
using Xamarin.Forms;
using CalleVo.Infrastructure;

namespace CalleVo.Pages
{
	public class PickStatesPage : ContentPageBase
	{
		public PickStatesPage(DataAccessLayer.Interfaces.IDataRepository data, DataAccessLayer.PublicModel.EditCideryViewModel editCideryViewModel) : base ("PickStatesPage", data) {
			PickStatesView pickStatesView = new PickStatesView(this, editCideryViewModel);
			SetContentWithActivityIndicator(pickStatesView, false);
		}

		/// <summary>
		/// Same steps as the cidery constructor; only the view-model type, and so the
		/// PickStatesView overload, differs.
		/// </summary>
		public PickStatesPage(DataAccessLayer.Interfaces.IDataRepository data, DataAccessLayer.PublicModel.AddShippingBusinessViewModel shippingBusinessViewModel) : base ("PickStatesPage", data) {
			PickStatesView pickStatesView = new PickStatesView(this, shippingBusinessViewModel);
			SetContentWithActivityIndicator(pickStatesView, false);
		}
	}
}
