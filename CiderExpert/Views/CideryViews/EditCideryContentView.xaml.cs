/*
 * Shows the form for adding a new cidery or editing an existing one, inside a page that hosts it.
 * All values come from an EditCideryViewModel that is also the binding context. SaveChanges turns
 * those values into an EditCideryModel, checks them, sends them to the repository, reports the
 * result and closes the host page. The save handler and the three lookup or picker handlers share
 * one semaphore, so only one of them runs at a time. The two CreateView factories choose add mode
 * or edit mode.
 */
using CalleVo.Infrastructure;
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using CalleVo.Pages.CideryPages;
using System.Linq;
using System.Threading;
using CalleVo.Pages;
using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.Infrastructure;

namespace CalleVo.Views.CideryViews
{ 
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EditCideryContentView : ContentView
    {
        private DataAccessLayer.Interfaces.IDataRepository _data;
        private ContentPageBase _enclosingPage;
        private EditCideryViewModel _editCideryViewModel;

        /// <summary>
        /// One-slot lock shared by all four handlers. Wait(0) fails at once when the lock is held,
        /// so a repeated tap is dropped rather than queued. Each handler releases the lock in its
        /// finally block.
        /// </summary>
        private SemaphoreSlim _saveChangesBtnLock = new SemaphoreSlim(1);

        public EditCideryContentView(DataAccessLayer.Interfaces.IDataRepository data, ContentPageBase enclosingPage, int countryId, Cidery editingCidery, MoreCideryInfoObject details, bool editShippingInfoOnly)
        {
            // The view model is created and set as the binding context before InitializeComponent,
            // so the XAML bindings find it when the elements are built.
            BindingContext = _editCideryViewModel = new EditCideryViewModel(data, details, editingCidery, countryId, editShippingInfoOnly);

            InitializeComponent();

            this._data = data;
            this._enclosingPage = enclosingPage;

            // The lambda captures editingCidery. A null value there means add mode all the way
            // through SaveChanges.
            SaveBtn.Clicked += (sender, e) => SaveChanges(editingCidery);
            CancelBtn.Clicked += (sender, e) => PopPage();
        }

        async void LookupCideryToMergeWithBtn_Clicked(object sender, EventArgs e)
        {
            if (!_saveChangesBtnLock.Wait(0))
                return;
            try
            {
                var ciderySearchPage = await SearchCideryToMergeWithPage.CreatePage(_data, _editCideryViewModel.EditingCidery);
                // A null page from CreatePage is treated as a failure to load cideries from the
                // server.
                if (ciderySearchPage == null)
                    await _enclosingPage.DisplayAlert("Error loading Cideries", "Unable to contact server, please try again", "Okay");
                else
                    await _enclosingPage.Navigation.PushModalAsync(ciderySearchPage);
            }
            finally
            {
                _saveChangesBtnLock.Release();
            }
        }

        async void PickStatesForShipping_Clicked(object sender, EventArgs e)
        {
            if (!_saveChangesBtnLock.Wait(0))
                return;
            try
            {
                var pickStatesPage = new PickStatesPage(_data, _editCideryViewModel);
                await _enclosingPage.Navigation.PushModalAsync(pickStatesPage);
            }
            catch (Exception ex)
            {
                // A failure to show the picker is reported through the repository instead of being
                // shown to the user.
                _data.ReportException("DisplayPickStatesForShippingFailure", ex, DataAccessLayer.Interfaces.ErrorSeverity.Characteristics);
            }
            finally
            {
                _saveChangesBtnLock.Release();
            }
        }

        async void PickCountriesForShipping_Clicked(object sender, EventArgs e)
        {
            if (!_saveChangesBtnLock.Wait(0))
                return;
            try
            {
                var pickCountriesPage = new PickCountriesPage(_data, _editCideryViewModel);
                await _enclosingPage.Navigation.PushModalAsync(pickCountriesPage);
            }
            catch (Exception ex)
            {
                _data.ReportException("DisplayPickCountriesForShippingFailure", ex, DataAccessLayer.Interfaces.ErrorSeverity.Characteristics);
            }
            finally
            {
                _saveChangesBtnLock.Release();
            }
        }

        async Task SaveChanges(Cidery editingCidery)
        {
            if (!_saveChangesBtnLock.Wait(0))
                return;

            // Dims the button while the save runs. Each early return below fades it back to full
            // opacity before showing its alert.
            await SaveBtn.FadeTo(0.3, 250);

            try
            {
                // The state is chosen in this order. Shipping-only mode keeps the cidery's current
                // state. Otherwise the picker's abbreviation is used when the picker is shown, for
                // example StateList[4].Abbrev when SelectedStateIndex is 4. Otherwise the
                // free-text entry is used.
                string stateText;
                if (_editCideryViewModel.DisplayEditShippingInfoOnly)
                    stateText = _editCideryViewModel.EditingCidery.State;
                else if (_editCideryViewModel.DisplayStatePicker)
                    stateText = _editCideryViewModel.StateList[_editCideryViewModel.SelectedStateIndex].Abbrev;
                else
                    stateText = _editCideryViewModel.StateEntryText;

                var model = new EditCideryModel();
                // Fills the model and returns null on success, or a message for the user when the
                // input is invalid. The country id comes from SelectedCountryIndex as an index
                // into AllCountriesList.
                string errorMsg = await Cidery.TryInitializeEditModel(model, _editCideryViewModel.CideryName,
                    _editCideryViewModel.CideryCity, stateText, _editCideryViewModel.AllCountriesList[_editCideryViewModel.SelectedCountryIndex].Id,
                    _editCideryViewModel.CideryURL, _editCideryViewModel.CideryHasCeasedProduction, _editCideryViewModel.CeasedProductionMonth,
                    _editCideryViewModel.CeasedProductionYear, _editCideryViewModel, editingCidery);
                if (errorMsg != null)
                {
                    await SaveBtn.FadeTo(1, 250);
                    await _enclosingPage.DisplayAlert("Please fix input", errorMsg, "Ok");
                    return;
                }
                // The activity indicator starts only after the input passes the check. Both the
                // failure path and the success path stop it before any alert appears.
                _enclosingPage.StartActivityIndicator();
                CEStatus<Cidery> result;
                // An existing cidery gets its id copied into the model and goes to EditCidery.
                // Without that id the model goes to AddCidery.
                if (editingCidery != null)
                {
                    model.Id = editingCidery.CideryId;
                    result = await _data.EditCidery(model);
                }
                else
                {
                    result = await _data.AddCidery(model);
                }

                if (!result.Succeeded)
                {
                    // Known return codes get specific messages. Any other failure is shown as a
                    // connectivity problem.
                    if (result.ErrorCode == CEReturnCode.CideryExists)
                        errorMsg = "There is already a cidery listed with that name.";
                    else if (result.ErrorCode == CEReturnCode.InvalidURL)
                        errorMsg = "Please double-check the name and URL and try again.";
                    else
                        errorMsg = "The changes could not be saved. Ensure you have network connectivity and try again.";
                    _enclosingPage.StopActivityIndicator();
                    await SaveBtn.FadeTo(1, 250);
                    await _enclosingPage.DisplayAlert("Error saving", errorMsg, "Ok");
                    return;
                }
                _enclosingPage.StopActivityIndicator();
                if (editingCidery == null)
                {
                    await _enclosingPage.DisplayAlert("New cidery added!", "Thanks, you're great, and I don't say that to just anyone.", "Ok");
                    // The sender is the host page cast with "as", which gives null if the page is
                    // not an AddCideryPage. The created cidery travels as the message argument.
                    MessagingCenter.Send(_enclosingPage as AddCideryPage, "CideryCreated", result.Result);
                    await PopPage();
                }
                else
                {
                    // The text shown after a successful edit is the result's ErrorMessage.
                    await _enclosingPage.DisplayAlert("Changes saved!", result.ErrorMessage, "Ok");
                    await PopPage();
                }
            }
            finally
            {
                // Runs on every path, including both early returns, so the buttons work again
                // after a failed save.
                _saveChangesBtnLock.Release();
            }
        }

        async Task PopPage()
        {
            // The page is popped only when the host page is the top modal. If another modal sits
            // above it, or the page is not modal, nothing happens. Without this check
            // PopModalAsync could remove the wrong page.
            var topOfStack = _enclosingPage.Navigation.ModalStack.LastOrDefault();
            if (topOfStack == _enclosingPage)
                await _enclosingPage.Navigation.PopModalAsync();
        }

        public static EditCideryContentView CreateView(DataAccessLayer.Interfaces.IDataRepository data, AddCideryPage enclosingPage)
        {
            // Add mode: no cidery and no details, country id 1, and the full form rather than
            // shipping-only.
            return new EditCideryContentView(data, enclosingPage, 1, null, null, false);
        }

        public static EditCideryContentView CreateView(Cidery cidery, MoreCideryInfoObject details, DataAccessLayer.Interfaces.IDataRepository data, EditCideryPage enclosingPage, bool editShippingInfoOnly)
        {
            // Edit mode: the starting country is taken from the cidery being edited.
            return new EditCideryContentView(data, enclosingPage, cidery.CountryId, cidery, details, editShippingInfoOnly);
        }
    }
}
