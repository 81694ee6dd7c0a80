using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    /// <summary>
    /// Checks the user's location once for a page: when the device knows its position, the places near it are
    /// fetched again, so that check-ins offer the current ones.
    /// </summary>
    public class UserLocationQuery
    {
        private readonly IDataRepository _data;
        private readonly Page _page;
        private bool _checked;

        public UserLocationQuery(IDataRepository data, Page page)
        {
            _data = data;
            _page = page;
        }

        public async Task CheckForLocation()
        {
            // Only the first call does any work; later calls, and any call without a repository,
            // return at once.
            if (_checked || _data == null)
                return;
            // This is set before the await, so a second call made during the refresh returns at
            // once.
            _checked = true;
            if (_data.CanRetrieveLocationsNearMe())
                await _data.ForceLocationListRefresh();
        }
    }
}
