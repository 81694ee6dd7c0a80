/*
 * Handles the user page's taps that open cider lists and notifications, and defines a small model
 * that exposes a profile and an optional user kind for binding. Every tap handler first tries to
 * take the shared _lock without waiting, so a second tap while a page is being built or pushed is
 * dropped rather than queued. Each handler then builds its page from _data, pushes it onto
 * _enclosingPage's navigation stack, shows an alert if anything fails, and releases the lock.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.Pages;

namespace CalleVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalUserPageView : ContentView
    {
        /// <summary>
        /// Wraps a PublicProfile so bindings can watch its changes through one source. The
        /// constructor subscribes to the profile's own notifications, so the profile must not be
        /// null.
        /// </summary>
        private class PersonalUserPageViewModel : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public PersonalUserPageViewModel(PublicProfile profile, string userKind)
            {
                UserKind = userKind;
                PublicProfile = profile;
                PublicProfile.PropertyChanged += _publicProfile_PropertyChanged;
            }
            /// <summary>
            /// Passes on each profile change under a dotted name, so a change to Name is reported
            /// as "PublicProfile.Name". The profile is still given as the sender, not this model.
            /// </summary>
            private void _publicProfile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (PropertyChanged != null)
                    PropertyChanged(sender, new System.ComponentModel.PropertyChangedEventArgs("PublicProfile." + e.PropertyName));
            }

            public PublicProfile PublicProfile { get; private set; }
            public string UserKind { get; private set; }
            public bool HasUserKind
            {
                // True for any non-null kind, including an empty string.
                get { return UserKind != null; }
            }
        }

        private async void MyCidersGestureRecognizer_GestureRecognizedAsync(object sender, EventArgs e)
        {
            // Wait(0) returns false at once if another handler holds the lock, so overlapping taps
            // do nothing. The finally below runs only when the lock was taken, which keeps each
            // Release paired with a successful Wait.
            if (_lock.Wait(0))
            {
                try
                {
                    CiderListPage getPage = null;

                    try
                    {
                        getPage = CiderListPage.CreateCiderWishlistPage(_data);
                        await _enclosingPage.Navigation.PushAsync(getPage);
                        getPage = null;
                    }
                    catch (Exception ex)
                    {
                        // This catches failures from both building the page and pushing it. The
                        // alert is awaited while the lock is still held, so further taps are
                        // ignored until the alert is dismissed.
                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load ciders. Please try again later", "Ok");
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        private async void MyRatedCidersGestureRecognizer_GestureRecognizedAsync(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                try
                {
                    CiderListPageWithSortingOption getPage = null;

                    try
                    {
                        // Same pattern as the wishlist handler, but it builds the sortable page of
                        // ciders the user has rated.
                        getPage = CiderListPageWithSortingOption.CreateMyRatedCidersPage(_data);
                        await _enclosingPage.Navigation.PushAsync(getPage);
                        getPage = null;
                    }
                    catch (Exception ex)
                    {
                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load ciders. Please try again later", "Ok");
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        private async void NotificationsLblGestureRecognizer_GestureRecognizedAsync(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                try
                {
                    NotificationsPage getPage = null;

                    try
                    {
                        // Unlike the list pages, this page also takes the notifications held in
                        // _data and the current _profile.
                        getPage = NotificationsPage.CreatePage(_data, _data.Notifications, _profile);
                        await _enclosingPage.Navigation.PushAsync(getPage);
                        getPage = null;
                    }
                    catch (Exception ex)
                    {
                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load notifications. Please try again later", "Ok");
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }
        }

        private async void RecommendedGestureRecognizer_GestureRecognizedAsync(object sender, EventArgs e)
        {
            if (_lock.Wait(0))
            {
                try
                {
                    CiderListPage getPage = null;

                    try
                    {
                        getPage = CiderListPage.CreateRecommendedCiderListPage(_data);
                        await _enclosingPage.Navigation.PushAsync(getPage);
                        getPage = null;
                    }
                    catch (Exception ex)
                    {
                        await _enclosingPage.DisplayAlert("Network Error", "Unable to load ciders. Please try again later", "Ok");
                    }
                }
                finally
                {
                    _lock.Release();
                }
            }
        }
    }
}
