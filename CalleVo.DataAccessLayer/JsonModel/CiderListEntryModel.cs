using CalleVo.DataAccessLayer.Infrastructure;
using SQLite;

namespace CalleVo.DataAccessLayer.JsonModel
{
    /// <summary>
    /// A cider as the service lists it: one row of the local cider table, and an element of the list/detail JSON.
    /// Changes are signalled, since the rating is updated on the UI thread after a details fetch.
    /// </summary>
    public class CiderListEntryModel : ViewModelBase
    {
        /// <summary>
        /// Each backing field is set only through SetMonitoredProperty, so every change is
        /// signalled.
        /// </summary>
        int _id;
        string _name;
        int _cideryId;
        string _cideryName;
        string _tagline;
        decimal _avgLike;
        int _userLike;
        int _status;

        /// <summary>
        /// Keys the local cider table, so each cider Id has one row.
        /// </summary>
        [PrimaryKey]
        public int Id
        {
            get { return _id; }
            set { SetMonitoredProperty(ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetMonitoredProperty(ref _name, value); }
        }

        public int CideryId
        {
            get { return _cideryId; }
            set { SetMonitoredProperty(ref _cideryId, value); }
        }

        public string CideryName
        {
            get { return _cideryName; }
            set { SetMonitoredProperty(ref _cideryName, value); }
        }

        public string Tagline
        {
            get { return _tagline; }
            set { SetMonitoredProperty(ref _tagline, value); }
        }

        /// <summary>
        /// Decimal, so the average keeps its fraction, e.g. 3.5.
        /// </summary>
        public decimal AvgLike
        {
            get { return _avgLike; }
            set { SetMonitoredProperty(ref _avgLike, value); }
        }

        // The current user's star rating, 0 when unrated
        public int UserLike
        {
            get { return _userLike; }
            set { SetMonitoredProperty(ref _userLike, value); }
        }

        // 1 = retired
        public int Status
        {
            get { return _status; }
            set { SetMonitoredProperty(ref _status, value); }
        }
    }
}
