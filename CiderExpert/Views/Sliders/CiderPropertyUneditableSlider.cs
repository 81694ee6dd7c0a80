/*
 * A read-only slider that shows an average taste rating on a 0 to 5 scale, with a gray track and a
 * fixed thumb image. Its decimal Rating is converted to double and copied into Value whenever
 * Rating changes or the binding context changes, so the thumb follows the bound data.
 */
using Xamarin.Forms;
using System;

namespace CalleVo.Views.Sliders
{
    public class CiderPropertyUneditableSlider : Slider
    {
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(nameof(Rating), typeof(decimal), typeof(CiderPropertyUneditableSlider), defaultValue: decimal.Zero);
        public const string AverageTasteSliderThumbImg = "AverageTasteSliderThumb.png";

        public CiderPropertyUneditableSlider()
        {
            Maximum = 5;
            Minimum = 0;
            IsEnabled = false;
            if(DataAccessLayer.Infrastructure.CEServiceResolver.ScreenDimensions.IsWide)
            {
                WidthRequest = 230;
            }
            else
            {
                WidthRequest = 180;
            }
            MinimumTrackColor = MaximumTrackColor = (Color)Application.Current.Resources["MediumGray"];
            ThumbImageSource = AverageTasteSliderThumbImg;
        }

        public decimal Rating
        {
            set { SetValue(RatingProperty, value); }
            get { return (decimal)GetValue(RatingProperty); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName.Equals(RatingProperty.PropertyName))
            {
                Value = Convert.ToDouble(Rating);
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Re-reads Rating after a context switch, so the thumb is correct even if the new context
        /// raises no Rating change.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Value = Convert.ToDouble(Rating);
        }
    }
}
