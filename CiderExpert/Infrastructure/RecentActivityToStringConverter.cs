/*
 * Builds display text for a recent-activity row, with the binding parameter choosing the cidery
 * line or the activity body.
 */
using CalleVo.DataAccessLayer.JsonModel;
using System;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class RecentActivityToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var rActivity = value as RecentActivity;
            // A value that is not a RecentActivity, or an unknown parameter, yields an empty
            // string.
            var desc = "";

            if (rActivity != null)
            {
                switch (parameter.ToString())
                {
                    case "Cidery":
                        // Produces "by " followed by the cidery name's text.
                        desc = "by " + rActivity.CideryName.ToString();
                        break;
                    case "ActivityBody":
                        // Checks run in order, so review text wins over the activity kind. Without
                        // review text, a top-rated addition with Description "Dry" gives "Is now
                        // in the Top Rated Dry list", and a created beverage gives "at " plus the
                        // location. Any other kind gives an empty string.
                        if (rActivity.HasReviewText)
                            desc = rActivity.Description;
                        else if (rActivity.Kind == RecentActivity.ActivityKind.AddedToTopRatedList)
                            desc = "Is now in the Top Rated " + rActivity.Description + " list";
                        else if (rActivity.Kind == RecentActivity.ActivityKind.CreatedBeverage)
                            desc = "at " + rActivity.AtLocation;
                        break;
                }
            }

            return desc;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
    
}
