/*
 * Gives the view a notification collection plus NoNotifications, an empty-state flag. The flag is
 * announced again when the collection passed to the constructor changes and when Notifications is
 * assigned, so bindings that show or hide an empty message stay current.
 */
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.PublicModel;
using System.Collections.Specialized;

namespace CalleVo.Views
{
    public class NotificationsViewViewModel : ViewModelBase
    {
        public NotificationsViewViewModel(System.Collections.ObjectModel.ObservableCollection<NotificationModel> notifications)
        {
            Notifications = notifications;
            Notifications.CollectionChanged += Notifications_CollectionChanged;
        }

        private void Notifications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(NoNotifications));
        }

        public bool NoNotifications
        {
            get
            {
                // This is worked out on each read rather than stored, so only the change
                // notification needs raising. An empty collection gives true.
                return _notifications.Count == 0;
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<NotificationModel> _notifications;
        public System.Collections.ObjectModel.ObservableCollection<NotificationModel> Notifications
        {
            get
            {
                return _notifications;
            }
            set
            {
                SetMonitoredProperty(ref _notifications, value);
                // This is raised after the field is assigned because NoNotifications reads the new
                // collection.
                OnPropertyChanged(nameof(NoNotifications));
            }
        }
    }
}
