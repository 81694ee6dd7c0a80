/*
 * Turns a cidery info object into text stating when the cidery stopped operating. It uses as much
 * of the month and year as is present.
 */
using System;
using CalleVo.DataAccessLayer.JsonModel;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class DisplayCideryCeasedProdDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a MoreCideryInfoObject, null included, shows an empty string.
            if (!(value is MoreCideryInfoObject moreCideryInfoObject))
                return "";

            return GetDisplayTextForCideryCeasedProduction(moreCideryInfoObject);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private string GetDisplayTextForCideryCeasedProduction(MoreCideryInfoObject moreCideryInfoObject)
        {
            var month = moreCideryInfoObject.NoLongerOperatingMonth;
            var year = moreCideryInfoObject.NoLongerOperatingYear;

            // A month only counts together with a year, for example month 4 with a positive year
            // gives "4/" followed by the year. A month without a year is ignored.
            if (month > 0 && year > 0)
                return $"Cidery ceased operating in {month}/{year}";

            // A month of 0 or less with a positive year gives the year alone. A year of 0 or less
            // falls through to the generic message.
            if (year > 0)
                return $"Cidery ceased operating in {year}";

            return "Cidery is no longer operating";
        }
    }
}
