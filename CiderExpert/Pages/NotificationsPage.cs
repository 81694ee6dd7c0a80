/*
 * Hosts a NotificationsView for a given notification collection and acts as that list's
 * IListContainer. Through this page, the view can navigate, show alerts, report exceptions, toggle
 * the activity indicator and take the tap lock. Each interface member is an explicit
 * implementation that forwards to the page's own member of the same name. When the page leaves the
 * screen, it marks the user's notifications as seen.
 */
namespace CalleVo.Pages
{
    using DataAccessLayer.Interfaces;
    using DataAccessLayer.PublicModel;
    using Infrastructure;
    using CalleVo.Views;
    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class NotificationsPage : ContentPageBase, ITapLock, IListContainer
    {
        // Private Fields -----------------------
        private NotificationsView _listView;
        private PublicProfile _profile;

        // Properties ---------------------------        
        TapLock ITapLock.TapLockVars { get; set; }

        // Constructor --------------------------
        public NotificationsPage(ObservableCollection<NotificationModel> notifications,  IDataRepository data, PublicProfile profile) : 
            base("NotificationsPage", data)
        {
            // The profile is kept only to pass to MarkNotificationsSeen when the page disappears.
            _profile = profile;
            // The page passes itself as the container, so the view reaches navigation, alerts and
            // the activity indicator through the IListContainer members below.
            _listView = new NotificationsView(notifications, data, this);
            SetContentWithActivityIndicator(_listView, false);
        }

        // Protected Methods ---------------------
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The base call runs first. Because the override is async void, the framework does not
            // wait for MarkNotificationsSeen to finish.
            await _data.CurrentUser.MarkNotificationsSeen(_data, _profile);
        }

        // IListContainer interface --------------
        async Task IListContainer.PushAsync(Page page)
        {
            await Navigation.PushAsync(page);
        }

        async Task IListContainer.DisplayAlert(string title, string message, string cancel)
        {
            await DisplayAlert(title, message, cancel);
        }

        void IListContainer.ReportException(string name, Exception ex, ErrorSeverity severity)
        {
            this.ReportException(name, ex, severity);
        }

        void IListContainer.StartActivityIndicator()
        {
            this.StartActivityIndicator();
        }

        void IListContainer.StopActivityIndicator()
        {
            this.StopActivityIndicator();
        }

        bool IListContainer.AcquireTapLock()
        {
            // Returns the page's own tap-lock result, so the list uses the page's lock rather than
            // keeping one of its own.
            return this.AcquireTapLock();
        }

        void IListContainer.ReleaseTapLock()
        {
            this.ReleaseTapLock();
        }

        // Public static methods -------------
        public static NotificationsPage CreatePage(IDataRepository dataRepository, ObservableCollection<NotificationModel> notifications, PublicProfile profile)
        {
            return new NotificationsPage(notifications, dataRepository, profile);
        }
    }
}
