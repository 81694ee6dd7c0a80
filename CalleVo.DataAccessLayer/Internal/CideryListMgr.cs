/*
 * Keeps the cidery list in a local SQL database and an in-memory cache of Cidery objects, and
 * keeps both in step with a web service. The constructor starts LoadInitialState in the
 * background, which seeds the database from an embedded JSON resource or from the server and loads
 * location metadata; public lookups first await that task. UpdateFromServer fetches either the
 * full list or only the changes since the last server timestamp, and applies them under
 * _cacheLock, which also guards the lookups that fill the cache. Adds and edits go to the server
 * first, then to the database, then to the cache, and changes to already cached objects run on the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataAccessLayer;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.Internal;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.Utility;

namespace CalleVo.Data.Internal
{
    public class CideryListMgr
    {
        WebServiceWrapper _serviceWrapper;
        AnalyticsCoordinator _telemetry;
        ILocalFile _localFileHandler;
        FormsCiderRepository _repo;
        string _listLoadUrl;
        string _listUpdateUrl;
        public string CideryInfoUrlTemplate { get; private set; }

        /// <summary>
        /// Used here only to read the cidery list embedded at build time, which seeds an empty
        /// database.
        /// </summary>
        LocalJsonFileCache<CideryListApiModel> _jsonFileCache;
        DateTime _lastUpdateReceived;
        /// <summary>
        /// Server timestamp of the last list that was applied; incremental requests ask for the
        /// changes after it.
        /// </summary>
        DateTime _lastServerTimestamp;
        /// <summary>
        /// Country and state data used to attach a country to each Cidery; it stays null until
        /// initialization or an update loads it, which is what IsCideryListAvailable reports.
        /// </summary>
        LocationMetadataApiModel _locationMetadata;

        // save off the _initialization task, so we can wait on it to complete
        // these data structures will not be ready to access until the _initializationTask has run.
        readonly Dictionary<int, Cidery> _cache = new Dictionary<int, Cidery>();
        /// <summary>
        /// Guards _cache and writes to the cidery table, so lookups never see a full reload that
        /// has emptied the table but not yet refilled it.
        /// </summary>
        SemaphoreSlim _cacheLock = new SemaphoreSlim (1);
        /// <summary>
        /// Lets one server update run at a time; UpdateFromServer tries it without waiting and
        /// returns at once if another update holds it.
        /// </summary>
        SemaphoreSlim _updateLock = new SemaphoreSlim (1);
        Task _initializationTask;
        /// <summary>
        /// Raised with the ids an incremental update removed, after they are gone from both the
        /// cache and the database.
        /// </summary>
        public event Action<IEnumerable<int>> OnRemoveCideries;

        public CideryListMgr(
            IDataSource dataSourceInfo, WebServiceWrapper serviceWrapper, AnalyticsCoordinator telemetry, global::DataAccessLayer.ICryptoProvider pclCrypto,
            ILocalFile localFileHandler, ILocalSettings localSettings, FormsCiderRepository repo)
        {
            _serviceWrapper = serviceWrapper;
            _telemetry = telemetry;
            _localFileHandler = localFileHandler;
            _repo = repo;
            // The file cache is created with the current user's name and id, so _repo.CurrentUser
            // must be set before this manager is built.
            _jsonFileCache = new LocalJsonFileCache<CideryListApiModel> (
                dataSourceInfo, _localFileHandler, localSettings, pclCrypto, _telemetry, _repo.CurrentUser.Username, _repo.CurrentUser.UserId);
            _listLoadUrl = NetworkConstants.urlCideryList;
            _listUpdateUrl = NetworkConstants.urlCideryListUpdates;
            // Runs the first load on the thread pool; lookups await _initializationTask instead of
            // the constructor blocking.
            _initializationTask = Task.Run(LoadInitialState);
        }

        /// <summary>
        /// Three paths: an empty database with an embedded list is seeded from it and then
        /// refreshed in the background; an empty database without one waits for a full server
        /// download; a filled database reloads its stored metadata and refreshes in the background.
        /// </summary>
        async Task LoadInitialState()
        {
            int cideryCountInDb = await SQLDatabase.Current.CideryCount();
            if (cideryCountInDb == 0) {
                // no cideries in the database.  Try to initialize from the (possibly stale, but at least offline available) \
                // list that was embedded at build time
                var cideryListModelFromInitialJsonResource = _jsonFileCache.ReadFileFromJsonResource ();
                if (cideryListModelFromInitialJsonResource != null) {
                    // Held so no lookup reads the table while the seed rows are being inserted.
                    await _cacheLock.WaitAsync();
                    try {
                        await SQLDatabase.Current.InsertCideries (cideryListModelFromInitialJsonResource.Cideries);
                        await SQLDatabase.Current.SaveCideryMetadata(cideryListModelFromInitialJsonResource);
                    } finally {
                        _cacheLock.Release();
                    }
                    await SetCideryInfoAndUpdateFromServer ();
                } else {
                    await UpdateFromServer (forceReload: true);
                }
            } else {
                // we already have cideries in the db (maybe from a previous run, maybe from the embedded json we just loaded)
                await SetCideryInfoAndUpdateFromServer ();
            }
        }

        async Task SetCideryInfoAndUpdateFromServer()
        {
            // Restores the state saved by a previous update, so the incremental request started
            // below asks only for changes since then.
            _lastServerTimestamp = await SQLDatabase.Current.GetLastServerCideryUpdateTime();
            CideryInfoUrlTemplate = await SQLDatabase.Current.GetCideryInfoTemplate();
            _locationMetadata = await SQLDatabase.Current.GetLocationMetadata();
            // Not awaited: initialization finishes, and lookups go ahead, without waiting for the
            // network.
            Task.Run (() => UpdateFromServer (forceReload: false));
        }

        public async Task RefreshFromServer()
        {
            await UpdateFromServer (forceReload: false);
        }

        /// <summary>
        /// forceReload picks the full-list URL; otherwise the update URL carries the last server
        /// timestamp. Whether the reply is applied as incremental is decided by its IsIncremental
        /// flag, not by the request.
        /// </summary>
        async Task UpdateFromServer (bool forceReload)
        {
            string listUrl;
            if (forceReload) {
                listUrl = _listLoadUrl + "?AppPlat=" + CEServiceResolver.LocalSettings.LookupSetting ("ceAppPlatform")
                    + "&AppVer=" + CEServiceResolver.LocalSettings.LookupSetting ("ceAppVersion");
            } else {
                // The timestamp is appended in round-trip ("O") format directly after the base
                // URL, so _listUpdateUrl must end where that value belongs; the other parameters
                // follow with &.
                listUrl = _listUpdateUrl + _lastServerTimestamp.ToString ("O") 
                    + "&AppPlat=" + CEServiceResolver.LocalSettings.LookupSetting("ceAppPlatform")
                    + "&AppVer=" + CEServiceResolver.LocalSettings.LookupSetting("ceAppVersion");
            }
            // Wait(0) does not block: if another update holds the lock, this call returns at once
            // and callers work with whatever data is already there.
            if (!_updateLock.Wait (0)) {
                return;
            }
            try {
                CEStatus<string> result = await _serviceWrapper.GetAsync(listUrl).ConfigureAwait(continueOnCapturedContext: false);
                if (!result.Succeeded) {
                    // A timeout is dropped quietly; any other failure is thrown into the catch
                    // below and reported to telemetry. Either way the lock is released and no
                    // state changes.
                    if (result.ErrorCode != CEReturnCode.NetworkTimeout) {
                        throw result.Ex;
                    } else {
                        // we've had a network timeout.  Nothing to do here other than return, and ignore
                        // it.  An update will likely happen at a later point.
                        return;
                    }
                }
                _lastUpdateReceived = DateTime.UtcNow;
                var model = JsonConvert.DeserializeObject<CideryListApiModel> (result.Result);
                await _cacheLock.WaitAsync ();
                try {
                    // A full list replaces everything, the cache included, so Cidery objects
                    // handed out earlier are no longer tracked and later lookups build new ones.
                    if (!model.IsIncremental) {
                        _cache.Clear ();
                        await SQLDatabase.Current.ClearCideryTable();
                        await SQLDatabase.Current.InsertOrUpdateCideries (model.Cideries);
                    } else {
                        await UpdateLocalCideryStores (model);
                    }
                    await SQLDatabase.Current.SaveCideryMetadata(model);
                } finally {
                    _cacheLock.Release();
                }
                // Set only after the data is saved, so a failed write keeps the old timestamp and
                // the next incremental request asks for the same range again.
                _lastServerTimestamp = model.Timestamp;
                CideryInfoUrlTemplate = model.CideryInfoTemplate;
                _locationMetadata = await SQLDatabase.Current.GetLocationMetadata();
            } catch (Exception ex) {
                _telemetry.ReportException ("CideryListMgr.UpdateFromServer", ex, ErrorSeverity.Error, null, null);
            } finally {
                _updateLock.Release ();
            }
        }

        DateTime _lastReloadRequest;
        /// <summary>
        /// Returns true once location metadata has loaded. When an update is asked for, a request
        /// within ten seconds of the previous one becomes a full reload: two calls five seconds
        /// apart give 5 s &lt; 10 s, so the second call downloads the whole list, while the very
        /// first call compares against DateTime.MinValue and stays incremental.
        /// </summary>
        public async Task<bool> IsCideryListAvailable (bool updateFromServer)
        {
            if (!_initializationTask.IsCompleted) {
                await _initializationTask;
            }
            if (updateFromServer) {
                var forceReload = (DateTime.Now - _lastReloadRequest) < TimeSpan.FromSeconds (10);
                await UpdateFromServer (forceReload: forceReload);
                // Stamped after the update, so the ten-second window counts from when the previous
                // update finished.
                _lastReloadRequest = DateTime.Now;
            }
            return _locationMetadata != null;
        }

        /// <summary>
        /// Builds Cidery objects for the database rows that match the search terms and reuses
        /// cached ones; a row whose country is not in the location metadata is left out of the
        /// result and not cached. Always reports success.
        /// </summary>
        public async Task<CEStatus<IEnumerable<Cidery>>> GetFilteredListOfCideriesAsync (string[] searchTerms)
        {
            var resultList = new List<Cidery>();
            await _cacheLock.WaitAsync();
            try
            {
                // under the lock: a full reload empties the table before it fills it again
                var filteredCideries = await SQLDatabase.Current.FilterCideryList(searchTerms);
                foreach (var cListEntry in filteredCideries)
                {
                    Cidery cidery;
                    _cache.TryGetValue(cListEntry.CideryId, out cidery);
                    if (cidery == null)
                    {
                        var country = _locationMetadata.Countries.FirstOrDefault(cr => cr.Id == cListEntry.CountryId);
                        if (country != null)
                        {
                            cidery = new Cidery(_repo, cListEntry, country);
                            _cache[cListEntry.CideryId] = cidery;
                        }
                    }
                    if (cidery != null)
                        resultList.Add(cidery);
                }
            }
            finally
            {
                _cacheLock.Release();
            }
            return new CEStatus<IEnumerable<Cidery>> { Succeeded = true, Result = resultList };
        }

        /// <summary>
        /// Applies an incremental reply and is called by UpdateFromServer with _cacheLock held.
        /// Changed rows are upserted, but only cideries already in the cache get their objects
        /// updated, on the UI thread; uncached ones are built from the database when next looked
        /// up.
        /// </summary>
        async Task UpdateLocalCideryStores (CideryListApiModel newModel)
        {
            if (newModel.Cideries != null) {
                await SQLDatabase.Current.InsertOrUpdateCideries (newModel.Cideries);
                await _repo.InvokeOnUIThread(() => {
                    foreach (var commonInfo in newModel.Cideries) {
                        Cidery cidery;
                        _cache.TryGetValue (commonInfo.CideryId, out cidery);
                        // The country comes from the reply's own location metadata, not from
                        // _locationMetadata, which is refreshed only after this returns.
                        if (cidery != null)
                            cidery.Update (commonInfo, newModel.LocationMetadata.Countries.First (c => c.Id == commonInfo.CountryId));
                    }
                });
            }
            if (newModel.Remove != null) {
                foreach (var remove in newModel.Remove) {
                    _cache.Remove (remove);
                    await SQLDatabase.Current.DeleteCidery(remove);
                }
                // Fires once with the whole removal list, after every id has been dropped from
                // both cache and database.
                if (OnRemoveCideries != null) {
                    OnRemoveCideries (newModel.Remove);
                }
            }
        }

        // life is complicated without asynchronous initializers.  The underlying data structures are not ready
        // while this task is running.  We'll have to look into whether we can have an asynchronous initializer
        // (used below) present on public interfaces, since technically, the initializer will be called in a UI thread context
        public async Task<Cidery> GetCidery (int cideryId)
        {
            if (!_initializationTask.IsCompleted) {
                await _initializationTask.ConfigureAwait (continueOnCapturedContext: false);
            }
            // Looks in the cache and the database first; on a miss it asks the server, for the
            // full list if the database is empty and for changes otherwise, and then looks again,
            // so an id the server doesn't know, or a skipped update, still yields null.
            Cidery cidery = await GetCideryNoLoad(cideryId).ConfigureAwait(continueOnCapturedContext: false);
            if (cidery == null) {
                int cideryCountInDb = await SQLDatabase.Current.CideryCount();
                if (cideryCountInDb == 0)
                    await UpdateFromServer (forceReload: true).ConfigureAwait (continueOnCapturedContext: false);
                else
                    await UpdateFromServer(forceReload: false).ConfigureAwait(continueOnCapturedContext: false);
            }
            return await GetCideryNoLoad(cideryId).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Never contacts the server: returns the cached object or builds one from the database
        /// row, else null. Unlike the filtered list, a row whose country is missing from the
        /// metadata is still built, with a null country.
        /// </summary>
        public async Task<Cidery> GetCideryNoLoad (int cideryId)
        {
            if (!_initializationTask.IsCompleted) {
                await _initializationTask.ConfigureAwait (continueOnCapturedContext: false);
            }
            await _cacheLock.WaitAsync ().ConfigureAwait (continueOnCapturedContext: false);
            Cidery cidery = null;
            try {
                _cache.TryGetValue (cideryId, out cidery);
                if (cidery == null) {
                    var cideryFromDb = await SQLDatabase.Current.GetCidery(cideryId);
                    if (cideryFromDb != null) {
                        var country = _locationMetadata.Countries.FirstOrDefault(cr => cr.Id == cideryFromDb.CountryId);
                        cidery = new Cidery (_repo, cideryFromDb, country);
                        _cache [cideryId] = cidery;
                    }
                }
            } finally {
                _cacheLock.Release ();
            }
            return cidery;
        }

        public async Task<CEStatus<Cidery>> AddCidery (EditCideryModel editInfo)
        {
            // Posts without crash reporting on a conflict; on failure the service's error code,
            // message and exception are passed back unchanged.
            var response = await _serviceWrapper.PostNewObject<EditCideryModel> (NetworkConstants.urlCideryList, editInfo, reportCrashOnConflict: false).ConfigureAwait (continueOnCapturedContext: false);
            if (!response.Succeeded)
                return new CEStatus<Cidery> { Succeeded = false, ErrorCode = response.ErrorCode, ErrorMessage = response.ErrorMessage, Ex = response.Ex };
            var cideryListModel = JsonConvert.DeserializeObject<CideryListEntryModel> (response.Result);

            // The server's reply, not editInfo, is what gets stored and cached, so the cidery id
            // comes from the server.
            await SQLDatabase.Current.InsertNewCidery(cideryListModel);
            
            var country = _locationMetadata.Countries.FirstOrDefault(cr => cr.Id == cideryListModel.CountryId);
            Cidery newOrExistingCidery;
            await _cacheLock.WaitAsync ();
            // If a lookup already cached this id, the existing object is updated on the UI thread
            // so that holders of it see the change; otherwise a new object is cached.
            if (_cache.TryGetValue(cideryListModel.CideryId, out newOrExistingCidery)) {
                await _repo.InvokeOnUIThread (() => {
                    newOrExistingCidery.Update(cideryListModel, country);
                });
            } else {
                newOrExistingCidery = new Cidery(_repo, cideryListModel, country);
                _cache[newOrExistingCidery.CideryId] = newOrExistingCidery;
            }
            _cacheLock.Release ();
            return new CEStatus<Cidery> { Succeeded = true, Result = newOrExistingCidery };
        }

        public async Task<CEStatus<Cidery>> EditCidery (EditCideryModel editInfo)
        {
            // GetCidery may load the list from the server first. Every failure, an unknown id or a
            // reply naming an unknown country included, is caught and returned as a failed status
            // with a code from ExceptionToReturnCode; on success the reply's Message is passed
            // back in ErrorMessage.
            Cidery cidery = null;
            string errMsg = null;
            try {
                // editInfo.Id must have a value; reading Value on a null id throws, which lands in
                // the catch.
                cidery = await GetCidery (editInfo.Id.Value);
                if (cidery == null)
                    throw new Exception ("Trying to edit non-existent cidery: " + editInfo.Id.ToString());
                var responseJson = await _serviceWrapper.PutAsync (editInfo, NetworkConstants.urlCideryList + "/" + editInfo.Id.ToString (), "EditCidery").ConfigureAwait (continueOnCapturedContext: false);
                var response = JsonConvert.DeserializeObject<EditCideryResponseModel> (responseJson);
                // Names follow the order of Countries, not of ShipsToCountryIds: ids {7, 3} give
                // two names in the order those countries appear in the metadata.
                if (response.Details?.ShipsToCountryIds != null)   // the names the page shows are not sent
                    response.Details.ShipsToCountryNameList = _locationMetadata.Countries.Where(c => response.Details.ShipsToCountryIds.Contains(c.Id)).Select(c => c.Name).ToList();
                await SQLDatabase.Current.UpdateCidery(response.Basic);

                var newCountry = _locationMetadata.Countries.FirstOrDefault(c => c.Id == response.Basic.CountryId);
                if (newCountry == null)
                    throw new Exception ("Response in editing " + editInfo.Id.ToString () + " refers to non-existent country: " + response.Basic.CountryId.ToString ());

                await _repo.InvokeOnUIThread (() => {
                    cidery.Update (response.Basic, newCountry, response.Details);
                });
                errMsg = response.Message;
            }
            catch (Exception ex) {
                return new CEStatus<Cidery> { Succeeded = false, ErrorCode = CEReturnUtils.ExceptionToReturnCode (ex), ErrorMessage = ex.Message, Ex = ex };
            }
            return new CEStatus<Cidery>{ Succeeded = true, Result = cidery, ErrorMessage = errMsg };
        }

        public Task<CEStatus<string>> MergeCidery(CideryApiMergeModel cideryApiMergeModel)
        {
            return PostMerge(_serviceWrapper, NetworkConstants.urlCideryMerge, cideryApiMergeModel);
        }

        // Posts a merge (of cideries, or of ciders) and returns the service's message.
        internal static async Task<CEStatus<string>> PostMerge<TMergeModel>(WebServiceWrapper serviceWrapper, string url, TMergeModel mergeModel)
        {
            var response = await serviceWrapper.PostNewObject<TMergeModel>(url, mergeModel, true);
            var result = new CEStatus<string>() {Succeeded = false};
            if (!response.Succeeded)
            {
             result.ErrorCode = response.ErrorCode;
             // On failure the service's message is replaced with a fixed prompt for the user,
             // while the code and exception are kept.
             result.ErrorMessage = "Unable to contact server, please try again";
             result.Ex = response.Ex;
             return result;
            }
            var mergeResponse = JsonConvert.DeserializeObject<MergeResponseModel>(response.Result);
            result.Succeeded = true;
            result.Result = mergeResponse.Message;
            return result;
        }

        public IEnumerable<CountryInfoModel> GetCountryList ()
        {
            // Reads the metadata as loaded so far, without awaiting initialization as the lookups
            // do.
            return _locationMetadata.Countries;
        }
        public StatesInCountryInfoModel GetStatesForCountry (int countryId)
        {
            // Returns the first state group for the country, or null when the metadata has none
            // for it.
            return _locationMetadata.States.FirstOrDefault(si => si.CountryId == countryId);
        }
    }
}
