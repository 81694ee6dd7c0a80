/*
 * Holds bindable header text and a search-bar flag for a cider list view, deriving from both
 * whether the second header shows.
 */
using CalleVo.DataAccessLayer.Infrastructure;

namespace CalleVo.Pages
{
    public class CiderListViewWithSortingOptionViewModel : ViewModelBase
    {
        public string Header1 { get; set; }
        public string Header2 { get; set; }
        public bool DisplayHeader2
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Header2) && IncludeSearchBar;
            }
        }

        bool _includeSearchBar;
        public bool IncludeSearchBar
        {
            get { return _includeSearchBar; }
            set 
            {
                SetMonitoredProperty(ref _includeSearchBar, value);
                // DisplayHeader2 depends on this flag, so its change is raised explicitly after
                // the flag is stored.
                OnPropertyChanged("DisplayHeader2");
            }
        }
    }
}
