using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Infrastructure
{
    /// <summary>
    /// The device position: "lat,lng" from the setting CIDEREXPERT_POSITION; unknown (null) when it is unset.
    /// </summary>
    public class PositionLocator : IPositionLocator
    {
        private readonly Coordinates _position;
        private IDataRepository _data;

        public PositionLocator()
        {
            _position = ParsePosition(Environment.GetEnvironmentVariable("CIDEREXPERT_POSITION"));
        }

        private static Coordinates ParsePosition(string setting)
        {
            // Needs exactly two parts in invariant culture with a dot, such as "51.5,-0.12".
            // Anything else gives null.
            string[] parts = (setting ?? "").Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
                return new Coordinates() { Latitude = latitude, Longitude = longitude };
            return null;
        }

        public void Init(IDataRepository data)
        {
            _data = data;
        }

        // The setting is read at construction, so there is nothing to wait for
        public Task WaitForInitializationAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The arguments are ignored because the position is fixed for the life of the process.
        /// </summary>
        public Task<Coordinates> InitializeLocation(int minTimeChange, double minDistanceChange)
        {
            return Task.FromResult(_position);
        }

        /// <summary>
        /// The timeout is ignored; a missing or unreadable setting gives null every time.
        /// </summary>
        public Task<Coordinates> GetCurrentCoordinates(TimeSpan timeout)
        {
            return Task.FromResult(_position);
        }

        // There is no geocoder here: the repository falls back on the user's profile
        public Task<LocationAddressModel> GetCurrentLocationAddressInfo(IEnumerable<CountryInfoModel> countries, IEnumerable<StatesInCountryInfoModel.StateInfo> usStates)
        {
            return Task.FromResult<LocationAddressModel>(null);
        }
    }
}
