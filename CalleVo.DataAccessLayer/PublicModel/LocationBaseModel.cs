/*
 * Holds the shared name, address and venue-type fields of a location. Name, Website and the bar,
 * retail and closed flags go through the base class's SetMonitoredProperty. The address fields,
 * CountryId and IsEventOnly are plain auto-properties that raise no change notification.
 */
using CalleVo.DataAccessLayer.Infrastructure;

namespace CalleVo.DataAccessLayer.PublicModel
{
    public class LocationBaseModel : ViewModelBase
    {
        private string _name;
        private string _website;
        private bool _isBar;
        private bool _isRetail;
        private bool _isClosed;

        public string Name
        {
            get => _name;
            set => SetMonitoredProperty(ref _name, value);
        }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostCode { get; set; }
        public int CountryId { get; set; }
        public string Website
        {
            get => _website;
            set
            {
                SetMonitoredProperty(ref _website, value);
                // DisplayWebsite is defined on the derived Location and is named here by a string
                // literal, so renaming it there requires updating this string.
                OnPropertyChanged("DisplayWebsite");
            }
        }
        public bool IsBar
        {
            get => _isBar;
            set => SetMonitoredProperty(ref _isBar, value);
        }
        public bool IsRetail
        {
            get => _isRetail;
            set => SetMonitoredProperty(ref _isRetail, value);
        }
        public bool IsEventOnly { get; set; }
        public bool IsClosed
        {
            get => _isClosed;
            set => SetMonitoredProperty(ref _isClosed, value);
        }
    }
}
