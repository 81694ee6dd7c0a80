/*
 * Wraps a cidery list entry, its country and its lazily loaded details as one bindable object, and
 * validates cidery edits. The object subscribes to the list entry and to the details. Their
 * changes come out here as change notifications, with detail changes prefixed "Details.". City,
 * state or country changes also clear the cached AddressString. The cider list, image and
 * add-cider operations fetch details from the repository first when none are loaded.
 * TryInitializeEditModel compares form input with an existing cidery and fills an edit model with
 * only the fields that differ, returning an error message or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
   /// <summary>
   /// Orders by name and then by id, and uses CideryId as its cache key through ICachedListElem.
   /// </summary>
   public class Cidery : ViewModelBase, IComparable, ICachedListElem
   {
      private IDataRepository _repo;
      private MoreCideryInfoObject _details;
      private CideryListEntryModel _listEntryModel;
      private string _addressString;
      /// <summary>
      /// Assigning through BasicInfo rather than the field attaches the change handlers to the list
      /// entry.
      /// </summary>
      public Cidery(IDataRepository repo, CideryListEntryModel model, CountryInfoModel country)
      {
         _repo = repo;
         BasicInfo = model;
         Country = country;
         Ciders = new SortedObservableSet<Cider>();
      }

      /// <summary>
      /// Going through the Details setter also unsubscribes from the old details, and the next
      /// GetDetailsAsync call fetches them again.
      /// </summary>
      public void ClearCachedDetails()
      {
         Details = null;
      }

      public void Update(CideryListEntryModel basicInfo, CountryInfoModel country, MoreCideryInfoObject details)
      {
         // Country is set before CountryId changes, so when the list entry raises CountryId the
         // rebuilt AddressString already uses the new country abbreviation.
         Country = country;

         // Values are copied onto the existing list entry instead of replacing it, so its
         // subscriptions stay in place and each change is forwarded.
         BasicInfo.Name = basicInfo.Name;
         BasicInfo.City = basicInfo.City;
         BasicInfo.State = basicInfo.State;
         BasicInfo.CountryId = country.Id;

         // If either side is null the reference is replaced; otherwise the existing details object
         // is updated in place and keeps its subscription.
         if (Details == null || details == null)
            Details = details;
         else
         {
            Details.Update(details);
            // PropertyChangedHandler doesn't know to callback for complex internal member properties (like MoreCideryInfoObject members)
            // so we have to manually update here
            PropertyChangedHandler(nameof(Details));
         }
      }

      public void Update(CideryListEntryModel basicInfo, CountryInfoModel country)
      {
         Country = country;
         BasicInfo.Name = basicInfo.Name;
         BasicInfo.City = basicInfo.City;
         BasicInfo.State = basicInfo.State;
         BasicInfo.CountryId = country.Id;
      }

      public MoreCideryInfoObject Details
      {
         get => _details;
         set
         {
            // Both checks skip when the same object is assigned again, so a handler is never
            // removed from, or added twice to, the current details.
            if (_details != null && _details != value)
               _details.PropertyChanged -= DetailsPropertyChangedHandler;
            if (value != null && _details != value)
               value.PropertyChanged += DetailsPropertyChangedHandler;
            _details = value;
            PropertyChangedHandler(nameof(Details));
         }
      }

      /// <summary>
      /// Forwards an inner change under a dotted name; for example, a LogoURL change is raised as
      /// "Details.LogoURL".
      /// </summary>
      private void DetailsPropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs args)
      {
         OnPropertyChanged("Details." + args.PropertyName);
      }

      private CideryListEntryModel BasicInfo
      {
         get => _listEntryModel;
         set
         {
            if (_listEntryModel != null && _listEntryModel != value)
            {
               _listEntryModel.PropertyChanged -= MonitorAddressPropertyChanges;
               _listEntryModel.PropertyChanged -= PropertyChangedHandler;
            }
            // This compares against the getter, which still returns the old entry here. On the
            // constructor's first assignment the old value is null, so the handlers are attached.
            if (value != null && BasicInfo != value)
            {
               value.PropertyChanged += PropertyChangedHandler;
               value.PropertyChanged += MonitorAddressPropertyChanges;
            }

            _listEntryModel = value;
         }
      }

      /// <summary>
      /// Depends on the list entry raising the names "City", "State" and "CountryId". Clearing the
      /// cache makes the next AddressString read rebuild it.
      /// </summary>
      protected void MonitorAddressPropertyChanges(object sender, System.ComponentModel.PropertyChangedEventArgs args)
      {
         if (args.PropertyName == nameof(City) || args.PropertyName == nameof(State) || args.PropertyName == nameof(CountryId))
         {
            _addressString = null;
            OnPropertyChanged(nameof(AddressString));
         }
      }

      public SortedObservableSet<Cider> Ciders { get; set; }

      public int CideryId => BasicInfo.CideryId;
      public int CountryId => BasicInfo.CountryId;
      public CountryInfoModel Country { get; private set; }
      public string Name => BasicInfo.Name;
      public string City => BasicInfo.City;
      public string State => BasicInfo.State;
      public string CountryAbbrev => Country.Abbrev;
      /// <summary>
      /// Reads the details field directly, so details must be loaded; ImageAsync loads them before
      /// reading it.
      /// </summary>
      public string LogoUrl => _details.LogoURL;
      public string AddressString
      {
         get
         {
            if (_addressString == null)
               _addressString = GetAddressString();
            return _addressString;
         }
      }
      int ICachedListElem.Id => BasicInfo.CideryId;

      /// <summary>
      /// Joins the non-empty parts with ", ". For example, City "Portland", an empty State and
      /// abbreviation "US" give "Portland, US"; if all parts are empty the result is "".
      /// </summary>
      public string GetAddressString()
      {
         string addr = "";

         if (!string.IsNullOrEmpty(City))
            addr += City;
         if (!string.IsNullOrEmpty(State))
         {
            if (addr.Length > 0)
               addr += ", ";
            addr += State;
         }
         if (!string.IsNullOrEmpty(CountryAbbrev))
         {
            if (addr.Length > 0)
               addr += ", ";
            addr += CountryAbbrev;
         }

         return addr;
      }

      /// <summary>
      /// The label goes to the repository call together with the cidery id. A forced reload
      /// replaces the details even when they are already loaded.
      /// </summary>
      public async Task<MoreCideryInfoObject> GetDetailsAsync(string fromInfoString, bool forceReload = false)
      {
         if (_details == null || forceReload)
            Details = await _repo.GetMoreCideryDetails(fromInfoString, CideryId).ConfigureAwait(continueOnCapturedContext: false);
         return _details;
      }

      /// <summary>
      /// Ciders is cleared and refilled in place rather than replaced, so anything bound to that
      /// collection sees the new contents.
      /// </summary>
      public async Task<IObservableCollection<Cider>> GetCiderListAsync(bool forceReload = false)
      {
         await GetDetailsAsync("GetCiderListAsyncMethod", forceReload).ConfigureAwait(continueOnCapturedContext: false);
         IObservableCollection<Cider> ciderList = await _repo.ToCiderList(_details.Ciders).ConfigureAwait(continueOnCapturedContext: false);

         Ciders.Clear();
         foreach (Cider c in ciderList)
         {
            Ciders.Add(c);
         }
         return Ciders;
      }

      public async Task<CEStatus<Cider>> AddCider(EditCiderModel model)
      {
         if (_details == null)
            await GetDetailsAsync("AddCiderMethod", forceReload: false).ConfigureAwait(continueOnCapturedContext: false);
         CEStatus<Cider> result = await _repo.AddCider(this, _details, model).ConfigureAwait(continueOnCapturedContext: false);
         if (!result.Succeeded)
            return new CEStatus<Cider>()
            {
               Succeeded = false,
               ErrorCode = result.ErrorCode,
               ErrorMessage = result.ErrorMessage,
               Ex = result.Ex
            };
         // Refreshes Ciders from the current details without forcing a new details fetch.
         await GetCiderListAsync(false);

         CEStatus<Cider> returnStatus = new CEStatus<Cider>();
         returnStatus.Succeeded = true;
         returnStatus.Result = result.Result;

         return returnStatus;
      }

      public async Task<string> ImageAsync()
      {
         if (_details == null)
            await GetDetailsAsync("ImageAsyncMethod", forceReload: false).ConfigureAwait(continueOnCapturedContext: false);

         string imageUrl = null;

         if (!string.IsNullOrWhiteSpace(LogoUrl))
            imageUrl = LogoUrl;

         return imageUrl;
      }

      /// <summary>
      /// Equal names fall back to the id, so two cideries with the same name still have a fixed
      /// order. An argument that is not a Cidery is compared with the name directly.
      /// </summary>
      public int CompareTo(object obj)
      {
         if (obj is Cidery b)
         {
            int cmp = Name.CompareTo(b.Name);
            if (cmp != 0)
               return cmp;
            return CideryId.CompareTo(b.CideryId);
         }
         else
            return Name.CompareTo(obj);
      }

      /// <summary>
      /// Returns the message of the first failed check, or null once the model is filled. A field
      /// gets a value and its Edit flag only when there is no existing cidery or the value differs;
      /// unchanged fields are left null. Existing details are loaded first so the comparisons below
      /// have values to read.
      /// </summary>
      public static async Task<string> TryInitializeEditModel(EditCideryModel model, string name, string city, string state, int countryId, string url,
         bool ceasedProduction, int ceasedProductionMonth, string ceasedProductionYear, EditCideryViewModel editCideryShippingInfo, Cidery existing = null)
      {
         if (existing != null && existing._details == null)
            await existing.GetDetailsAsync("TryInitializeEditModelMethod", forceReload: false).ConfigureAwait(continueOnCapturedContext: false);

         if (string.IsNullOrWhiteSpace(name))
            return "You must enter a cidery name";

         // The trimmed name must be shorter than 100 characters; a name of 100 or more is
         // rejected.
         var cideryName = name.Trim();
         if (cideryName.Length >= 100)
            return "The cidery name you entered is too long. The maximum length is 100 characters.";

         model.URL = null;
         if (!string.IsNullOrWhiteSpace(url))
         {
            model.URL = url.Trim();
            if (model.URL.Length >= 100)
               return "The URL you entered is too long. The maximum length is 100 characters.";
            model.URL = StringUtils.GetValidUrlFromString(model.URL);
            if (model.URL == null)
               return "The cidery website is not a valid URL.";
         }
         if (existing == null || existing._details.URL != model.URL)
            model.EditURL = true;
         else
            model.URL = null;    // Don't change it, it's the same

         model.City = null;
         if (city != null)
         {
            model.City = city.Trim();
            if (model.City.Length >= 50)
               return "The City name you entered is too long. The maximum length is 50 characters.";
         }
         // If the city equals the stored one, City is set back to null so no change is sent.
         if (existing == null || existing._details.City != model.City)
            model.EditCity = true;
         else
            model.City = null;

         model.State = null;
         if (!string.IsNullOrWhiteSpace(state))
         {
            model.State = state.Trim();
            if (model.State.Length >= 50)
               return "The Province/State name you entered is too long. The maximum length is 50 characters.";
         }
         // Matching either the stored state name or its abbreviation counts as unchanged. For
         // example, details "Oregon"/"OR" with input "OR" leave State null and EditState unset.
         if (existing == null || (existing._details.State != model.State && existing._details.StateAbbrev != model.State))
            model.EditState = true;
         else
            model.State = null;

         if (existing == null || existing.Name != cideryName)
         {
            model.Name = cideryName;
            model.EditName = true;
         }

         // Country has no Edit flag; CountryId is set only for a new cidery or a different
         // country.
         if (existing == null || countryId != existing.CountryId)
            model.CountryId = countryId;

         if (existing == null || existing._details.NoLongerOperating != ceasedProduction)
         {
            model.EditOperatingStatus = true;
            model.NoLongerOperating = ceasedProduction;
         }
         // An empty year stays 0. Otherwise the year must parse and fall within DateTime's year
         // range, 1 to 9999. A year or month that differs from the stored one also marks the
         // operating status as edited.
         if (ceasedProduction)
         {
            int ceasedProductionYearAsInt = 0;
            if (!string.IsNullOrWhiteSpace(ceasedProductionYear))
            {
               if (!int.TryParse(ceasedProductionYear.Trim(), out ceasedProductionYearAsInt)
                  || ceasedProductionYearAsInt > DateTime.MaxValue.Year || ceasedProductionYearAsInt < DateTime.MinValue.Year)
                  return "Please enter a valid ceased production year";
            }
            if (existing == null || existing._details.NoLongerOperatingYear != ceasedProductionYearAsInt)
               model.EditOperatingStatus = true;
            if (existing == null || existing._details.NoLongerOperatingMonth != ceasedProductionMonth)
               model.EditOperatingStatus = true;
            model.NoLongerOperating = true;
            model.NoLongerOperatingYear = ceasedProductionYearAsInt;
            model.NoLongerOperatingMonth = ceasedProductionMonth;
         }

         model.OnlineOrderUrl = editCideryShippingInfo.ShippingUrl;
         // Collects only entries whose Ships flag is on, by state abbreviation and by country id.
         model.ShipToState = new HashSet<string>(editCideryShippingInfo.AllUSStatesList.Where(s => s.Ships).Select(s => s.Abbrev));
         model.ShipsToCountry = new HashSet<int>(editCideryShippingInfo.AllCountriesThatShip.Where(c => c.Ships).Select(s => s.CountryId));
         model.CanShip = model.ShipToState.Count() > 0 || model.ShipsToCountry.Count > 0;

         // Without an existing cidery the comparison uses empty sets. SetEquals ignores order, so
         // only a change in membership or in the order URL marks shipping as edited.
         HashSet<string> existingShipsToUSStates = existing?._details.ShipsToUSStates ?? new HashSet<string>();
         HashSet<int> existingShipsToCountries = existing?._details.ShipsToCountryIds ?? new HashSet<int>();
         if (existing == null ||
            (existing._details.UrlForShippingOrders != model.OnlineOrderUrl ||
            !existingShipsToUSStates.SetEquals(model.ShipToState) ||
            !existingShipsToCountries.SetEquals(model.ShipsToCountry)))
         {
            model.EditShippingInfo = true;
         }

         return null;
      }
   }

   public class Coordinates
   {
      public double Latitude { get; set; }
      public double Longitude { get; set; }
   }
}
