/*
 * Tracks the device's position and keeps a short list of nearby retail locations fetched from the
 * server, along with the user's checked-in location or event. Construction and ResumeFromSleep
 * start InitializeLocation in the background, which gets coordinates from IPositionLocator and
 * lets ShouldCheckForNewRetailLocationList decide whether CheckForNewLocationListWithRetry calls
 * CheckForNewRetailLocationList. A successful fetch goes through UpdateListFromServer, which keeps
 * entries within 80 m, and records when and where the list was fetched so later checks can compare
 * elapsed time and distance. ForceLocationListRefresh skips that gating and fetches once, and
 * GetLatestLocationListFromServer merges the cached list with featured activities that allow
 * check-in. FindDistance supplies the great-circle distances used in these comparisons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.Interfaces;

namespace CalleVo.DataAccessLayer.Internal
{
    public class LocationTracker
    {
        /// <summary>
        /// Compared with DateTime.UtcNow in ShouldCheckForNewRetailLocationList: no new list is
        /// fetched until more than 15 minutes have passed since it was set. Starting at MinValue
        /// means the hold has already expired at startup.
        /// </summary>
        public DateTime CheckedInLocationLastSet = DateTime.MinValue;

        const int MinMinutesForCheckinHold = 15; // Minimum amount of time to hang onto prior geofence location

        /// <summary>
        /// Used twice: as the minimum movement passed to the locator's InitializeLocation, and as
        /// the threshold in HasLocationChanged. Moving 25 m from the last fetch point triggers a
        /// refetch; moving 15 m does not.
        /// </summary>
        const double MinDistanceChange = 20; // Minimum change in meters before new list is triggered

        /// <summary>
        /// Search radius for resume-from-sleep and forced refreshes.
        /// </summary>
        const int MaxDistanceForGettingUpdatedLocationListFromServer = 100; // When doing update each location change, list we search is this distance in meter

        /// <summary>
        /// Search radius on first startup, and also the cutoff UpdateListFromServer applies to
        /// every returned location. A 100 m server search is therefore trimmed to 80 m locally.
        /// </summary>
        const int MaxDistanceForGettingNewLocationsForFirstTimeAndUpdatingNewLocationList = 80; // The list we search will be for nearby location in meter

        // Services
        private FormsCiderRepository _repo;
        private AnalyticsCoordinator _telemetry;
        private WebServiceWrapper _webService;
        private IPositionLocator _locator;

        private Coordinates _currentCoordinates;

        /// <summary>
        /// Set only after a fetch that got a response. Null means no such fetch has happened yet,
        /// which HasLocationChanged treats as movement.
        /// </summary>
        private Coordinates _locationWhenLastRetrievedListFromServer; // The last coordinate we used to search for locations on the server

        private List<Location> _latestUpdatedListFromServer = new List<Location>();

        private DateTime _locationListLastRetrieval = DateTime.MinValue; // determine the point in time when we last checked the server
        /// <summary>
        /// Cleared at the start of every fetch and set again only when a response arrived. A failed
        /// fetch therefore leaves it false, so the next gating check can fire without any movement.
        /// </summary>
        private bool _locationListUpToDate = false; // Was the list updated

        public LocationTracker(FormsCiderRepository repo ,WebServiceWrapper webService, AnalyticsCoordinator telemetry, IPositionLocator locator)
        {
            _repo = repo;
            _telemetry = telemetry;
            _webService = webService;
            _locator = locator;

            CheckedInEventEndTime = DateTime.MinValue;

            // Not awaited, so the constructor returns before any position is known. Exceptions are
            // reported as warnings instead of being left unobserved. Passing true selects the 80 m
            // startup radius.
            Task.Run(async () =>
            {
                try { await InitializeLocation(true).ConfigureAwait(false); }
                catch (Exception ex) { _repo.ReportException("InitializeLocationFailure", ex, ErrorSeverity.Warning); }
            });
        }

        public void ResumeFromSleep()
        {
            // Same background start as the constructor, but false selects the 100 m radius.
            Task.Run(async () =>
            {
                try { await InitializeLocation(false).ConfigureAwait(false); }
                catch (Exception ex) { _repo.ReportException("InitializeLocationFailure", ex, ErrorSeverity.Warning); }
            });
        }
        public bool HasLocationId()
        {
            // Both values come from CheckedInLocation, so this is false whenever no location is
            // checked in.
            return CheckedInLocationId != null && CheckedInLocationKind != null;
        }

        public bool HasCurrentCoordinates()
        {
            return _currentCoordinates != null;
        }

        public string GetLocationUrlString(bool isFirstParam)
        {
            string locationString = "";
            // Copied to a local so the null check and the reads below use the same instance, even
            // if the field is replaced meanwhile.
            Coordinates currentCoordinates = _currentCoordinates;
            string leadWith = isFirstParam ? "?" : "&";

            // A checked-in location takes precedence over raw coordinates, and with neither an
            // empty string is returned. Invariant culture keeps '.' as the decimal separator. For
            // example, latitude 47.5 and longitude -122.3 with isFirstParam false give
            // "&latitude=47.5&longitude=-122.3".
            if (HasLocationId()) 
                locationString = leadWith + "lockind=" + CheckedInLocationKind + "&locid=" + CheckedInLocationId;
            else if(currentCoordinates != null)
                locationString = leadWith + "latitude=" + currentCoordinates.Latitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture)
                  + "&longitude=" + currentCoordinates.Longitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture);

            return locationString;
        }

        public string CheckedInLocationId => CheckedInLocation == null ? null : CheckedInLocation.LocId;
        public string CheckedInLocationKind => CheckedInLocation == null ? null : CheckedInLocation.LocKind;

        public Location CheckedInLocation { get; set; }

        public string CheckedInEventId { get; set; }
        public string CheckedInEventKind { get; set; }

        public DateTime CheckedInEventEndTime { get; set; }
        public FeaturedActivity CheckedInEvent { get; set; }

        public Coordinates Coordinates => _currentCoordinates;


        /// <summary>
        /// Unlike InitializeLocation, this does not consult ShouldCheckForNewRetailLocationList and
        /// makes a single attempt with the 100 m radius.
        /// </summary>
        public async Task ForceLocationListRefresh()
        {
            _telemetry.LogTraceDetail(TraceKind.LocationTracker, "User Clicked on Map Icon - Force Refresh");

            Coordinates newCurrLoc = await _locator.GetCurrentCoordinates(TimeSpan.FromSeconds(10)).ConfigureAwait(false);

            // A null reading keeps the previous coordinates so the fetch below can still use them.
            if (newCurrLoc != null) _currentCoordinates = newCurrLoc;

            // Try to get an updated list from the server that is relevant to this new location
            CEStatus<string> checkResult = await CheckForNewRetailLocationList(MaxDistanceForGettingUpdatedLocationListFromServer).ConfigureAwait(false);
            // Timeouts are dropped silently. Other failures are reported, with the request url
            // attached when CheckForNewRetailLocationList stored it in the exception data; the
            // no-coordinates failure carries no url and takes the else branch.
            if (!checkResult.Succeeded && checkResult.ErrorCode != CEReturnCode.NetworkTimeout)
            {
                // We logged the reason this failed in CheckForNewRetailLocationList, just record the error for now.
                Exception ex = checkResult.Ex;
                String urlInErrorData = ex.Data.Contains("url") ? ex.Data["url"].ToString() : null;
                if (urlInErrorData != null) _repo.ReportException("GetLocationListTimeOutFailure", ex, ErrorSeverity.Warning, "url", urlInErrorData);
                else _repo.ReportException("GetLocationListTimeOutFailure", ex, ErrorSeverity.Warning);
            }
        }

        private async Task InitializeLocation(bool initializeOnStartup)
        {
            _locator.Init(_repo);

            _telemetry.LogTraceDetail(TraceKind.LocationTracker, "Start InitializeLocation("+ initializeOnStartup+")");

            // First get current location so we can see if we need to repoll the server for an updated list
            Coordinates initialCoords = await _locator.InitializeLocation(DataUtilities.LocationTrackerUpdateConstants.MinTimeForChange, MinDistanceChange);

            // If the locator cannot produce a first fix, nothing else runs and _currentCoordinates
            // keeps its old value.
            if (initialCoords == null)
                return;

            // Waits for the GPS to settle before taking the reading that is actually used. That
            // reading may be null, in which case the gating check below returns false.
            await Task.Delay(DataUtilities.LocationTrackerUpdateConstants.MSecForGPSInitialCooldown);

            _currentCoordinates = await _locator.GetCurrentCoordinates(TimeSpan.FromSeconds(10));

            int dist = initializeOnStartup ? MaxDistanceForGettingNewLocationsForFirstTimeAndUpdatingNewLocationList : MaxDistanceForGettingUpdatedLocationListFromServer;

            if (ShouldCheckForNewRetailLocationList())
            {
                await CheckForNewLocationListWithRetry(dist);
            }
            
            _telemetry.LogTraceDetail(TraceKind.LocationTracker, "Done InitializeLocation("+ initializeOnStartup + ")");
        }

        /// <summary>
        /// Figure out if the location has changed since the last place we checked
        /// if the list is out of date, we need to fetch an new one that correcponds to the new location
        /// </summary>
        /// <returns></returns>
        private bool HasLocationChanged()
        {
            if (_locationWhenLastRetrievedListFromServer == null)
            {
                // User has not been within any retail location area or has never used app before
                // this should force a refresh, ideally force on app startup
                return true;
            }
            else
            {
                // Great-circle distance from the last fetch point. Only strictly more than 20 m
                // counts as moved, so exactly 20 m does not.
                double distanceTraveled = FindDistance.DistanceFromInMeters(_currentCoordinates, _locationWhenLastRetrievedListFromServer);

                if (distanceTraveled > MinDistanceChange) return true; // is it time to refresh the list?
                else return false;
            }
        }

        private bool ShouldCheckForNewRetailLocationList()
        {
            // If we are at an event, don't try to do anything with new lists
            if (CheckedInEventKind != null && CheckedInEventEndTime > DateTime.Now)
                return false;

            bool hasCoords = HasCurrentCoordinates();

            // Short-circuits so HasLocationChanged never measures from null coordinates.
            bool locationHasChanged = hasCoords && HasLocationChanged();

            bool currentLocationHasTimeout = DateTime.UtcNow.Subtract(CheckedInLocationLastSet).TotalMinutes > MinMinutesForCheckinHold;

            // MinTimeForChange is read as milliseconds here. Because the field starts at MinValue,
            // the first check always passes this test.
            bool lastServerCheckLongAgo = DateTime.UtcNow.Subtract(_locationListLastRetrieval).TotalMilliseconds > DataUtilities.LocationTrackerUpdateConstants.MinTimeForChange;

            bool shouldCheck = false;

            // All four conditions must hold: coordinates are known, the device moved or the last
            // fetch did not complete, the check-in hold has expired, and enough time has passed
            // since the last completed fetch. A failed fetch updates neither the flag nor the
            // retrieval time, so the next check can fire without movement.
            if (hasCoords && (locationHasChanged || !_locationListUpToDate) && currentLocationHasTimeout && lastServerCheckLongAgo) // distance condition will ensure we immediately re-renter the new zone when we leave
            {
                shouldCheck = true;
            }

            _telemetry.LogTraceDetail(TraceKind.LocationTracker, "ShouldCheckForNewRetailLocationList():\n" +
                                                                         "HasCurrentCoordinates(): " + hasCoords + "\n" +
                                                                         "HasLocationChanged(): " + locationHasChanged + "\n" +
                                                                         "HasCurrentLocationSetTimeout: " + currentLocationHasTimeout + "\n" +
                                                                         "LastServerCheckTooRecent: " + lastServerCheckLongAgo + "\n" +
                                                                         "IsLocationListUpToDate " + _locationListUpToDate + "\n" +
                                                                         "ShouldCheck: " + shouldCheck);

            return shouldCheck;
        }
        
        /// <summary>
        /// Makes up to three attempts and retries only on NetworkTimeout. With three timeouts,
        /// retryCounts goes 1, 2, 3; the third stops the loop and, being a timeout, is not
        /// reported. Any other error is reported once and ends the loop.
        /// </summary>
        private async Task CheckForNewLocationListWithRetry(int dist)
        {
            // Try the call to the server three times at most if we get a failure
            int retryCounts = 0;
            bool doRetry = false;

            do
            {
                doRetry = false;
                // Try to get an updated list from the server that is relevant to this new location
                CEStatus<string> checkResult = await CheckForNewRetailLocationList(dist);
                if (!checkResult.Succeeded)
                {
                    retryCounts++;
                    if (checkResult.ErrorCode == CEReturnCode.NetworkTimeout && retryCounts < 3)
                        doRetry = true;
                    else if (checkResult.ErrorCode != CEReturnCode.NetworkTimeout) // log if something else happens
                    {
                        Exception ex = checkResult.Ex;
                        string urlInErrorData = ex.Data.Contains("url") ? ex.Data["url"].ToString() : null;
                        if (urlInErrorData != null) _repo.ReportException("GetLocationListTimeOutFailure", ex, ErrorSeverity.Warning, "url", urlInErrorData);
                        else _repo.ReportException("GetLocationListTimeOutFailure", ex, ErrorSeverity.Warning);
                    }
                }
            } while (doRetry);
        }

        private async Task<CEStatus<string>> CheckForNewRetailLocationList(int distanceInMeters)
        {
            _telemetry.LogTraceDetail(TraceKind.LocationTracker, "Start CheckForNewRetailLocationList(" + distanceInMeters + ")");
            string dbgTraceInfo = "";

            _locationListUpToDate = false;

            // Missing coordinates fail without a network call. The failure carries a
            // GPSErrorException so callers have something to report.
            if (_currentCoordinates == null)
                return new CEStatus<string>() { Ex = new GPSErrorException("Unable to resolve your current location"), ErrorCode = CEReturnCode.Failure, ErrorMessage = "Unable to resolve your current location" };

            string url = NetworkConstants.urlFetchLocations + "lng=" + _currentCoordinates.Longitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture)
                                                            + "&lat=" + _currentCoordinates.Latitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture)
                                                            + "&maxdist=" + distanceInMeters;
            var getResponse = await _webService.GetAsync(url, null).ConfigureAwait(false);

            if (!getResponse.Succeeded)
            {
                // Callers read this url key back when they report the failure.
                getResponse.Ex.Data.Add("url", url);
                return getResponse;
            }

            // Only a transport failure returns early. A body that deserializes to null still
            // counts as success below.
            LocationLists locationList = Newtonsoft.Json.JsonConvert.DeserializeObject<LocationLists>(getResponse.Result);

            if (locationList != null)
            {
                UpdateListFromServer(locationList);
                _telemetry.LogTraceDetail(TraceKind.LocationTracker, "End HasLocationListChanged()\n");
                dbgTraceInfo += "New list retrieved \n";
            }
            else
            {
                dbgTraceInfo += "New list is null \n";
            }

            // HasLocationChanged and the time test in ShouldCheckForNewRetailLocationList measure
            // from the time and position recorded here.
            _locationListUpToDate = true; // Attempted a retreval, so List is now current
            _locationListLastRetrieval = DateTime.UtcNow;
            _locationWhenLastRetrievedListFromServer = _currentCoordinates;
            _telemetry.LogTraceDetail(TraceKind.LocationTracker, "Done CheckForNewRetailLocationList(" + distanceInMeters+ "):\n" + dbgTraceInfo);
            return new CEStatus<string>() { Succeeded = true };
        }

        /// <summary>
        /// Update the list with the server to the currently cached one, and figure out if there was a change
        /// </summary>
        /// <param name="locationList"></param>
        /// <returns></returns>
        private bool UpdateListFromServer(LocationLists locationList)
        {
            List<Location> knownLocationsWithinVisibilityDistance = new List<Location>();
            List<Location> moreLocationsWithinVisibilityDistance = new List<Location>();

            int indexForInsertKnown = 0;

            // Both server groups are filtered by the 80 m cutoff from the current coordinates. The
            // insertion index always equals the list's count, so each Insert appends: Known
            // entries come first, then More entries, each in server order.
            foreach (Location l in locationList.Known)
            {
                if (_currentCoordinates.DistanceFromInMeters(new Coordinates() { Latitude = l.Latitude, Longitude = l.Longitude }) < MaxDistanceForGettingNewLocationsForFirstTimeAndUpdatingNewLocationList)
                {
                    moreLocationsWithinVisibilityDistance.Insert(indexForInsertKnown, l);
                    indexForInsertKnown++;
                }
            }

            foreach (Location l2 in locationList.More)
            {
                if (_currentCoordinates.DistanceFromInMeters(new Coordinates() { Latitude = l2.Latitude, Longitude = l2.Longitude }) < MaxDistanceForGettingNewLocationsForFirstTimeAndUpdatingNewLocationList)
                {
                    moreLocationsWithinVisibilityDistance.Insert(indexForInsertKnown, l2);
                    indexForInsertKnown++;
                }
            }
            // The cached list is replaced outright, even by an empty list when nothing is within
            // range.
            _latestUpdatedListFromServer = moreLocationsWithinVisibilityDistance;

            _telemetry.LogTraceDetail(TraceKind.LocationTracker, () => "Done Update New List From Server:\n");
            
            //return true if there are some new location within distance range
            return _latestUpdatedListFromServer.Count > 0;
        }

        public async Task<LocationLists> GetRetailLocationListNearMe(int distanceInMiles)
        {
            LocationLists locationList = null;

            if (HasCurrentCoordinates())
            {
                // For example, 2 miles gives 3218.68, which Convert.ToInt32 rounds to 3219 meters.
                int distance = System.Convert.ToInt32(1609.34 * distanceInMiles); // Convert to meteres

                string url = NetworkConstants.urlFetchLocations + "lng=" + _currentCoordinates.Longitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture)
                                                                + "&lat=" + _currentCoordinates.Latitude.ToString("G", System.Globalization.CultureInfo.InvariantCulture)
                                                                + "&maxdist=" + distance
                                                                + "&maxresults=30&all=false"
                                                                + "&includerelatedcideries=true";

                var getResponse = await _webService.GetAsync(url, null).ConfigureAwait(false);
                if (getResponse.Succeeded)
                {
                    // Only Known is filtered; event-only entries in More stay. The method returns
                    // null when coordinates are missing or the request fails.
                    locationList = Newtonsoft.Json.JsonConvert.DeserializeObject<LocationLists>(getResponse.Result);
                    // filter out only location for direct mapping
                    if (locationList != null)
                        locationList.Known = locationList.Known.Where(l => !l.IsEventOnly).ToList();
                }
                else // failure, log it
                {
                    _repo.ReportException("GetLocationListFailure", getResponse.Ex, ErrorSeverity.Warning);
                }
            }

            return locationList;
        }

        public List<ILocationCheckIn> GetLatestLocationListFromServer()
        {
            if (_latestUpdatedListFromServer == null)
                return null;

            // We need a list of ILocationCheckIn that is the merger of FeaturedActivity and Location lists
            return MergeEventAndLocationList(_latestUpdatedListFromServer);
        }
        public async Task<LocationAddressModel> GetCurrentLocationAddressInfo(IEnumerable<CountryInfoModel> countries, IEnumerable<StatesInCountryInfoModel.StateInfo> usStates)
        {
            return await _locator.GetCurrentLocationAddressInfo(countries, usStates);
        }

        private List<ILocationCheckIn> MergeEventAndLocationList(List<Location> locList)
        {
            // Featured activities come first, but only those that allow check-in, have a retail
            // location, and whose LocId appears in locList. Non-event-only locations are appended
            // afterwards, so a location can appear both through its activity and on its own.
            List<ILocationCheckIn> mergedList = new List<ILocationCheckIn>();

            List<FeaturedActivity> featuredActivities = _repo.GetFeaturedActivityFeed();
            if (featuredActivities != null && featuredActivities.Count() > 0)
            {
                foreach (FeaturedActivity e in featuredActivities.Where(e => e.CanCheckIn && e.RetailLocation != null))
                {
                    if (locList.Any(l => l.LocId == e.RetailLocation.LocId))
                        mergedList.Add(e);
                }
            }

            //Add all non event locations
            mergedList.AddRange(locList.Where(l => !l.IsEventOnly));

            return mergedList;
        }
    }

    /// <summary>
    /// PublicLocation model extensions based on coordinates (lng, lat) (proximity)
    /// </summary>
    public static class FindDistance
    {
        /// <summary>
        /// Haversine formula with the WGS84 equatorial radius. For example, two points 0.001
        /// degrees of latitude apart give dLat ≈ 1.745e-5 rad and c2 ≈ 1.745e-5, about 111.3 m.
        /// </summary>
        public static double DistanceFromInMeters(this Coordinates a, Coordinates b)
        {
            const int R = 6378137; // Radius of the earth in meters
            var dLat = b.Latitude.DegreesToRadians() - a.Latitude.DegreesToRadians();
            var dLon = b.Longitude.DegreesToRadians() - a.Longitude.DegreesToRadians();
            var c1 = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                     Math.Cos(a.Latitude.DegreesToRadians()) * Math.Cos(b.Latitude.DegreesToRadians()) *
                     Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var c2 = 2 * Math.Atan2(Math.Sqrt(c1), Math.Sqrt(1 - c1));

            return R * c2;
        }

       public static double DistanceFromInMiles(this Coordinates a, Coordinates b)
        {
            // 0.000621371 miles per meter, so 1609.34 m gives about 1 mile.
            return a.DistanceFromInMeters(b) * 0.000621371;
        }

        public static double RadiansToDegrees(this double rad)
        {
            return (180 * rad) / Math.PI;
        }

        public static double DegreesToRadians(this double deg)
        {
            return (deg * Math.PI) / 180;
        }
    }

}
