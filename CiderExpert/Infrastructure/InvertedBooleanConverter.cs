/*
 * Binding converter that negates booleans one way only.
 */
using System;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class InvertedBooleanConverter : IValueConverter
    {

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public static void Init()
        {
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and any non-bool value pass through unchanged rather than being negated.
            if (value is Boolean)
                return !(Boolean)value;

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
