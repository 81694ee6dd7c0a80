/*
 * Extends the base location with check-in identifiers, shipping reach, coordinates, tasting-room
 * links and display-ready derived properties. Setters for the source values raise change
 * notifications for each derived property that reads them, so bound views refresh formatted text
 * and visibility flags together. Two derived strings, the full address and the tasting-room
 * sentence, are built lazily and cached in fields. The tasting-room cache is cleared whenever its
 * cidery list is replaced. Besides its public setter, FullName is assigned only by SetFullName.
 */
using System.Collections.Generic;
using System.Linq;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class Location : LocationBaseModel, ILocationCheckIn
    {
        private bool _isOnline;
        private IEnumerable<string> _shipsToUSStates;
        private List<string> _shipsToCountryNameList;
        private List<int> _cideriesSeenHere;
        private List<Cidery> _tastingRoomForCideryObject;
        private string _locationIsTastingRoomTextToDisplay;
        private string _fullAddress;

        public int RetailPlaceId { get; set; }

        public string LocId { get; set; }

        /// <summary>
        /// CheckinLocId and CheckinLocKind expose LocId and LocKind under the names the check-in
        /// interface uses. They read through on each call, so changes to the source show
        /// immediately.
        /// </summary>
        public string CheckinLocId
        {
            get
            {
                return LocId;
            }
        }
        public string LocKind { get; set; }

        public string CheckinLocKind => LocKind;

        public bool IsOnline
        {
            get => _isOnline;
            set
            {
                // Online locations hide the street address, so changing this also notifies
                // DisplayFullAddress.
                SetMonitoredProperty(ref _isOnline, value);
                OnPropertyChanged(nameof(DisplayFullAddress));
            }
        }
        public bool LocalDelivery { get; set; }

        public bool UsesShippingService { get; set; }
        public IEnumerable<int> ShipsToCountry { get; set; }
        public IEnumerable<string> ShipToState
        {
            get => _shipsToUSStates;
            // Replacing the list notifies the sorted text, the visibility flag and the count.
            // Changing the assigned sequence in place raises nothing.
            set
            {
                _shipsToUSStates = value;
                OnPropertyChanged(nameof(ShipsToUSStatesTextToDisplay));
                OnPropertyChanged(nameof(DisplayShipsToUSStateList));
                OnPropertyChanged(nameof(ShipsToStateCount));
            }
        }


        public string ShipsToUSStatesTextToDisplay
        {
            get
            {
                // Null or empty gives an empty string. Otherwise the names are sorted with the
                // default string ordering and joined, so {"OR", "CA"} becomes "CA, OR".
                if (ShipToState == null || ShipToState.Count()==0) return "";
                return string.Join(", ", ShipToState.OrderBy(s => s));
            }

        }


        public string ShipsToStateCount
        {
            get
            {
                // A null list reads as "0"; otherwise the count is returned as text.
                return ShipToState != null ? ShipToState.Count().ToString() : "0";
            }
        }

        public bool DisplayShipsToUSStateList
        {
            get
            {
                return (ShipToState != null && ShipToState.Count() > 0);
            }
        }

        public List<string> ShipsToCountryNameList
        {
            get => _shipsToCountryNameList;
            set
            {
                // Same notification pattern as ShipToState, applied to the country names.
                _shipsToCountryNameList = value;
                OnPropertyChanged(nameof(ShipsToCountriesTextToDisplay));
                OnPropertyChanged(nameof(DisplayShipsToCountryList));
            }
        }


        public string ShipsToCountriesTextToDisplay
        {
            get
            {
                if (ShipsToCountryNameList == null || ShipsToCountryNameList.Count == 0) return "";
                return string.Join(", ", ShipsToCountryNameList.OrderBy(c => c));
            }

        }

        public bool DisplayShipsToCountryList
        {
            get
            {
                return (ShipsToCountryNameList != null && ShipsToCountryNameList.Count > 0);
            }
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public List<int> CideriesSeenHere
        {
            get => _cideriesSeenHere;
            set
            {
                // HasCideries depends on this list, so it is notified alongside it.
                SetMonitoredProperty(ref _cideriesSeenHere, value);
                OnPropertyChanged(nameof(HasCideries));
            }
        }
        public bool HasCideries
        {
            get { return CideriesSeenHere != null && CideriesSeenHere.Count > 0; }
        }
        public List<Cidery> CideriesSeenHereObject { get; set; }

        public List<int> TastingRoomFor { get; set; }

        public List<Cidery> TastingRoomForCideryObject
        {
            get => _tastingRoomForCideryObject;
            set
            {
                SetMonitoredProperty(ref _tastingRoomForCideryObject, value);
                // Clearing the cached sentence makes LocationIsTastingRoomTextToDisplay rebuild it
                // from the new list on its next read.
                _locationIsTastingRoomTextToDisplay = null;
                OnPropertyChanged(nameof(LocationIsTastingRoomTextToDisplay));
                OnPropertyChanged(nameof(DisplayLocationTastingRoomDetails));
            }
        }

        public string LocationIsTastingRoomTextToDisplay
        {
            get
            {
                // The sentence is built only when the cache is blank and the list has entries.
                // With a null or empty list, the cached value is returned, and it is null right
                // after a reset.
                if (string.IsNullOrWhiteSpace(_locationIsTastingRoomTextToDisplay) && TastingRoomForCideryObject != null && TastingRoomForCideryObject.Count > 0)
                    _locationIsTastingRoomTextToDisplay = GetTastingRoomTextToDisplay();
                return _locationIsTastingRoomTextToDisplay;
            }
        }
        public bool DisplayLocationTastingRoomDetails
        {
            get
            {
                return TastingRoomForCideryObject != null && TastingRoomForCideryObject.Count > 0;
            }
        }


        public TasteMenuDetailsObject Menu { get; set; }

        public string Details { get; set; }

        public string DistancefromUser { get; set; }


        public string FullAddress
        {
            get
            {
                // The first non-blank result is kept in _fullAddress and returned on later reads
                // without being recomputed. For an online location nothing is built, and the
                // field's current value is returned.
                if (string.IsNullOrWhiteSpace(_fullAddress) && !IsOnline)
                    _fullAddress = GetLocationAddressString();
                return _fullAddress;
            }
        }

        public bool DisplayFullAddress
        {
            get { return !IsOnline; }
        }

        public bool DisplayWebsite => (!string.IsNullOrWhiteSpace(Website));

        public string FullName { get; set; }

        /// <summary>
        /// A new Coordinates value is built on every read from the current Latitude and Longitude.
        /// </summary>
        public Coordinates LocationCoordinates { get { return new Coordinates() { Latitude = Latitude, Longitude = Longitude }; } }


        public string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Joins Name with each of street, city and state that is non-empty and requested, adding
        /// ", " only between parts. Example: Name "Barn", City "Hood", includeCity true and the
        /// others false gives "Barn, Hood". With an empty Name and only City, the result is "Hood"
        /// with no leading comma.
        /// </summary>
        public void SetFullName(bool includeStreet, bool includeCity, bool includeState)
        {
            string ret = "";
            if (!string.IsNullOrEmpty(Name))
            {
                ret += Name;
            }
            if (!string.IsNullOrEmpty(Address) & includeStreet)
            {
                if (ret.Length > 0)
                    ret += ", ";
                ret += Address;
            }
            if (!string.IsNullOrEmpty(City) & includeCity)
            {
                if (ret.Length > 0)
                    ret += ", ";
                ret += City;
            }
            if (!string.IsNullOrEmpty(State) & includeState)
            {
                if (ret.Length > 0)
                    ret += ", ";
                ret += State;
            }

            FullName = ret;
        }

        /// <summary>
        /// Uses the same joining rule as SetFullName but without the name; if all three parts are
        /// empty, the result is an empty string.
        /// </summary>
        public string GetLocationAddressString()
        {
            string ret = "";
            if (!string.IsNullOrEmpty(Address))
            {
                ret += Address;
            }
            if (!string.IsNullOrEmpty(City))
            {
                if (ret.Length > 0)
                    ret += ", ";
                ret += City;
            }
            if (!string.IsNullOrEmpty(State))
            {
                if (ret.Length > 0)
                    ret += ", ";
                ret += State;
            }

            return ret;
        }

        /// <summary>
        /// Puts the cidery names after a fixed prefix and separates all but the last with ", ", so
        /// cideries A and B give "Tasting room for A, B". The loop reads TastingRoomForCideryObject
        /// directly, so callers must ensure it is not null.
        /// </summary>
        public string GetTastingRoomTextToDisplay()
        {
            string displayText = "Tasting room for ";
            int i = 0;
            foreach (var ciderty in TastingRoomForCideryObject)
            {
                if (i + 1 == TastingRoomForCideryObject.Count)
                {
                    displayText += ciderty.Name;
                }
                else
                {
                    displayText += ciderty.Name + ", ";
                }
                i++;
            }
            return displayText;
        }
    }
}
