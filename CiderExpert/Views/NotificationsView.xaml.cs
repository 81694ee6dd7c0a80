/*
 * Shows a list of notifications and, when one is tapped, builds a detail page for the cider,
 * cidery or retail location it points to and pushes it onto the enclosing page. The constructor
 * binds the same collection to a view model and to the list, then hooks selection. The enclosing
 * page supplies the tap lock, activity indicator, navigation, error reporting and alerts, and the
 * handler takes the lock before loading and releases it in a finally block.
 */
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages;
using CalleVo.Pages.CideryPages;
using CalleVo.Pages.NewVersion;

using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views
{
#pragma warning disable
	public partial class NotificationsView : ContentView
	{
#pragma warning restore
        IListContainer _enclosingPage;
        IDataRepository _data;
        private NotificationsViewViewModel _viewModel;

        public NotificationsView (ObservableCollection<NotificationModel> notifications, IDataRepository dataRepository, IListContainer enclosingPage)
		{	
            BindingContext = _viewModel = new NotificationsViewViewModel(notifications);
            _enclosingPage = enclosingPage;
            _data = dataRepository;
			InitializeComponent ();

            NotificationsListView.ItemsSource = notifications;
            NotificationsListView.ItemTemplate = new DataTemplate(typeof(NotificationsViewCell));
            NotificationsListView.ItemSelected += NotificationsListView_ItemSelected;
        }

        async void NotificationsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var notification = e.SelectedItem as NotificationModel;
            // Notifications with nothing to open are ignored, and the selection is cleared so the
            // same row can be tapped again.
            if (notification == null || notification.Cider == null && notification.Cidery == null && notification.RetailPlaceId == 0)
            {
                if (sender is ListView)
                    ((ListView)sender).SelectedItem = null;
                return;
            }

            string errorTitle = null;
            string errorDescription = null;
            // If the lock is not acquired, the tap does nothing further and the selection is left
            // in place.
            if (_enclosingPage.AcquireTapLock())
            {
                _enclosingPage.StartActivityIndicator();
                try
                {
                    Page newPage;
                    // Cider wins over cidery, and cidery over location, so a notification carrying
                    // both a cider and a cidery opens the cider page.
                    if (notification.Cider != null)
                        newPage = await CiderPage.CreateCiderPage(_data, notification.Cider, "NotificationsView", notification.ReviewId);
                    else if (notification.Cidery != null)
                        newPage = await CideryDetailsPage.CreatePage(notification.Cidery, _data, "NotificationsView");
                    else
                    {
                        var location = await _data.GetLocationDetails(notification.RetailPlaceId);
                        // A failed lookup rethrows its own exception so the catch blocks below
                        // report it.
                        if (!location.Succeeded)
                            throw location.Ex;
                        newPage = await LocationDetailsPage.CreatePage(_data, location.Result);
                    }
                    await _enclosingPage.PushAsync(newPage);
                }
                catch (TaskCanceledException ex)
                {
                    errorTitle = "Network problem";
                    errorDescription = "Unable to contact server, please try again";
                    _enclosingPage.ReportException($"NetworkTimeout", ex);
                }
                catch (Exception ex)
                {
                    errorTitle = "Problem loading information";
                    errorDescription = "Please try again or restart the app";
                    _enclosingPage.ReportException($"NotificationDetailsView", ex);
                }
                finally
                {
                    // Releasing the lock here lets later taps proceed whether loading succeeded or
                    // threw.
                    _enclosingPage.ReleaseTapLock();
                    _enclosingPage.StopActivityIndicator();
                    if (sender is ListView)
                        ((ListView)sender).SelectedItem = null;
                }
                // The alert is awaited only after the finally block, so the lock and indicator are
                // not held while it is open.
                if (errorTitle != null)
                {
                    await _enclosingPage.DisplayAlert(errorTitle, errorDescription, "Ok");
                }
            }
        }
    }
}
