using CalleVo.DataAccessLayer.Infrastructure;

namespace CalleVo.Views
{
    /// <summary>
    /// One row of the cider page's "See more information" table.
    /// </summary>
    public class CiderDescriptionViewModel : ViewModelBase
    {
        private string _key;
        private string _value;
        private bool _hasProperty;
        private bool _tableVisible;

        public string Key
        {
            get => _key;
            set => SetMonitoredProperty(ref _key, value);
        }

        public string Value
        {
            get => _value;
            set => SetMonitoredProperty(ref _value, value);
        }

        public bool HasProperty
        {
            get => _hasProperty;
            // IsVisible depends on both flags, so each setter raises its change too; otherwise
            // bindings to IsVisible would keep the old value.
            set { SetMonitoredProperty(ref _hasProperty, value); OnPropertyChanged(nameof(IsVisible)); }
        }

        public bool TableVisible
        {
            get => _tableVisible;
            set { SetMonitoredProperty(ref _tableVisible, value); OnPropertyChanged(nameof(IsVisible)); }
        }

        // The row shows while the table is open and the cider has a value for it.
        public bool IsVisible => _tableVisible && _hasProperty;
    }
}
