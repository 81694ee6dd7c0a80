/*
 * Decides whether one part of a recent-activity row is visible, with the binding parameter naming
 * the part.
 */
using System;
using CalleVo.DataAccessLayer.JsonModel;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class ObjectToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var rActivity = value as RecentActivity;
            var isVisible = false;

            // A value that is not a RecentActivity, or an unrecognised parameter, leaves the part
            // hidden.
            if (rActivity != null)
            {
                switch (parameter.ToString())
                {
                    case "Location":
                        // Shown only when the location text is not blank and the activity is not a
                        // created beverage. A created beverage with a location stays hidden.
                        isVisible = (!string.IsNullOrWhiteSpace(rActivity.AtLocation) && rActivity.Kind != RecentActivity.ActivityKind.CreatedBeverage);
                        break;
                    case "LikeIcon":
                        // Follows HasReviewText directly.
                        isVisible = rActivity.HasReviewText;
                        break;
                    case "TopRatedIcon":
                        // Shown only for activities added to a top-rated list.
                        isVisible = rActivity.Kind == RecentActivity.ActivityKind.AddedToTopRatedList;
                        break;
                }
            }

            return isVisible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
    
}
