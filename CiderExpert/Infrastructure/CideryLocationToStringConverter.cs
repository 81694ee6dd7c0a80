/*
 * Turns a Cidery into its address text for display; this works one way only, as ConvertBack
 * throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.PublicModel;
using CalleVo.DataAccessLayer.JsonModel;

namespace CalleVo.Infrastructure
{
    public class CideryLocationToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a Cidery, including null, gives an empty string rather than
            // null, so the bound label shows nothing.
            Cidery cidery = value as Cidery;
            string s = "";
            if (cidery != null)
            {
                s = cidery.GetAddressString();
            }
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
