/*
 * Shows one event's details through a view model built from the event, the data repository and the
 * sponsoring cidery. All three button handlers share one semaphore, so only one tap action runs at
 * a time and extra taps are dropped, not queued. Each handler sets IsLoading while it works and
 * clears it, with the lock release, in finally. CreatePage loads the event and cidery, then copies
 * the event lookup's status into its result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

using CalleVo.Model;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Pages.CideryPages;

namespace CalleVo.Pages
{
    public partial class EventDetailsPage : ContentPage
    {
        private EventDetailsViewModel _viewModel;
        private IDataRepository _data;

        /// <summary>
        /// Initial count 1 lets exactly one handler hold it at a time.
        /// </summary>
        private SemaphoreSlim _tapLock = new SemaphoreSlim(1);

        public EventDetailsPage(FeaturedActivity activity, IDataRepository data, Cidery cidery)
        {
            _data = data;

            _viewModel = new EventDetailsViewModel(data, activity, cidery);

            // Set before InitializeComponent, so the XAML bindings see the view model as soon as
            // they are created.
            this.BindingContext = _viewModel;

            InitializeComponent();
        }

        private void CheckInBtn_Clicked(object sender, EventArgs args)
        {
            // Wait(0) returns false at once if another handler holds the lock, so this tap is
            // ignored.
            if (!_tapLock.Wait(0))
                return;

            _viewModel.IsLoading = true;

            try
            {
                // Toggles check-in: checking out clears the location with two nulls, checking in
                // stores the current activity.
                if (_viewModel.IsCheckedIn)
                {
                    _data.SetLocation(null, null);
                    _viewModel.IsCheckedIn = false;
                }
                else
                {
                    _data.SetLocation(_viewModel.Activity, null);
                    _viewModel.IsCheckedIn = true;
                }
            }
            finally
            {
                _viewModel.IsLoading = false;
                _tapLock.Release();
            }
        }

        private async void MenuBtn_Clicked(object sender, EventArgs args)
        {
            if (!_tapLock.Wait(0))
                return;

            _viewModel.IsLoading = true;

            Page detailsPage;

            try
            {
                TasteMenuDetailsObject menuDetails = await _data.GetTasteMenuDetailsAsync(_viewModel.Activity.MenuLink.Link);

                CiderMenu menu = new CiderMenu(menuDetails, _data);

                detailsPage = await TasteMenuDetailsPage.CreatePage(menu, _data);
            }
            finally
            {
                _viewModel.IsLoading = false;
                _tapLock.Release();
            }

            // Navigation runs after the lock is released, so a new tap may start while the page is
            // pushing.
            if (detailsPage != null)
                await Navigation.PushAsync(detailsPage);
            else
                await DisplayAlert("Problem loading menu", "Please try again or restart the app", "Ok");
        }

        private async void CideryBtn_Clicked(object sender, EventArgs args)
        {
            if (!_tapLock.Wait(0))
                return;

            _viewModel.IsLoading = true;

            CideryDetailsPage cideryPage;

            try
            {
                // Value throws if SponsorCideryId is null, and the catch below turns that into the
                // alert path.
                Cidery cidery = await _data.GetCidery(_viewModel.Activity.SponsorCideryId.Value);

                cideryPage = await CideryDetailsPage.CreatePage(cidery, _data, nameof(EventDetailsPage));
            }
            catch (Exception ex)
            {
                _data.ReportException("FailedToGetCidery", ex);
                // A null page makes the code below show an alert instead of navigating.
                cideryPage = null;
            }
            finally
            {
                _viewModel.IsLoading = false;
                _tapLock.Release();
            }

            if (cideryPage != null)
                await Navigation.PushAsync(cideryPage);
            else
                await DisplayAlert("Problem loading cidery", "Please try again or restart the app", "Ok");
        }

        /// <summary>
        /// Constructs an EventDetailsPage
        /// </summary>
        public static async Task<CEStatus<Page>> CreatePage(IDataRepository data, string url)
        {
            CEStatus<Page> result = new CEStatus<Page>();

            CEStatus<FeaturedActivity> featuredAct = await data.GetEvent(url);
            if (featuredAct.Succeeded)
            {
                // Only reached on success; the sponsor id's Value is not guarded here.
                Cidery cidery = await data.GetCidery(featuredAct.Result.SponsorCideryId.Value);

                result.Result = new EventDetailsPage(featuredAct.Result, data, cidery);
            }

            // Status fields always come from the event lookup, and Result stays unset when it
            // failed.
            result.Succeeded = featuredAct.Succeeded;
            result.Ex = featuredAct.Ex;
            result.ErrorMessage = featuredAct.ErrorMessage;
            result.ErrorCode = featuredAct.ErrorCode;

            return result;
        }
    }
}
