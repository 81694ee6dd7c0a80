using CalleVo.DataAccessLayer.Infrastructure;
using SQLite;

namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// A cidery as the service lists it: one row of the local cidery table. Cidery watches City and State.
    /// </summary>
    public class CideryListEntryModel : ViewModelBase
    {
        int _cideryId;
        string _name;
        string _city;
        string _state;
        int _countryId;

        /// <summary>
        /// Keys the local cidery table, so each CideryId has one row.
        /// </summary>
        [PrimaryKey]
        public int CideryId
        {
            get { return _cideryId; }
            set { SetMonitoredProperty(ref _cideryId, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetMonitoredProperty(ref _name, value); }
        }

        public string City
        {
            get { return _city; }
            set { SetMonitoredProperty(ref _city, value); }
        }

        // The abbreviation when the country's states are known
        public string State
        {
            get { return _state; }
            set { SetMonitoredProperty(ref _state, value); }
        }

        /// <summary>
        /// Set through SetMonitoredProperty like the other fields, so a change signals.
        /// </summary>
        public int CountryId
        {
            get { return _countryId; }
            set { SetMonitoredProperty(ref _countryId, value); }
        }
    }
}
