/*
 * Prepares the choices for searching shipping businesses by state or by country. The constructor
 * loads the states of country id 1 and the country list, preselects entries from the user's
 * location, and picks the starting mode. Both the constructor and the mode setter give the active
 * style to one search tab and the inactive style to the other. The lists and selection indexes are
 * plain properties without change notices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Model
{
    public class SearchShippingBusinessViewModel : ViewModelBase
    {
        public SearchShippingBusinessViewModel(IDataRepository data, LocationAddressModel currentUserLocation, HashSet<int> countriesWithOnlineRetailers, Style activeStyle, Style inactiveStyle )
        {
            _activeStyle = activeStyle;
            _inactiveStyle = inactiveStyle;

            // States are sorted by name, so the selected index below refers to this sorted order.
            USStates = data.GetStatesForCountry(1).States.OrderBy(s => s.Name).ToList();
            if (currentUserLocation != null && currentUserLocation.USState != null)
            {
                // Matching is by abbreviation; a user state not found in the list leaves the index
                // at 0 and the mode on country search.
                var state = USStates.FirstOrDefault(s => s.Abbrev == currentUserLocation.USState.Abbrev);
                if (state != null)
                {
                    SelectedUSStateIndex = USStates.IndexOf(state);
                    IsStateSearchMode = true;
                }
            }

            var countries = data.GetCountryList();
            // A non-empty set of retailer country ids limits the list to those countries. A null
            // or empty set offers every country except ids 1 and 13.
            if (countriesWithOnlineRetailers != null && countriesWithOnlineRetailers.Any())
                Countries = countries.Where(c => countriesWithOnlineRetailers.Contains(c.Id)).OrderBy(c => c.Name).ToList();
            else
                Countries = countries.Where(c => c.Id != 1 && c.Id != 13).OrderBy(c => c.Name).ToList();

            // A user in country 1 gets no country preselection, and an unmatched country leaves
            // the index at 0.
            if (currentUserLocation != null && currentUserLocation.Country != null && currentUserLocation.Country.Id != 1)
            {
                var country = Countries.FirstOrDefault(c => c.Id == currentUserLocation.Country.Id);
                if (country != null)
                    SelectedCountryIndex = Countries.IndexOf(country);
            }

            // Needed when state mode stays at its false default, because the setter then never
            // runs and both styles would stay null.
            if (IsStateSearchMode)
            {
                SearchByStateStyle = _activeStyle;
                SearchByCountryStyle = _inactiveStyle;
            }
            else
            {
                SearchByStateStyle = _inactiveStyle;
                SearchByCountryStyle = _activeStyle;
            }

            // The parameter must read exactly "true" after ToString to select state search; any
            // other value selects country search.
            ToggleSearchMode = new Command((value) => IsStateSearchMode = value.ToString() == "true");
        }

        public List<Cidery> AllCideries { get; set; }
        public List<Cidery> FilteredCideries { get; set; }

        public List<StatesInCountryInfoModel.StateInfo> USStates { get; set; }
        public int SelectedUSStateIndex { get; set; }

        public List<CountryInfoModel> Countries { get; set; }
        public int SelectedCountryIndex { get; set; }

        private bool _isStateSearchMode = false;
        public bool IsStateSearchMode
        {
            get => _isStateSearchMode;
            set
            {
                if (SetMonitoredProperty(ref _isStateSearchMode, value))
                {
                    if (_isStateSearchMode)
                    {
                        SearchByStateStyle = _activeStyle;
                        SearchByCountryStyle = _inactiveStyle;
                    }
                    else
                    {
                        SearchByStateStyle = _inactiveStyle;
                        SearchByCountryStyle = _activeStyle;
                    }
                }
            }
        }

        public ICommand ToggleSearchMode { get; set; }

        Style _searchByCountryStyle;
        public Style SearchByCountryStyle
        {
            get => _searchByCountryStyle;
            set
            {
                SetMonitoredProperty(ref _searchByCountryStyle, value);
            }
        }
        Style _searchByStateStyle;
        public Style SearchByStateStyle
        {
            get => _searchByStateStyle;
            set
            {
                SetMonitoredProperty(ref _searchByStateStyle, value);
            }
        }

        Style _activeStyle;
        Style _inactiveStyle;
    }
}
