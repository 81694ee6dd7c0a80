using System.Collections.Generic;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.DataAccessLayer.Interfaces
{
    /// <summary>
    /// Every lookup returns a Task, so callers must await the result.
    /// </summary>
    public interface IPositionLocator
    {
        /// <summary>
        /// Init takes the data repository; WaitForInitializationAsync lets callers await whatever
        /// setup it starts.
        /// </summary>
        void Init(IDataRepository data);
        Task WaitForInitializationAsync();

        // try to get a new position, to the nearest changeDist'd meter, only updating after changeSeconds
        Task<Coordinates> InitializeLocation(int minTimeChange, double minDistanceChange); 
        Task<Coordinates> GetCurrentCoordinates(System.TimeSpan timeout); // gets the latest statioanry postition (at least as distant from next most recent position as specified in Initialize) - timeouts after given time span

        // as above, but with a more global perspecive 
        Task<LocationAddressModel> GetCurrentLocationAddressInfo(IEnumerable<CountryInfoModel> countries, IEnumerable<StatesInCountryInfoModel.StateInfo> usStates);
    }
}
