/*
 * Keeps the cider list: at start-up LoadInitialState fills the SQL database from the embedded JSON
 * resource or the server when it is empty, and UpdateFromServer later applies full or incremental
 * downloads to it. LookupCiders makes one Cider object per id and keeps it in _cache under
 * _cacheLock, so every list shares the same instances and changes copied into them reach the UI.
 * After each applied update RebuildUserLists refills the wishlist, recommended, rated and top
 * rated collections in place on the UI thread. Callbacks queued with AddEventOnListReady run once
 * initialization has completed successfully.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.Utility;

namespace CalleVo.DataAccessLayer.Internal
{
    // The cider twin of CideryListMgr: the list of all ciders (local database, kept in step with the server by full
    // and incremental updates), the Cider objects made from it, and the user's lists (wishlist, ratings, recommended, top rated).
    public class CiderListMgr
    {
        WebServiceWrapper _serviceWrapper;
        AnalyticsCoordinator _telemetry;
        FormsCiderRepository _repo;
        string _listLoadUrl;
        string _listUpdateUrl;
        public string CiderInfoUrlTemplate { get; private set; }
        public string CiderReviewsUrlTemplate { get; private set; }

        /// <summary>
        /// Reads the JSON list embedded at build time; it is created with the current user's name
        /// and id.
        /// </summary>
        LocalJsonFileCache<CiderListApiModel> _jsonFileCache;
        /// <summary>
        /// The timestamp of the last list applied; incremental updates ask the server for changes
        /// since this value.
        /// </summary>
        DateTime _lastServerTimestamp;

        // the Cider objects handed out so far, by id; they are updated in place, so that the UI sees the changes
        readonly Dictionary<int, Cider> _cache = new Dictionary<int, Cider>();
        /// <summary>
        /// Guards _cache, and is held while a downloaded list is written to the database and copied
        /// into cached Cider objects.
        /// </summary>
        SemaphoreSlim _cacheLock = new SemaphoreSlim(1);
        /// <summary>
        /// Makes calls to UpdateFromServer run one at a time.
        /// </summary>
        SemaphoreSlim _updateLock = new SemaphoreSlim(1);
        /// <summary>
        /// The LoadInitialState run started by the constructor; public methods await it before
        /// touching the list.
        /// </summary>
        Task _initializationTask;

        readonly BaseObservableCollection<TopRatedViewModel> _topRatedLists = new BaseObservableCollection<TopRatedViewModel>();
        readonly BaseObservableCollection<Cider> _wishlist = new BaseObservableCollection<Cider>();
        readonly BaseObservableCollection<IDisplayCider> _userRatedCiders = new BaseObservableCollection<IDisplayCider>();
        readonly BaseObservableCollection<Cider> _recommendedCiders = new BaseObservableCollection<Cider>();

        /// <summary>
        /// Callbacks waiting for the list; once _listReady is set, new callbacks are started at
        /// once instead of queued.
        /// </summary>
        readonly List<Func<Task>> _onListReady = new List<Func<Task>>();
        bool _listReady;

        /// <summary>
        /// Raised with the ids of known ciders that an update removed, after _cacheLock has been
        /// released.
        /// </summary>
        public event Action<IEnumerable<int>> OnRemoveCiders;

        public CiderListMgr(
            IDataSource dataSourceInfo, WebServiceWrapper serviceWrapper, AnalyticsCoordinator telemetry, global::DataAccessLayer.ICryptoProvider pclCrypto,
            ILocalFile localFileHandler, ILocalSettings localSettings, FormsCiderRepository repo, CurrentUserReviewUpVoteManager reviewUpVoteManager)
        {
            _serviceWrapper = serviceWrapper;
            _telemetry = telemetry;
            _repo = repo;
            // Reads _repo.CurrentUser here, so the repository's current user must already be set
            // when this manager is constructed.
            _jsonFileCache = new LocalJsonFileCache<CiderListApiModel>(
                dataSourceInfo, localFileHandler, localSettings, pclCrypto, _telemetry, _repo.CurrentUser.Username, _repo.CurrentUser.UserId);
            _listLoadUrl = NetworkConstants.urlCiderList;
            _listUpdateUrl = NetworkConstants.urlCiderListUpdates;
            // Loading runs on the thread pool; the constructor does not wait for it.
            _initializationTask = Task.Run(LoadInitialState);
            // Only a LoadInitialState that finished without throwing signals readiness; after a
            // fault or cancellation the queued callbacks are not run.
            _initializationTask.ContinueWith(t => SignalListReady(), TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        async Task LoadInitialState()
        {
            int ciderCountInDb = await SQLDatabase.Current.CiderCount();
            if (ciderCountInDb == 0)
            {
                // no ciders in the database: start from the list embedded at build time, if there is one
                var ciderListModelFromInitialJsonResource = _jsonFileCache.ReadFileFromJsonResource();
                if (ciderListModelFromInitialJsonResource != null)
                {
                    await SQLDatabase.Current.InsertCiders(ciderListModelFromInitialJsonResource.Ciders);
                    await SQLDatabase.Current.SaveCiderMetadata(ciderListModelFromInitialJsonResource);
                    // Reads back the timestamp and URL templates just saved, then starts the
                    // incremental update.
                    await SetCiderInfoAndUpdateFromServer();
                }
                else
                {
                    // No embedded list either: a full download, which initialization waits for.
                    await UpdateFromServer(forceReload: true);
                }
            }
            else
            {
                // ciders from a previous run: usable at once, brought up to date in the background
                await SetCiderInfoAndUpdateFromServer();
            }
        }

        async Task SetCiderInfoAndUpdateFromServer()
        {
            _lastServerTimestamp = await SQLDatabase.Current.GetLastServerCiderUpdateTime();
            CiderInfoUrlTemplate = await SQLDatabase.Current.GetCiderInfoTemplate();
            CiderReviewsUrlTemplate = await SQLDatabase.Current.GetCiderReviewInfoTemplate();
            await RebuildUserLists();
            // Not awaited, so initialization completes with the database's ciders while the server
            // update continues in the background.
            Task.Run(() => UpdateFromServer(forceReload: false));
        }

        public void AddEventOnListReady(Func<Task> onListReady)
        {
            // The check and the add happen under the same lock that SignalListReady takes, so a
            // callback added while it signals is either queued and run by it or started here, and
            // none is missed.
            lock (_onListReady)
            {
                if (!_listReady)
                {
                    _onListReady.Add(onListReady);
                    return;
                }
            }
            // Started outside the lock, so a slow callback does not hold up other callers.
            Task.Run(() => RunListReadyEvent(onListReady));
        }

        void SignalListReady()
        {
            List<Func<Task>> events;
            // The queue is copied and cleared under the lock, and the callbacks are started after
            // it is released.
            lock (_onListReady)
            {
                _listReady = true;
                events = _onListReady.ToList();
                _onListReady.Clear();
            }
            foreach (var onListReady in events)
                Task.Run(() => RunListReadyEvent(onListReady));
        }

        async Task RunListReadyEvent(Func<Task> onListReady)
        {
            try
            {
                await onListReady();
            }
            catch (Exception ex)
            {
                // Exceptions are reported rather than rethrown, so a failing callback does not
                // affect the others.
                _telemetry.ReportException("CiderListMgr.OnListReady", ex, ErrorSeverity.Error);
            }
        }

        public async Task RefreshFromServer()
        {
            await UpdateFromServer(forceReload: false);
        }

        async Task UpdateFromServer(bool forceReload)
        {
            // A full load requests the list URL followed by "?AppPlat=…&AppVer=…"; an incremental
            // one requests the updates URL followed by the timestamp in round-trip format, then
            // "&AppPlat=…&AppVer=…".
            string listUrl = (forceReload ? _listLoadUrl + "?" : _listUpdateUrl + _lastServerTimestamp.ToString("O") + "&")
                + "AppPlat=" + CEServiceResolver.LocalSettings.LookupSetting("ceAppPlatform")
                + "&AppVer=" + CEServiceResolver.LocalSettings.LookupSetting("ceAppVersion");
            // updates run one after the other, so that a caller awaiting one sees its result
            await _updateLock.WaitAsync().ConfigureAwait(false);
            try
            {
                CEStatus<string> result = await _serviceWrapper.GetAsync(listUrl).ConfigureAwait(false);
                if (!result.Succeeded)
                {
                    // Failures other than a timeout are thrown into the catch below, which reports
                    // them.
                    if (result.ErrorCode != CEReturnCode.NetworkTimeout)
                        throw result.Ex;
                    // a network timeout: an update will happen later
                    return;
                }
                var model = JsonConvert.DeserializeObject<CiderListApiModel>(result.Result);
                List<int> removed;
                // The database writes and the updates to cached Cider objects happen under the
                // cache lock, so LookupCiders never sees a half-applied list.
                await _cacheLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    removed = await UpdateLocalCiderStores(model);
                }
                finally
                {
                    _cacheLock.Release();
                }
                // Advanced only after the stores were updated; if applying throws, the next
                // incremental update asks again from the same point.
                _lastServerTimestamp = model.Timestamp;
                // The server may leave out the templates; the previous ones are kept then.
                CiderInfoUrlTemplate = model.CiderInfoTemplate ?? CiderInfoUrlTemplate;
                CiderReviewsUrlTemplate = model.CiderReviewsTemplate ?? CiderReviewsUrlTemplate;
                if (removed.Count > 0)
                    OnRemoveCiders?.Invoke(removed);
                // Runs after the cache lock is released, because LookupCiders takes that lock
                // itself.
                await RebuildUserLists();
            }
            catch (Exception ex)
            {
                _telemetry.ReportException("CiderListMgr.UpdateFromServer", ex, ErrorSeverity.Error);
            }
            finally
            {
                _updateLock.Release();
            }
        }

        // Applies a full or incremental list to the database and to the Cider objects already made. Returns the ids of the
        // ciders that were known and are gone. Runs under _cacheLock.
        async Task<List<int>> UpdateLocalCiderStores(CiderListApiModel model)
        {
            // A missing Ciders list is treated as empty.
            var ciders = model.Ciders ?? new List<CiderListEntryModel>();
            var removed = new List<int>();
            if (!model.IsIncremental)
            {
                // On a full list, every cached id absent from it counts as removed before the
                // table is cleared; for example, with cache {1,2,3} and full list {2,3,4}, the
                // removed list is [1].
                var newIds = new HashSet<int>(ciders.Select(c => c.Id));
                removed.AddRange(_cache.Keys.Where(id => !newIds.Contains(id)));
                await SQLDatabase.Current.ClearCiderTable();
            }
            await SQLDatabase.Current.InsertOrUpdateCiders(ciders);
            foreach (var id in model.RemoveFromList ?? new List<int>())
            {
                // Checked before the delete: an id counts as removed only if it was cached or
                // stored, so ids the app never had are not reported.
                if (_cache.ContainsKey(id) || await SQLDatabase.Current.GetCider(id) != null)
                    removed.Add(id);
                await SQLDatabase.Current.DeleteCider(id);
            }
            // An id can be both missing from a full list and named in RemoveFromList, so
            // duplicates are dropped before notifying.
            removed = removed.Distinct().ToList();
            // Dropping removed ids from the cache means later lookups no longer find them.
            foreach (var id in removed)
                _cache.Remove(id);
            await SQLDatabase.Current.SaveUserRatings(model);
            await SQLDatabase.Current.SaveCiderMetadata(model);

            // A cider changed when it has a new entry or a new rating; with entries for {4} and
            // ratings for {2} the set is {2,4}, and only the ids already in _cache are refreshed.
            var changedIds = new HashSet<int>(ciders.Select(c => c.Id).Concat((model.Ratings ?? new List<CiderRatingListEntryModel>()).Select(r => r.CiderId)));
            var changes = new List<Tuple<Cider, CiderListEntryModel>>();
            foreach (var id in changedIds.Where(_cache.ContainsKey))
            {
                // The row is read back from the database after both the entries and the ratings
                // have been saved.
                var row = await SQLDatabase.Current.GetCider(id);
                if (row != null)
                    changes.Add(Tuple.Create(_cache[id], row));
            }
            if (changes.Count > 0)
            {
                // Cider objects may be bound to pages, so their fields are changed on the UI
                // thread.
                await _repo.InvokeOnUIThread(() =>
                {
                    foreach (var change in changes)
                        CopyBasicInfo(change.Item1.BasicInfo, change.Item2);
                });
            }
            return removed;
        }

        /// <summary>
        /// Copies into the existing BasicInfo object instead of replacing it, so anything holding
        /// that instance sees the new values; only these seven fields are copied.
        /// </summary>
        static void CopyBasicInfo(CiderListEntryModel to, CiderListEntryModel from)
        {
            to.Name = from.Name;
            to.CideryId = from.CideryId;
            to.CideryName = from.CideryName;
            to.Tagline = from.Tagline;
            to.AvgLike = from.AvgLike;
            to.UserLike = from.UserLike;
            to.Status = from.Status;
        }

        DateTime _lastReloadRequest;
        public async Task<bool> IsCiderListAvailable(bool updateFromServer)
        {
            await WaitForInitialization();
            if (updateFromServer)
            {
                // a second request within a few seconds reloads the whole list
                var forceReload = (DateTime.Now - _lastReloadRequest) < TimeSpan.FromSeconds(10);
                await UpdateFromServer(forceReload: forceReload);
                _lastReloadRequest = DateTime.Now;
            }
            // Always true; update failures are reported inside UpdateFromServer and never reach
            // this caller.
            return true;
        }

        async Task WaitForInitialization()
        {
            if (!_initializationTask.IsCompleted)
                await _initializationTask.ConfigureAwait(false);
        }

        public async Task<Cider> GetCider(int ciderId)
        {
            await WaitForInitialization();
            Cider cider = await GetCiderNoLoad(ciderId).ConfigureAwait(false);
            if (cider == null)
            {
                int ciderCountInDb = await SQLDatabase.Current.CiderCount();
                // An unknown id triggers one update, a full load when the database is empty and
                // otherwise incremental, then one more lookup; the result is null if the cider is
                // still unknown.
                await UpdateFromServer(forceReload: ciderCountInDb == 0).ConfigureAwait(false);
                cider = await GetCiderNoLoad(ciderId).ConfigureAwait(false);
            }
            return cider;
        }

        public async Task<Cider> GetCiderNoLoad(int ciderId)
        {
            await WaitForInitialization();
            return (await LookupCiders(new[] { ciderId })).FirstOrDefault();
        }

        // the Cider objects for these ids, from the cache or else the database; unknown ids are left out
        async Task<List<Cider>> LookupCiders(IEnumerable<int> ciderIds, List<CiderListEntryModel> entriesIfUnknown = null)
        {
            var ciders = new List<Cider>();
            await _cacheLock.WaitAsync().ConfigureAwait(false);
            try
            {
                foreach (int id in ciderIds)
                {
                    Cider cider;
                    if (!_cache.TryGetValue(id, out cider))
                    {
                        // A database row takes precedence; the caller's entries are used only for
                        // ids the database lacks.
                        var basicInfo = await SQLDatabase.Current.GetCider(id) ?? entriesIfUnknown?.FirstOrDefault(e => e.Id == id);
                        if (basicInfo != null)
                        {
                            cider = new Cider(basicInfo, _repo);
                            _cache[id] = cider;
                        }
                    }
                    if (cider != null)
                        ciders.Add(cider);
                }
            }
            finally
            {
                _cacheLock.Release();
            }
            return ciders;
        }

        public async Task<IObservableCollection<Cider>> ToCiderList(List<CiderListEntryModel> basicInfoList)
        {
            await WaitForInitialization();
            basicInfoList = basicInfoList ?? new List<CiderListEntryModel>();
            // The entries are passed along so that ciders missing from the database can still be
            // built from them.
            return new BaseObservableCollection<Cider>(await LookupCiders(basicInfoList.Select(c => c.Id), basicInfoList));
        }

        public async Task<BaseObservableCollection<Cider>> ToCiderList(List<int> ciderIds)
        {
            await WaitForInitialization();
            return new BaseObservableCollection<Cider>(await LookupCiders(ciderIds ?? new List<int>()));
        }

        public async Task<IObservableCollection<IDisplayCider>> GetOthersCiders(CiderRatingListEntryModel[] ciderRatingListEntries)
        {
            await WaitForInitialization();
            var entries = ciderRatingListEntries ?? new CiderRatingListEntryModel[0];
            // Each entry becomes an OthersCider wrapping the shared Cider with the other user's
            // rating; entries whose cider is unknown are dropped.
            var ciders = (await LookupCiders(entries.Select(e => e.CiderId))).ToDictionary(c => c.CiderId);
            var othersCiders = entries.Where(e => ciders.ContainsKey(e.CiderId))
                .Select(e => (IDisplayCider)new OthersCider(ciders[e.CiderId]) { Rating = e.Rating });
            return new BaseObservableCollection<IDisplayCider>(othersCiders);
        }

        public async Task<CEStatus<IEnumerable<Cider>>> GetFilteredListOfCidersAsync(string[] searchTerms)
        {
            await WaitForInitialization();
            var filteredCiders = await SQLDatabase.Current.FilterCiderList(searchTerms);
            var resultList = await LookupCiders(filteredCiders.Select(c => c.Id), filteredCiders);
            // Always reported as succeeded; the result may be empty.
            return new CEStatus<IEnumerable<Cider>> { Succeeded = true, Result = resultList };
        }

        public async Task<CEStatus<Cider>> AddCider(Cidery cidery, MoreCideryInfoObject cideryDetails, EditCiderModel ciderModel)
        {
            var response = await _serviceWrapper.PostNewObject<EditCiderModel>(NetworkConstants.urlCiderList, ciderModel).ConfigureAwait(false);
            if (!response.Succeeded)
                return new CEStatus<Cider> { Succeeded = false, ErrorCode = response.ErrorCode, ErrorMessage = response.ErrorMessage, Ex = response.Ex };
            var added = JsonConvert.DeserializeObject<JsonResponseAddCider>(response.Result);
            var basicInfo = added.basicInfo;
            // The service's reply may lack the cidery name, so the name of the cidery passed in is
            // used.
            if (string.IsNullOrEmpty(basicInfo.CideryName))
                basicInfo.CideryName = cidery?.Name;

            await SQLDatabase.Current.InsertNewCider(basicInfo);
            Cider cider;
            await _cacheLock.WaitAsync();
            try
            {
                // If the id is already cached, that instance is returned rather than a second one
                // being made.
                if (!_cache.TryGetValue(basicInfo.Id, out cider))
                {
                    cider = new Cider(basicInfo, _repo);
                    _cache[basicInfo.Id] = cider;
                }
            }
            finally
            {
                _cacheLock.Release();
            }
            // the cidery's page lists its ciders from its details
            if (cideryDetails?.Ciders != null && !cideryDetails.Ciders.Any(c => c.Id == basicInfo.Id))
                cideryDetails.Ciders.Add(basicInfo);
            return new CEStatus<Cider> { Succeeded = true, Result = cider };
        }

        public Task<CEStatus<string>> MergeCider(CiderApiMergeModel ciderApiMergeModel)
        {
            // The merge post is shared with CideryListMgr, which receives this manager's service
            // wrapper and the cider merge URL.
            return CalleVo.Data.Internal.CideryListMgr.PostMerge(_serviceWrapper, NetworkConstants.urlCiderMerge, ciderApiMergeModel);
        }

        #region the user's lists

        public BaseObservableCollection<TopRatedViewModel> GetTopRatedCiders()
        {
            return _topRatedLists;
        }

        public BaseObservableCollection<Cider> GetCiderWishlist()
        {
            return _wishlist;
        }

        public BaseObservableCollection<IDisplayCider> GetListOfUserRatedCiders()
        {
            return _userRatedCiders;
        }

        public BaseObservableCollection<Cider> GetRecommendedCiderList()
        {
            return _recommendedCiders;
        }

        // Fills the user's lists from the database. The collections stay the same objects, so that pages showing them follow.
        async Task RebuildUserLists()
        {
            // Each list is read and looked up before switching to the UI thread, so the UI work is
            // limited to replacing contents.
            var wishlist = await LookupCiders(await SQLDatabase.Current.GetCiderWishList());
            var recommended = await LookupCiders(await SQLDatabase.Current.GetCiderRecommendedList());
            var rated = await LookupCiders((await SQLDatabase.Current.GetUserRatedList()).Select(r => r.CiderId));
            var topRated = new List<Tuple<TopRatedList, List<Cider>>>();
            foreach (var list in await SQLDatabase.Current.GetCiderTopRatedList())
                topRated.Add(Tuple.Create(list, await LookupCiders(list.CiderIds ?? new List<int>())));

            await _repo.InvokeOnUIThread(() =>
            {
                Replace(_wishlist, wishlist);
                // The flag is cleared on the old recommended ciders and then set on the new ones,
                // so a cider in both lists ends up true.
                foreach (var cider in _recommendedCiders)
                    cider.CERecommends = false;
                Replace(_recommendedCiders, recommended);
                foreach (var cider in recommended)
                    cider.CERecommends = true;
                Replace(_userRatedCiders, rated);
                // Top rated lists are matched by Label: lists whose label is gone are removed,
                // while existing ones keep their view model and are refilled.
                foreach (var stale in _topRatedLists.Where(t => !topRated.Any(l => l.Item1.Label == t.Label)).ToList())
                    _topRatedLists.Remove(stale);
                foreach (var list in topRated)
                {
                    var viewModel = _topRatedLists.FirstOrDefault(t => t.Label == list.Item1.Label);
                    if (viewModel == null)
                    {
                        viewModel = new TopRatedViewModel { Label = list.Item1.Label, Ciders = new BaseObservableCollection<Cider>() };
                        _topRatedLists.Add(viewModel);
                    }
                    viewModel.IsDefault = list.Item1.IsDefault;
                    Replace(viewModel.Ciders, list.Item2);
                }
            });
        }

        /// <summary>
        /// Empties the target and adds the items in order, keeping the same collection object that
        /// pages are bound to.
        /// </summary>
        static void Replace<T>(BaseObservableCollection<T> target, IEnumerable<T> items)
        {
            target.Clear();
            foreach (var item in items)
                target.Add(item);
        }

        public async Task SetWishlistState(Cider cider, bool toState, WebApiLinkModel wishlistUrl)
        {
            // The server is updated first; on failure this throws, leaving the database and
            // _wishlist unchanged. The request goes to the link with "?add=true" or "?add=false"
            // appended.
            var result = await _serviceWrapper.PutAsync(wishlistUrl.Link + "?add=" + (toState ? "true" : "false"), "SetWishlistState").ConfigureAwait(false);
            if (!result.Succeeded)
                throw result.Ex ?? new Exception("SetWishlistState failed: " + result.ErrorCode.ToString());
            await SQLDatabase.Current.UpdateCiderWishList(cider.CiderId, toState);
            await _repo.InvokeOnUIThread(() =>
            {
                if (!toState)
                    _wishlist.Remove(cider);
                else if (!_wishlist.Contains(cider))
                    _wishlist.Insert(cider);
            });
        }

        // Records the user's rating of a cider locally and returns how many ciders the user has rated.
        public async Task<int> UpdateRatedCiderList(Cider cider, int rating)
        {
            // Stored locally only; nothing here sends the rating to the server.
            await SQLDatabase.Current.UpdateUserRating(cider.CiderId, rating);
            await _repo.InvokeOnUIThread(() =>
            {
                cider.BasicInfo.UserLike = rating;
                // A rating of zero or below takes the cider off the rated list; a positive one
                // adds it if it is absent.
                if (rating <= 0)
                    _userRatedCiders.Remove(cider);
                else if (!_userRatedCiders.Contains(cider))
                    _userRatedCiders.Insert(cider);
            });
            // The count is read from the database after the update, so it includes this rating.
            return (await SQLDatabase.Current.GetUserRatedList()).Count;
        }

        #endregion
    }
}
