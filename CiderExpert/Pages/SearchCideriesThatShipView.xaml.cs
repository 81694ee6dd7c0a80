/*
 * A Xamarin.Forms view that finds cideries and retailers shipping to a chosen US state or country.
 * It shows them in a two-group list, filters them by search-bar text, and opens detail or edit
 * pages when a row is tapped. One SemaphoreSlim of count one gates every handler: each tries to
 * take it without waiting and does nothing if another operation holds it. SearchClick fetches and
 * sorts results into two cached lists. SetListView then shows those lists whole or filters them
 * through SearchUtils into the shared grouped items source.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using CalleVo.Infrastructure;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.Views;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Pages.CideryPages;
using System.Collections.Generic;
using System.Threading;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Model;

namespace CalleVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchCideriesThatShipView : ContentView
    {
        #region Fields

        /// <summary>
        /// Starts with one free slot, so only one handler body runs at a time; taps and keystrokes
        /// that arrive while it is taken are dropped, not queued.
        /// </summary>
        readonly SemaphoreSlim _lock = new SemaphoreSlim(1);

        SearchCideriesThatShipPage _page;
        IDataRepository _data;
        /// <summary>
        /// Cached results of the last successful search, null before any search and reset when a
        /// new one starts; filtering reads these instead of calling the server again.
        /// </summary>
        List<Cidery> _currentCideryList;
        List<RetailerApiModel> _currentRetailList;
        /// <summary>
        /// Holds the cidery group first and the retailer group second, and is updated in place so
        /// the bound ListView refreshes without a new items source.
        /// </summary>
        OnlineRetailerListGroup _itemsSource;
        SearchShippingBusinessViewModel _viewModel;
        Style _activeStyle;
        Style _inactiveStyle;

        #endregion

        #region Constructor

        public SearchCideriesThatShipView(IDataRepository data, SearchCideriesThatShipPage page, LocationAddressModel currentUserLocation, HashSet<int> countriesWithOnlineRetailers)
        {
            _page = page;
            _data = data;
            // Looked up once from the application resources; a missing key throws from the
            // constructor.
            _activeStyle = (Style)Application.Current.Resources["ActiveLabel"];
            _inactiveStyle = (Style)Application.Current.Resources["InactiveLabel"];
            BindingContext = _viewModel = new SearchShippingBusinessViewModel(_data, currentUserLocation, countriesWithOnlineRetailers, _activeStyle, _inactiveStyle);
            _itemsSource = new OnlineRetailerListGroup(
                new ListGroup<ViewModelBase>("CIDERIES", null, new BaseObservableCollection<ViewModelBase>()),
                new ListGroup<ViewModelBase>("RETAILERS", null, new BaseObservableCollection<ViewModelBase>()));

            InitializeComponent();

            // Must follow InitializeComponent, since ResultList and SearchBar only exist after it
            // runs.
            ResultList.ItemsSource = _itemsSource;
            ResultList.ItemTemplate = new ListViewShippingBusinessDataTemplateSelector();
            // Each keystroke reruns the filter; a keystroke made while a search or navigation
            // holds the lock is ignored.
            SearchBar.TextChanged += async (object sender, TextChangedEventArgs arg) => await SetListView();
        }

        #endregion

        #region Events and Handlers

        public async void SearchClick(object sender, EventArgs eventArgs)
        {
            // Wait(0) returns false at once if the lock is taken, skipping the search, though the
            // filter call at the end still runs.
            if (_lock.Wait(0))
            {
                try
                {
                    _currentCideryList = null;
                    _currentRetailList = null;

                    // In state mode the country id sent is 0 with the state abbreviation;
                    // otherwise the state is null and the picked country's id is used.
                    var state = _viewModel.IsStateSearchMode ? (USStatePicker.SelectedItem as StatesInCountryInfoModel.StateInfo).Abbrev : null;
                    int countryId = _viewModel.IsStateSearchMode ? 0 : (CountryPicker.SelectedItem as CountryInfoModel).Id;

                    var searchResult = await _data.GetListOfCideriesThatShipToLocation(countryId, state);
                    if (searchResult.Succeeded)
                    {
                        _currentCideryList = searchResult.Result.Item1.OrderBy(c => c.Name).ToList();
                        _currentRetailList = searchResult.Result.Item2.OrderBy(rp => rp.Name).ToList();

                        _itemsSource.UpdateFullList(_currentCideryList, _currentRetailList);
                        // An empty result shows the notice and hides the search bar, which also
                        // stops the refilter at the end.
                        NoCideriesText.IsVisible = _itemsSource.Count() == 0;
                        SearchBar.IsVisible = _itemsSource.Count() > 0;
                    }

                    if (!searchResult.Succeeded)
                    {
                        await _page.DisplayAlert("Search error", "Unable to contact server, please try again", "Ok");
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }

            // Runs after the lock is released because SetListView takes the lock itself; it
            // reapplies any text still in the search bar to the new results.
            if (_currentCideryList != null && _currentRetailList != null && SearchBar.IsVisible)
                await SetListView();
        }

        async Task SetListView(object sender = null, TextChangedEventArgs e = null)
        {
            if (await _lock.WaitAsync(0))
            {
                try
                {
                    var query = SearchBar.Text;

                    // Queries shorter than two characters show the full lists, so "a" lists
                    // everything while "ap" filters.
                    if (string.IsNullOrWhiteSpace(query) || query.Length < 2)
                    {
                        _itemsSource.UpdateFullList(_currentCideryList, _currentRetailList);
                        NoCideriesText.IsVisible = false;
                    }
                    else
                    {
                        SearchUtils.FilterRetailerList(query, _currentCideryList, _currentRetailList, _itemsSource);
                        // When matches exist the notice keeps its current visibility; only the
                        // short-query branch hides it.
                        if (_itemsSource.Count() == 0)
                            NoCideriesText.IsVisible = true;
                    }
                }
                // We must catch exceptions so we don't crash the app.
                catch (Exception) { }
                finally
                {
                    _lock.Release();
                }
            }
        }

        async void CideryResult_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Rows are either Cidery or RetailerApiModel; other items are only deselected, and
            // clearing the selection lets the same row be tapped again.
            if (e.SelectedItem == null)
                return;
            else if (e.SelectedItem is Cidery)
                await ShowCideryDetailPage(e.SelectedItem as Cidery);
            else if (e.SelectedItem is RetailerApiModel)
                await ShowRetailLocation(e.SelectedItem as RetailerApiModel);

            //Deselect Item
            ResultList.SelectedItem = null;
        }

        async Task ShowCideryDetailPage(Cidery cidery)
        {
            // Errors are recorded here and shown after the finally block, so the alert appears
            // once the indicator has stopped and the lock is free.
            string errorTitle = null, errorDescription = null;

            if (_lock.Wait(0))
            {
                try
                {
                    _page.StartActivityIndicator();
                    var detailsPage = await CideryDetailsPage.CreatePage(cidery, _data, nameof(SearchCideriesThatShipView));
                    await Navigation.PushAsync(detailsPage);
                }
                catch (TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _page.ReportException("NetworkTimeout", ex);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading cidery";
                    errorDescription = "Please try again or restart the app";
                    _page.ReportException("FailedToGetCidery", ex, ErrorSeverity.Unexpected);
                }
                finally
                {
                    _page.StopActivityIndicator();
                    _lock.Release();
                }

                if (errorTitle != null)
                {
                    await _page.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
        }

        async Task ShowRetailLocation(RetailerApiModel retailer)
        {
            if (_lock.Wait(0))
            {
                try
                {
                    _page.StartActivityIndicator();

                    var location = await _data.GetLocationDetails(retailer.RetailPlaceId);
                    // Returning inside the try still runs the finally block, so the indicator
                    // stops and the lock is released after the alert closes.
                    if (location == null || !location.Succeeded)
                    {
                        await _page.DisplayAlert("Problem loading information about this retailer", "Please try again or restart the app", "Ok");
                        return;
                    }
                    var retailPage = await LocationDetailsPage.CreatePage(_data, location.Result);
                    await Navigation.PushAsync(retailPage);
                }
                finally
                {
                    _page.StopActivityIndicator();
                    _lock.Release();
                }
            }
        }

        async void SearchAndEditBtn_Clicked(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                try
                {
                    // The current query is handed to the edit page only when the search bar is
                    // visible, meaning the last search found results; otherwise null is passed.
                    string queryText = SearchBar.IsVisible ? SearchBar.Text : null;
                    SearchCideryToEditPage searchCideryPage = await SearchCideryToEditPage.CreatePage(_data, queryText);
                    // A null page means loading failed and is shown as an alert, while exceptions
                    // are only reported through the repository.
                    if (searchCideryPage == null)
                        await _page.DisplayAlert("Error", "Unable to load cideries and retailers. Please try again later", "Ok");
                    else
                        await _page.Navigation.PushAsync(searchCideryPage);
                }
                catch (Exception ex)
                {
                    _data.ReportException("NavigateToSearchCideryToEditFailure", ex, ErrorSeverity.Unexpected);
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        #endregion
    }
}
