/*
 * Turns a URL string into a cached remote image source, or null when there is no URL.
 */
using System;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class UrlToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // A direct cast: the value must be a string or null, and other types throw here.
            var url = (string)value;
            
            // Null, empty or whitespace-only URLs return null, so no image is shown.
            if (!string.IsNullOrWhiteSpace(url))
            {
                
                // new Uri needs an absolute URI string and throws on malformed or relative text.
                return new UriImageSource
                {
                    CachingEnabled = true,
                    Uri = new Uri(url),
                    CacheValidity = new System.TimeSpan(14, 0, 0, 0) // Two weeks cache
                };
            }

            return null;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
    
}
