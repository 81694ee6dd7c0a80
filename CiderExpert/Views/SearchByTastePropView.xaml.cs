/*
 * Builds a cider search form from search metadata and shows the matching ciders in a list. The
 * form has a country picker, one picker row for each "Other" option inserted into the grid, and a
 * taste-property table. Tapping search turns the picker indexes and the table's query string into
 * a query and asks the repository for results. The search bar then filters those results locally.
 * `_ciderList` keeps the whole response and `_filteredCiderList` holds what the list shows. The
 * cider tapped last is remembered so that `OnAppearing` can redraw the list when its rating
 * changes on the detail page.
 */
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchByTastePropView : ContentView
    {
        private SearchBar _searchBar;
        private IDataRepository _data;
        private SearchPage _enclosingPage;

        private CiderTasteSearchMetadata _countryOption;

        /// <summary>
        /// Metadata entries of the Other kind. Entry i fills grid row i+1.
        /// </summary>
        private List<CiderTasteSearchMetadata> _otherOptions;
        /// <summary>
        /// Keyed by the metadata's `QueryName`, which becomes the query parameter name. Adding a
        /// duplicate `QueryName` throws in the constructor.
        /// </summary>
        private Dictionary<string, Picker> _otherOptionsPickers = new Dictionary<string, Picker>();

        private TastePropertyTableForSearchingCider _tastePropSearchTable;

        // Event for Keyboard
        public event Action OnKeyboardShown;

        /// <summary>
        /// The rating state captured when the detail page opened. `OnAppearing` compares it with
        /// the cider's current state.
        /// </summary>
        private bool _lastTappedRatingWasUser;
        private Cider _lastTappedCider;

        // For refreshing search
        private BaseObservableCollection<Cider> _ciderList; // The unfilterd
        private BaseObservableCollection<Cider> _filteredCiderList;
        /// <summary>
        /// Both the `TextChanged` handler and `SearchTastePropTap` call `SetListView`, and this
        /// lock keeps their updates to the two list fields and `ItemsSource` from interleaving.
        /// </summary>
        private object _listViewLocker = new object(); // for search

        public SearchByTastePropView(IDataRepository data, IEnumerable<CiderTasteSearchMetadata> searchData, SearchPage enclosingPage)
        {
            _data = data;
            _enclosingPage = enclosingPage;

            InitializeComponent();

            _searchBar = this.SearchBar;

            // Search
            _searchBar.TextChanged += (object sender, TextChangedEventArgs e) => { SetListView(); }; // Just updates the listview with the filtered list
            _searchBar.Focused += (object sender, FocusEventArgs args) => { OnKeyboardShown?.Invoke(); }; // This is for the android view to move up to show the search bar

            // The Cider Template for the list view
            listView.ItemTemplate = new DataTemplate(() =>
            {
                return new CiderViewCell(data); // Special for search
            });
            listView.ItemSelected += ListView_ItemSelected;

            // Fixes the "Grouped Header bug" for iOS
            if (Device.RuntimePlatform == Device.iOS) { listView.Footer = new StackLayout(); }

            // For country
            _countryOption = searchData.FirstOrDefault(s => s.Kind == CiderTasteSearchMetadata.SelectionKind.Country);
            // Needs a Country entry in `searchData`; otherwise `_countryOption` is null and this
            // line throws.
            CountryLabel.Text = _countryOption.Name;

            // Index 0 is reserved here, so country names start at index 1. `SearchTapped` treats
            // index 0 as no filter.
            CountryPicker.Items.Add("No preference");
            foreach (string option in _countryOption.Options)
            {
                CountryPicker.Items.Add(option);
            }
            CountryPicker.SelectedIndex = 0;

            // For other chioce picker rows
            _otherOptions = searchData.Where(s => s.Kind == CiderTasteSearchMetadata.SelectionKind.Other).ToList();
            for (int i=0;i<_otherOptions.Count;i++)
            {
                CiderTasteSearchMetadata otherOption = _otherOptions[i];

                // Each insert pushes the XAML rows further down. With two other options they fill
                // rows 1 and 2, the taste table goes in row 3, the button in 4, the search bar in
                // 5 and the empty label in 6.
                this.MainLayout.RowDefinitions.Insert(
                    i+1,
                    new RowDefinition { Height = GridLength.Auto }
                );

                var otherOptionRow = new RelativeLayout();
                var otherOptionNameLabel = new Label() {
                    Text = otherOption.Name,
                };
                var otherOptionPicker = new Picker() {
                    TextColor = (Color)Application.Current.Resources["DarkGray"]
                };
                // These pickers get no "No preference" entry, so index 0 is the metadata's first
                // option. `SearchTapped` still treats index 0 as unset.
                _otherOptionsPickers.Add(otherOption.QueryName, otherOptionPicker);
                foreach (string otherOptionValue in otherOption.Options)
                {
                    otherOptionPicker.Items.Add(otherOptionValue);
                }
                otherOptionPicker.SelectedIndex = 0;

                // The label takes the left 40% of the row and the picker takes the remaining 60%,
                // both 45 units high.
                otherOptionRow.Children.Add(otherOptionNameLabel,
                                            Constraint.Constant(0),
                                            Constraint.Constant(0),
                                            Constraint.RelativeToParent(parent => { return parent.Width * .4; }),
                                            Constraint.Constant(45));

                otherOptionRow.Children.Add(otherOptionPicker,
                                            Constraint.RelativeToParent(parent => { return parent.Width * .4; }),
                                            Constraint.Constant(0),
                                            Constraint.RelativeToParent(parent => { return parent.Width * .6; }),
                                            Constraint.Constant(45));

                this.MainLayout.Children.Add(otherOptionRow, 0, i+1);
            }

            // For taste properties
            var tasteproperties = searchData.Where(s => s.Kind == CiderTasteSearchMetadata.SelectionKind.TasteProperty).ToList();
            _tastePropSearchTable = new TastePropertyTableForSearchingCider(tasteproperties);
            // Sits directly below the last other-option row.
            this.MainLayout.Children.Add(_tastePropSearchTable, 0, _otherOptions.Count + 1);

            // Re organize the other controls
            Grid.SetRow(SearchBtn, _otherOptions.Count + 2);
            // Moved to match the rows inserted above. See the example at the row insertion.
            Grid.SetRow(SearchBar, _otherOptions.Count + 3);
            Grid.SetRow(EmptyLabel, _otherOptions.Count + 4);
        }

        /// <summary>
        /// Signals a collection change only when the cider's rating state changed while its detail
        /// page was open, so the list redraws it. The tapped cider is then cleared, so the check
        /// runs once per tap.
        /// </summary>
        public void OnAppearing()
        {
            // This refreshes the search page, since a user may have rated something that was in the current result set
            if (_lastTappedCider != null)
            {
                // Refresh the current filtered list if the rating status changed
                if (_filteredCiderList != null && (_lastTappedRatingWasUser != _lastTappedCider.IsRatedByUser))
                    _filteredCiderList.SignalCollectionChanged();

                _lastTappedCider = null;
            }
        }

        /// <summary>
        /// Returns true when the bar is empty and a result list exists. A failure to focus is
        /// swallowed and still returns true.
        /// </summary>
        public bool SetFocusToQueryBox()
        {
            if (string.IsNullOrEmpty(_searchBar.Text) && listView.ItemsSource != null)
            {
                try
                {
                    _searchBar.Focus();
                }
                catch { }
                return true;
            }

            return false;
        }

        public void DismissKeyboard()
        {
            try
            {
                _searchBar.Unfocus();
            }
            catch { }
        }

        /// <summary>
        /// Setting `SelectedItem` to null at the end lets the same row be tapped again. That
        /// setting raises this handler again with a null item, which the first check ignores.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            if (e.SelectedItem is Cider)
            {
                Cider cider = e.SelectedItem as Cider;

                // This refreshes the search page, since a user may have rated something that was in the current result set
                _lastTappedCider = cider;
                _lastTappedRatingWasUser = cider.IsRatedByUser;

                await _enclosingPage.ShowCiderDetailPage(cider);
            }

            listView.SelectedItem = null;
        }

        /// <summary>
        /// The first alert fires only when nothing at all is chosen. With a country or other option
        /// chosen but no taste entries, the second alert fires, so a taste entry is always
        /// required.
        /// </summary>
        private async void SearchTapped(object sender, EventArgs eventArgs)
        {
            string tpQueryStr = _tastePropSearchTable.GetTastePropQueryString();

            if (CountryPicker.SelectedIndex == 0 &&
                string.IsNullOrWhiteSpace(tpQueryStr) &&
                !_otherOptionsPickers.Any(p => { return p.Value.SelectedIndex != 0; })
            )
            {
                await _enclosingPage.DisplayAlert("No Search Entries", "You need to choose at least one option to get a list of cider results", "Ok");

                return;
            }

            if (string.IsNullOrWhiteSpace(tpQueryStr))
            {
                await _enclosingPage.DisplayAlert("No Search Entries", "You need to choose at least one taste option to get a list of cider results", "Ok");

                return;
            }

            StringBuilder urlSearch = new StringBuilder();
            // The country parameter is always written first. `tpQueryStr` is appended at the end
            // with no separator added here.
            urlSearch.Append("?");

            urlSearch.Append(_countryOption.QueryName);
            urlSearch.Append("=");
            // The picker holds country names, so the Id comes from matching that name in
            // `GetCountryList`. A name with no match sends 0, the same value as "No preference".
            if (CountryPicker.SelectedIndex != 0)
            {
                IEnumerable<CountryInfoModel> countries = _data.GetCountryList();
                string selectedCountryName = CountryPicker.SelectedItem as string;
                CountryInfoModel selectedCountry = countries.FirstOrDefault(c => c.Name == selectedCountryName);
                if (selectedCountry != null)
                    urlSearch.Append(selectedCountry.Id);
                else
                    urlSearch.Append(0);
            }
            else // No preference
            {
                urlSearch.Append(0);
            }

            foreach(var op in _otherOptionsPickers)
            {
                // The value sent is the picker index, not its text. For example, choosing the
                // third item sends "&key=2".
                if (op.Value.SelectedIndex != 0)
                {
                    urlSearch.Append("&");
                    urlSearch.Append(op.Key);
                    urlSearch.Append("=");
                    urlSearch.Append(op.Value.SelectedIndex.ToString());
                }
            }

            urlSearch.Append(tpQueryStr);

            // The empty label shows when the response is null or has no ciders.
            bool thereAreCidersFromSearch = await SearchTastePropTap(urlSearch.ToString());

            if (thereAreCidersFromSearch)
                EmptyLabel.IsVisible = false;
            else
                EmptyLabel.IsVisible = true;
        }

        private async Task<bool> SearchTastePropTap(string query)
        {

            _enclosingPage.StartActivityIndicator();

            // The search text is cleared nowhere, so `SetListView` immediately filters the new
            // results with any text still in the bar.
            _ciderList = _filteredCiderList = await _data.GetListOfCiderTastePropertySearch(query);

            _enclosingPage.StopActivityIndicator();

            // so it knows things changed
            listView.ItemsSource = null;

            // `ItemsSource` was nulled just before, so the list rebinds even when the same
            // collection instance comes back.
            SetListView();

            // For Success
            return _filteredCiderList != null && _filteredCiderList.Count() > 0;
        }


        /// <summary>
        /// Does nothing before the first search, so typing into the bar has no effect until results
        /// exist.
        /// </summary>
        private void SetListView()
        {
            lock (_listViewLocker)
            {
                try
                {
                    if (_ciderList == null)
                        return;

                    // Filter for searching
                    string searchText = _searchBar.Text;
                    if (string.IsNullOrWhiteSpace(searchText))
                    {
                        // Return the original list
                        _filteredCiderList = _ciderList;
                        listView.ItemsSource = _filteredCiderList;
                    }
                    else
                    {
                        // `SearchUtils.FilterCiders` narrows the list. The result is copied into a
                        // new collection, so `_ciderList` stays whole for later text changes.
                        IEnumerable<Cider> lambdaFilteredCiders = _ciderList;

                        // Create our filter lambda for applying the search text
                        lambdaFilteredCiders = SearchUtils.FilterCiders(searchText, lambdaFilteredCiders);

                        // Convert the Enumerable to an observable collection and update the listview item source with it
                        listView.ItemsSource = _filteredCiderList = new BaseObservableCollection<Cider>(lambdaFilteredCiders);
                    }
                }
                catch (Exception e)
                {
                    // The exception is reported and not rethrown, so the list keeps whatever it
                    // showed before.
                    _data.ReportException("SearchTastePropertySetListviewFailure", e);
                }
            }
        }
    }
}
