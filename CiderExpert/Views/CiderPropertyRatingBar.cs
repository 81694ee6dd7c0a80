/*
 * Shows a horizontal row with a clear icon and five star images that lets the user set a star
 * rating for one Cider. A tap on any image goes to HandleStarTap, which turns the tapped image
 * into a rating from 0 to 5 and shows it at once through the Rating setter. It then awaits
 * UpdateStarRating on the cider. On success the description label gets the text for that rating
 * level and OnSetRating fires; on failure an error toast appears and the previous rating and text
 * are put back. UpdateImages swaps star images incrementally, tracking the last drawn rating in
 * _oldRating under a lock.
 */
using System;
using System.Threading.Tasks;

using CalleVo.DataAccessLayer;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.JsonModel;
using CalleVo.DataAccessLayer.PublicModel;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Forms;

using Plugin.Toasts;

namespace CalleVo.Views
{
    public class CiderPropertyRatingBar : ContentView
    {
        /// <summary>
        /// Both names are set once by the static constructor from the runtime platform; on iOS they
        /// carry a Stars folder prefix.
        /// </summary>
        private static readonly string EmptyStarImageName;
        private static readonly string FilledStarImageName;

        /// <summary>
        /// Index i holds the star for rating i + 1; HandleStarTap relies on this order to turn a
        /// tapped image into a rating.
        /// </summary>
        private FFImageLoading.Forms.CachedImage[] _stars = new CachedImage[5];
        private FFImageLoading.Forms.CachedImage _clear;

        private Cider _cider;
        private IDataRepository _data;
        private Label _descLabel;

        /// <summary>
        /// This property has no change callback, so images redraw only through the Rating setter or
        /// OnBindingContextChanged.
        /// </summary>
        public static readonly BindableProperty RatingProperty = BindableProperty.Create("Rating", typeof(int), typeof(CiderPropertyRatingBar),
            0, BindingMode.OneWay);

        private object _imageLocker = new Object();


        public event Action<SetRatingResult> OnSetRating;

        static CiderPropertyRatingBar ()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    EmptyStarImageName = "Stars/ratingstarempty.png";
                    FilledStarImageName = "Stars/ratingstarchosen.png";
                    break;
                case Device.Android:
                    EmptyStarImageName = "ratingstarempty.png";
                    FilledStarImageName = "ratingstarchosen.png";
                    break;
                case Device.UWP:
                    EmptyStarImageName = "ratingstarempty.png";
                    FilledStarImageName = "ratingstarchosen.png";
                    break;
            }
        }

        public CiderPropertyRatingBar(Cider cider, IDataRepository data, Label descLabel)
        {
            _cider = cider;
            _data = data;
            _descLabel = descLabel;

            StackLayout stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
            };

            // The clear image sits left of the stars, and tapping it sets the rating to 0.
            _clear = new CachedImage
            {
                Source = "clearratingbar.png",
                HeightRequest = 24,
                Aspect = Aspect.AspectFit,
                RetryDelay = 500,
                RetryCount = 3,
                CacheDuration = TimeSpan.FromDays(30)
            };
            if (Device.RuntimePlatform == Device.iOS)
                _clear.HeightRequest = 27;

            // Each image gets its own recognizer, and all of them route to HandleStarTap, which
            // tells them apart by comparing the sender.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += async (object sender, EventArgs args) =>
            {
                await HandleStarTap(sender, args);
            };
            _clear.GestureRecognizers.Add(tgr);
            stackLayout.Children.Add(_clear);

            for (int i=0; i<5; i++)
            {
                _stars[i] = new CachedImage
                {
                    Source = EmptyStarImageName,
                    HeightRequest = 24,
                    Aspect = Aspect.AspectFit,
                    RetryDelay = 500,
                    RetryCount = 3,
                    CacheDuration = TimeSpan.FromDays(30)
                };
                stackLayout.Children.Add(_stars[i]);

                tgr = new TapGestureRecognizer();
                tgr.Tapped += async (object sender, EventArgs args) =>
                {
                    await HandleStarTap(sender, args);
                };
                _stars[i].GestureRecognizers.Add(tgr);
            }

            Content = stackLayout;

        }

        #region Rating Property
        /// <summary>
        /// Holds the last rating drawn by UpdateImages, so only the stars between the old and new
        /// value are touched.
        /// </summary>
        int _oldRating = 0;
        public int Rating
        {
            set
            {
                SetValue(RatingProperty, value);
                UpdateImages(value);
            }
            get { return (int)GetValue(RatingProperty); }
        }

        /// <summary>
        /// For example, going from 2 to 4 fills indices 2 and 3, and going from 4 to 1 empties
        /// indices 1, 2 and 3. An equal value leaves from and to at 0, so nothing changes. Values
        /// must stay within 0 to 5 because _stars has five entries.
        /// </summary>
        void UpdateImages (int val)
        {
            lock(_imageLocker)
            {
                int from = 0;
                int to = 0;
                string imageName = null;
                if (val > _oldRating)
                {
                    from = _oldRating;
                    to = val;
                    imageName = FilledStarImageName;
                }
                else if (val < _oldRating)
                {
                    from = val;
                    to = _oldRating;
                    imageName = EmptyStarImageName;
                }
                for (int i = from; i < to; i++)
                    _stars[i].Source = imageName;
                _oldRating = val;
            }

        }
        #endregion
        /// <summary>
        /// Redraws from the current bindable value, which covers a rating set through
        /// RatingProperty rather than through the setter.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateImages(Rating);
        }

        async Task HandleStarTap (object sender, EventArgs args)
        {
            if (sender is CachedImage)
            {
                int newRating = 0;
                for (int i = 0; i < 5; i++)
                {
                    if (_stars[i] == sender)
                        newRating = i + 1;
                }
                // A sender that is neither a star nor the clear image is ignored, while the clear
                // image falls through with rating 0.
                if (newRating == 0 && _clear != sender)
                    return;

                // The placeholder text and the new Rating show before the save finishes, so
                // oldRating is kept in order to undo them.
                if (_descLabel != null)
                    _descLabel.Text = "...";
                int oldRating = this.Rating;
                this.Rating = newRating;

                // The rating has already been drawn at this point, and the result decides whether
                // the change stays.
                SetRatingResult res = await _cider.UpdateStarRating(newRating);
                if (res.Success)
                {
                    if (_descLabel != null)
                        _descLabel.Text = newRating == 0 ? "" : _data.GetDescriptionForTasteLevel(CiderTasteInfo.StarRatingPropId, newRating);
                    OnSetRating?.Invoke(res);
                }
                else  
                {
                    var notificator = DependencyService.Get<IToastNotificator>();
                    await notificator.Notify(ToastNotificationType.Error, "Oops!",
                        "We were unable to save your rating. Check network connection and try again.",
                        new TimeSpan(0,0,5));
                    // The old rating is restored only after the toast call returns, and the label
                    // is then rebuilt for it the same way as on success.
                    this.Rating = oldRating;
                    if (_descLabel != null)
                        _descLabel.Text = oldRating == 0 ? "" : _data.GetDescriptionForTasteLevel(CiderTasteInfo.StarRatingPropId, oldRating);
                }
            }

        }

    }

}
