/*
 * Converts any bound value into whether its text form is non-empty.
 */
using System;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class EmptyValueToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null formats as an empty string and gives false. Whitespace-only text gives true.
            return !string.IsNullOrEmpty($"{value}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Passes the value back unchanged, without converting.
            return value;
        }
    }
}
