/*
 * Backs a form for adding or editing an online retailer's name, website and shipping details, and
 * turns what was entered into an OnlineRetailerEditApiModel. Both constructors load the states of
 * country id 1 into AllUSStatesList and the other countries, except ids 1 and 13, into
 * AllCountriesThatShip. Each entry carries a Ships flag, and the editing constructor also
 * pre-fills the fields and flags from an existing Location. The display properties summarize the
 * ticked flags. CreateAddModel or CreateEditModel then validates the name and website and collects
 * the ticked abbreviations and ids into sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Data;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class AddShippingBusinessViewModel : ViewModelBase
    {
        /// <summary>
        /// Builds an empty form. Every Ships flag starts false, states are ordered by abbreviation
        /// and countries by name, and Website keeps its field default.
        /// </summary>
        public AddShippingBusinessViewModel(IDataRepository data)
        {
            StatesInCountryInfoModel states = data.GetStatesForCountry(1);
            AllUSStatesList = new HashSet<EditCideryViewModel.ShipsToStateViewModel>();
            foreach (var state in states.States.OrderBy(s => s.Abbrev))
            {
                AllUSStatesList.Add(new EditCideryViewModel.ShipsToStateViewModel()
                {
                    Name = state.Name,
                    Abbrev = state.Abbrev,
                    IsCommonStates = _commonStates.Contains(state.Abbrev)
                });
            }

            var countries = data.GetCountryList().OrderBy(c => c.Name).ToArray();

            AllCountriesThatShip = new HashSet<EditCideryViewModel.ShipsToCountryViewModel>();
            foreach (var country in countries)
            {
                // Ids 1 and 13 are left out of the country choices; id 1 is also the country whose
                // states fill AllUSStatesList.
                if (country.Id == 1 || country.Id == 13)
                    continue;

                AllCountriesThatShip.Add(new EditCideryViewModel.ShipsToCountryViewModel()
                {
                    CountryId = country.Id,
                    Name = country.Name
                });
            }

            // Raised only after both lists exist, so bound views read the four derived properties
            // from filled lists.
            CallPropertyChangedOnShippingPropertiesToDisplay();
        }

        public AddShippingBusinessViewModel(IDataRepository data, Location existingOnlineRetailer, bool editShippingInfoOnly)
        {
            BusinessName = existingOnlineRetailer.Name;
            Website = existingOnlineRetailer.Website;
            UsesShippingService = existingOnlineRetailer.UsesShippingService;
            DeliversLocally = existingOnlineRetailer.LocalDelivery;
            EditShippingInfoOnly = editShippingInfoOnly;

            StatesInCountryInfoModel states = data.GetStatesForCountry(1);
            AllUSStatesList = new HashSet<EditCideryViewModel.ShipsToStateViewModel>();
            foreach (var state in states.States.OrderBy(s => s.Abbrev))
            {
                AllUSStatesList.Add(new EditCideryViewModel.ShipsToStateViewModel()
                {
                    Name = state.Name,
                    Abbrev = state.Abbrev,
                    IsCommonStates = _commonStates.Contains(state.Abbrev),
                    Ships = (existingOnlineRetailer.ShipToState == null) ? false : existingOnlineRetailer.ShipToState.Contains(state.Abbrev)
                });
            }

            var countries = data.GetCountryList().OrderBy(c => c.Name).ToArray();

            AllCountriesThatShip = new HashSet<EditCideryViewModel.ShipsToCountryViewModel>();
            foreach (var country in countries)
            {
                if (country.Id == 1 || country.Id == 13)
                    continue;

                AllCountriesThatShip.Add(new EditCideryViewModel.ShipsToCountryViewModel()
                {
                    CountryId = country.Id,
                    Name = country.Name,
                    Ships = (existingOnlineRetailer.ShipsToCountry == null) ? false : existingOnlineRetailer.ShipsToCountry.Contains(country.Id)
                });
            }

            CallPropertyChangedOnShippingPropertiesToDisplay();
        }

        public bool EditShippingInfoOnly
        {
            get { return _editShippingInfoOnly; }
            set { SetMonitoredProperty(ref _editShippingInfoOnly, value); }
        }
        bool _editShippingInfoOnly;

        public string BusinessName
        {
            get { return _businessName; }
            set { SetMonitoredProperty(ref _businessName, value); }
        }
        string _businessName;

        public string Website
        {
            get { return _website; }
            set
            {
                if (_website != value)
                {
                    if (value == null || value.Length < 8)
                        value = "https://";
                    SetMonitoredProperty(ref _website, value);
                }
            }
        }
        string _website = "https://";

        public bool UsesShippingService
        {
            get { return _usesShippingService; }
            set { SetMonitoredProperty(ref _usesShippingService, value); }
        }
        bool _usesShippingService;

        public bool DeliversLocally
        {
            get { return _deliversLocally; }
            set { SetMonitoredProperty(ref _deliversLocally, value); }
        }
        bool _deliversLocally;

        /// <summary>
        /// The four properties named here are computed from the Ships flags and have no setters, so
        /// this class raises no notification for them otherwise. Call it after changing any Ships
        /// flag so bound views refresh.
        /// </summary>
        public void CallPropertyChangedOnShippingPropertiesToDisplay()
        {
            OnPropertyChanged("DisplayShipsToCountriesList");
            OnPropertyChanged("ShipsToCountriesTextToDisplay");
            OnPropertyChanged("DisplayShipsToUSStatesList");
            OnPropertyChanged("ShipsToUSStatesTextToDisplay");
        }

        public HashSet<EditCideryViewModel.ShipsToCountryViewModel> AllCountriesThatShip { get; internal set; }

        public string ShipsToCountriesTextToDisplay
        {
            get
            {
                // Joins the names of countries whose Ships flag is set, in the set's enumeration
                // order, e.g. "A, B". When nothing is ticked the join is empty and "none" is shown
                // instead.
                string val = string.Join(", ", AllCountriesThatShip.Where(c => c.Ships).Select(c => c.Name));
                if (string.IsNullOrWhiteSpace(val))
                    val = "none";
                return val;
            }
        }

        public bool DisplayShipsToCountriesList
        {
            get
            {
                return AllCountriesThatShip.Any(c => c.Ships);
            }
        }

        /// <summary>
        /// Abbreviations in this list set IsCommonStates on the matching state entries in both
        /// constructors.
        /// </summary>
        static readonly List<string> _commonStates = NetworkConstants.CommonStates;

        public HashSet<EditCideryViewModel.ShipsToStateViewModel> AllUSStatesList { get; internal set; }

        public string ShipsToUSStatesTextToDisplay
        {
            get
            {
                // Works like the country text but joins abbreviations, e.g. ticked CA and OR give
                // "CA, OR".
                string val = string.Join(", ", AllUSStatesList.Where(s => s.Ships).Select(s => s.Abbrev));
                if (string.IsNullOrWhiteSpace(val))
                    return "none";
                return val;
            }
        }
        public bool DisplayShipsToUSStatesList
        {
            get
            {
                return AllUSStatesList.Any(s => s.Ships);
            }
        }

        /// <summary>
        /// Checks run in order: name, then website presence, then website form. The first failure
        /// returns null with its message in errMsg, and on success errMsg stays null. The website
        /// must parse as an absolute URI with scheme https, so a plain http address or one without
        /// a scheme is rejected.
        /// </summary>
        public OnlineRetailerEditApiModel CreateAddModel(out string errMsg)
        {
            errMsg = null;
            if (string.IsNullOrWhiteSpace(BusinessName))
            {
                errMsg = "Retailer name cannot be empty";
                return null;
            }
            if (string.IsNullOrWhiteSpace(Website))
            {
                errMsg = "Retailer Website cannot be empty";
                return null;
            }
            Uri websiteUri;
            if (!Uri.TryCreate(Website, UriKind.Absolute, out websiteUri) || websiteUri.Scheme != "https")
            {
                errMsg = "Please enter a valid URL for the Website entry";
                return null;
            }

            // Only ticked entries go into the sets; an empty selection yields empty sets, not
            // null.
            return new OnlineRetailerEditApiModel()
            {
                Name = BusinessName,
                Website = Website,
                LocalDelivery = DeliversLocally,
                UsesShippingService = UsesShippingService,
                ShipToState = new HashSet<string>(AllUSStatesList.Where(s => s.Ships).Select(s => s.Abbrev)),
                ShipsToCountry = new HashSet<int>(AllCountriesThatShip.Where(c => c.Ships).Select(c => c.CountryId)),
            };
        }

        /// <summary>
        /// Runs the same three checks as CreateAddModel, then adds change flags that compare the
        /// form with existingRetailer. ChangeName and ChangeWebsite use ordinal string inequality,
        /// so a difference only in letter case still counts as a change.
        /// </summary>
        public OnlineRetailerEditApiModel CreateEditModel(Location existingRetailer, out string errMsg)
        {
            errMsg = null;
            if (string.IsNullOrWhiteSpace(BusinessName))
            {
                errMsg = "Retailer name cannot be empty";
                return null;
            }
            if (string.IsNullOrWhiteSpace(Website))
            {
                errMsg = "Retailer Website cannot be empty";
                return null;
            }
            Uri websiteUri;
            if (!Uri.TryCreate(Website, UriKind.Absolute, out websiteUri) || websiteUri.Scheme != "https")
            {
                errMsg = "Please enter a valid URL for the Website entry";
                return null;
            }

            var retVal = new OnlineRetailerEditApiModel()
            {
                Name = BusinessName,
                ChangeName = BusinessName != existingRetailer.Name,
                Website = Website,
                ChangeWebsite = Website != existingRetailer.Website,
                LocalDelivery = DeliversLocally,
                UsesShippingService = UsesShippingService,
                ShipToState = new HashSet<string>(AllUSStatesList.Where(s => s.Ships).Select(s => s.Abbrev)),
                ShipsToCountry = new HashSet<int>(AllCountriesThatShip.Where(c => c.Ships).Select(c => c.CountryId)),
            };

            // Shipping counts as changed when either boolean differs, or when the state set or the
            // country set differs. For each set, null and empty are treated as equal, so a stored
            // null against a new empty set is no change. Otherwise a null stored set, or contents
            // that differ regardless of order, is a change. For example, stored {"CA"} against new
            // {"CA"} is no change, while stored null against new {"CA"} is one. The retVal sets
            // are always new HashSets here, so their null checks never match.
            retVal.ChangeShippingInfo =
                retVal.LocalDelivery != existingRetailer.LocalDelivery ||
                retVal.UsesShippingService != existingRetailer.UsesShippingService ||
                (!((existingRetailer.ShipToState == null || existingRetailer.ShipToState.Count() == 0) &&
                   (retVal.ShipToState == null || retVal.ShipToState.Count() == 0)) &&
                  (existingRetailer.ShipToState == null || retVal.ShipToState == null ||
                   !retVal.ShipToState.SetEquals(existingRetailer.ShipToState))) ||
                (!((existingRetailer.ShipsToCountry == null || existingRetailer.ShipsToCountry.Count() == 0) &&
                   (retVal.ShipsToCountry == null || retVal.ShipsToCountry.Count() == 0)) &&
                  (existingRetailer.ShipsToCountry == null || retVal.ShipsToCountry == null ||
                   !retVal.ShipsToCountry.SetEquals(existingRetailer.ShipsToCountry)));

            return retVal;
        }
    }
}
