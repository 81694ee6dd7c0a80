/*
 * Maps a boolean to a shared colour resource, with the binding parameter choosing between the
 * "Follow" and "Like" rules. Any other input falls back to white.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class CideryObjectToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorInvalid = Color.White;
            // Null, non-bool values, and parameters other than the two named ones all reach the
            // white fallback.
            if (value != null && value is bool)
            {
                var boolValue = (bool)value;
                // Both cases give the same mapping: true yields BrightGreen and false yields
                // MediumGray. The resource object is returned as stored, with no cast to Color.
                switch (parameter.ToString())
                {
                    case "Follow":
                        if (boolValue == false)
                            return Xamarin.Forms.Application.Current.Resources["MediumGray"];
                    
                        
                        return Xamarin.Forms.Application.Current.Resources["BrightGreen"];

                    case "Like":
                        if (boolValue == true)
                            return Xamarin.Forms.Application.Current.Resources["BrightGreen"];
                        

                        return Xamarin.Forms.Application.Current.Resources["MediumGray"];


                }
            }
            return colorInvalid;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
