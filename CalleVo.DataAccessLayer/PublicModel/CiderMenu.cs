/*
 * Wraps a taste menu built either from its summary record or from its full details record. Name,
 * cider count and first/last-used values come from whichever record it holds, and the summary is
 * preferred. Details are fetched from the repository the first time they are needed, using the
 * summary's menu-details link, and are then kept so that GetExternalUrl and GetMenuItemListAsync
 * reuse them. The item list is built once, with each entry's cider resolved through the
 * repository, and is cached for the object's lifetime.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class CiderMenu
    {
        /// <summary>
        /// Each constructor sets only one of _basicInfo and _details; _details may be filled in
        /// later by a lazy fetch. The getters test _basicInfo for null to choose which record to
        /// read.
        /// </summary>
        private TasteMenu _basicInfo;
        private IDataRepository _repo;
        private TasteMenuDetailsObject _details;
        /// <summary>
        /// Null until GetMenuItemListAsync first completes; after that it is returned as is, even
        /// when empty.
        /// </summary>
        private BaseObservableCollection<TasteMenuItem> _menuItems;

        public CiderMenu(TasteMenu info, IDataRepository repo)
        {
            _basicInfo = info;
            _repo = repo;
        }

        public CiderMenu(TasteMenuDetailsObject info, IDataRepository repo)
        {
            _details = info;
            _repo = repo;
        }

        public string Name
        {
            get { return _basicInfo != null ? _basicInfo.Name : _details.Name; }
        }

        public int Number
        {
            get
            {
                if (_basicInfo != null)
                {
                    return _basicInfo.NumberOfCiders;
                }
                else
                {
                    return _details.NumberOfCiders;
                }
            }
        }

        public string FirstUsed
        {
            get
            {
                if (_basicInfo != null)
                {
                    return _basicInfo.FirstUsed;
                }
                else
                {
                    return _details.FirstUsed;
                }
            }
        }

        public string LastUsed
        {
            get
            {
                if (_basicInfo != null)
                {
                    return _basicInfo.LastUsed;
                }
                else
                {
                    return _details.LastUsed;
                }
            }
        }

        public async Task<string> GetExternalUrl()
        {
            // When the object was built from details, the fetch is skipped; otherwise the
            // summary's MenuDetails.Link is the key sent to the repository.
            if (_details == null) _details = await _repo.GetTasteMenuDetailsAsync(_basicInfo.MenuDetails.Link).ConfigureAwait(false);
            return _details.ExternalUrl;
        }

        public async Task<IObservableCollection<TasteMenuItem>> GetMenuItemListAsync()
        {
            if (_menuItems != null) return _menuItems;
            if (_details == null) _details = await _repo.GetTasteMenuDetailsAsync(_basicInfo.MenuDetails.Link).ConfigureAwait(false);
            if (_details.Ciders != null)
            {
                // Every cider entry is wrapped first, then resolved one at a time, awaiting each
                // before the next.
                List<TasteMenuItem> items = _details.Ciders.Select(ci =>new TasteMenuItem { Item = ci }).ToList();
                foreach (TasteMenuItem item in items)
                {
                    Cider cid = await _repo.GetCider(item.Item.CiderId).ConfigureAwait(false);
                    // A repository miss falls back to a Cider built from the menu entry's own
                    // CiderInfo, so every item ends with a Cider set.
                    if (cid == null)

                    {
                        item.Cider = new Cider(item.Item.CiderInfo, _repo);
                    }
                    else
                    {
                        item.Cider = cid;
                    }
                }

                _menuItems = new BaseObservableCollection<TasteMenuItem>(items);
            }
            else
            {
                // A menu with no Ciders list still yields an empty collection, and caching it
                // means the repository is not queried again.
                _menuItems = new BaseObservableCollection<TasteMenuItem>();
            }
            return _menuItems;

        }

        public async Task RegisterClickThru(TasteMenuItemModel item)
        { 
            await _repo.RegisterMenuClickThru(item.LinkTrack).ConfigureAwait(false);
        }
    }
}
