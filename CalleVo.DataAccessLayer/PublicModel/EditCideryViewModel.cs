/*
 * Backs a form for adding a cidery, editing one, or editing only its shipping information. The
 * constructor fills the form from the cidery and its details and sorts the countries by name.
 * Selecting a country loads its states, which switches between a state picker and free-text entry.
 * Shipping choices are per-item view models for US states and for other countries, and their Ships
 * flags start from the details' shipping sets. Setters raise change notifications for the derived
 * Display properties that depend on them, and Cidery.TryInitializeEditModel reads the shipping URL
 * and the Ships flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
   public class EditCideryViewModel : ViewModelBase
   {
      private IDataRepository _data;
      private Cidery _editingCidery;
      private MoreCideryInfoObject _details;
      private string _cideryName;

      // Country List
      private int _selectedCountryIndex = -1;

      // State/Province List
      private StatesInCountryInfoModel.StateInfo[] _stateList;
      private int _selectedStateIndex;

      private string _stateEntryLabel;
      private string _stateEntryText = "";
      private string _cideryCity;
      private string _cideryURL;

      // Operating status
      private bool _cideryHasCeasedProduction;

      /// <summary>
      /// Index 0 is "Unknown" and 1 to 12 are the months, matching CeasedProductionMonth values
      /// where 0 means no month.
      /// </summary>
      public List<string> NoLongerOperatingMonthOptions { get; } = new List<string> { "Unknown", "JAN", "FEB", "MARCH", "APR", "MAY", "JUNE",
         "JULY", "AUG", "SEP", "OCT", "NOV", "DEC" };
      private int _ceasedProductionMonth;
      private string _ceasedProductionYear;

      private bool _displayEditShippingInfoOnly;
      private string _shippingUrl;
      private bool _canShip;

      public EditCideryViewModel(IDataRepository data, MoreCideryInfoObject details, Cidery editingCidery, int countryId, bool displayEditShippingInfoOnly)
      {
         _data = data;
         CideryDetails = details;
         EditingCidery = editingCidery;
         DisplayEditShippingInfoOnly = displayEditShippingInfoOnly;

         // Starts as an empty array so the Display properties and the state lookup below can count
         // it before a country's states are loaded.
         StateList = new StatesInCountryInfoModel.StateInfo[0];
         if (editingCidery != null)
         {
            CideryName = editingCidery.Name;
            CideryCity = editingCidery.City;
         }

         AllCountriesList = data.GetCountryList().OrderBy(c => c.Name).ToArray();
         CountryInfoModel countryInfo = AllCountriesList.FirstOrDefault(c => c.Id == countryId);
         // An unknown countryId falls back to index 0, the first country alphabetically. The
         // selected index starts at -1, so this first assignment always counts as a change and
         // loads the country's states, even for index 0.
         SelectedCountryIndex = countryInfo != null ? Array.IndexOf(AllCountriesList, countryInfo) : 0;

         // Cidery details
         if (details != null)
         {
            CideryURL = details.URL;

            CanShip = details.DisplayShipsToCountryList || details.DisplayShipsToUSStateList;
            ShippingUrl = details.UrlForShippingOrders;

            // Set cidery's status as seen in the app
            CideryHasCeasedProduction = details.NoLongerOperating;
            // The month is 0 ("Unknown") unless the cidery has stopped operating and a month above
            // 0 is stored. The year is text and stays null while the cidery is operating.
            CeasedProductionMonth = details.NoLongerOperating && details.NoLongerOperatingMonth > 0 ? details.NoLongerOperatingMonth : 0;
            CeasedProductionYear = details.NoLongerOperating ? details.NoLongerOperatingYear.ToString() : null;

            // The country selection above may already have filled StateList, and the stored state
            // is matched by name or abbreviation. If the country has no state list, the cidery's
            // state goes into the free-text entry instead.
            if (StateList != null && StateList.Count() > 0)
            {
               StatesInCountryInfoModel.StateInfo stateFromCider = StateList.FirstOrDefault(s => s.Name == details.State || s.Abbrev == details.State);
               if (stateFromCider != null)
                  SelectedStateIndex = Array.IndexOf(StateList, stateFromCider);
            }
            else
               StateEntryText = editingCidery.State;
         }

         // Every US state gets an entry, sorted by abbreviation, with Ships preset when the
         // details' state set contains it. With no details or no set, every flag is off.
         StatesInCountryInfoModel allStates = data.GetStatesForCountry(1); // 1 = United States
         AllUSStatesList = new HashSet<ShipsToStateViewModel>();
         foreach (StatesInCountryInfoModel.StateInfo si in allStates.States.OrderBy(s => s.Abbrev))
         {
            AllUSStatesList.Add(new ShipsToStateViewModel
            {
               Name = si.Name,
               Abbrev = si.Abbrev,
               IsCommonStates = _commonStates.Contains(si.Abbrev),
               Ships = details != null && details.ShipsToUSStates != null && details.ShipsToUSStates.Contains(si.Abbrev)
            });
         }

         AllCountriesThatShip = new HashSet<ShipsToCountryViewModel>();
         foreach (CountryInfoModel ci in AllCountriesList)
         {
            // The United States and, per the inline note, its minor outlying islands are left out.
            // This list therefore covers other countries, while US shipping is chosen per state in
            // AllUSStatesList.
            if (ci.Id == 1 /*United States*/ || ci.Id == 13 /*UNITED STATES MINOR OUTLYING ISLANDS"*/)
               continue;
            AllCountriesThatShip.Add(new ShipsToCountryViewModel
            {
               CountryId = ci.Id,
               Name = ci.Name,
               Ships = details != null && details.ShipsToCountryIds != null && details.ShipsToCountryIds.Contains(ci.Id)
            });
         }

         // The summary texts come from the Ships flags, which raise change notifications only on
         // the individual items, so they are refreshed explicitly here.
         CallPropertyChangedOnShippingPropertiesToDisplay();
      }

      public Cidery EditingCidery
      {
         get => _editingCidery;
         set
         {
            _editingCidery = value;
            OnPropertyChanged(nameof(HeaderText));
            OnPropertyChanged(nameof(DisplayMergeWithLayout));
         }
      }

      public MoreCideryInfoObject CideryDetails
      {
         get => _details;
         set
         {
            _details = value;
            OnPropertyChanged(nameof(HeaderText));
            OnPropertyChanged(nameof(CideryNameEntryEnabled));
         }
      }

      #region Public Properties

      /// <summary>
      /// With no cidery being edited the header is "ADD CIDERY". Otherwise the details choose "EDIT
      /// CIDERY" when the name can be edited, or "SUGGEST CHANGES".
      /// </summary>
      public string HeaderText
      {
         get
         {
            if (_editingCidery == null)
               return "ADD CIDERY";
            else if (_details.UserCanEditCideryName)
               return "EDIT CIDERY";
            else
               return "SUGGEST CHANGES";
         }
      }

      public string CideryName
      {
         get => _cideryName;
         set
         {
            this.SetMonitoredProperty(ref _cideryName, value);
         }
      }

      /// <summary>
      /// Enabled for a new cidery with no details, or when the details allow editing the cidery.
      /// </summary>
      public bool CideryNameEntryEnabled => _details == null || _details.UserCanEditCidery;

      public CountryInfoModel[] AllCountriesList { get; internal set; }

      /// <summary>
      /// Changing the country rebuilds the state list from the repository with an extra "Unknown"
      /// first entry; for example, 50 states give 51 entries. A country with no states gets an
      /// empty list, which switches the form to free-text entry. The label uses the country's own
      /// term, or "State/Province" if none is given.
      /// </summary>
      public int SelectedCountryIndex
      {
         get => _selectedCountryIndex;
         set
         {
            if (_selectedCountryIndex != value)
            {
               _selectedCountryIndex = value;
               OnPropertyChanged(nameof(SelectedCountryIndex));

               var statesForCountryModel = _data.GetStatesForCountry(AllCountriesList[_selectedCountryIndex].Id);
               if (statesForCountryModel != null && statesForCountryModel.States != null && statesForCountryModel.States.Count() > 0)
               {
                  // Add an 'Unknown' state option so people can not choose one
                  StatesInCountryInfoModel.StateInfo[] states = new StatesInCountryInfoModel.StateInfo[statesForCountryModel.States.Count() + 1];
                  states[0] = new StatesInCountryInfoModel.StateInfo() { Name = "Unknown" };
                  Array.Copy(statesForCountryModel.States.ToArray(), 0, states, 1, statesForCountryModel.States.Count());

                  // The index is reset before the new list is published, so a picker bound to both
                  // never sees an index left from the previous country.
                  SelectedStateIndex = 0;
                  StateList = states;
               }
               else
               {
                  // No new states to display, and no user text to worry about
                  StateList = new StatesInCountryInfoModel.StateInfo[0]; 
               }
               StateEntryLabel = statesForCountryModel?.StateTerm == null ? "State/Province" : statesForCountryModel.StateTerm;
            }
         }
      }

      /// <summary>
      /// Setting the list also re-evaluates whether the picker or the free-text entry is shown.
      /// </summary>
      public StatesInCountryInfoModel.StateInfo[] StateList
      {
         get => _stateList;
         set
         {
            _stateList = value;
            OnPropertyChanged(nameof(StateList));
            OnPropertyChanged(nameof(DisplayStatePicker));
            OnPropertyChanged(nameof(DisplayStateEntry));
         }
      }

      public int SelectedStateIndex
      {
         get => _selectedStateIndex;
         set
         {
            this.SetMonitoredProperty(ref _selectedStateIndex, value);
         }
      }

      /// <summary>
      /// Outside shipping-only mode exactly one of the picker and the free-text entry is shown,
      /// depending on whether the country has states. In shipping-only mode neither is shown.
      /// </summary>
      public bool DisplayStatePicker => !DisplayEditShippingInfoOnly && StateList.Count() > 0;
      public bool DisplayStateEntry => !DisplayEditShippingInfoOnly && StateList.Count() == 0;

      public string StateEntryLabel
      {
         get => _stateEntryLabel;
         set
         {
            this.SetMonitoredProperty(ref _stateEntryLabel, value);
         }
      }

      public string StateEntryText
      {
         get => _stateEntryText;
         set
         {
            this.SetMonitoredProperty(ref _stateEntryText, value);
         }
      }

      public string CideryCity
      {
         get => _cideryCity;
         set
         {
            this.SetMonitoredProperty(ref _cideryCity, value);
         }
      }

      public string CideryURL
      {
         get => _cideryURL;
         set
         {
            this.SetMonitoredProperty(ref _cideryURL, value);
         }
      }

      public bool DisplayMergeWithLayout => _editingCidery != null && !DisplayEditShippingInfoOnly;

      /// <summary>
      /// Re-evaluates DisplayCeasedProductionMonthYear only when SetMonitoredProperty reports a
      /// change.
      /// </summary>
      public bool CideryHasCeasedProduction
      {
         get => _cideryHasCeasedProduction;
         set
         {
            if (this.SetMonitoredProperty(ref _cideryHasCeasedProduction, value))
               OnPropertyChanged(nameof(DisplayCeasedProductionMonthYear));
         }
      }

      /// <summary>
      /// The operating-status section shows only when an existing cidery is being edited outside
      /// shipping-only mode. The month and year fields also need ceased production checked.
      /// </summary>
      public bool DisplayCeasedProductionLayout => !DisplayEditShippingInfoOnly && _editingCidery != null;
      public bool DisplayCeasedProductionMonthYear => !DisplayEditShippingInfoOnly && CideryHasCeasedProduction;

      public int CeasedProductionMonth
      {
         get => _ceasedProductionMonth;
         set
         {
            this.SetMonitoredProperty(ref _ceasedProductionMonth, value);
         }
      }

      public string CeasedProductionYear
      {
         get => _ceasedProductionYear;
         set
         {
            this.SetMonitoredProperty(ref _ceasedProductionYear, value);
         }
      }

      /// <summary>
      /// Call this after toggling any Ships flag so the summaries and list visibility follow the
      /// selection.
      /// </summary>
      public void CallPropertyChangedOnShippingPropertiesToDisplay()
      {
         OnPropertyChanged(nameof(DisplayShipsToCountriesList));
         OnPropertyChanged(nameof(ShipsToCountriesTextToDisplay));
         OnPropertyChanged(nameof(DisplayShipsToUSStatesList));
         OnPropertyChanged(nameof(ShipsToUSStatesTextToDisplay));
      }

      /// <summary>
      /// Switching modes re-evaluates the operating-status and merge-layout properties that depend
      /// on it.
      /// </summary>
      public bool DisplayEditShippingInfoOnly
      {
         get => _displayEditShippingInfoOnly;
         set
         {
            if (this.SetMonitoredProperty(ref _displayEditShippingInfoOnly, value))
            {
               OnPropertyChanged(nameof(DisplayCeasedProductionLayout));
               OnPropertyChanged(nameof(DisplayCeasedProductionMonthYear));
               OnPropertyChanged(nameof(DisplayMergeWithLayout));
            }
         }
      }

      public string ShippingUrl
      {
         get => _shippingUrl;
         set
         {
            if (this.SetMonitoredProperty(ref _shippingUrl, value))
            {
               OnPropertyChanged(nameof(ShippingUrl));
            }
         }
      }

      public bool CanShip
      {
         get => _canShip;
         set
         {
            if (this.SetMonitoredProperty(ref _canShip, value))
            {
               OnPropertyChanged(nameof(CanShip));
            }
         }
      }

      /// <summary>
      /// One selectable US state. Its Abbrev goes into the edit model's ShipToState set and into
      /// the summary text.
      /// </summary>
      public class ShipsToStateViewModel : ViewModelBase
      {
         private bool _ships;
         public string Name { get; set; }
         public string Abbrev { get; set; }
         /// <summary>
         /// Set from NetworkConstants.CommonStates by abbreviation.
         /// </summary>
         public bool IsCommonStates { get; set; }
         public bool Ships
         {
            get => _ships;
            set
            {
               if (this.SetMonitoredProperty(ref _ships, value))
                  OnPropertyChanged(nameof(Ships));
            }
         }
      }

      public HashSet<ShipsToStateViewModel> AllUSStatesList { get; internal set; }
      private static readonly List<string> _commonStates = NetworkConstants.CommonStates;

      /// <summary>
      /// The selected states' abbreviations joined with commas, for example "CA, OR", or "none"
      /// when nothing is selected.
      /// </summary>
      public string ShipsToUSStatesTextToDisplay
      {
         get
         {
            var result = string.Join(", ", AllUSStatesList.Where(s => s.Ships).Select(s => s.Abbrev));
            if (string.IsNullOrWhiteSpace(result))
               return "none";
            return result;
         }
      }
      public bool DisplayShipsToUSStatesList => AllUSStatesList.Any(s => s.Ships);

      /// <summary>
      /// One selectable country other than the US. CountryId goes into the edit model's
      /// ShipsToCountry set and Name into the summary text.
      /// </summary>
      public class ShipsToCountryViewModel : ViewModelBase
      {
         private bool _ships;
         public int CountryId { get; set; }
         public string Name { get; set; }
         public bool Ships
         {
            get => _ships;
            set
            {
               if (this.SetMonitoredProperty(ref _ships, value))
                  OnPropertyChanged(nameof(Ships));
            }
         }
      }

      public HashSet<ShipsToCountryViewModel> AllCountriesThatShip { get; internal set; }

      /// <summary>
      /// Works like the state summary but lists country names, or "none".
      /// </summary>
      public string ShipsToCountriesTextToDisplay
      {
         get
         {
            var result = string.Join(", ", AllCountriesThatShip.Where(c => c.Ships).Select(c => c.Name));
            if (string.IsNullOrWhiteSpace(result))
               return "none";
            return result;
         }
      }
      public bool DisplayShipsToCountriesList => AllCountriesThatShip.Any(c => c.Ships);

      #endregion
   }
}
