/*
 * Lets the user pick which countries ship, working against one of two view models. Either
 * constructor uses that view model's country set as both the full list and the displayed list,
 * then hooks up the search box. Typing swaps in a filtered set, the row handler flips an item's
 * Ships flag in place, and saving raises property-changed on whichever view model was given before
 * closing the modal page.
 */
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Collections.Generic;

namespace CalleVo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickCountriesView : ContentView
    {
        private PickCountriesPage _page;
        private EditCideryViewModel _editCideryViewModel;
        private AddShippingBusinessViewModel _shippingBusinessViewModel;
        private HashSet<EditCideryViewModel.ShipsToCountryViewModel> _displayedCountryList;
        private HashSet<EditCideryViewModel.ShipsToCountryViewModel> _allCountries;
        /// <summary>
        /// Taken with a zero timeout in the text handler, so a change arriving while a filter is
        /// still being built is dropped rather than queued.
        /// </summary>
        private SemaphoreSlim _searchEntryLock = new SemaphoreSlim(1);

        public PickCountriesView(PickCountriesPage page, EditCideryViewModel editCideryViewModel)
        {
            _editCideryViewModel = editCideryViewModel;
            this._page = page;
            InitializeComponent();
            // Filtered sets hold these same item objects, so toggling a row while filtered still
            // changes the view model's own items.
            _displayedCountryList = _allCountries = editCideryViewModel.AllCountriesThatShip;
            CountryList.ItemsSource = _displayedCountryList;
            SearchEntry.TextChanged += SearchEntry_TextChanged;
        }

        public PickCountriesView(PickCountriesPage page, AddShippingBusinessViewModel shippingBusinessViewModel)
        {
            _shippingBusinessViewModel = shippingBusinessViewModel;
            this._page = page;
            InitializeComponent();
            Header.Text = "WHICH COUNTRIES CAN THIS BUSINESS SHIP TO ?";
            _displayedCountryList = _allCountries = shippingBusinessViewModel.AllCountriesThatShip;
            CountryList.ItemsSource = _displayedCountryList;
            SearchEntry.TextChanged += SearchEntry_TextChanged;
        }

        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_searchEntryLock.Wait(0))
                return;

            var searchTerm = SearchEntry.Text.ToLower();

            // A blank term restores the full set; otherwise, for example, "ger" keeps "Germany"
            // and "Niger", while the length check drops names shorter than the term.
            if (String.IsNullOrWhiteSpace(searchTerm))
                _displayedCountryList = _allCountries;
            else
                _displayedCountryList = new HashSet<EditCideryViewModel.ShipsToCountryViewModel>(
                _allCountries.Where(c => c.Name.Length >= searchTerm.Length &&
                (String.Equals(c.Name, searchTerm, StringComparison.CurrentCultureIgnoreCase) || c.Name.ToLower().Contains(searchTerm))
                ));

            CountryList.ItemsSource = _displayedCountryList;
            _searchEntryLock.Release();
        }

        void CountryList_Selected(object sender, EventArgs e)
        {
            // Expects the sender to be a StackLayout whose BindingContext is a country item.
            var box = (sender as StackLayout).BindingContext as EditCideryViewModel.ShipsToCountryViewModel;
            box.Ships = !box.Ships;
        }

        private async void SaveBtn_Clicked(object sender, EventArgs e)
        {
            // Only one of the two view model fields is set, depending on which constructor ran.
            if (_editCideryViewModel != null)
            {
                _editCideryViewModel.CallPropertyChangedOnShippingPropertiesToDisplay();
            }
            else
            {
                _shippingBusinessViewModel.CallPropertyChangedOnShippingPropertiesToDisplay();
            }

            await _page.Navigation.PopModalAsync();
        }
    }
}
