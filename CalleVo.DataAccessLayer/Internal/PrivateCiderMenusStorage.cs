/*
 * Keeps the user's private cider menus. PrivateCiderMenusStorage loads a PrivateMenus object from
 * a local JSON cache tied to the current user and rewrites the whole object after every change to
 * the default menu's id list. PrivateCiderMenusMgr sits on top and mirrors that id list as an
 * observable collection of Cider objects for the UI. A single-slot semaphore serializes toggles,
 * removals and rebuilds. The collection is rebuilt when CiderListMgr signals its list is ready,
 * and after removals it reports through OnRemoveCiders.
 */
using CalleVo.DataAccessLayer.Data;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CalleVo.DataAccessLayer.Internal
{
    public class PrivateCiderMenusStorage
    {
        private LocalJsonFileCache<PrivateMenus> _localCache;
        private IDataRepository _data;
        private AnalyticsCoordinator _telemetry;

        private PrivateMenus _privateCiderMenus;

        public PrivateCiderMenusStorage(IDataSource dataSourceInfo, IDataRepository data, ILocalFile localFileHandler, ILocalSettings localSettings,
            global::DataAccessLayer.ICryptoProvider pclCrypto, AnalyticsCoordinator telemetry)
        {
            _data = data;
            _telemetry = telemetry;
            // The cache is created with the current user's name and id, so CurrentUser is read
            // during construction.
            _localCache = new LocalJsonFileCache<PrivateMenus>(dataSourceInfo, localFileHandler, localSettings, pclCrypto, _telemetry, _data.CurrentUser.Username, _data.CurrentUser.UserId);

            Initialize();
        }

        private void Initialize()
        {
            // Load from on-device disk cache or create a new instance
            // NOTE: This is synchronous so it will take awhile but will not block UI since it is called from some background thread
            _privateCiderMenus = _localCache.ReadListFromCache();
            // When the cache yields nothing, a fresh PrivateMenus with an empty default menu is
            // used.
            if (_privateCiderMenus == null)
                _privateCiderMenus = new PrivateMenus();
        }

        /// <summary>
        /// Toggles membership. With ids [3, 5], passing 5 removes it and returns false, and passing
        /// 7 adds it and returns true. Either way the full object is serialized and written back.
        /// </summary>
        public bool AddToOrRemoveFromDefaultMenuList(int ciderId)
        {
            bool addOp = false;
            List<int> list = GetCiderIdsInDefaultMenu();
            if (!list.Contains(ciderId))
            {
                list.Add(ciderId);
                addOp = true;
            }
            else
            {
                list.Remove(ciderId);
            }

            _localCache.StoreListToCache(Newtonsoft.Json.JsonConvert.SerializeObject(_privateCiderMenus));

            return addOp;
        }

        public void RemoveFromDefaultList(IEnumerable<int> ciderIds)
        {
            List<int> defaultMenu = GetCiderIdsInDefaultMenu();
            // Edits the live default list in place before saving.
            defaultMenu.RemoveAll(id => ciderIds.Contains(id));
            _localCache.StoreListToCache(Newtonsoft.Json.JsonConvert.SerializeObject(_privateCiderMenus));
        }

        public List<int> GetCiderIdsInDefaultMenu()
        {
            // Returns the stored list itself, not a copy, so a caller that modifies it changes
            // what the next save writes.
            return _privateCiderMenus.CiderMenus[_privateCiderMenus.DefaultMenu].CiderIds;
        }
    }

    public class PrivateCiderMenusMgr
    {
        private PrivateCiderMenusStorage _privateCiderMenusStorage;
        private CiderListMgr _ciderListManager;
        private IDataRepository _data;
        private BaseObservableCollection<Cider> _defaultCiderMenu = new BaseObservableCollection<Cider>();

        private System.Threading.SemaphoreSlim _lock = new System.Threading.SemaphoreSlim(1);

        public PrivateCiderMenusMgr(IDataSource dataSourceInfo, IDataRepository data, ILocalFile localFileHandler, ILocalSettings localSettings, global::DataAccessLayer.ICryptoProvider pclCrypto, AnalyticsCoordinator telemetry, CiderListMgr ciderListMgr)
        {
            _privateCiderMenusStorage = new PrivateCiderMenusStorage(dataSourceInfo, data, localFileHandler, localSettings, pclCrypto, telemetry);

            _ciderListManager = ciderListMgr;
            _data = data;

            _ciderListManager.OnRemoveCiders += RemoveCidersFromDefaultMenu;

            _ciderListManager.AddEventOnListReady(async () =>
            {
                await RebuildDefaultMenuList();
            });
        }

        public bool AddToOrRemoveFromDefaultMenuList(Cider cider)
        {
            bool addedCider;
            // Wait(0) does not block. If another operation holds the lock, nothing is toggled and
            // false is returned, the same value as a removal.
            if (!_lock.Wait(0))
                return false;

            addedCider = false;
            try
            {
                addedCider = _privateCiderMenusStorage.AddToOrRemoveFromDefaultMenuList(cider.CiderId);

                cider.IsInPrivateMenu = addedCider;

                (_data as FormsCiderRepository).InvokeOnUIThread(() =>
                {
                    if (addedCider && !_defaultCiderMenu.Contains(cider))
                    {
                        _defaultCiderMenu.Add(cider);
                    }
                    else if (!addedCider && _defaultCiderMenu.Contains(cider))
                    {
                        _defaultCiderMenu.Remove(cider);
                    }
                });
            }
            finally
            {
                _lock.Release();
            }

            return addedCider;
        }
        
        public BaseObservableCollection<Cider> GetDefaultCiderMenu()
        {
            return _defaultCiderMenu;
        }

        public void RemoveCidersFromDefaultMenu(IEnumerable<int> ciderIds)
        {
            // Unlike the toggle, this waits for the lock. The rebuild is started after the release
            // because RebuildDefaultMenuList takes the same single-slot lock.
            _lock.Wait();
            try
            {
                _privateCiderMenusStorage.RemoveFromDefaultList(ciderIds);
            }
            finally
            {
                _lock.Release();
            }

            // Lets just recreate the menu to adjust to any items that have been changed or sorted, etc
            if (_defaultCiderMenu.Count > 0)
                Task.Run(RebuildDefaultMenuList);
        }

        private async Task RebuildDefaultMenuList()
        {
            // Ids are read before the lock is taken; the cider lookups happen under the lock.
            List<int> defaultMenuIds = _privateCiderMenusStorage.GetCiderIdsInDefaultMenu();

            List<Cider> newMenu = new List<Cider>();

            _lock.Wait();
            try
            {
                foreach (int id in defaultMenuIds)
                {
                    // Ids with no matching cider are left out of the visible menu but stay in
                    // storage.
                    Cider cider = await _ciderListManager.GetCiderNoLoad(id);

                    if (cider != null)
                    {
                        newMenu.Add(cider);
                    }
                }

                (_data as FormsCiderRepository).InvokeOnUIThread(() =>
                {
                    // Clearing and refilling replaces the whole visible menu, and every cider
                    // added back is flagged IsInPrivateMenu.
                    _defaultCiderMenu.Clear();

                    foreach (Cider cider in newMenu)
                    {
                        if (!_defaultCiderMenu.Contains(cider))
                        {
                            cider.IsInPrivateMenu = true;
                            _defaultCiderMenu.Add(cider);
                        }
                    }
                });
            }
            finally
            {
                _lock.Release();
            }
        }
    }

    public class PrivateMenus
    {
        public Dictionary<string, PrivateCiderMenu> CiderMenus { get; set; }

        /// <summary>
        /// Key of the menu the constructor creates, and the key GetCiderIdsInDefaultMenu reads.
        /// </summary>
        public readonly string DefaultMenu = "default";

        public PrivateMenus()
        {
            // create a default private menu
            CiderMenus = new Dictionary<string, PrivateCiderMenu>()
            {
                { DefaultMenu, new PrivateCiderMenu(DefaultMenu) }
            };
        }
    }

    public class PrivateCiderMenu
    {
        public string MenuName { get; set; }
        public List<int> CiderIds { get; set; }

        public PrivateCiderMenu(string menuName)
        {
            MenuName = menuName;
            CiderIds = new List<int>();
        }
    }
}
