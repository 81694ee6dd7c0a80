/*
 * Base page that layers content and a centred activity indicator inside one AbsoluteLayout, can
 * pop an image dialog above them, and reports lifecycle events and exceptions to analytics
 * services. SetContentWithActivityIndicator must run before ResetContentWithActivityIndicator,
 * SetContentVisibility or ShowImage, because those read the overlay it creates. The overlay's
 * first child is always the page content. The indicator sits second, and popups are added after
 * it. Analytics calls run on background tasks that are not awaited, so page code never waits for
 * logging.
 */
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public abstract class ContentPageBase : ContentPage
    {
        /// <summary>
        /// Name sent with every analytics event from this page.
        /// </summary>
        private readonly string _pageName;
        private ActivityIndicator _activityIndicator;
        private AbsoluteLayout _overlay;

        protected IDataRepository _data;
        protected UserLocationQuery _locationQuery;

        /// <summary>
        /// Throws when pageName is null or empty. A null data repository is accepted and handed to
        /// UserLocationQuery as is.
        /// </summary>
        public ContentPageBase(string pageName, IDataRepository data = null)
        {

            if (string.IsNullOrEmpty(pageName))
                throw new ArgumentException("A page name must be provided");

            // Stays null until SetContentWithActivityIndicator runs. Start and Stop check for
            // null, so calling them early does nothing.
            _activityIndicator = null;
            _pageName = pageName;
            _data = data;
            _locationQuery = new UserLocationQuery(_data, this);

            Style = (Style)Application.Current.Resources["layoutStylePrimary"];
            NavigationPage.SetTitleIconImageSource(this, "NAVLogo");

        }

        /// <summary>
        /// Replaces the page content with a new overlay. The content fills the whole area through
        /// proportional bounds 0,0,1,1, and the indicator is auto-sized at the 0.5,0.5 centre. When
        /// startsRunning is false, the indicator starts hidden and disabled as well as stopped.
        /// </summary>
        protected ActivityIndicator SetContentWithActivityIndicator(View content, Boolean startsRunning = false)
        {
            this._activityIndicator = new ActivityIndicator
            {
                Color = Color.Black,
                IsRunning = startsRunning,
                IsVisible = startsRunning,
                IsEnabled = startsRunning,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };


            this._overlay = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["layoutStylePrimary"]
            };

            AbsoluteLayout.SetLayoutFlags(content, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(content, new Rectangle(0, 0, 1, 1));

            AbsoluteLayout.SetLayoutFlags(this._activityIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(this._activityIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize,
                AbsoluteLayout.AutoSize));

            // Add order sets index 0 to the content and draws the indicator above it. Reset and
            // SetContentVisibility rely on that index.
            this._overlay.Children.Add(content);
            this._overlay.Children.Add(this._activityIndicator);

            this.Content = this._overlay;
            return this._activityIndicator;
        }

        /// <summary>
        /// Swaps only the content at index 0 and keeps the existing indicator and any open popups.
        /// It needs a prior SetContentWithActivityIndicator call, because _overlay is used without
        /// a null check.
        /// </summary>
        public ActivityIndicator ResetContentWithActivityIndicator(View content, Boolean startsRunning)
        {
            AbsoluteLayout.SetLayoutFlags(content, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(content, new Rectangle(0, 0, 1, 1));
            _overlay.Children[0] = content;
            if (startsRunning)
                StartActivityIndicator();
            else
                StopActivityIndicator();

            return _activityIndicator;
        }

        public void SetContentVisibility(bool isVisible)
        {
            // Hides or shows the content while leaving the indicator and popups untouched.
            _overlay.Children[0].IsVisible = isVisible;
        }

        public void StartActivityIndicator()
        {
            if (this._activityIndicator != null)
            {
                this._activityIndicator.IsRunning = true;
                this._activityIndicator.IsVisible = true;
                this._activityIndicator.IsEnabled = true;
            }
        }

        public void StopActivityIndicator()
        {
            if (this._activityIndicator != null)
            {
                this._activityIndicator.IsRunning = false;
                this._activityIndicator.IsVisible = false;
                this._activityIndicator.IsEnabled = false;
            }
        }

        /// <summary>
        /// Adds a framed dialog with a title, the image and an Ok button on top of the overlay.
        /// Each call adds another frame, and every Ok button removes only its own frame.
        /// </summary>
        protected void ShowImage(string name, Xamarin.Forms.ImageSource img)
        {
            Button btnOk = new Button { Text = "Ok" };
            btnOk.Style = (Style)Application.Current.Resources["btnStylePrimary"];

            var imagesTopStack = new StackLayout { Style = (Style)Application.Current.Resources["layoutStyleInset"], Padding = 8 };
            var lblName = new Label { Text = name, FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.CenterAndExpand, TextColor = (Color)Application.Current.Resources["DarkGray"] };
            // Loading retries up to 3 times, 500 ms apart, and the image is cached for 30 days.
            var cachedImage = new FFImageLoading.Forms.CachedImage
            {
                Source = img,
                HeightRequest = 200,
                WidthRequest = 200,
                Aspect = Aspect.AspectFit,
                RetryDelay = 500,
                RetryCount = 3,
                CacheDuration = TimeSpan.FromDays(30)
            };
            // iOS gets a 250 by 250 image in place of the 200 by 200 default.
            if (Device.RuntimePlatform == Device.iOS)
            {
                cachedImage.HeightRequest = 250;
                cachedImage.WidthRequest = 250;
            }
            imagesTopStack.Children.Add(lblName);
            imagesTopStack.Children.Add(cachedImage);
            imagesTopStack.Children.Add(btnOk);
            var frame = new Frame { Content = imagesTopStack, BorderColor = Color.Black, Padding = 5, BackgroundColor = (Color)Application.Current.Resources["BrightGreen"], HasShadow = true };

            AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(
              0.5,
              0.5,
              AbsoluteLayout.AutoSize,
              AbsoluteLayout.AutoSize));

            _overlay.Children.Add(frame);
            btnOk.Clicked += (a, b) =>
            {
                 _overlay.Children.Remove(frame);
            };

        }


        protected override void OnParentSet()
        {
            base.OnParentSet();
            // The parent state is read on the UI thread before Task.Run, so the background log
            // uses the state at the moment of the event. Attached logs "loaded" and detached logs
            // "unloaded".
            bool hasParent = Parent != null;
            Task.Run(() => {
                var analyticsServices = CEServiceResolver.GetAnalyticsServices();
                foreach (var service in analyticsServices)
                {
                    if (hasParent)
                        service.LogViewLoaded(_pageName);
                    else
                        service.LogViewUnloaded(_pageName);
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Task.Run(() => {
                var analyticsServices = CEServiceResolver.GetAnalyticsServices();
                foreach (var service in analyticsServices)
                {
                    service.LogViewDisplayed(_pageName);
                }
            });
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Task.Run(() => {
                var analyticsServices = CEServiceResolver.GetAnalyticsServices();
                foreach (var service in analyticsServices)
                {
                    service.LogViewHidden(_pageName);
                }
            });
        }

        public void ReportException(string name, Exception ex, ErrorSeverity severity = ErrorSeverity.Error)
        {
            // The exception is logged with the given severity, Error by default, to every resolved
            // analytics service. The caller does not wait for this.
            Task.Run(() => {
                var analyticsServices = CEServiceResolver.GetAnalyticsServices();
                foreach (var service in analyticsServices)
                {
                    service.LogException(severity, name, ex);
                }
            });
        }
    }
}
