/*
 * Acts as the app's single data facade. The constructor builds location tracking plus cider,
 * cidery, leaderboard, private-menu and activity managers around one WebServiceWrapper and
 * telemetry coordinator. Most public methods either hand off to those managers or make one REST
 * call, deserialize the JSON with Json.NET and wrap the outcome in a CEStatus. Shared state
 * includes the check-in fields kept on the LocationTracker, metadata loaded once behind a
 * semaphore, a one-day FAQ cache, and the Notifications collection, which is rebuilt when the
 * cider list is ready or the verification model updates. UI-bound objects are changed through the
 * injected InvokeOnUIThread delegate, and several server writes and telemetry reports run on
 * Task.Run without being awaited.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Net.Http;

using CalleVo.DataAccessLayer.Interfaces;
using System.Threading;

using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.JsonModel;
using DataAccessLayer;
using DataAccessLayer.JsonModel;

using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Data.Internal;

using CalleVo.DataAccessLayer.JsonModel.Notifications;
using RetailerApiModel = CalleVo.DataAccessLayer.JsonModel.RetailerApiModel;
#endregion

namespace CalleVo.DataAccessLayer.Data
{
	public class FormsCiderRepository : IDataRepository
	{
		WebServiceWrapper _serviceWrapper;
		LocationTracker _locationTracker;
		AnalyticsCoordinator _telemetry;
		CiderListMgr _ciderListMgr;
		CideryListMgr _cideryListMgr;
		LeaderBoardListManager _leaderListMgr;
		CurrentUserReviewUpVoteManager _reviewUpVoteManager;
		PrivateCiderMenusMgr _privateMenusManager;
		ActivityListMgr _activityManager;

		/// <summary>
		/// Holds the current metadata download. Each StartMetaDataLoad call replaces it, and
		/// EnsureMetaDataIsAvailable awaits whichever task is current, restarting it first if it
		/// faulted or was cancelled.
		/// </summary>
		Task<CEStatus<string>> _metaDataTask;

		/// <summary>
		/// The taste, category and search metadata and the version are written together, and only
		/// after a successful parse. StartMetaDataLoad nulls only _categoryMetaData, and that null
		/// is the signal that a reload is pending.
		/// </summary>
		CiderTasteMetaData _tasteMetaData;
		CiderCategoryMetaData _categoryMetaData;
		List<CiderTasteSearchMetadata> _tasteSearchMetadata;
		/// <summary>
		/// Starts at 0, so the first cider details response with a higher MetadataVersion can
		/// trigger a metadata reload in GetMoreCiderDetails.
		/// </summary>
		int _currentMetadataVersion;

		/// <summary>
		/// MinValue together with a null _faq makes the first GetFAQEntries call fetch from the
		/// server.
		/// </summary>
		DateTime _faqFetchedAt = DateTime.MinValue;
		FAQListModel _faq;

		/// <summary>
		/// The templates are read live from the managers, and callers append an id directly. For
		/// example, CideryInfoUrlTemplate + "12" is the cidery info URL used in
		/// GetMoreCideryDetails.
		/// </summary>
		public string CiderInfoUrlTemplate => _ciderListMgr.CiderInfoUrlTemplate;
		public string CiderReviewsUrlTemplate => _ciderListMgr.CiderReviewsUrlTemplate;
		public string CideryInfoUrlTemplate => _cideryListMgr.CideryInfoUrlTemplate;
		public string ReviewUpVoteUrlTemplate => _activityManager.ReviewUpVoteUrlTemplate;
		public string ReviewClearVoteUrlTemplate => _activityManager.ReviewClearVoteUrlTemplate;
		/// <summary>
		/// Null until a successful GetAllOnlineRetailers or GetListOfCideriesThatShipToLocation
		/// call. After that it holds whichever of the two ran last.
		/// </summary>
		public string OnlineRetailerTemplate { get; private set; }

		/// <summary>
		/// Returns a Task so a caller can await the marshalled action. UpdateNotificationList and
		/// LikeOrUnlikeCideryAsync await it, while GetMoreCiderDetails and UpdateUserAccountAsync
		/// do not.
		/// </summary>
		public delegate Task InvokeOnMainThread<in TAction>(TAction act);
		public InvokeOnMainThread<Action> InvokeOnUIThread { get; private set; }

		string _platform;

		/// <summary>
		/// Raised with the number of notifications whose HaveSeen is false after a rebuild, or with
		/// 0 when UpdateUserAccountAsync marks them all seen.
		/// </summary>
		public event Action<int> NotificationCountChanged;

		/// <summary>
		/// The same wrapper object that carries all HTTP calls is handed out as the login manager,
		/// so login state and requests share one CurrentUser.
		/// </summary>
		public ILoginManager GetLoginMgr()
		{
			return _serviceWrapper;
		}

		/// <summary>
		/// Code in this class never reassigns this collection. Its contents are cleared and
		/// refilled on the UI thread, so views bound to it keep the same reference.
		/// </summary>
		public ObservableCollection<NotificationModel> Notifications { get; private set; } = new ObservableCollection<NotificationModel>();

		// This small wrapper/adapter exists so platform details don't leak into the portable layer
		public FormsCiderRepository(string platform, IDataSource dataSourceInfo, WebServiceWrapper serviceWrapper, AnalyticsCoordinator telemetry,
									ILocalFile localFileHandler, ILocalSettings localSettings, ICryptoProvider pclCrpto, IPositionLocator positionLocator,
									InvokeOnMainThread<Action> invokeOnMainThread)
		{
			_platform = platform;
			_serviceWrapper = serviceWrapper;
			_telemetry = telemetry;
			InvokeOnUIThread = invokeOnMainThread;

			// The tracker receives this repository along with the wrapper, telemetry and position
			// locator. Check-in state read and written below (CheckedInLocation, CheckedInEventId
			// and the rest) lives on the tracker.
			_locationTracker = new LocationTracker(this, _serviceWrapper, _telemetry, positionLocator);

			// This should be before creating the ciderlist manager
			_reviewUpVoteManager = UserVotedReviews.UpVoteManager;
			_reviewUpVoteManager.AddUpvotedReviews(CurrentUser.ReviewsUpvoted);

			// Receives the up-vote manager that was filled just above. The first list-ready
			// callback enriches the current user's cached public profile once ciders can be looked
			// up by id.
			_ciderListMgr = new CiderListMgr(dataSourceInfo, _serviceWrapper, _telemetry, pclCrpto, localFileHandler, localSettings, this, _reviewUpVoteManager);
			_ciderListMgr.AddEventOnListReady(async () =>
			{
				await UpdateProfileData(_ciderListMgr, _reviewUpVoteManager, CurrentUser.GetPublicProfileNoLoad());
			});
			// Built after _ciderListMgr because it takes that manager as a dependency.
			_privateMenusManager = new PrivateCiderMenusMgr(dataSourceInfo, this, localFileHandler, localSettings, pclCrpto, _telemetry, _ciderListMgr);

			_cideryListMgr = new CideryListMgr(dataSourceInfo, _serviceWrapper, _telemetry, pclCrpto, localFileHandler, localSettings, this);

			// Takes both list managers, so it must follow their creation. It also gets the
			// UI-thread delegate for feed updates.
			_activityManager = new ActivityListMgr(_serviceWrapper, _reviewUpVoteManager, _ciderListMgr, _cideryListMgr, InvokeOnUIThread);

			_leaderListMgr = new LeaderBoardListManager(_serviceWrapper, this);

			// Starts the metadata download during construction, so a later
			// EnsureMetaDataIsAvailable may find the task already finished.
			StartMetaDataLoad();
			// A second list-ready callback builds the notification list. NotificationModel entries
			// need ciders and cideries resolved by id, which requires the list.
			_ciderListMgr.AddEventOnListReady(async () =>
			{
				await UpdateNotificationList();
			});

			// Runs last, after every manager exists.
			_telemetry.SetUser(CurrentUser);
		}

		/// <summary>
		/// Forwards to the tracker.
		/// </summary>
		public void ResumeFromSleep()
		{
			_locationTracker.ResumeFromSleep();
		}

		#region interfaces

		public User CurrentUser
		{
			get { return _serviceWrapper.CurrentUser; }
		}

		/// <summary>
		/// Validation and token handling happen inside the wrapper. This method passes null as the
		/// argument and returns the LoginResult as is.
		/// </summary>
		public async Task<LoginResult> RevalidateUserWithCachedToken()
		{
			return await _serviceWrapper.ValidateUserWithCachedAccessToken(null).ConfigureAwait(false);
		}

		#region Retail outlet functions

		public List<ILocationCheckIn> GetLatestLocationListFromServer()
		{
			return _locationTracker.GetLatestLocationListFromServer();
		}

		public async Task ForceLocationListRefresh()
		{
			await _locationTracker.ForceLocationListRefresh();
		}

		public async Task<LocationLists> GetListOfLocationsNearMe(int dist)
		{
			return await _locationTracker.GetRetailLocationListNearMe(dist);
		}

		/// <summary>
		/// Copies the status fields from the raw GET result whatever the outcome, then deserializes
		/// only on success. The returned status therefore carries the error code and message
		/// unchanged.
		/// </summary>
		public async Task<CEStatus<Location>> GetLocationDetails(string url)
		{
			CEStatus<Location> result = new CEStatus<Location>();
			var getResult = await _serviceWrapper.GetAsync(url);
			result.Succeeded = getResult.Succeeded;
			result.Ex = getResult.Ex;
			result.ErrorCode = getResult.ErrorCode;
			result.ErrorMessage = getResult.ErrorMessage;
			if (result.Succeeded)
			{
				Location location = JsonConvert.DeserializeObject<Location>(getResult.Result);
				// Turns the numeric ShipsToCountry ids into display names. Blank names are
				// skipped, but an id missing from the country list still adds "Unknown", because
				// GetCountryName returns that text.
				if (location.ShipsToCountry != null)
				{
					List<string> countryList = new List<string>();
					foreach (int cId in location.ShipsToCountry)
					{
						string country = GetCountryName(cId);
						if (!string.IsNullOrWhiteSpace(country))
							countryList.Add(country);
					}
					location.ShipsToCountryNameList = countryList;
				}
				result.Result = location;
			}
			else if (result.Ex != null)
			{
				// Telemetry is sent only when the failure has an exception attached. Failures with
				// just an error code are returned silently.
				_telemetry.ReportException("GetLocationDetails failure ", result.Ex, ErrorSeverity.Warning, "Url", url);
			}
			return result;
		}

		public async Task<CEStatus<Location>> GetLocationDetails(int onlineRetailerId)
		{
			// Builds urlRetailPlaceInfo + "/" + id. For example, id 57 becomes ".../57", which is
			// then fetched by the URL overload above.
			var url = NetworkConstants.urlRetailPlaceInfo + "/" + onlineRetailerId.ToString();
			return await GetLocationDetails(url);
		}


		public async Task<CEStatus<List<RetailerApiModel>>> GetAllOnlineRetailers()
		{
			CEStatus<List<RetailerApiModel>> result = new CEStatus<List<RetailerApiModel>>();
			var getResult = await _serviceWrapper.GetAsync(NetworkConstants.urlOnlineRetailers);
			result.Succeeded = getResult.Succeeded;
			result.Ex = getResult.Ex;
			result.ErrorCode = getResult.ErrorCode;
			result.ErrorMessage = getResult.ErrorMessage;

			if (result.Succeeded)
			{
				OnlineRetailerListApiModel onlineRetailApiModel = JsonConvert.DeserializeObject<OnlineRetailerListApiModel>(getResult.Result);
				// Updates the shared OnlineRetailerTemplate as a side effect. A missing
				// OnlineRetailers array becomes an empty list, so success never returns a null
				// Result.
				OnlineRetailerTemplate = onlineRetailApiModel.OnlineRetailerTemplate;
				result.Result = onlineRetailApiModel.OnlineRetailers != null ? onlineRetailApiModel.OnlineRetailers.ToList() : new List<RetailerApiModel>();
			}
			else if (result.Ex != null)
			{
				_telemetry.ReportException("GetAllOnlineRetailersFailure ", result.Ex, ErrorSeverity.Warning);
			}
			return result;
		}

		/// <summary>
		/// Returns null when there is no country list or no state list for country id 1. The
		/// tracker's lookup receives both lists so it can resolve country and state from the
		/// current position.
		/// </summary>
		public async Task<LocationAddressModel> GetCurrentLocationAddressInfo()
		{
			IEnumerable<CountryInfoModel> countryList = GetCountryList();
			if (countryList == null || countryList.Count() == 0)
				return null;

			var us = GetStatesForCountry(1);
			if (us == null)
				return null;

			var address = await _locationTracker.GetCurrentLocationAddressInfo(countryList, us.States);
			if (address == null || address.Country == null) // Fallback on user address data
			{
				address = new LocationAddressModel();
				var publicProf = CurrentUser.GetPublicProfileNoLoad();
				if (publicProf == null)
					return null;

				// Falls back to the profile's CountryId. A state is only looked up when that
				// country's id is 1 and the profile has a State, and it matches either the
				// abbreviation or the full name.
				address.Country = countryList.FirstOrDefault(c => c.Id == publicProf.CountryId);
				if ((address.Country?.Id == 1) && publicProf.State != null)
				{
					address.USState = us.States.FirstOrDefault(s => s.Abbrev == publicProf.State || s.Name == publicProf.State);
				}
			}
			return address;
		}

		/// <summary>
		/// Appends key=value only for non-blank values. The ref separator starts as "?" and becomes
		/// "&amp;" after the first appended pair. For example, name "Old Mill", city null, state
		/// "WA" and countryId 3 give "?retailName=Old+Mill&amp;state=WA&amp;countryId=3".
		/// </summary>
		void AddToQueryString(StringBuilder builder, string key, string value, ref string nextSeperator)
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				builder.Append(nextSeperator);
				nextSeperator = "&";
				builder.Append(key);
				builder.Append("=");
				builder.Append(WebUtility.UrlEncode(value));
			}
		}

		public async Task<LocationLists> GetListOfLocationsByName(string name, string city, string state, int countryId)
		{
			var urlBuilder = new StringBuilder();

			urlBuilder.Append(NetworkConstants.locationByNameUrl);
			string nextSep = "?";
			AddToQueryString(urlBuilder, "retailName", name, ref nextSep);
			AddToQueryString(urlBuilder, "city", city, ref nextSep);
			AddToQueryString(urlBuilder, "state", state, ref nextSep);
			// countryId.ToString() is never blank, so the countryId pair is always added, even
			// when it is 0.
			AddToQueryString(urlBuilder, "countryId", countryId.ToString(), ref nextSep);

			string url = urlBuilder.ToString();
			var result = await _serviceWrapper.GetAsync(url).ConfigureAwait(false);
			// On failure, the search inputs go to telemetry with "<null>" in place of missing
			// values, and null is returned rather than a status object.
			if (!result.Succeeded)
			{
				var dict = new Dictionary<string, string>();
				dict["name"] = name ?? "<null>";
				dict["city"] = city ?? "<null>";
				dict["state"] = state ?? "<null>";
				dict["country"] = countryId.ToString();
				_telemetry.ReportException("GetListOfLocationsByName failure", result.Ex, ErrorSeverity.Warning, dict);
				return null;
			}

			return JsonConvert.DeserializeObject<LocationLists>(result.Result);
		}


		/// <summary>
		/// The query is appended to urlSearchByTaste exactly as given, with no separator or
		/// encoding added. The caller must supply both.
		/// </summary>
		public async Task<BaseObservableCollection<Cider>> GetListOfCiderTastePropertySearch(string query)
		{
			var urlBuilder = new StringBuilder();
			urlBuilder.Append(NetworkConstants.urlSearchByTaste);
			urlBuilder.Append(query);
			string urlStr = urlBuilder.ToString();

			CEStatus<string> result = await _serviceWrapper.GetAsync(urlStr);
			if (!result.Succeeded)
			{
				_telemetry.ReportException("GetListOfCiderTastePropertySearch failure ", result.Ex, ErrorSeverity.Warning, "Url", urlStr);
				return null;
			}

			TastePropSearchModel listCiderIds = JsonConvert.DeserializeObject<TastePropSearchModel>(result.Result);
			var ciderList = new BaseObservableCollection<Cider>();
			// A response without CiderIds gives an empty collection, while a failed request gives
			// null. Callers can tell the two cases apart.
			if (listCiderIds?.CiderIds == null)
				return ciderList;

			// Each id is awaited one at a time, so the collection keeps the server's order, and
			// the total time grows with the number of ids.
			foreach (int c in listCiderIds.CiderIds)
			{
				Cider cider = await GetCider(c);
				ciderList.Add(cider);
			}
			return ciderList;
		}

		#endregion

		/// <summary>
		/// A null argument or a plain Location resets the event fields. A FeaturedActivity sets
		/// both the event and its RetailLocation. Any non-null argument then posts a check-in in
		/// the background.
		/// </summary>
		public void SetLocation(ILocationCheckIn loc, Cider cider = null)
		{
			if (loc == null || loc is Location) // Logged in/ out
			{
				_locationTracker.CheckedInLocation = loc as Location;
				_locationTracker.CheckedInEventId = null;
				_locationTracker.CheckedInEventKind = null;
				_locationTracker.CheckedInEvent = null;
				_locationTracker.CheckedInEventEndTime = DateTime.MinValue;
			}
			else if (loc is FeaturedActivity)
			{
				var ae = loc as FeaturedActivity;
				// Re-checking into the event already held returns before the timestamp refresh and
				// before any check-in post.
				if (ae.CheckinLocId == _locationTracker.CheckedInEventId && ae.CheckinLocKind == _locationTracker.CheckedInEventKind)
					return; // Already here, so return before it triggers any further event flow (But still update checkedinlocation, in case it is closer to us than previously indicated location)
				_locationTracker.CheckedInLocation = ae.RetailLocation;
				_locationTracker.CheckedInEvent = ae;
				_locationTracker.CheckedInEventKind = ae.CheckinLocKind;
				_locationTracker.CheckedInEventId = ae.CheckinLocId;
				_locationTracker.CheckedInEventEndTime = ae.EventEnd;
			}

			if (loc != null)
			{
				// CheckedInLocationLastSet drives the expiry rules in
				// CancelCurrentCheckinIfTimedOut, so every new check-in restarts the 30-minute and
				// 2-hour windows.
				_locationTracker.CheckedInLocationLastSet = DateTime.UtcNow;
				var checkInModel = new CheckInModel()
				{
					LocId = loc.CheckinLocId,
					LocKind = loc.CheckinLocKind,
					When = DateTime.Now,
					PostActivity = true, // Force user activity
				};
				if (cider != null)
				{
					checkInModel.CiderId = cider.CiderId;
				}
				// Coordinates are taken from the checked-in location, not from the device
				// position. They are only attached when the tracker reports a current position.
				if (_locationTracker.HasCurrentCoordinates())
				{
					checkInModel.Latitude = _locationTracker.CheckedInLocation.Latitude;
					checkInModel.Longitude = _locationTracker.CheckedInLocation.Longitude;
					checkInModel.HasCoords = true;
				}

				// The post is not awaited, so SetLocation returns at once. TryPostCheckin catches
				// its own exceptions because nothing observes this task.
				Task.Run(async () => { await TryPostCheckin(loc, checkInModel).ConfigureAwait(false); }).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Labels any failure with the location kind and id, for example
		/// "PostCheckInLocationFailure:" + kind + ":" + id, and reports it as a warning.
		/// </summary>
		private async Task TryPostCheckin(ILocationCheckIn loc, CheckInModel checkInModel)
		{
			try
			{
				await _serviceWrapper.PostAsync(checkInModel, NetworkConstants.urlCheckin).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				_telemetry.ReportException("PostCheckInLocationFailure:" + loc.CheckinLocKind + ":" + loc.CheckinLocId, e, ErrorSeverity.Warning);
			}
		}

		/// <summary>
		/// Matches only when both the event id and the kind equal the tracked check-in.
		/// </summary>
		public bool IsCheckedIntoEvent(FeaturedActivity tastingEvent)
		{
			return (_locationTracker.CheckedInEventId == tastingEvent.CheckinLocId && _locationTracker.CheckedInEventKind == tastingEvent.CheckinLocKind);
		}

		// If we are too far from the checked in location (400m), or it has been more than X hours (3 or 4) then we
		// should put us back to not being checked in. Especially for venue based checkins, we may not be at the focal point of the location, or the check in at the point choosen may not
		// result in any actions which kick us out of the checked in state, so pure distance guestimates won't work.
		private void CancelCurrentCheckinIfTimedOut()
		{
			if (_locationTracker.CheckedInLocation == null)
				return;
			// With an event, expiry happens once DateTime.UtcNow passes the event end. Without
			// one, expiry happens 2 hours after LastSet, or after 30 minutes if the device is more
			// than 500 m away. For example, a check-in set at 10:00 UTC is kept at 10:45 at 200 m,
			// dropped at 10:45 at 600 m, and dropped at 12:01 at any distance.
			bool expired = false;
			if (_locationTracker.CheckedInEventId != null)
			{
				if (_locationTracker.CheckedInEventEndTime.CompareTo(DateTime.UtcNow) < 0)
					expired = true;
			}
			else if (_locationTracker.CheckedInLocationLastSet.AddHours(2).CompareTo(DateTime.UtcNow) < 0)
				expired = true;
			else if (_locationTracker.CheckedInLocationLastSet.AddMinutes(30).CompareTo(DateTime.UtcNow) < 0 && // We already know that this case is false if we are in the second 'if' block, so this case handles left overs
					_locationTracker.Coordinates != null && _locationTracker.CheckedInLocation.LocationCoordinates != null &&
					FindDistance.DistanceFromInMeters(_locationTracker.Coordinates, _locationTracker.CheckedInLocation.LocationCoordinates) > 500.0) // Setup for ~two locations at once
				expired = true;

			// Clears the location and all event fields together. CheckedInLocationLastSet is left
			// as it was.
			if (expired)
			{
				_locationTracker.CheckedInEvent = null;
				_locationTracker.CheckedInLocation = null;
				_locationTracker.CheckedInEventId = null;
				_locationTracker.CheckedInEventKind = null;
				_locationTracker.CheckedInEventEndTime = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Applies the expiry rules before reading, so callers never get a check-in past its
		/// window.
		/// </summary>
		public Location GetCurrentLocation()
		{
			CancelCurrentCheckinIfTimedOut();
			return _locationTracker.CheckedInLocation;
		}

		public FeaturedActivity GetCurrentEvent()
		{
			CancelCurrentCheckinIfTimedOut();
			return _locationTracker.CheckedInEvent;
		}

		/// <summary>
		/// Same copy-then-deserialize pattern as GetLocationDetails. Telemetry is sent only when an
		/// exception is attached.
		/// </summary>
		public async Task<CEStatus<FeaturedActivity>> GetEvent(string url)
		{
			CEStatus<FeaturedActivity> result = new CEStatus<FeaturedActivity>();
			var getResult = await _serviceWrapper.GetAsync(url);
			result.Succeeded = getResult.Succeeded;
			result.Ex = getResult.Ex;
			result.ErrorCode = getResult.ErrorCode;
			result.ErrorMessage = getResult.ErrorMessage;
			if (result.Succeeded)
			{
				result.Result = JsonConvert.DeserializeObject<FeaturedActivity>(getResult.Result);
			}
			else if (result.Ex != null)
			{
				_telemetry.ReportException("GetFeaturedActivity failure ", result.Ex, ErrorSeverity.Warning, "Url", url);
			}
			return result;
		}

		public bool CanRetrieveLocationsNearMe()
		{
			return _locationTracker.HasCurrentCoordinates();
		}

		/// <summary>
		/// Posts the new location to locationByNameUrl, the same base used for the name search.
		/// Error fields are copied only on failure, and on success the created Location is
		/// deserialized from the response.
		/// </summary>
		public async Task<CEStatus<Location>> AddNewLocation(LocationBaseModel model)
		{
			var postResult = await _serviceWrapper.PostNewObject(NetworkConstants.locationByNameUrl, model, true).ConfigureAwait(false);
			var result = new CEStatus<Location>();
			if (postResult.Succeeded)
			{
				result.Succeeded = true;
				result.Result = JsonConvert.DeserializeObject<Location>(postResult.Result);
			}
			else
			{
				result.Succeeded = false;
				result.Ex = postResult.Ex;
				result.ErrorCode = postResult.ErrorCode;
				result.ErrorMessage = postResult.ErrorMessage;
			}
			return result;
		}

		/// <summary>
		/// Hides any stored Coordinates whenever the tracker says it has no current position.
		/// </summary>
		public Coordinates GetCurrentPosition()
		{
			if (_locationTracker.HasCurrentCoordinates())
			{
				return _locationTracker.Coordinates;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Result starts as failed and is flipped only after the list deserializes. Errors are
		/// reported through the wrapper rather than the telemetry coordinator.
		/// </summary>
		public async Task<CEStatus<IEnumerable<string>>> GetDefaultProfileImageOptions()
		{
			CEStatus<IEnumerable<string>> result = new CEStatus<IEnumerable<string>>() { Succeeded = false };
			var getResponse = await _serviceWrapper.GetAsync(NetworkConstants.urlDefaultProfileImageOptions).ConfigureAwait(false);
			if (getResponse.Succeeded)
			{
				result.Result = JsonConvert.DeserializeObject<List<string>>(getResponse.Result);
				result.Succeeded = true;
			}
			else
			{
				_serviceWrapper.ReportException("GetDefaultProfileImageOptionsFailure", getResponse.Ex);
				result.Ex = getResponse.Ex;
				result.ErrorCode = getResponse.ErrorCode;
				result.ErrorMessage = getResponse.ErrorMessage;
			}

			return result;
		}

		/// <summary>
		/// The chosen URL is escaped into the d query parameter, for example "?d=" +
		/// Uri.EscapeDataString(url).
		/// </summary>
		public async Task SetProfilePictureToDefault(string defaultPictureUrl)
		{
			string url = NetworkConstants.urlUploadNewProfileImage + "?d=" + Uri.EscapeDataString(defaultPictureUrl);
			await _serviceWrapper.PostAsync(url, "SetProfilePictureToDefault").ConfigureAwait(false);
			// After the POST, the profile is refreshed through CurrentUser and then ProfilePic is
			// set to the chosen URL. The same profile object is handed to the leaderboard manager
			// so its entry for the user changes too.
			var publicProfile = await CurrentUser.UpdateTokenAndGetPublicProfile(this, true, false).ConfigureAwait(false);
			publicProfile.ProfilePic = defaultPictureUrl;
			_leaderListMgr.UpdateImageUrlForCurrentUser(publicProfile);
		}

		/// <summary>
		/// Uploads the bytes, takes iconLink from the JSON reply as the new profile picture, and
		/// then updates the profile and leaderboard the same way as SetProfilePictureToDefault.
		/// </summary>
		public async Task UploadNewProfileImage(byte[] image)
		{
			string jsonResult = await _serviceWrapper.UploadImage(NetworkConstants.urlUploadNewProfileImage, image).ConfigureAwait(false);
			var resultModel = JsonConvert.DeserializeObject<ImageUploadResultApiModel>(jsonResult);
			var publicProfile = await CurrentUser.UpdateTokenAndGetPublicProfile(this, true, false).ConfigureAwait(false);
			publicProfile.ProfilePic = resultModel.iconLink;
			_leaderListMgr.UpdateImageUrlForCurrentUser(publicProfile);
		}

		/// <summary>
		/// Both refreshes start on the thread pool in parallel and are not awaited, so this returns
		/// before either finishes.
		/// </summary>
		public void StartBackgroundListRefresh()
		{
			Task.Run(async () => { await _ciderListMgr.RefreshFromServer().ConfigureAwait(false); }).ConfigureAwait(false);
			Task.Run(async () => { await _cideryListMgr.RefreshFromServer().ConfigureAwait(false); }).ConfigureAwait(false);
		}

		public async Task<Cider> GetCider(int ciderId)
		{
			return await _ciderListMgr.GetCider(ciderId).ConfigureAwait(false);
		}

		public async Task<Cider> GetCiderNoLoad(int ciderId)
		{
			return await _ciderListMgr.GetCiderNoLoad(ciderId);
		}

		public async Task<bool> IsCiderListAvailable(bool forceReload)
		{
			return await _ciderListMgr.IsCiderListAvailable(forceReload).ConfigureAwait(false);
		}


		public async Task<IObservableCollection<Cider>> ToCiderList(List<CiderListEntryModel> basicInfoList)
		{
			return await _ciderListMgr.ToCiderList(basicInfoList).ConfigureAwait(false);
		}

		public async Task<IObservableCollection<IDisplayCider>> GetOthersCiders(CiderRatingListEntryModel[] ciderRatingListEntries)
		{
			return await _ciderListMgr.GetOthersCiders(ciderRatingListEntries);
		}

		public async Task<bool> IsCideryListAvailable(bool forceReload)
		{
			return await _cideryListMgr.IsCideryListAvailable(forceReload).ConfigureAwait(false);
		}

		public async Task<CEStatus<IEnumerable<Cider>>> GetFilteredListOfCidersAsync(string[] searchTerms)
		{
			return await _ciderListMgr.GetFilteredListOfCidersAsync(searchTerms);
		}

		public async Task<CEStatus<IEnumerable<Cidery>>> GetFilteredListOfCideriesAsync(string[] searchTerms)
		{
			return await _cideryListMgr.GetFilteredListOfCideriesAsync(searchTerms);
		}

		/// <summary>
		/// countryId is always sent and state only when it is non-blank. For example, countryId 3
		/// with state "WA" gives "?countryId=3&amp;state=WA".
		/// </summary>
		public async Task<IObservableCollection<Cidery>> SearchCideriesByState(int countryId, string state)
		{
			string url = NetworkConstants.urlCiderySearchByState + "?countryId=" + countryId.ToString();
			if (!string.IsNullOrWhiteSpace(state))
				url += "&state=" + WebUtility.UrlEncode(state);

			var response = await _serviceWrapper.GetAsync(url).ConfigureAwait(false);
			if (!response.Succeeded)
			{
				var dict = new Dictionary<string, string>();
				dict["countryId"] = countryId.ToString();
				dict["state"] = state;
				dict["url"] = url;
				dict["response"] = response.ErrorMessage;
				dict["errcode"] = response.ErrorCode.ToString();
				// Telemetry runs through this class's fire-and-forget ReportException, and the
				// method returns null rather than an empty collection.
				ReportException("SearchCideriesByStateFailure", response.Ex, ErrorSeverity.Error, dict);
				return null;
			}
			BaseObservableCollection<Cidery> cideries = new BaseObservableCollection<Cidery>();
			SearchByStateCideryListModel result = JsonConvert.DeserializeObject<SearchByStateCideryListModel>(response.Result);
			// Cideries are resolved one by one through the cidery manager. Ids it cannot resolve
			// are skipped, so the result can be shorter than CideryIds.
			foreach (int cideryId in result.CideryIds)
			{
				Cidery cidery = await _cideryListMgr.GetCidery(cideryId); // should ideally be an enumerator
				if (cidery != null)
					cideries.Add(cidery);
			}

			return cideries;
		}

		public async Task<Cidery> GetCidery(int cideryId)
		{
			return await _cideryListMgr.GetCidery(cideryId).ConfigureAwait(false);
		}

		public async Task<Cidery> GetCideryNoLoad(int cideryId)
		{
			return await _cideryListMgr.GetCideryNoLoad(cideryId);
		}

		public async Task<MoreCideryInfoObject> GetMoreCideryDetails(string fromInfoString, int cideryId)
		{
			// The cidery id is appended straight to the template. fromInfoString is passed to the
			// wrapper with the GET.
			string url = CideryInfoUrlTemplate + cideryId.ToString();
			MoreCideryInfoObject result = null;
			var getResult = await _serviceWrapper.GetAsync(url, fromInfoString).ConfigureAwait(false);
			if (getResult.Succeeded)
			{
				result = JsonConvert.DeserializeObject<MoreCideryInfoObject>(getResult.Result);
				// Follow and like flags come from the id lists on CurrentUser, not from the server
				// payload, so they follow local changes made by the follow and like methods below.
				result.UserFollows = CurrentUser.IsFollowingCideryIds.Contains(result.CideryId);
				result.UserLikes = CurrentUser.LikesCideryIds.Contains(result.CideryId);
				if (result.ShipsToCountryIds != null)
				{
					result.ShipsToCountryNameList = new List<string>();
					foreach (int cId in result.ShipsToCountryIds)
					{
						string country = GetCountryName(cId);
						if (!string.IsNullOrWhiteSpace(country))
							result.ShipsToCountryNameList.Add(country);
					}
				}
			}
			else
			{
				// Returns null on failure after reporting. Callers cannot see the error code.
				_serviceWrapper.ReportException("GetMoreCideryDetailsFailure", getResult.Ex);
			}
			return result;
		}

		public async Task<CEStatus<Cidery>> AddCidery(EditCideryModel editInfo)
		{
			return await _cideryListMgr.AddCidery(editInfo).ConfigureAwait(false);
		}

		public async Task<CEStatus<Cidery>> EditCidery(EditCideryModel editInfo)
		{
			return await _cideryListMgr.EditCidery(editInfo).ConfigureAwait(false);
		}

		/// <summary>
		/// Wraps the two ids in a merge model. survivorId is the record that remains, and mergeId
		/// is the one merged into it.
		/// </summary>
		public async Task<CEStatus<string>> MergeCidery(int survivorId, int mergeId)
		{
			var model = new CideryApiMergeModel() { SurvivorId = survivorId, ToMergeId = mergeId };
			return await _cideryListMgr.MergeCidery(model);
		}

		public async Task RegisterOnlineStoreClickAsync(int clickedObjectId, bool isCidery, bool isShippingBusinessClick)
		{
			try
			{
				// isShippingBusinessClick only matters when isCidery is true. Otherwise "apprb" is
				// always sent.
				string kind = isCidery ? (isShippingBusinessClick ? "appsb" : "appos") : "apprb";
				await _serviceWrapper.PostAsync(new { key = clickedObjectId, kind = kind }, NetworkConstants.urlShoppingLinkTrack);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same manager call as ToCiderList, but keyed by plain cider ids.
		/// </summary>
		public async Task<BaseObservableCollection<Cider>> GetCiderList(List<int> ciderIds)
		{
			return await _ciderListMgr.ToCiderList(ciderIds).ConfigureAwait(false);
		}

		#endregion


		#region Ciderr Metadata

		void StartMetaDataLoad() // Manually start during logout and home page refresh actions to try and reload metadata
		{
			_categoryMetaData = null; // This will trigger a reload during this request, and will also cache next time for tastes
			_metaDataTask = _serviceWrapper.GetAsync(NetworkConstants.urlMetadata); // STart load in background
		}
		/// <summary>
		/// A count of 1 lets only one caller parse and store metadata at a time.
		/// </summary>
		SemaphoreSlim _metadataLoadingLock = new SemaphoreSlim(1);

		/// <summary>
		/// Uses double-checked locking. The unlocked test skips the semaphore once metadata exists,
		/// and the second test inside the lock stops a waiting caller from loading again after
		/// another caller has just finished.
		/// </summary>
		async Task EnsureMetaDataIsAvailable()
		{
			if (_categoryMetaData == null) // We check here before concurrency issues start
			{
				await _metadataLoadingLock.WaitAsync().ConfigureAwait(false);

				try
				{
					if (_categoryMetaData == null) // Double check as we may have avoided a duplicate load
					{
						// A missing, faulted or cancelled task is replaced before awaiting, so the
						// await always has a live request.
						if (_metaDataTask == null || _metaDataTask.IsFaulted || _metaDataTask.IsCanceled)
							StartMetaDataLoad();

						var getResponse = await _metaDataTask.ConfigureAwait(false);
						if (getResponse.Succeeded)
						{
							// The version and all three metadata fields are assigned from one
							// parsed CiderMetadata object, so they stay consistent with each
							// other.
							var metadata = JsonConvert.DeserializeObject<CiderMetadata>(getResponse.Result);
							_currentMetadataVersion = metadata.Version;
							_tasteMetaData = new CiderTasteMetaData() { Properties = metadata.Properties };
							_categoryMetaData = new CiderCategoryMetaData() { Properties = metadata.Categories };
							_tasteSearchMetadata = metadata.SearchDimensions;
						}
						else
						{
							// On a failed response, a fresh load starts for the next caller.
							// _categoryMetaData stays null, so the current caller gets null back.
							StartMetaDataLoad();
						}
					}
				}
				finally
				{
					_metadataLoadingLock.Release();
				}
			}
		}

		/// <summary>
		/// forceReload nulls the category metadata and starts a new download before waiting. The
		/// result is null if that download fails.
		/// </summary>
		public async Task<CiderCategoryMetaData> GetCiderCategoryMetadataAsync(bool forceReload = false)
		{
			if (forceReload)
				StartMetaDataLoad();
			await EnsureMetaDataIsAvailable().ConfigureAwait(false);
			return _categoryMetaData;
		}
		/// <summary>
		/// A forced reload does not clear _tasteMetaData, so after a failed reload this can still
		/// return the previous taste metadata.
		/// </summary>
		public async Task<CiderTasteMetaData> GetTastePropertyMetadataAsync(bool forceReload = false)
		{
			if (forceReload)
				StartMetaDataLoad();
			await EnsureMetaDataIsAvailable().ConfigureAwait(false);
			return _tasteMetaData;
		}
		/// <summary>
		/// Never forces a reload. It waits only if metadata has not been loaded yet.
		/// </summary>
		public async Task<IEnumerable<CiderTasteSearchMetadata>> GetTasteSearchMetadata()
		{
			await EnsureMetaDataIsAvailable().ConfigureAwait(false);
			return _tasteSearchMetadata;
		}

		/// <summary>
		/// Reads _tasteMetaData synchronously, so metadata must already be loaded. Level 0 gives
		/// "Unrated" for the star property or "Name: Unrated" for others. Any other level returns
		/// the Desc of the band where MinValue &lt;= level &lt;= MaxValue. For example, level 3
		/// with bands 1–2 and 3–5 picks the second band.
		/// </summary>
		public string GetDescriptionForTasteLevel(int propId, int level)
		{
			CiderTasteInfo prop = _tasteMetaData.Properties.Find(p => p.PropertyId == propId);
			if (level == 0)
			{
				if (prop.PropertyId == CiderTasteInfo.StarRatingPropId)
					return "Unrated";
				return prop.Name + ": Unrated";

			}
			else
				return prop.LevelDescs.Find(l => l.MinValue <= level && l.MaxValue >= level).Desc;
		}

		public IEnumerable<CountryInfoModel> GetCountryList()
		{
			return _cideryListMgr.GetCountryList();
		}

		/// <summary>
		/// Returns the country's Name, or "Unknown" when the id is absent or the list is null. If
		/// the lookup throws, the exception is logged and the initial empty string is returned.
		/// </summary>
		public string GetCountryName(int countyId)
		{
			string result = "";
			try
			{
				var country = GetCountryList()?.FirstOrDefault(c => c.Id == countyId);
				result = country?.Name ?? "Unknown";
			}
			catch (Exception e)
			{
				var dict = new Dictionary<string, string>();
				dict["CountryId"] = countyId.ToString();
				_telemetry.ReportException("GetCountryByName failure", e, ErrorSeverity.Error, dict);
				// generally the caller will barf on null - don't want to throw here
			}
			return result;
		}

		/// <summary>
		/// Passes the cidery manager's answer through, including null for a country with no state
		/// list.
		/// </summary>
		public StatesInCountryInfoModel GetStatesForCountry(int countryId)
		{
			StatesInCountryInfoModel states = _cideryListMgr.GetStatesForCountry(countryId);
			if (states == null)
				return null;
			return states;
		}


		#endregion

		#region taste menu

		/// <summary>
		/// On success Result is the deserialized menu list. On failure it stays null, and the error
		/// fields and an Error-severity report are set instead.
		/// </summary>
		public async Task<CEStatus<List<TasteMenu>>> GetTasteMenuListAsync()
		{
			CEStatus<List<TasteMenu>> result = new CEStatus<List<TasteMenu>>();
			List<TasteMenu> tasteMenu = new List<TasteMenu>();
			var getResponse = await _serviceWrapper.GetAsync(NetworkConstants.urlTasteMenu).ConfigureAwait(false);
			if (getResponse.Succeeded)
			{
				tasteMenu = JsonConvert.DeserializeObject<List<TasteMenu>>(getResponse.Result);
				result.Succeeded = true;
				result.Result = tasteMenu;
			}
			else
			{
				ReportException("FailedToRetrieveMenu", getResponse.Ex, ErrorSeverity.Error);
				result.Ex = getResponse.Ex;
				result.ErrorCode = getResponse.ErrorCode;
				result.ErrorMessage = getResponse.ErrorMessage;
			}
			return result;
		}

		/// <summary>
		/// The link's URL is used as the PUT target with no body of its own.
		/// </summary>
		public async Task RegisterMenuClickThru(WebApiLinkModel itemLink)
		{
			await _serviceWrapper.PutAsync(itemLink.Link, "RegisterMenuClickThru").ConfigureAwait(false);
		}

		#endregion

		#region Popular/Drunklists

		/// <summary>
		/// Every call raises OnLeaderBoardUpdate with the board it got back.
		/// </summary>
		public async Task<LeaderBoard> GetLeaderBoard()
		{
			var leaderBoard = await _leaderListMgr.GetLeaderBoardAsync(false);
			OnLeaderBoardUpdate?.Invoke(leaderBoard);
			return leaderBoard;
		}

		public BaseObservableCollection<TopRatedViewModel> GetTopRatedCiders()
		{
			return _ciderListMgr.GetTopRatedCiders();
		}

		public BaseObservableCollection<Cider> GetCiderWishlist()
		{
			return _ciderListMgr.GetCiderWishlist();
		}

		public BaseObservableCollection<IDisplayCider> GetListOfUserRatedCiders()
		{
			return _ciderListMgr.GetListOfUserRatedCiders();
		}

		public BaseObservableCollection<Cider> GetRecommendedCiderList()
		{
			return _ciderListMgr.GetRecommendedCiderList();
		}

		public BaseObservableCollection<Cider> GetPrivateDefaultCiderMenu()
		{
			return _privateMenusManager.GetDefaultCiderMenu();
		}

		/// <summary>
		/// Passes through whatever the private menus manager returns for the toggle.
		/// </summary>
		public bool AddToOrRemoveFromDefaultMenuList(Cider cider)
		{
			return _privateMenusManager.AddToOrRemoveFromDefaultMenuList(cider);
		}

		#endregion


		#region Cider Info

		/// <summary>
		/// Failure throws the response's exception rather than returning a status, so callers must
		/// catch.
		/// </summary>
		public async Task<TasteMenuDetailsObject> GetTasteMenuDetailsAsync(string urlTasteMenuDetails)
		{
			var getResponse = await _serviceWrapper.GetAsync(urlTasteMenuDetails).ConfigureAwait(false);
			if (!getResponse.Succeeded)
				throw getResponse.Ex;
			return JsonConvert.DeserializeObject<TasteMenuDetailsObject>(getResponse.Result);
		}

		/// <summary>
		/// The wrapper fetches the menu by QR code against the taste menu base URL. The raw JSON
		/// string is then deserialized.
		/// </summary>
		public async Task<TasteMenuDetailsObject> GetQRCodeTasteMenuAsync(string urlQRCode)
		{
			var jsonString = await _serviceWrapper.GetQRCode(NetworkConstants.urlTasteMenu, urlQRCode).ConfigureAwait(false);
			return JsonConvert.DeserializeObject<TasteMenuDetailsObject>(jsonString);
		}

		public async Task<MoreCiderDetails> GetMoreCiderDetails(string fromInfoString, Cider cider)
		{
			MoreCiderDetails details = null;
			// Built as template + cider id + the tracker's location query string. For example, id
			// 15 gives template + "15" followed by the location parameters.
			string url = CiderInfoUrlTemplate + cider.CiderId.ToString() + _locationTracker.GetLocationUrlString(true);
			try
			{
				var getResponse = await _serviceWrapper.GetAsync(url, fromInfoString).ConfigureAwait(false);
				if (!getResponse.Succeeded) throw getResponse.Ex;

				details = JsonConvert.DeserializeObject<MoreCiderDetails>(getResponse.Result);
				Ratings userRating = details.UserTaste.Ratings.FirstOrDefault(r => r.PropertyId == CiderTasteInfo.StarRatingPropId);
				// Only a star rating that differs from the cached UserLike is written back. The
				// write is marshalled to the UI thread and not awaited.
				if (userRating != null && cider.BasicInfo.UserLike != (int)userRating.Rating)
				{
					InvokeOnUIThread(() => cider.BasicInfo.UserLike = (int)userRating.Rating);
				}

				// If metadata was updated, or we don't have it, reload it
				if (_currentMetadataVersion < details.MetadataVersion && (_metaDataTask == null || _metaDataTask.IsCompleted))
					StartMetaDataLoad();

				if (_metaDataTask != null)
					await EnsureMetaDataIsAvailable().ConfigureAwait(false);

				// The up-vote manager merges the current user's votes into the reviews. Each
				// review then gets CurrentUserId so it can tell the viewer's own entries apart.
				_reviewUpVoteManager.UpdateUserVoteandUpVoteOnReviews(details.ReviewList);
				if (details.ReviewList != null)
				{
					foreach (Review r in details.ReviewList)
						r.CurrentUserId = CurrentUser.UserId;
				}

			}
			catch (Exception e)
			{
				_serviceWrapper.ReportException("GetMoreCiderDetailsFailure", e);
				details = null; // Leave this seemingly redundant line!
			}
			return details;
		}

		/// <summary>
		/// Returns null on failure after reporting it through the wrapper.
		/// </summary>
		public async Task<List<ImageCider>> GetMoreImages(string url)
		{
			List<ImageCider> details = null;
			var getResponse = await _serviceWrapper.GetAsync(url).ConfigureAwait(false);
			if (getResponse.Succeeded)
			{
				var imgList = JsonConvert.DeserializeObject<ImageList>(getResponse.Result);
				details = imgList.Images;
			}
			else
			{
				_serviceWrapper.ReportException("GetMoreCiderImagesFailure", getResponse.Ex);
			}

			return details;
		}

		public async Task SetDefaultCiderImage(Cider cider, ImageCider img)
		{
			// Marks the image as default and approved at urlCiderList + "/15/image/3" for cider 15
			// and image 3. Once the PUT returns, the cached icon is switched to the image's
			// LargeUrl.
			await _serviceWrapper.PutAsync(new SetDefaultCider() { Default = true, Approved = true }, NetworkConstants.urlCiderList + "/" + cider.CiderId.ToString() + "/image/" + img.Id.ToString(), "SetDefaultCiderImage");
			cider.IconUrl = img.LargeUrl;
		}

		#region Add/Edit Cider

		public async Task<CEStatus<Cider>> AddCider(Cidery cidery, MoreCideryInfoObject cideryDetails, EditCiderModel ciderModel)
		{
			return await _ciderListMgr.AddCider(cidery, cideryDetails, ciderModel).ConfigureAwait(false);
		}


		/// <summary>
		/// On success the Result pairs the server's message with the updated details. On failure
		/// the Result stays null and the error fields are copied.
		/// </summary>
		public async Task<CEStatus<Tuple<string, MoreCiderDetails>>> EditCider(WebApiLinkModel editLink, EditCiderModel ciderModel)
		{
			CEStatus<Tuple<string, MoreCiderDetails>> result = new CEStatus<Tuple<string, MoreCiderDetails>>() { Succeeded = false };

			var putResponse = await _serviceWrapper.EditCider(editLink.Link, ciderModel).ConfigureAwait(false);
			if (putResponse.Succeeded)
			{
				JsonResponseEditCider jsonModel = JsonConvert.DeserializeObject<JsonResponseEditCider>(putResponse.Result);
				result.Result = new Tuple<string, MoreCiderDetails>(jsonModel.message, jsonModel.details);
				result.Succeeded = true;
			}
			else
			{
				result.ErrorCode = putResponse.ErrorCode;
				result.ErrorMessage = putResponse.ErrorMessage;
				result.Ex = putResponse.Ex;
			}
			return result;
		}

		public async Task<CEStatus<string>> MergeCider(int survivorId, int mergeId)
		{
			var model = new CiderApiMergeModel() { SurvivorId = survivorId, ToMergeId = mergeId };
			return await _ciderListMgr.MergeCider(model);
		}

		#endregion


		public async Task<byte[]> GetDefaultImage(string urlImage)
		{
			// The failure is reported, but result.Result is still returned as is.
			var result = await _serviceWrapper.GetDefaultImage(urlImage).ConfigureAwait(false);
			if (!result.Succeeded)
				ReportException("GetDefaultImageFailure", result.Ex, ErrorSeverity.Error); // Don't generate an upload, since the default image will just fail for a different reason on the server
			return result.Result;
		}

		public async Task UploadImage(MoreCiderDetails ciderDetails, byte[] image)
		{
			// Uploads to the link the cider details supply for adding images.
			string jsonResult = await _serviceWrapper.UploadImage(ciderDetails.AddImage.Link, image).ConfigureAwait(false);
			var resultModel = JsonConvert.DeserializeObject<ImageUploadResultApiModel>(jsonResult);
			// If this is the most recent upload, set up the cider to display it immediately
			if (resultModel.isNewDefault)
			{
				ciderDetails.IconUrl = resultModel.iconLink;
				ciderDetails.LargeImageUrl = resultModel.imageLink;
			}
		}

		/// <summary>
		/// Attaches a location in priority order: the checked-in location id first, then the
		/// current coordinates as floats. An explicit tagLocation then overrides LocId and LocKind
		/// and sets TagLocWithReview.
		/// </summary>
		ReviewEditModel CreateReviewEditModel(string review, ILocationCheckIn tagLocation)
		{
			ReviewEditModel model = new ReviewEditModel() { Text = review };
			if (_locationTracker.HasLocationId())
			{
				model.LocId = _locationTracker.CheckedInLocationId;
				model.LocKind = _locationTracker.CheckedInLocationKind;
			}
			else if (_locationTracker.HasCurrentCoordinates())
			{
				Coordinates coordinates = _locationTracker.Coordinates;
				if (coordinates != null)
				{
					model.Lat = (float)coordinates.Latitude;
					model.Lng = (float)coordinates.Longitude;
				}
			}
			if (tagLocation != null)
			{
				model.LocId = tagLocation.CheckinLocId;
				model.LocKind = tagLocation.CheckinLocKind;
				model.TagLocWithReview = true;
			}
			return model;
		}

		public async Task<string> PostReview(string review, ILocationCheckIn tagLocation, WebApiLinkModel newReviewLink)
		{
			ReviewEditModel model = CreateReviewEditModel(review, tagLocation);
			string jsonResponse = await _serviceWrapper.PostAsync(model, newReviewLink.Link).ConfigureAwait(false);
			// The response's ciderurl is returned so the caller can reload the cider page.
			var response = JsonConvert.DeserializeObject<AddReviewResponseModel>(jsonResponse);
			return response.ciderurl;
		}

		public async Task<string> UpdateCiderReview(string review, ILocationCheckIn tagLocation, bool overrideLoc, WebApiLinkModel editLink)
		{
			ReviewEditModel model = CreateReviewEditModel(review, tagLocation);
			// overrideLoc tells the server whether an edit may replace the review's stored
			// location.
			model.OverrideLocationOnEdit = overrideLoc;
			string jsonResult = await _serviceWrapper.PutAsync(model, editLink.Link, "UpdateCiderReview").ConfigureAwait(false);
			var result = JsonConvert.DeserializeObject<EditReviewResponseApiModel>(jsonResult);
			RecentActivity updatedActivity = result.ActivityUpdate;
			// When the server returns an activity with a nonzero Id, the matching entry in the
			// cached recent activity feed gets its Description updated in place. The feed is not
			// reloaded.
			if (updatedActivity.Id != 0 && _activityManager.GetRecentActivityFeed() != null)
			{
				RecentActivity existing = _activityManager.GetRecentActivityFeed().FirstOrDefault(ra => ra.Id == updatedActivity.Id);
				if (existing != null)
					existing.Description = updatedActivity.Description;
			}
			return result.CiderUrl;
		}

		/// <summary>
		/// Throws the response's exception on failure and returns the raw response body on success.
		/// </summary>
		public async Task<string> DeleteAsync(WebApiLinkModel deleteLink)
		{
			CEStatus<string> result = await _serviceWrapper.DeleteAsync(deleteLink.Link).ConfigureAwait(false);
			if (!result.Succeeded)
				throw result.Ex;
			return result.Result;
		}

		public async Task<CEStatus<SetRatingJsonResponse>> SetRating(Cider cider, int rating, WebApiLinkModel urlSetRating, int menuId = 0)
		{
			// The local rated list is updated before the server call, and the count it returns is
			// copied onto the response. The local change stays even if the PUT fails.
			int numOfRatedCiders = await _ciderListMgr.UpdateRatedCiderList(cider, rating);
			var res = await SetTasteRating(CiderTasteInfo.StarRatingPropId, rating, urlSetRating, menuId).ConfigureAwait(false);
			if (res.Result != null)
				res.Result.NumberOfUserRatedCiders = numOfRatedCiders;
			return res;
		}

		public async Task<CEStatus<SetRatingJsonResponse>> SetTasteRating(int propID, int rating, WebApiLinkModel urlSetRating, int menuId = 0)
		{
			CEStatus<SetRatingJsonResponse> result = new CEStatus<SetRatingJsonResponse>();

			// The rating model takes location context from the tracker along with the property id,
			// rating and optional menu id. menuId defaults to 0.
			UpdateRatingInfo model = UpdateRatingInfo.CreateUpdateRatingModel(_locationTracker, propID, rating, menuId);
			try
			{
				string jsonString = await _serviceWrapper.PutAsync(model, urlSetRating.Link, "SetTasteRating").ConfigureAwait(false);
				result.Result = JsonConvert.DeserializeObject<SetRatingJsonResponse>(jsonString);
				result.Succeeded = true;
			}
			catch (Exception e)
			{
				result.Succeeded = false;
				result.Ex = e;
				result.ErrorCode = CEReturnUtils.ExceptionToReturnCode(e);
			}
			return result;
		}
		#endregion

		#region RecentActivityFeed



		public event Action<LeaderBoard> OnLeaderBoardUpdate; // Any time the leaderboard is refreshed from the server
		/// <summary>
		/// A requested leaderboard refresh starts on the thread pool and is not awaited. The feed
		/// is fetched and returned without waiting for it.
		/// </summary>
		public async Task<BaseObservableCollection<RecentActivity>> GetRecentActivityFeed(bool refresh, bool getEarlierFeed, bool forceReload, bool refreshLeaderBoard)
		{
			if (refreshLeaderBoard) // Whether by request or not we should get all of this, since we aren't waiting for all of it
			{
				Task.Run(async () =>
				{
					var leaderBoard = await GetLeaderBoard();
					OnLeaderBoardUpdate?.Invoke(leaderBoard);
				});
			}

			return await _activityManager.GetRecentActivityFeed(refresh, getEarlierFeed, forceReload);
		}

		public List<FeaturedActivity> GetFeaturedActivityFeed()
		{
			return _activityManager.GetFeaturedActivityFeed();
		}

		#endregion

		// Signal that the next batch of 'Calls' made to the server (e.g. adding a new badge) is effectively under a new account (change of location, etc.)
		public async Task<LoginResult> UpdateUserVerificationModel()
		{
			// Only a Success result rebuilds the notification list.
			var result = await _serviceWrapper.UpdateTokenVerificationModel();
			if (result == LoginResult.Success)
				await UpdateNotificationList().ConfigureAwait(false);
			return result;
		}

		public async Task<CEStatus<PublicProfile>> GetPublicProfileAsync(WebApiLinkModel profileLink)
		{
			CEStatus<PublicProfile> result = new CEStatus<PublicProfile>() { Succeeded = false };

			try
			{
				var getResponse = await _serviceWrapper.GetAsync(profileLink.Link).ConfigureAwait(false);
				// Gone returns at once with "User not found" and is not reported. Any other
				// failure is rethrown into the catch, reported, and returned with a generic
				// message.
				if (getResponse.ErrorCode == CEReturnCode.Gone)
				{
					result.ErrorCode = CEReturnCode.Gone;  // Tell ui refresh failed
					result.ErrorMessage = "User not found";
					return result;
				}
				if (!getResponse.Succeeded)
					throw getResponse.Ex;
				result.Result = JsonConvert.DeserializeObject<PublicProfile>(getResponse.Result);
				result.Succeeded = true;
				// A fetched profile gets the same enrichment as the current user's: cider names,
				// local up-votes, and removal of reviews for unknown ciders.
				await UpdateProfileData(_ciderListMgr, _reviewUpVoteManager, result.Result);
			}

			catch (Exception e)
			{
				result.ErrorMessage = "Failed to retrieve profile";
				_serviceWrapper.ReportException("GetPublicProfileAsyncFailure", e);
			}

			return result;
		}

		/// <summary>
		/// Because it is static, the lock is shared by every repository instance, not just this
		/// one.
		/// </summary>
		static SemaphoreSlim _updateLock = new SemaphoreSlim(1); // As soon as the 2nd level of metadata is loaded from cache we can have a race condition with the server load result

		/// <summary>
		/// Merges four notification arrays into one list. Review votes need the review in the
		/// current user's profile and its cider, new-cider notices need the cider, and admin
		/// messages fall back from cider to cidery to message only. The list is then sorted newest
		/// first and published on the UI thread.
		/// </summary>
		private async Task UpdateNotificationList()
		{
			var notificationsModel = _serviceWrapper.Notifications;
			// With no notifications from the wrapper, empty arrays are used so every loop below
			// runs zero times.
			if (notificationsModel == null)
				notificationsModel = new UserNotificationsModel() { NewReviewVotes = new ReviewVoteNotificationModel[0], RecentSeenReviewVotes = new ReviewVoteNotificationModel[0],
											NewCiderNotifications = new NewCiderNotificationModel[0], AdminMessageNotifications = new AdminMessageNotificationModel[0], WhenRetrieved = DateTime.Now.AddDays(-1), };
			PublicProfile profile = CurrentUser.GetPublicProfileNoLoad();

			List<NotificationModel> notifications = new List<NotificationModel>();

			// The cutoff is 20 seconds before retrieval. For example, retrieval at 12:00:00 gives
			// 11:59:40, so a notice stamped 11:59:50 gets false for the last constructor flag and
			// one stamped 11:00 gets true.
			var newCutoffTime = notificationsModel.WhenRetrieved > DateTime.MinValue ? notificationsModel.WhenRetrieved.AddSeconds(-20) : DateTime.MinValue;

			// Votes whose review is not in the current profile, or whose cider cannot be resolved,
			// are skipped.
			foreach (var n in notificationsModel.NewReviewVotes)
			{
				var rev = profile?.Reviews.FirstOrDefault(r => r.ReviewId == n.ReviewId);
				if (rev == null)
					continue;
				Cider cider = await GetCiderNoLoad(rev.CiderId);
				if (cider == null)
					continue;
				// New review votes always pass false, and recently seen votes below always pass
				// true.
				notifications.Add(new NotificationModel(n, cider, false));
			}

			foreach (var n in notificationsModel.NewCiderNotifications)
			{
				Cider cider = await GetCiderNoLoad(n.CiderId);
				if (cider == null)
					continue;
				notifications.Add(new NotificationModel(cider, n.NotificationDateStamp, n.NotificationDateStamp < newCutoffTime));
			}

			foreach (var n in notificationsModel.RecentSeenReviewVotes)
			{
				var rev = profile?.Reviews.FirstOrDefault(r => r.ReviewId == n.ReviewId);
				if (rev == null)
					continue;
				Cider cider = await GetCiderNoLoad(rev.CiderId);
				if (cider == null)
					continue;
				notifications.Add(new NotificationModel(n, cider, true));
			}
			// An admin message linked to a cider or cidery clears that object's cached details
			// before it is added.
			foreach (var n in notificationsModel.AdminMessageNotifications)
			{
				Cider cider = n.CiderId.HasValue ? await GetCiderNoLoad(n.CiderId.Value) : null;
				if (cider != null)
				{
					cider.ClearCachedDetails(); // Force refetch of details on click
					notifications.Add(new NotificationModel(n, cider, n.NotificationDateStamp < newCutoffTime));
				}
				else
				{
					Cidery cidery = n.CideryId.HasValue ? await GetCideryNoLoad(n.CideryId.Value) : null;
					if (cidery != null)
					{
						cidery.ClearCachedDetails(); // Force refetch of details on click
						notifications.Add(new NotificationModel(n, cidery, n.NotificationDateStamp < newCutoffTime));
					}
					else
					{
						notifications.Add(new NotificationModel(n, n.NotificationDateStamp < newCutoffTime));
					}
				}
			}

			// Sorted by NotificationTime descending, so the newest is first.
			notifications = notifications.OrderByDescending(n => n.NotificationTime).ToList();

			// Clear and refill happen in a single UI-thread action, and the unseen count is raised
			// only after the new contents are in place.
			await InvokeOnUIThread(() => // In case somebody is looking at notifications while we change it
			{
				Notifications.Clear();
				foreach (var n in notifications)
				{
					Notifications.Add(n);
				}
				NotificationCountChanged?.Invoke(Notifications.Where(n => !n.HaveSeen).Count());
			});
		}

		/// <summary>
		/// Wait(0) does not block. If another update holds the lock, this call skips all of its
		/// work instead of queueing.
		/// </summary>
		private async Task UpdateProfileData(CiderListMgr ciderListMgr, CurrentUserReviewUpVoteManager reviewUpVoteManager, PublicProfile profile)
		{
			if (profile != null)
			{
				if (_updateLock.Wait(0)) // There appears to be some sort of race condition on iOS (solved with lock & flag) and android (solved with lock)
				{
					List<Review> unknownCiderReviews = new List<Review>();
					// A review the server lists as not voted but which the local up-vote manager
					// records as up-voted is shown as liked, and its UpVotes is raised by one.
					foreach (Review rev in profile.Reviews)
					{
						Cider cider = await ciderListMgr.GetCiderNoLoad(rev.CiderId);
						if (cider != null)
						{
							rev.CiderName = cider.Name;
							if (rev.UserVote == (int)Vote.NotVoted && reviewUpVoteManager.IsReviewUpvoted(rev.ReviewId))
							{
								rev.UserVote = (int)Vote.VotedLike;
								rev.UpVotes++;
							}
						}
						else
							unknownCiderReviews.Add(rev);
					}
					// Reviews for unknown ciders are collected first and removed after the loop,
					// because the list cannot be changed while it is being enumerated.
					foreach (Review r in unknownCiderReviews)
						profile.Reviews.Remove(r);

					// The badge flag is set only when the profile belongs to the current user. It
					// is true if any badge has not yet been notified.
					if (CurrentUser.UserId == profile.UserId)
					{
						CurrentUser.HasNewBadges = profile.Badges.Any(b => !b.HasBeenNotified);
					}

					_updateLock.Release();
				}
			}
		}

		public async Task<CEReturnCode> UpdateUserAccountAsync(WebApiLinkModel link, AccountUpdateModel model, PublicProfile profile, bool awaitServerResponse = true)
		{
			CEReturnCode result = CEReturnCode.Ok;
			try
			{
				// When awaited, a failed PUT jumps to the catch and skips the local profile
				// changes. When not awaited, the PUT runs in the background, its errors are
				// dropped, and the local changes always apply.
				if (awaitServerResponse)
				{
					await _serviceWrapper.PutAsync(model, link.Link, "UpdateUserAccountAsync").ConfigureAwait(false);
				}
				else
				{
					Task.Run(async () =>
					{
						try
						{
							await _serviceWrapper.PutAsync(model, link.Link, "UpdateUserAccountAsync").ConfigureAwait(false);
						}
						catch // Optimistic continuation strategy (Continue as if we actually got success from the server regardless)
						{ }
					});
				}
				// Only fields whose Change flags are set are copied onto the profile or
				// CurrentUser. The UI-thread call is not awaited, so these changes may land after
				// the method returns.
				InvokeOnUIThread(() =>
				{
					if (model.ChangeUsername.HasValue && model.ChangeUsername.Value)
						profile.Username = model.NewUsername;
					if (model.ChangeBlogUrl.HasValue && model.ChangeBlogUrl.Value)
						profile.Blog = model.NewBlogUrl;
					if (model.ChangeStatement.HasValue && model.ChangeStatement.Value)
						profile.Statement = model.NewStatement;
					if (model.ChangeTwitterName.HasValue && model.ChangeTwitterName.Value)
						profile.TwitterName = model.NewTwitterName;
					if (model.ChangeCountry)
						profile.CountryId = model.NewCountryId;
					if (model.ChangeState)
						profile.State = model.NewState;
					if (model.ChangeCity)
						profile.City = model.NewCity;
					if (model.ChangePrivacyOptions)
						CurrentUser.ShowOnlyMyCountry = model.NewShowOnlyMyCountry;
					if (model.ChangeDrunkListVisibility)
						CurrentUser.DrunkListVisibility = model.NewDrunkListVisibility;
					// Any NotificationsSeenAt value marks every notification as seen and raises
					// the count as 0.
					if (model.NotificationsSeenAt != null)
					{
						foreach (var n in Notifications)
						{
							n.HaveSeen = true;
						}
						NotificationCountChanged?.Invoke(0);
					}
				});
			}
			catch (Exception e)
			{
				// The exception is mapped to a return code. Conflict is reported as a warning, and
				// every other failure as an error.
				result = CEReturnUtils.ExceptionToReturnCode(e);
				if (result == CEReturnCode.Conflict) // This was handled previously as sucess, not sure why
					ReportException("UpdateUserNameConflict", e, ErrorSeverity.Warning);
				else
					ReportException("UpdateUserAccountAsyncFailure", e, ErrorSeverity.Error);
			}
			return result;
		}

		/// <summary>
		/// Deserialized from the vote PUT response, of which only votes is used.
		/// </summary>
		public class ReviewVoteResponseModel
		{
			public int reviewId { get; set; }
			public int votes { get; set; }
		}

		/// <summary>
		/// Updates the local up-vote manager first so the UI reflects the vote immediately, then
		/// PUTs to the server. The local change is reversed if the request fails or the reply
		/// cannot be parsed.
		/// </summary>
		public async Task<CEStatus<int>> LogReviewVote(bool upVote, int reviewId, int ciderId)
		{
			if (upVote)
				_reviewUpVoteManager.UpvoteReview(reviewId, ciderId);
			else
				_reviewUpVoteManager.DownvoteReview(reviewId, ciderId);
			// Immediate update UI

			string url = (upVote ? ReviewUpVoteUrlTemplate : ReviewClearVoteUrlTemplate);
			// Makes sure there is one slash before the id. For example, ".../upvote" with review
			// 42 becomes ".../upvote/42", and ".../upvote/" does not get a second slash.
			if (url[url.Length - 1] != '/')
				url += '/';
			url += reviewId.ToString();
			var result = new CEStatus<int>() { Succeeded = false };

			var putResponse = await _serviceWrapper.PutAsync(url, "LogReviewVote").ConfigureAwait(false);
			if (putResponse.Succeeded)
			{
				try
				{
					ReviewVoteResponseModel response = JsonConvert.DeserializeObject<ReviewVoteResponseModel>(putResponse.Result);
					result.Succeeded = true;
					result.Result = response.votes;
				}
				catch
				{
					result.Succeeded = false;
					result.ErrorCode = CEReturnCode.Failure;
					result.ErrorMessage = "Sorry, unable to communicate with server. Please try again, or restart the app.";
				}
			}
			else
			{
				result.ErrorCode = putResponse.ErrorCode;
				result.ErrorMessage = putResponse.ErrorMessage;
			}
			if (!result.Succeeded)
			{
				// PUT back the original state
				if (upVote)
					_reviewUpVoteManager.DownvoteReview(reviewId, ciderId);
				else
					_reviewUpVoteManager.UpvoteReview(reviewId, ciderId);
			}
			return result;
		}

		/// <summary>
		/// Also changes the Review's UserVote and UpVotes before the call, and undoes both on
		/// failure. For example, an up-vote on a review with 4 goes to 5 and back to 4 if the
		/// server rejects it.
		/// </summary>
		public async Task<CEStatus<int>> LogReviewVote(bool upVote, Review rev)
		{
			rev.UserVote = upVote ? (int)Vote.VotedLike : (int)Vote.NotVoted;
			rev.UpVotes = upVote ? rev.UpVotes + 1 : rev.UpVotes - 1;
			var result = await LogReviewVote(upVote, rev.ReviewId, rev.CiderId);
			if (!result.Succeeded)
			{
				rev.UserVote = upVote ? (int)Vote.NotVoted : (int)Vote.VotedLike;
				rev.UpVotes = upVote ? rev.UpVotes - 1 : rev.UpVotes + 1;
			}
			return result;
		}

		/// <summary>
		/// Following adds the user through the leaderboard manager and finds the TargetId in the
		/// returned list. Unfollowing looks the user up in the cached personal board and deletes
		/// them. A null from either manager call is returned at once.
		/// </summary>
		public async Task<List<Leader>> FollowOrUnfollowUserByNameAsync(bool follow, string user, int userId = 0)
		{
			int targetUserId = 0;
			List<Leader> result = null;

			if (follow)
			{
				result = await _leaderListMgr.AddNewUserToPersonalLeaderBoard(user, userId);
				if (result == null)
					return result;

				// Usernames are compared with both sides lowercased, so a different case still
				// matches.
				var followedUser = result.FirstOrDefault(u => u.username.ToLower() == user.ToLower());
				if (followedUser != null)
				{
					targetUserId = followedUser.userprofile.TargetId;
				}
			}
			else
			{
				// If the user is not on the cached personal board, nothing is sent to the server,
				// and null is returned.
				var followedUser = _leaderListMgr.GetLeaderBoardNoLoad().personal.FirstOrDefault(u => u.username.ToLower() == user.ToLower());
				if (followedUser != null)
				{
					targetUserId = followedUser.userprofile.TargetId;
					result = await _leaderListMgr.DeleteUserFromPersonalLeaderBoard(user, targetUserId);
					if (result == null)
						return result;
				}
			}
			// The local follow flag is changed only when a target id was found.
			if (targetUserId != 0)
			{
				FollowMgr followMgr = new FollowMgr(CurrentUser, _activityManager, InvokeOnUIThread);
				followMgr.SetFollowUserFlag(targetUserId, follow);
			}

			return result;
		}

		public async Task<bool> FollowOrUnfollowCideryAsync(Cidery cidery, bool follow)
		{
			// Need to get the correct url
			MoreCideryInfoObject details = await cidery.GetDetailsAsync("FollowOrUnfollowCideryAsyncMethod", false).ConfigureAwait(false);
			// The follow and unfollow links come from the cidery's details, so the details are
			// loaded first.
			string url = follow ? details.FollowLink.Link : details.UnfollowLink.Link;

			var result = await _serviceWrapper.PutAsync(url, "FollowOrUnfollowCideryAsync").ConfigureAwait(false);
			if (!result.Succeeded)
				return false;
			// On success the follower count from the reply and the new state are applied through
			// FollowMgr.
			CideryFollowResponseModel response = JsonConvert.DeserializeObject<CideryFollowResponseModel>(result.Result);

			FollowMgr followMgr = new FollowMgr(CurrentUser, _activityManager, InvokeOnUIThread);
			followMgr.SetFollowCideryFlag(details, response.NumFollowers, follow);

			return true;
		}

		public async Task<bool> LikeOrUnlikeCideryAsync(Cidery cidery, bool like)
		{
			MoreCideryInfoObject details = await cidery.GetDetailsAsync("LikeOrUnlikeCideryAsyncMethod", false).ConfigureAwait(false);
			string url = like ? details.LikeLink.Link : details.UnlikeLink.Link;

			var result = await _serviceWrapper.PutAsync(url, "LikeOrUnlikeCideryAsync").ConfigureAwait(false);
			if (!result.Succeeded)
				return false;

			CideryLikeResponseModel response = JsonConvert.DeserializeObject<CideryLikeResponseModel>(result.Result);
			// The count and flag are updated on the UI thread and awaited before CurrentUser's
			// list is changed.
			await InvokeOnUIThread(() => // Do UI stuff (Not really needed, as we aren't showing the user the heart count, only whether they liked it or not)
			{
				details.NumLikes = response.NumLikes;
				details.UserLikes = like;
			});

			// The like list is kept free of duplicates: unliking removes the id, and liking adds
			// it only if it is absent.
			if (!like)
				CurrentUser.LikesCideryIds.Remove(cidery.CideryId);
			else if (!CurrentUser.LikesCideryIds.Contains(cidery.CideryId))
				CurrentUser.LikesCideryIds.Add(cidery.CideryId);
			return true;
		}

		public async Task<bool> SetCurrentUserRaterLevelAsync(int toLevel)
		{
			bool success = false;
			var result = await _serviceWrapper.PutAsync(NetworkConstants.urlUpdateRaterLevel + "?toLevel=" + toLevel.ToString(), "SetCurrentUserRaterLevelAsync").ConfigureAwait(false);
			if (result.Succeeded)
			{
				// The local rater level changes only after the server accepts it.
				CurrentUser.RaterLevel = toLevel;
				success = true;
			}
			return success;
		}

		public async Task SendRecommendationFeedback(FeedbackKind kind, string feedbackUrl)
		{
			// The enum's integer value is sent. For example, a kind whose value is 2 gives
			// feedbackUrl + "?kind=2".
			string url = feedbackUrl + "?kind=" + ((int)kind).ToString();
			await _serviceWrapper.PutAsync(url, "SendRecommendationFeedback").ConfigureAwait(false);
		}

		#region Wishlist
		public async Task SetWishlistState(Cider cider, bool toState, WebApiLinkModel wishlistUrl)
		{
			await _ciderListMgr.SetWishlistState(cider, toState, wishlistUrl).ConfigureAwait(false);
		}
		#endregion

		public async Task<CEStatus<Tuple<List<Cidery>, List<RetailerApiModel>>>> GetListOfCideriesThatShipToLocation(int countryId, string usState)
		{
			string searchUrl = NetworkConstants.urlSearchCideriesThatShipToLocation;
			// A non-blank usState forces countryId=1 in the query and ignores the countryId
			// argument. Otherwise only the given countryId is sent.
			if (!string.IsNullOrWhiteSpace(usState))
				searchUrl += "?countryId=1&state=" + Uri.EscapeDataString(usState);
			else
				searchUrl += "?countryId=" + countryId.ToString();

			CEStatus<string> getResult = await _serviceWrapper.GetAsync(searchUrl);
			var result = new CEStatus<Tuple<List<Cidery>, List<RetailerApiModel>>>();
			if (!getResult.Succeeded)
			{
				result.ErrorMessage = getResult.ErrorMessage;
				result.ErrorCode = getResult.ErrorCode;
				result.Ex = getResult.Ex;
				return result;
			}

			result.Succeeded = true;
			var cideryList = new List<Cidery>();

			ShippingSearchResponseApiModel shippingSearchResponse = JsonConvert.DeserializeObject<ShippingSearchResponseApiModel>(getResult.Result);
			// Updates the shared OnlineRetailerTemplate the same way GetAllOnlineRetailers does.
			OnlineRetailerTemplate = shippingSearchResponse.OnlineRetailerTemplate;
			if (shippingSearchResponse.CideryIds != null)
			{
				// Cideries are loaded one at a time, unresolved ids are dropped, and the survivors
				// are sorted by Name.
				foreach (var id in shippingSearchResponse.CideryIds)
				{
					Cidery cidery = await GetCidery(id);
					if (cidery != null)
						cideryList.Add(cidery);
				}
				cideryList = cideryList.OrderBy(c => c.Name).ToList();
			}
			// A missing RetailerInfo becomes an empty list, so both halves of the tuple are
			// non-null on success.
			List<RetailerApiModel> retailPlaces = shippingSearchResponse.RetailerInfo ?? new List<RetailerApiModel>();

			result.Result = new Tuple<List<Cidery>, List<RetailerApiModel>>(cideryList, retailPlaces);

			return result;
		}

		public async Task<CEStatus<EditReponseModel>> AddOnlineRetailBusiness(OnlineRetailerEditApiModel editApiModel)
		{
			var postResult = await _serviceWrapper.PostNewObject(NetworkConstants.urlOnlineRetailers, editApiModel, true).ConfigureAwait(false);
			var result = new CEStatus<EditReponseModel>();
			if (postResult.Succeeded)
			{
				result.Succeeded = true;
				result.Result = JsonConvert.DeserializeObject<EditReponseModel>(postResult.Result);
				// After creation, the full Location is fetched by RetailPlaceId. If that fetch
				// fails, AddedRetailer stays unset but the overall result still succeeds.
				var addedLocationResult = await GetLocationDetails(result.Result.RetailPlaceId);
				if (addedLocationResult != null && addedLocationResult.Succeeded)
					result.Result.AddedRetailer = addedLocationResult.Result;
			}
			else
			{
				result.Succeeded = false;
				result.Ex = postResult.Ex;
				result.ErrorCode = postResult.ErrorCode;
				result.ErrorMessage = postResult.ErrorMessage;
			}
			return result;
		}

		public async Task<CEStatus<EditReponseModel>> EditOnlineRetailBusiness(string retailerId, OnlineRetailerEditApiModel editApiModel)
		{
			var result = new CEStatus<EditReponseModel>();
			try
			{
				// Here PutAsync returns the body string, and any exception from the PUT, the parse
				// or the follow-up lookup becomes a failed status.
				var putResult = await _serviceWrapper.PutAsync(editApiModel, NetworkConstants.urlOnlineRetailers + "/" + retailerId, "EditOnlineRetailBusiness").ConfigureAwait(false);
				result.Result = JsonConvert.DeserializeObject<EditReponseModel>(putResult);
				var addedLocationResult = await GetLocationDetails(result.Result.RetailPlaceId);
				if (addedLocationResult != null && addedLocationResult.Succeeded)
					result.Result.AddedRetailer = addedLocationResult.Result;
				result.Succeeded = true;
			}
			catch (Exception ex)
			{
				result.Succeeded = false;
				result.Ex = ex;
				result.ErrorCode = CEReturnUtils.ExceptionToReturnCode(ex);
			}
			return result;
		}

		public async Task<CEStatus<HashSet<int>>> GetCountriesWithOnlineRetailBusinesses()
		{
			var result = new CEStatus<HashSet<int>>();

			var getResult = await _serviceWrapper.GetAsync(NetworkConstants.urlOnlineRetailerCountries).ConfigureAwait(false);
			if (!getResult.Succeeded)
			{
				result.Succeeded = false;
				result.Ex = getResult.Ex;
				result.ErrorCode = getResult.ErrorCode;
				result.ErrorMessage = getResult.ErrorMessage;
				return result;
			}

			// Only the CountryIds set from the reply is returned.
			var resultData = JsonConvert.DeserializeObject<global::DataAccessLayer.JsonModel.Retailers.OnlineRetailerCountryList>(getResult.Result);
			result.Result = resultData.CountryIds;
			result.Succeeded = true;
			return result;
		}


		public async Task<CEStatus<List<FAQEntryModel>>> GetFAQEntries()
		{
			CEStatus<List<FAQEntryModel>> result = new CEStatus<List<FAQEntryModel>>();
			// The list is cached for one day by local time. A failed refresh returns a failed
			// status and does not fall back to the older cached entries.
			if (_faq == null || DateTime.Now.Subtract(_faqFetchedAt).CompareTo(TimeSpan.FromDays(1)) > 0)
			{
				try
				{
					string url = NetworkConstants.urlFAQList;
					// Only "ios", in any letter case, asks for the iOS list. A null or any other
					// platform string gets the android list.
					if (_platform != null && _platform.ToLower() == "ios")
						url += "?plat=ios";
					else
						url += "?plat=android";
					var getResponse = await _serviceWrapper.GetAsync(url).ConfigureAwait(false);
					if (!getResponse.Succeeded)
						throw getResponse.Ex;
					_faq = JsonConvert.DeserializeObject<FAQListModel>(getResponse.Result);
					_faqFetchedAt = DateTime.Now;
					result.Succeeded = true;
					result.Result = _faq.Entries;
				}
				catch (Exception e)
				{
					result.Succeeded = false;
					result.ErrorMessage = e.Message;
					_serviceWrapper.ReportException("FAQListFailure", e);
				}
			}
			else
			{
				result.Succeeded = true;
				result.Result = _faq.Entries;
			}
			return result;
		}

		/// <summary>
		/// Exceptions are reported and swallowed, so the caller cannot tell whether the request was
		/// delivered.
		/// </summary>
		public async Task SubmitContactRequest(ContactRequestModel model)
		{
			try
			{
				await _serviceWrapper.PostAsync(model, NetworkConstants.urlSubmitContact).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				_serviceWrapper.ReportException("SubmitContactRequestFailure", e);
			}
		}

		public async Task SubmitIssueReportRequest(IssueReportModel model)
		{
			try
			{
				await _serviceWrapper.PostAsync(model, NetworkConstants.urlSubmitIssueReport).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				_serviceWrapper.ReportException("SubmitIssueReportRequestFailure", e);
			}
		}

		/// <summary>
		/// Telemetry runs on the thread pool and is not awaited, so reporting never delays the
		/// calling method.
		/// </summary>
		public void ReportException(string name, Exception ex, ErrorSeverity severity, string key = null, string value = null)
		{
			Task.Run(() => { _telemetry.ReportException(name, ex, severity, key, value); }).ConfigureAwait(false);
		}

		public void ReportException(string name, Exception ex, ErrorSeverity severity, Dictionary<string, string> keyValues)
		{
			Task.Run(() => { _telemetry.ReportException(name, ex, severity, keyValues); }).ConfigureAwait(false);
		}
	}

}
