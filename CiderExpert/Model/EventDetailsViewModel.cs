/*
 * Presents one featured activity for the event page: sponsor details, check-in state and a loading
 * flag. Check-in state is read from the repository once at construction and then set by callers.
 * Its setter re-raises the button text, and the loading setter re-raises its inverse.
 */
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Model
{
    public class EventDetailsViewModel : ViewModelBase
    {
        public EventDetailsViewModel(IDataRepository data, FeaturedActivity activity, Cidery cidery)
        {
            Activity = activity;
            // Starts empty so the name binding never shows null; it stays empty when there is no
            // sponsor id or the passed cidery is null.
            SponsoredByCideryName = "";
            IsCheckedIn = data.IsCheckedIntoEvent(activity);
            if(Activity.SponsorCideryId != null)
            {
                // The supplied cidery is stored only when the activity has a sponsor id; otherwise
                // SponsoredByCidery stays null.
                SponsoredByCidery = cidery;
                if(SponsoredByCidery != null)
                    SponsoredByCideryName = SponsoredByCidery.Name;
            }
        }

        public Cidery SponsoredByCidery { get; private set; }
        public FeaturedActivity Activity { get; private set; }

        private bool _isCheckedIn;
        public bool IsCheckedIn
        {
            get { return _isCheckedIn; }
            set
            {
                SetMonitoredProperty(ref _isCheckedIn, value);
                OnPropertyChanged(nameof(CheckinButtonText));
            }
        }
        public bool IsSponsoredByCidery { get => Activity.SponsorCideryId != null; }
        public string SponsoredByCideryName { get; private set; }
        public bool CanCheckIn { get => Activity.CanCheckIn; }
        public string CheckinButtonText { get => IsCheckedIn ? "Leave event" : "Check into event"; }

        private bool _isLoading = false;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                SetMonitoredProperty(ref _isLoading, value);
                OnPropertyChanged(nameof(IsWaitingForUser));
            }
        }
        public bool IsWaitingForUser { get => !_isLoading; }
    }
}
