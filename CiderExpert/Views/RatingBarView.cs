/*
 * A bindable view that shows Rating as a five-star text label and rebuilds that label each time
 * Rating changes. PropID and isUserRated are two-way bindable values that this class stores but
 * does not use.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleVo.Views
{
    public class RatingBarView : ContentView
    {
        public static readonly BindableProperty RatingProperty =
            BindableProperty.Create("Rating", typeof(float), typeof(RatingBarView), 0.0f, BindingMode.TwoWay);

        public float Rating
        {
            get { return (float)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        public static readonly BindableProperty IDProperty =
            BindableProperty.Create("PropID", typeof(int), typeof(RatingBarView), 0, BindingMode.TwoWay);

        public int PropID
        {
            get { return (int)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        public static readonly BindableProperty isUserRatedProperty =
            BindableProperty.Create("isUserRated", typeof(bool), typeof(RatingBarView), false, BindingMode.TwoWay);

        public bool isUserRated
        {
            get { return (bool)GetValue(isUserRatedProperty); }
            set { SetValue(isUserRatedProperty, value); }
        }

        // What the platform's rating bar renderer shows: the rating as stars.
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == RatingProperty.PropertyName)
            {
                // Rounds the rating, then limits it to 0–5. A rating of 3.6 gives 4 filled stars
                // and 1 empty star, 7 gives five filled stars, and -1 gives five empty ones.
                // Math.Round sends halves to the even number, so 2.5 shows 2 stars.
                int stars = System.Math.Max(0, System.Math.Min(5, (int)System.Math.Round(Rating)));
                Content = new Label { Text = new string('★', stars) + new string('☆', 5 - stars) };
            }
        }
    }
}
