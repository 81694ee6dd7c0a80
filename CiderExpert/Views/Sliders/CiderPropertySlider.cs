/*
 * A slider that lets the user rate one taste property of a cider, or its star rating, on a
 * whole-number scale from 0 to 5, and saves each new choice. A thumb move is rounded into
 * NewRating, and when that differs from the confirmed Rating, HandleRateSliderChange saves it
 * through the Cider object. The save uses the star-rating update or the taste-rating update,
 * chosen by PropID. On success Rating takes the new value, and the description label and the bound
 * CiderTasteDescriptionInfo are refreshed. On failure a toast is shown and the thumb goes back to
 * Rating.
 */
using FFImageLoading.Forms;
using Plugin.Toasts;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Threading.Tasks;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.JsonModel;
using Xamarin.Forms;

namespace CalleVo.Views.Sliders
{
    public class CiderPropertySlider : Slider
    {
        private Cider _cider;
        private IDataRepository _data;
        private Label _descLabel;

        public static readonly BindableProperty NewRatingProperty = BindableProperty.Create(nameof(NewRating), typeof(int), typeof(CiderPropertySlider), defaultValue: 0);
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(nameof(Rating), typeof(int), typeof(CiderPropertySlider), defaultValue: 0);
        public static readonly BindableProperty IDProperty = BindableProperty.Create(nameof(PropID), typeof(int), typeof(CiderPropertySlider), defaultValue: 0);
        public static readonly BindableProperty MaxProgressProperty = BindableProperty.Create(nameof(MaxProgress), typeof(int), typeof(CiderPropertySlider), defaultValue: 0);
        public static readonly BindableProperty IsSliderEnabledProperty = BindableProperty.Create(nameof(IsSliderEnabled), typeof(bool), typeof(CiderPropertySlider), defaultValue: false);

        public Func<Task> SliderChange { get; set; }


        public CiderPropertySlider(Cider cider, IDataRepository data, Label descLabel)
        {
            _cider = cider;
            _data = data;
            _descLabel = descLabel;
            // SliderChange is a settable delegate, so the save is reached through it both here and
            // from the platform renderer.
            SliderChange += async () =>
            {
                await HandleRateSliderChange();
            };
            // With Slider's default Minimum of 0 this gives six stops, 0 to 5.
            MaxProgress = 5;
            // What the platform's slider renderer does: a slide sets NewRating and calls SliderChange.
            Maximum = MaxProgress;
            // IsSliderEnabled defaults to false, so the slider starts disabled; OnPropertyChanged
            // enables it when IsSliderEnabled is later set.
            IsEnabled = IsSliderEnabled;
            ValueChanged += async (s, e) =>
            {
                // A drag to 3.4 rounds to 3, so if Rating is already 3 nothing is saved; this also
                // stops the resets of Value to Rating from firing a second save.
                if ((int)Math.Round(e.NewValue) != Rating)
                {
                    NewRating = (int)Math.Round(e.NewValue);
                    await SliderChange();
                }
            };
            if (CEServiceResolver.ScreenDimensions.IsWide)
            {
                WidthRequest = 230;
            }
            else
            {
                WidthRequest = 180;
            }
        }

        public async Task HandleRateSliderChange()
        {
            // This check is repeated here because the renderer can call SliderChange directly,
            // without passing through the ValueChanged guard.
            if (NewRating != Rating)
            {
                // A placeholder stays in the label until the save returns.
                if (_descLabel != null)
                    _descLabel.Text = "....";
                Ratings avgTasteRating = null, userTasteRating = null;
                bool success;
                // The star path returns no average or user Ratings, so both stay null and the
                // bound descriptions below are set to null.
                if (PropID == CiderTasteInfo.StarRatingPropId)
                {
                    SetRatingResult res = await _cider.UpdateStarRating(NewRating);
                    success = res.Success;
                }
                else {
                    var updateResult = await _cider.UpdateTasteRating(PropID, NewRating);
                    success = updateResult.Item1;
                    avgTasteRating = updateResult.Item2;
                    userTasteRating = updateResult.Item3;
                }
                if (success)
                {
                    // Setting Rating runs OnPropertyChanged, which snaps Value to the whole
                    // number, so a thumb left at 3.4 moves to 3.
                    Rating = NewRating;
                    if (_descLabel != null)
                        _descLabel.Text = _data.GetDescriptionForTasteLevel(PropID, Rating);
                    TastePropertyCellFactory.CiderTasteDescriptionInfo ciderTasteDescription = BindingContext as TastePropertyCellFactory.CiderTasteDescriptionInfo;
                    if (ciderTasteDescription != null)
                    {
                        ciderTasteDescription.UserRating = Rating;
                        // The average is overwritten only when one came back, but the two
                        // descriptions are always assigned, even when null.
                        if (avgTasteRating != null)
                            ciderTasteDescription.Rating = avgTasteRating.Rating;
                        ciderTasteDescription.AverageRatingDesc = avgTasteRating?.RatingDesc;
                        ciderTasteDescription.UserRatingDesc = userTasteRating?.RatingDesc;
                    }
                }
                else
                {
                    IToastNotificator notificator = DependencyService.Get<IToastNotificator>();
                    await notificator.Notify(ToastNotificationType.Error, "Oops!", "We were unable to save your rating. Check network connection and try again.", TimeSpan.FromSeconds(5));
                    // Setting Value raises ValueChanged again, but the rounded value now equals
                    // Rating, so no new save starts.
                    NewRating = Rating;
                    Value = Rating;
                }
            }
        }

        public int Rating
        {
            get { return (int)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        public int NewRating
        {
            get { return (int)GetValue(NewRatingProperty); }
            set { SetValue(NewRatingProperty, value); }
        }

        public int PropID
        {
            get { return (int)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        public int MaxProgress
        {
            get { return (int)GetValue(MaxProgressProperty); }
            set { SetValue(MaxProgressProperty, value); }
        }

        public bool IsSliderEnabled
        {
            get { return (bool)GetValue(IsSliderEnabledProperty); }
            set { SetValue(IsSliderEnabledProperty, value); }
        }

        /// <summary>
        /// Keeps the thumb in step with Rating and the enabled state in step with IsSliderEnabled
        /// whenever either bindable property changes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == RatingProperty.PropertyName)
                Value = Rating;
            else if (propertyName == IsSliderEnabledProperty.PropertyName)
                IsEnabled = IsSliderEnabled;
        }
    }
}
