/*
 * Chooses a background colour from a boolean: false gives the Gold resource, and everything else
 * gives white.
 */
using System;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class NotificationsBackgroundColorConverter: Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Color color = Color.White;
            if (value != null)
            {
                // Both checks must pass. The value must be exactly a bool, and the binding must
                // target Color. Otherwise the result stays white even for false.
                if (value.GetType() == typeof(bool) && targetType == typeof(Color))
                {
                    if (((bool)value) == false)
                    {
                        // The resource is cast to Color, so the Gold entry has to hold a Color.
                        color = (Color)Xamarin.Forms.Application.Current.Resources["Gold"];
                    }
                    else
                    {
                        color = Color.White;
                    }
                }
            }

            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Empty constructor that only calls the base constructor.
        /// </summary>
        public NotificationsBackgroundColorConverter() : base()
        {
        }
    }
}
