/*
 * A slider that picks one entry from a list of taste search options by its position. Its Maximum
 * is the last index of Options, so each whole-number stop maps to one option; for example, four
 * options give stops 0 to 3. Each value change is rounded into NewRating.
 * HandleTasteSearchSliderChange then shows that option's text in the label and copies the position
 * into Rating. Nothing is saved.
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
    public class CiderTasteSearchSlider : Slider
    {
        private CiderTasteSearchMetadata _tasteSearchData;
        private Label _descLabel;

        public static readonly BindableProperty NewRatingProperty = BindableProperty.Create(nameof(Rating), typeof(int), typeof(CiderPropertySlider), defaultValue: 0);
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(nameof(Rating), typeof(int), typeof(CiderPropertySlider), defaultValue: 0);
        public static readonly BindableProperty IDProperty = BindableProperty.Create(nameof(PropID), typeof(int), typeof(CiderPropertySlider), defaultValue: 0);
        public static readonly BindableProperty MaxProgressProperty = BindableProperty.Create(nameof(MaxProgress), typeof(int), typeof(CiderPropertySlider), defaultValue: 0);

        public Func<Task> SliderChange { get; set; }


        public CiderTasteSearchSlider(Label descLabel, CiderTasteSearchMetadata tasteSearchData)
        {
            _descLabel = descLabel;
            _tasteSearchData = tasteSearchData;
            SliderChange += HandleTasteSearchSliderChange;
            // Needs tasteSearchData and its Options to be non-null, because they are read at once.
            MaxProgress = tasteSearchData.Options.Count - 1;
            // What the platform's slider renderer does: a slide sets NewRating and calls SliderChange.
            Maximum = MaxProgress;
            ValueChanged += async (s, e) =>
            {
                // Unlike the rating slider, there is no check against Rating, so every thumb move
                // runs the handler, even within the same stop.
                NewRating = (int)Math.Round(e.NewValue);
                await SliderChange();
            };
            if(CEServiceResolver.ScreenDimensions.IsWide)
            {
                WidthRequest = 260;
            }
            else
            {
                WidthRequest = 190;
            }
        }

        public Task HandleTasteSearchSliderChange()
        {
            // Value is held between Minimum 0 and Maximum, so the rounded index stays within
            // Options; a value of 1.6 rounds to 2 and shows Options[2].
            _descLabel.Text = _tasteSearchData.Options[NewRating];
            Rating = NewRating;
            // The work is synchronous, so the method returns an already completed task to fit the
            // Func<Task> signature.
            return Task.FromResult<object>(null);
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
    }
}
