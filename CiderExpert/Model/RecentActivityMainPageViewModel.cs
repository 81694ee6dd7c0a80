/*
 * Drives the recent-activity page's tab row: which of three lists is active, whether a featured
 * tab exists, and a loading flag. Changing the active list re-raises all three background colours,
 * so exactly one tab shows the active colour. Changing HasFeatured re-raises the main button
 * width.
 */
using Xamarin.Forms;

using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.Pages;

namespace CalleVo.Model
{
    public class RecentActivityMainPageViewModel : ViewModelBase
    {
        public RecentActivityMainPageViewModel()
        {
            // Both colours are read once from application resources here, so later edits to those
            // resources are not picked up.
            _activeBackground = (Color)Application.Current.Resources["ActiveBackgroundColor"];
            _inactiveBackground = (Color)Application.Current.Resources["InactiveBackgroundColor"];
        }

        private bool _hasFeatured = false;
        public bool HasFeatured
        {
            get { return _hasFeatured; }
            set
            {
                if (SetMonitoredProperty(ref _hasFeatured, value))
                {
                    OnPropertyChanged(nameof(MainButtonWidth));
                }
            }
        }

        /// <summary>
        /// Returns 2 with a featured tab and 3 without; its notice goes out only when HasFeatured
        /// actually changes.
        /// </summary>
        public int MainButtonWidth { get => _hasFeatured ? 2 : 3; }

        /// <summary>
        /// Starts on the public list, so the public tab has the active colour before any selection.
        /// </summary>
        private RecentActivityMainPage.ActivityListKind _activeList = RecentActivityMainPage.ActivityListKind.PublicList;
        public RecentActivityMainPage.ActivityListKind ActiveList
        {
            get { return _activeList; }
            set
            {
                if (SetMonitoredProperty(ref _activeList, value))
                {
                    OnPropertyChanged(nameof(PublicBackgroundColor));
                    OnPropertyChanged(nameof(FollowingBackgroundColor));
                    OnPropertyChanged(nameof(FeaturedBackgroundColor));
                }
            }
        }

        private Color _activeBackground;
        private Color _inactiveBackground;
        public Color PublicBackgroundColor { get => ActiveList == RecentActivityMainPage.ActivityListKind.PublicList ? _activeBackground : _inactiveBackground; }
        public Color FollowingBackgroundColor { get => ActiveList == RecentActivityMainPage.ActivityListKind.FollowingList ? _activeBackground : _inactiveBackground; }
        public Color FeaturedBackgroundColor { get => ActiveList == RecentActivityMainPage.ActivityListKind.FeaturedList ? _activeBackground : _inactiveBackground; }

        private bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                SetMonitoredProperty(ref _isLoading, value);
            }
        }
    }
}
