/*
 * A Xamarin.Forms view for creating a new online retailer or editing an existing one's shipping
 * details. Both constructors bind an AddShippingBusinessViewModel and wire the Cancel and Save
 * buttons. One SemaphoreSlim is shared by Save and the two picker buttons, so only one of those
 * actions runs at a time and a tap made while another holds it is dropped. Saving asks the view
 * model for an API model, calls the repository's add or edit method, then announces the new
 * retailer or copies the returned values onto the edited Location before closing the modal page.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Pages;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Infrastructure;

namespace CalleVo.Views.BusinessViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddShippingBusinessContentView : ContentView
    {
        IDataRepository _data;
        ContentPageBase _enclosingPage;
        private AddShippingBusinessViewModel _viewModel;
        /// <summary>
        /// Null means create mode; only the edit constructor sets it, and SaveChanges uses that to
        /// choose between the add and edit calls.
        /// </summary>
        private Location _existingOnlineRetailer;

        /// <summary>
        /// A lock used to prevent this page's data from being save twice for one user action.
        /// </summary>
        SemaphoreSlim _saveChangesBtnLock = new SemaphoreSlim(1);

        // Resource UI to edit Online Retailers, use if we're adding a new retailer.
        public AddShippingBusinessContentView(IDataRepository data, ContentPageBase enclosingPage)
        {
            _data = data;
            _enclosingPage = enclosingPage;

            // Must run before CancelBtn, SaveBtn or Header are touched, since those XAML-generated
            // fields are null until it runs.
            InitializeComponent();

            _viewModel = new AddShippingBusinessViewModel(_data);
            this.BindingContext = _viewModel;

            CancelBtn.Clicked += async (a, b) =>
            {
                // Cancel does not take the semaphore; the awaited 250 ms fade finishes before the
                // page is popped.
                await CancelBtn.FadeTo(0.3, 250);
                await PopPage();
            };
            SaveBtn.Clicked += async (a, b) =>
            {
                await SaveChanges();
            };
        }

        // Resource UI to edit Online Retailers, use clicking the Edit button on View Online Retailers page.
        public AddShippingBusinessContentView(IDataRepository data, Location onlineRetailer, ContentPageBase enclosingPage, bool editShippingInfoOnly)
        {
            _data = data;
            _enclosingPage = enclosingPage;
            _existingOnlineRetailer = onlineRetailer;

            InitializeComponent();

            // editShippingInfoOnly is only passed through; any effect it has comes from the view
            // model.
            _viewModel = new AddShippingBusinessViewModel(_data, onlineRetailer, editShippingInfoOnly);
            this.BindingContext = _viewModel;

            // The XAML header text is only replaced in edit mode.
            Header.Text = "EDIT RETAILER";

            CancelBtn.Clicked += async (a, b) =>
            {
                await CancelBtn.FadeTo(0.3, 250);
                await PopPage();
            };
            SaveBtn.Clicked += async (a, b) =>
            {
                await SaveChanges();
            };
        }

        /// <summary>
        /// The picker page gets the same view model, so states chosen there end up in the object
        /// SaveChanges reads later.
        /// </summary>
        private async void PickStatesForShipping_Clicked(object sender, EventArgs e)
        {
            // Debounce the button.
            if (!_saveChangesBtnLock.Wait(0)) return;

            // Wait(0) returns at once instead of blocking. The lock is released once
            // PushModalAsync completes, so it is held only while the picker opens, not while it
            // stays open.
            try
            {
                PickStatesPage pickStatesPage = new PickStatesPage(_data, _viewModel);

                await _enclosingPage.Navigation.PushModalAsync(pickStatesPage);
            }
            catch (Exception ex)
            {
                _data.ReportException("DisplayPickStatesForShippingFailure", ex);
            }
            finally
            {
                _saveChangesBtnLock.Release();
            }
        }

        /// <summary>
        /// Same pattern as the states picker, for countries; failures are reported under a separate
        /// key.
        /// </summary>
        private async void PickCountriesForShipping_Clicked(object sender, EventArgs e)
        {
            // Debounce the button.
            if (!_saveChangesBtnLock.Wait(0)) return;

            try
            {
                PickCountriesPage pickCountriesPage = new PickCountriesPage(_data, _viewModel);

                await _enclosingPage.Navigation.PushModalAsync(pickCountriesPage);
            }
            catch (Exception ex)
            {
                _data.ReportException("DisplayPickCountriesForShippingFailure", ex);
            }
            finally
            {
                _saveChangesBtnLock.Release();
            }
        }
        /// <summary>
        /// There is no catch here, so an exception from the repository reaches the Clicked handler,
        /// but the finally block still frees the lock.
        /// </summary>
        private async Task SaveChanges()
        {
            // Debounce the button.
            if (!_saveChangesBtnLock.Wait(0)) return;

            try
            {
                // save a retailer, or retailer location data
                OnlineRetailerEditApiModel model = null;
                string message = null;
                bool isCreate = _existingOnlineRetailer == null;
                if (isCreate)
                {
                    // A non-empty message from either builder means the input was rejected; the
                    // model is then not sent.
                    model = _viewModel.CreateAddModel(out message);
                }
                else
                {
                    model = _viewModel.CreateEditModel(_existingOnlineRetailer, out message);
                }
                
                // The page stays open after a validation alert, and the lock is freed by finally
                // so the user can correct the input and save again.
                if (!string.IsNullOrWhiteSpace(message))
                {
                    await _enclosingPage.DisplayAlert("Error", message, "Okay");
                    return;
                }

                CEStatus<EditReponseModel> response = null;
                if (isCreate)
                {
                    response = await _data.AddOnlineRetailBusiness(model);
                }
                else
                {
                    response = await _data.EditOnlineRetailBusiness(_existingOnlineRetailer.LocId, model);
                }

                // On a server failure only a generic alert is shown and the page stays open for a
                // retry.
                if (!response.Succeeded)
                {
                    await _enclosingPage.DisplayAlert("Error", "There was a problem communicating with the server. Please try again later.", "Okay");
                    return;
                }

                // show success
                await _enclosingPage.DisplayAlert("Success!", response.Result.Message, "Okay");

                // announce a newly created retailer, or copy the saved values onto the edited one
                if (response.Result.AddedRetailer != null && isCreate) MessagingCenter.Send(_enclosingPage as AddShippingBusinessPage, "OnlineRetailerCreated", response.Result.AddedRetailer);
                // In edit mode the returned retailer's name, website and shipping fields are
                // copied onto _existingOnlineRetailer. If AddedRetailer is null, nothing is
                // copied.
                if (!isCreate && response.Result.AddedRetailer != null)
                {
                    _existingOnlineRetailer.Name = response.Result.AddedRetailer.Name;
                    _existingOnlineRetailer.Website = response.Result.AddedRetailer.Website;
                    _existingOnlineRetailer.LocalDelivery = response.Result.AddedRetailer.LocalDelivery;
                    _existingOnlineRetailer.UsesShippingService = response.Result.AddedRetailer.UsesShippingService;
                    _existingOnlineRetailer.ShipToState = response.Result.AddedRetailer.ShipToState;
                    _existingOnlineRetailer.ShipsToCountry = response.Result.AddedRetailer.ShipsToCountry;
                    _existingOnlineRetailer.ShipsToCountryNameList = response.Result.AddedRetailer.ShipsToCountryNameList;
                }

                // Pop the stack.
                await _enclosingPage.Navigation.PopModalAsync();
            }
            finally
            {
                _saveChangesBtnLock.Release();
            }
        }

        /// <summary>
        /// The page is popped only if the enclosing page is the top of the modal stack. If the user
        /// has already left, for example with the back button, it does nothing instead of popping
        /// some other page.
        /// </summary>
        private async Task PopPage()
        {
            // Just in case the user navigates from page to page using the native back button, we use this method to determine if we're on top of the stack or not.
            Page topOfStack = _enclosingPage.Navigation.ModalStack.LastOrDefault();
            if (topOfStack == _enclosingPage) await _enclosingPage.Navigation.PopModalAsync();
        }
    }
}
