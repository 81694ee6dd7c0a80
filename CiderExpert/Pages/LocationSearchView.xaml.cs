/*
 * Provides a Xamarin.Forms search panel that finds locations by name within a country, state and
 * city, locations within a chosen distance of the user, or cideries by state, all shown in one
 * ListView. The constructor configures it in one of two modes: cider-spot mode offers all three
 * searches, while the other mode keeps only the name search plus a Cancel button that returns to
 * the enclosing modal page. Each search stores its last result list and an "empty" flag, so the
 * tab handlers can switch modes and restore the matching list and footer. A single one-slot
 * semaphore, taken with Wait(0), makes any search or detail navigation started while another is
 * running return at once. The chosen country, state and city are saved to local settings and read
 * back on construction.
 */
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages.CideryPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.Views;
using Cidery = CalleVo.DataAccessLayer.PublicModel.Cidery;
using Location = CalleVo.DataAccessLayer.PublicModel.Location;

namespace CalleVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationSearchView : ContentView
    {
        private LocationSearchViewModel _model;
        private IDataRepository _data;
        private CountryInfoModel[] _countries;
        /// <summary>
        /// Id of the country currently selected in CountryPicker; CountryPickerChanged compares
        /// against it to decide whether the state list must be rebuilt.
        /// </summary>
        private int _countryID;
        private LocationSearchPage _enclosingPage;
        private bool _isCiderSpotPage = false;
        /// <summary>
        /// Maps a DistanceEntry picker index to miles; filled only in cider-spot mode, so it is
        /// null in the other mode.
        /// </summary>
        private Dictionary<int, int> _distPickerValues;
        /// <summary>
        /// Cached results per search mode, handed back to the ListView when the user switches mode.
        /// </summary>
        private List<Location> _searchByNameList;
        private List<Location> _searchByDistList;
        private IObservableCollection<Cidery> _searchByCideryList;
        /// <summary>
        /// "Nothing found" footer, hidden until a search returns nothing.
        /// </summary>
        private View _footerForEmptyList;
        /// <summary>
        /// Per-mode empty flags, so that switching modes shows the footer only if that mode's last
        /// search found nothing.
        /// </summary>
        private bool _cideryListEmpty;
        private bool _locNameEmpty;
        private bool _locDistanceListEmpty;
        /// <summary>
        /// One slot taken with Wait(0): a second tap while a search or navigation is running
        /// returns immediately instead of queuing. It is shared by all three searches and both
        /// detail pages.
        /// </summary>
        private SemaphoreSlim _lock = new SemaphoreSlim(1);
        /// <summary>
        /// Settings keys; the stored state is the abbreviation whenever the state picker was used.
        /// </summary>
        private const string _countrySettingsKey = "CountrySearch";
        private const string _stateSettingsKey = "StateSearch";
        private const string _citySettingsKey = "CitySearch";

        public LocationSearchView(IDataRepository data, LocationSearchPage enclosingPage, bool isCiderSpotPage = false)
        {
            _data = data;
            _enclosingPage = enclosingPage;
            _isCiderSpotPage = isCiderSpotPage;

            // The view model becomes the BindingContext and is seeded with the remembered state
            // and city before the XAML is loaded.
            BindingContext = _model = new LocationSearchViewModel();

            _model.State = CEServiceResolver.LocalSettings.LookupSetting(_stateSettingsKey);
			_model.City = CEServiceResolver.LocalSettings.LookupSetting(_citySettingsKey);

			InitializeComponent();

            // Hidden at first; each search sets IsVisible together with its own empty flag.
            _footerForEmptyList = new StackLayout()
            {
                Children = { new Label() { Text = "Nothing found" } },
                Padding = 5,
                IsVisible = false
            };
            LocationResults.Footer = _footerForEmptyList;

            LocationResults.ItemTemplate = new ListViewLocationSearchTemplateSelector();

            // Cider-spot mode has no Cancel button, so the search button spans both columns, and
            // the header is removed.
            if (isCiderSpotPage)
            {
                SearchBtn.SetValue(Grid.ColumnSpanProperty, 2);
                BtnLayout.Children.Remove(CancelBtn);
                MainLayout.Children.Remove(Header);

                // Picker index to miles, e.g. index 3 gives a 50-mile search radius.
                _distPickerValues = new Dictionary<int, int>
                {
                    {0, 5},
                    {1, 10},
                    {2, 20},
                    {3, 50},
                    {4, 80},
                    {5, 100}
                };

                foreach (int distInMiles in _distPickerValues.Values)
                {
                    DistanceEntry.Items.Add(distInMiles.ToString());
                }

                // Preselects index 2, which is 20 miles.
                DistanceEntry.SelectedIndex = 2;


                // If the repository can find locations near the user, start in distance mode with
                // both state controls hidden. Otherwise fall back to name mode and call the page's
                // Name_Tapped with null arguments so the page matches that mode.
                if (_data.CanRetrieveLocationsNearMe())
                {
                    _model.DisplaySearchByDistance = true;
                    _model.HaveCurrentCoordinates = true;
                    StateEntry.IsVisible = false;
                    StatePicker.IsVisible = false;
                }
                else
                {
                    _model.DisplaySearchByName = true;
                    _model.HaveCurrentCoordinates = false;
                    _enclosingPage.Name_Tapped(null, null);
                }
            }
            else
            {
                // Outside cider-spot mode only name search is offered, and iOS gets 30 units of
                // top padding.
                HeaderLayout.Children.Remove(FindbyDistLayout);
                _model.DisplaySearchByName = true;

                if (Device.RuntimePlatform == Device.iOS)
                    this.Padding = new Thickness(0, 30, 0, 0);
            }


            //Set country to remembered setting
            var country = CEServiceResolver.LocalSettings.LookupSetting(_countrySettingsKey);
            // A missing setting, an unparsable one or "0" all end as country id 1. For example,
            // "abc" fails TryParse, which leaves 0, and 0 becomes 1.
            int countryId = 0;
            if (country != null)
                int.TryParse(country, out countryId);
            if (countryId == 0)
                countryId = 1;

            // Countries are sorted by name, and index follows each one's picker position, so
            // SelectedIndex lands on the remembered country id.
            _countries = data.GetCountryList().OrderBy(c => c.Name).ToArray();
            int index = 0;
            foreach (var c in _countries)
            {
                CountryPicker.Items.Add(c.Name);
                if (c.Id == countryId)
                {
                    CountryPicker.SelectedIndex = index;
                }
                index++;
            }

            // Set to the remembered id before the first CountryPickerChanged call. That call then
            // sees no country change and fills the state picker only because it is still empty.
            _countryID = countryId;
            CountryPicker.SelectedIndexChanged += CountryPickerChanged;
            // Called directly so the state label and controls match the initial country.
            CountryPickerChanged(null, null);
            // Unfocusing the name entry before searching commits its text; the handler then
            // dispatches on the page mode fixed at construction.
            SearchBtn.Clicked += async (object sender, EventArgs e) =>
            {
                NameEntry.Unfocus();
                if (isCiderSpotPage)
                    await SearchBtnCiderSpot_Clicked(sender, e);
                else
                    await SearchBtnLocSearch_Clicked(sender, e);

            };
        }

        /// <summary>
        /// Resolves the selected picker text back to its country by name (First throws if none
        /// matches) and loads that country's states. With states, the label uses the country's own
        /// term and the picker is shown. Without states, a free-text entry is shown. Either control
        /// is shown only while DisplayStateEntryLabel is true.
        /// </summary>
        public void CountryPickerChanged(object sender, EventArgs e)
        {
            int currCountryId = _countryID;
            var selectedCountry = CountryPicker.Items[CountryPicker.SelectedIndex];
            var selectedCountryInfo = _countries.First(c => c.Name == selectedCountry);
            _countryID = selectedCountryInfo.Id;

            var stateInfoForCountry = _data.GetStatesForCountry(_countryID);

            bool haveStates = stateInfoForCountry != null && stateInfoForCountry.States != null &&
                            stateInfoForCountry.States.Count() > 0;
            StateEntryLabel.Text = haveStates ? stateInfoForCountry.StateTerm : "State or Province";
            StatePicker.IsVisible = haveStates ? _model.DisplayStateEntryLabel : false;
            StateEntry.IsVisible = !haveStates && _model.DisplayStateEntryLabel;
            // The list is rebuilt only when the country changed or the picker is empty, so
            // repeated calls from the tab handlers keep the user's current choice.
            if (haveStates && (currCountryId != _countryID || !StatePicker.Items.Any()))
            {
                //Provide list of states from which to choose
                StatePicker.Items.Clear();
                // "Unknown" sits at index 0 and states start at 1. If the remembered abbreviation
                // matches the third state, for example, index 3 is preselected; if nothing
                // matches, "Unknown" stays selected.
                StatePicker.Items.Add("Unknown");
                var stateName = CEServiceResolver.LocalSettings.LookupSetting(_stateSettingsKey);
                int index = 1;
                int stateToPreselect = 0;
                foreach (var state in stateInfoForCountry.States)
                {
                    if (!string.IsNullOrWhiteSpace(stateName))
                    {
                        if (state.Abbrev == stateName)
                            stateToPreselect = index;
                    }
                    StatePicker.Items.Add(state.Name);
                    index++;
                }

                StatePicker.SelectedIndex = stateToPreselect;
            }

        }



        /// <summary>
        /// Checks the mode flags in a fixed order: distance, then name, then cideries.
        /// </summary>
        async Task SearchBtnCiderSpot_Clicked(object sender, EventArgs e)
        {
            if (_model.DisplaySearchByDistance)
            {
                await SearchBtnLocDistanceSearch_Clicked(sender, e);
            }
            else if (_model.DisplaySearchByName)
            {
                await SearchBtnLocSearch_Clicked(sender, e);
            }
            else if (_model.DisplayCideriesNearMe)
            {
                await SearchBtnCidery_Clicked(sender, e);
            }
        }

        /// <summary>
        /// Returns silently if another search or navigation holds the lock.
        /// </summary>
        async Task SearchBtnLocDistanceSearch_Clicked(object sender, EventArgs e)
        {
            if (!_lock.Wait(0))
                return;
            try
            {
                _enclosingPage.StartActivityIndicator();

                // Returning here still runs the finally block, which stops the indicator and
                // releases the lock.
                if (DistanceEntry.SelectedIndex == -1)
                {
                    await _enclosingPage.DisplayAlert("Error", "Please enter a value", "Ok");
                    return;
                }

                // The miles come from the picker index, e.g. index 0 gives 5 miles.
                var newlist = await _data.GetListOfLocationsNearMe(_distPickerValues[DistanceEntry.SelectedIndex]);

                // A null result or one with no Known entries clears the cached list and shows the
                // footer; only Known entries are used by this search.
                if (newlist == null || newlist.Known.Count == 0)
                {
                    _footerForEmptyList.IsVisible = _locDistanceListEmpty = true;
                    LocationResults.ItemsSource = _searchByDistList = null;
                    return;
                }
                _footerForEmptyList.IsVisible = _locDistanceListEmpty = false;

                // Work out distance from current position
                var currPos = _data.GetCurrentPosition();
                if (currPos != null)
                {
                    foreach (var loc in newlist.Known)
                    {
                        Coordinates locPos = new Coordinates
                        {
                            Latitude = loc.Latitude,
                            Longitude = loc.Longitude
                        };
                        loc.DistancefromUser = FindDistance.DistanceFromInMiles(currPos, locPos).ToString("0.0") + " mi";
                    }
                }

                ////Show the results

                LocationResults.ItemsSource = null;
                // Setting null first makes the ListView drop its old items before the new list is
                // bound.
                LocationResults.ItemsSource = _searchByDistList = newlist.Known;
            }
            finally
            {
                _enclosingPage.StopActivityIndicator();
                _lock.Release();
            }
        }

        /// <summary>
        /// A name is required. The location is saved to settings before querying, so the choice is
        /// remembered even if nothing is found.
        /// </summary>
        async Task SearchBtnLocSearch_Clicked(object sender, EventArgs e)
        {
            if (!_lock.Wait(0))
                return;
            try
            {
                _enclosingPage.StartActivityIndicator();

                if (string.IsNullOrEmpty(_model.Name))
                {
                    await _enclosingPage.DisplayAlert("Name is empty", "We need some part of the name to search with", "Ok");
                    return;
                }

                var state = GetStateValueFromEntryOrPicker();

                SaveLocationToSettings(_countryID, state, _model.City);

                var locs = await _data.GetListOfLocationsByName(_model.Name, _model.City, state, _countryID);
                // Known entries come first, then More. A null response leaves the list empty, and
                // the footer is shown.
                List<Location> fullList = new List<Location>();
                if (locs != null)
                {
                    if (locs.Known.Count() > 0)
                        fullList.AddRange(locs.Known);
                    if (locs.More.Count() > 0)
                        fullList.AddRange(locs.More);
                }

                if (fullList.Count() == 0)
                    _footerForEmptyList.IsVisible = _locNameEmpty = true;
                else
                    _footerForEmptyList.IsVisible = _locNameEmpty = false;

                LocationResults.ItemsSource = null;
                LocationResults.ItemsSource = _searchByNameList = fullList;
            }
            finally
            {
                _enclosingPage.StopActivityIndicator();
                _lock.Release();
            }
        }

        async Task SearchBtnCidery_Clicked(object sender, EventArgs e)
        {
            if (!_lock.Wait(0))
                return;
            try
            {
                _enclosingPage.StartActivityIndicator();

                // Saving with a null city removes any remembered city.
                var state = GetStateValueFromEntryOrPicker();
                SaveLocationToSettings(_countryID, state, null);

                var cideries = await _data.SearchCideriesByState(_countryID, state);

                LocationResults.ItemsSource = null;
                LocationResults.ItemsSource = _searchByCideryList = cideries;

                if (cideries.Count() == 0)
                    _footerForEmptyList.IsVisible = _cideryListEmpty = true;
                else
                    _footerForEmptyList.IsVisible = _cideryListEmpty = false;
            }
            finally
            {
                _enclosingPage.StopActivityIndicator();
                _lock.Release();
            }
        }

        /// <summary>
        /// Returns the free-text state from the model unless the picker is visible. In that case
        /// the chosen name is mapped to its abbreviation, and "Unknown" or an unmatched name gives
        /// null.
        /// </summary>
        private string GetStateValueFromEntryOrPicker()
        {
            var state = _model.State;
            if (StatePicker.IsVisible)
            {
                //Get state Abbreviation from state name
                var stateName = StatePicker.Items[StatePicker.SelectedIndex];
                var stateInfo = _data.GetStatesForCountry(_countryID)?.States?.FirstOrDefault(s => s.Name == stateName);
                state = stateInfo?.Abbrev;
            }

            return state;
        }

        /// <summary>
        /// Switches to name mode and reruns CountryPickerChanged to reset the state controls, then
        /// restores the last name results and their footer.
        /// </summary>
        public void SearchByName_Tapped(object sender, EventArgs e)
        {
            _model.DisplaySearchByName = true;
            _model.DisplaySearchByDistance = false;
            _model.DisplayCideriesNearMe = false;
            CountryPickerChanged(null, null);

            LocationResults.ItemsSource = null;
            LocationResults.ItemsSource = _searchByNameList;
            _footerForEmptyList.IsVisible = _locNameEmpty;

        }

        /// <summary>
        /// Distance mode has no state filter, so both state controls are hidden directly instead of
        /// going through CountryPickerChanged.
        /// </summary>
        public void SearchByDistance_Tapped(object sender, EventArgs e)
        {
            _model.DisplaySearchByName = false;
            _model.DisplaySearchByDistance = true;
            _model.DisplayCideriesNearMe = false;
            StateEntry.IsVisible = false;
            StatePicker.IsVisible = false;
            LocationResults.ItemsSource = null;
            LocationResults.ItemsSource = _searchByDistList;
            _footerForEmptyList.IsVisible = _locDistanceListEmpty;
        }

        /// <summary>
        /// Switches to cidery mode and restores the last cidery results and their footer.
        /// </summary>
        public void CideriesNearMe_Tapped(object sender, EventArgs e)
        {
            _model.DisplaySearchByName = false;
            _model.DisplaySearchByDistance = false;
            _model.DisplayCideriesNearMe = true;
            CountryPickerChanged(null, null);
            LocationResults.ItemsSource = null;
            LocationResults.ItemsSource = _searchByCideryList;
            _footerForEmptyList.IsVisible = _cideryListEmpty;
        }

        /// <summary>
        /// Sends LocationSearchDone with null after closing the page, so listeners know no location
        /// was chosen.
        /// </summary>
        private async void CancelBtn_Clicked(object sender, System.EventArgs e)
        {
            await PopPage();
            MessagingCenter.Send<LocationSearchPage, ILocationCheckIn>(_enclosingPage, "LocationSearchDone", null);
        }

        /// <summary>
        /// A null selection, which also arrives when SelectedItem is cleared in code, is ignored.
        /// Outside cider-spot mode a chosen Location is returned through MessagingCenter; in
        /// cider-spot mode it opens its detail page, and a Cidery opens the cidery details.
        /// </summary>
        async void LocationResults_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            if (e.SelectedItem is Location)
            {
                var selectedLocation = e.SelectedItem as Location;
                if (!_isCiderSpotPage)
                {
                    await PopPage();
                    MessagingCenter.Send<LocationSearchPage, ILocationCheckIn>(_enclosingPage, "LocationSearchDone", selectedLocation);
                }
                else
                {
                    await ShowLocationDetailPage(selectedLocation, _data);
                }
            }
            else if (e.SelectedItem is Cidery)
            {
                await ShowCideryDetailPage(e.SelectedItem as Cidery, _data);
            }

        }

        private async Task PopPage()
        {
            // Pops only when the enclosing page is the top modal, so a different modal page is
            // never dismissed.
            var topOfStack = _enclosingPage.Navigation.ModalStack.LastOrDefault();
            if (topOfStack == _enclosingPage)
                await _enclosingPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Uses the same lock as the searches; if it is busy the tap is ignored and the row stays
        /// selected.
        /// </summary>
        private async Task ShowCideryDetailPage(Cidery cidery, IDataRepository data)
        {
            string errorTitle = null;
            string errorDescription = null;

            if (_lock.Wait(0))
            {
                try
                {
                    _enclosingPage.StartActivityIndicator();

                    var detailsPage = await CideryDetailsPage.CreatePage(cidery, data, nameof(LocationSearchPage));

                    await Navigation.PushAsync(detailsPage);

                }
                catch (TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _enclosingPage.ReportException("NetworkTimeout", ex, ErrorSeverity.Log);

                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading cidery";
                    errorDescription = "Please try again or restart the app";
                    _enclosingPage.ReportException("FailedToGetCidery", ex, ErrorSeverity.Critical);
                }
                finally
                {
                    _enclosingPage.StopActivityIndicator();
                    _lock.Release();
                }

                // The alert is awaited only after the finally block, so the lock and activity
                // indicator are already released while it is showing.
                if (errorTitle != null)
                {
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }

                // Clearing the selection lets the same row be tapped again later.
                if (cidery != null)
                    LocationResults.SelectedItem = null;
            }
        }

        /// <summary>
        /// Same flow as the cidery detail page, but a null location returns before the lock is
        /// taken.
        /// </summary>
        private async Task ShowLocationDetailPage(Location loc, IDataRepository dataRepository)
        {
            if (loc == null) return;
            string errorTitle = null;
            string errorDescription = null;
            if (_lock.Wait(0))
            {
                try
                {
                    _enclosingPage.StartActivityIndicator();

                    var detailsPage = await LocationDetailsPage.CreatePage(dataRepository, loc);
                    await Navigation.PushAsync(detailsPage);
                    //On return, this page will be restored
                    LocationResults.SelectedItem = null;

                }
                catch (TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _enclosingPage.ReportException("NetworkTimeout", ex, ErrorSeverity.Log);

                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading cidery";
                    errorDescription = "Please try again or restart the app";
                    _enclosingPage.ReportException("FailedToGetCidery", ex, ErrorSeverity.Critical);
                }
                finally
                {
                    _enclosingPage.StopActivityIndicator();
                    _lock.Release();
                }

                if (errorTitle != null)
                {
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }

                if (loc != null)
                    LocationResults.SelectedItem = null;
            }
        }

        /// <summary>
        /// The country is always stored. An empty or whitespace state or city removes its key, so
        /// no stale value is restored next time.
        /// </summary>
        private void SaveLocationToSettings(int countryId, string state, string city)
        {
            CEServiceResolver.LocalSettings.AddSetting(_countrySettingsKey, countryId.ToString());

            if (string.IsNullOrWhiteSpace(state))
                CEServiceResolver.LocalSettings.RemoveSetting(_stateSettingsKey);
            else
                CEServiceResolver.LocalSettings.AddSetting(_stateSettingsKey, state);

            if (string.IsNullOrWhiteSpace(city))
                CEServiceResolver.LocalSettings.RemoveSetting(_citySettingsKey);
            else
                CEServiceResolver.LocalSettings.AddSetting(_citySettingsKey, city);


        }
    }
}
