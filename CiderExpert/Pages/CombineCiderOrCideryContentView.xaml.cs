/*
 * Shows a confirmation view for merging one cider into another, or one cidery into another, inside
 * a modal page. Whichever constructor is used stores its pair and fills a view model with the
 * surviving record first, and that view model becomes the binding context. Save asks the
 * repository to merge the pair, reports the outcome in an alert, and on success closes modal pages
 * until none is left. Cancel closes only the top modal.
 */
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CombineCiderOrCideryContentView : ContentView
	{
		private CombineCiderOrCideryPage _page;
		private Cider _ciderToMerge;
		private Cider _survivingCider;
		private Cidery _cideryToMerge;
		private Cidery _survivingCidery;
		private IDataRepository _dataRepository;
		public CombineCiderOrCideriesViewModel _viewModel;

		public CombineCiderOrCideryContentView(CombineCiderOrCideryPage page, Cider ciderToMerge, Cider survivingCider, IDataRepository dataRepository)
		{
			_page = page;
			_ciderToMerge = ciderToMerge;
			_survivingCider = survivingCider;
			_dataRepository = dataRepository;
			BindingContext = _viewModel = new CombineCiderOrCideriesViewModel
			{
				Cider1 = survivingCider,
				Cider2 = ciderToMerge,
				Title = "COMBINE CIDER ENTRIES",
				Kind = "cider",
			};
			InitializeComponent();
		}
		public CombineCiderOrCideryContentView(CombineCiderOrCideryPage page, Cidery cideryToMerge, Cidery survivingCidery, IDataRepository dataRepository)
		{
			_page = page;
			_cideryToMerge = cideryToMerge;
			_survivingCidery = survivingCidery;
			_dataRepository = dataRepository;
			BindingContext = _viewModel = new CombineCiderOrCideriesViewModel
			{
				Cidery1 = survivingCidery,
				Cidery2 = cideryToMerge,
				Title = "COMBINE CIDERY ENTRIES",
				Kind = "cidery",
			};
			InitializeComponent();
		}

		private async void CancelBtn_Clicked(object sender, EventArgs e)
		{
			await _page.Navigation.PopModalAsync();
		}

		private async void SaveBtn_Clicked(object sender, EventArgs e)
		{
			string messageToDisplay = null;
			bool success = false;
			// Each constructor sets only its own pair, so at most one branch runs. If the record
			// to merge is null, neither branch runs, and an "Error" alert with no message is shown
			// before returning.
			if(_ciderToMerge != null)
			{
				CEStatus<string> mergeResult = await _dataRepository.MergeCider(_survivingCider.CiderId, _ciderToMerge.CiderId);
				success = mergeResult.Succeeded;
				messageToDisplay = success ? mergeResult.Result : mergeResult.ErrorMessage;
			}
			else if(_cideryToMerge != null)
			{
				CEStatus<string> mergeResult = await _dataRepository.MergeCidery(_survivingCidery.CideryId, _cideryToMerge.CideryId);
				success = mergeResult.Succeeded;
				messageToDisplay = success ? mergeResult.Result : mergeResult.ErrorMessage;
			}
			await _page.DisplayAlert(success ? "Feedback sent!" : "Error", messageToDisplay, "Ok");
			if(!success)
				return;
			var navigation = _page.Navigation;
			// Pops modals one at a time. The page second from the top is captured before popping
			// so the loop can continue on its navigation. When only one modal remains, the
			// captured page is null and the loop ends after that pop.
			while(navigation != null && navigation.ModalStack.Count > 0)
			{
				Page parentPage;
				if(navigation.ModalStack.Count > 1)
				{
					parentPage = navigation.ModalStack[navigation.ModalStack.Count - 2];
				}
				else
				{
					parentPage = null;
				}
				await navigation.PopModalAsync();
				navigation = parentPage?.Navigation;
			}
		}
	}
}
