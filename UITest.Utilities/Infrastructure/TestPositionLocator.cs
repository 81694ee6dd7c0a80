/*
 * Fake location source for tests that reports a fixed position, starting at latitude 50 and
 * longitude 50. GetCurrentCoordinates builds and caches a Coordinates object from the stored
 * values. UpdateCooordinates replaces those values and clears the cache so the next call rebuilds
 * it. Address lookup always yields null, and waiting for initialization completes at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace UITest.Utilities.Infrastructure
{
    public class TestPositionLocator : IPositionLocator
    {
        IDataRepository _repo;
        double _initialLongitude = 50;
        double _initialLatitude = 50;
        Coordinates _currentPosition;
        int _minTimeChange;

        public Task<Coordinates> GetCurrentCoordinates(TimeSpan timeout)
        {
            // The same instance is returned until it is cleared; after UpdateCooordinates(10, 20),
            // the next call creates Latitude 10, Longitude 20.
            if (_currentPosition == null)
                _currentPosition = new Coordinates()
                {
                    Latitude = _initialLatitude,
                    Longitude = _initialLongitude
                };

            return Task.FromResult(_currentPosition);
        }

        public Task<LocationAddressModel> GetCurrentLocationAddressInfo(IEnumerable<CountryInfoModel> countries, IEnumerable<StatesInCountryInfoModel.StateInfo> usStates)
        {
            return Task.FromResult((LocationAddressModel)null);
        }

        public void Init(IDataRepository data)
        {
            _repo = data;
        }

        public async Task<Coordinates> InitializeLocation(int minTimeChange, double minDistanceChange)
        {
            _minTimeChange = minTimeChange;
            // Returns a new object each time, not the cached current position.
            await Task.Delay(50);
            return new Coordinates()
                       {
                           Longitude = _initialLongitude,
                           Latitude = _initialLatitude
                       };
        }

        public void UpdateCooordinates(double latitude, double longitude)
        {
            _initialLatitude = latitude;
            _initialLongitude = longitude;
            _currentPosition = null;
        }

        public Task WaitForInitializationAsync()
        {
            return Task.FromResult<object>(null);
        }
    }
}
