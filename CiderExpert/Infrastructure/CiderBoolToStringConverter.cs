/*
 * Turns a boolean into the label of a cell's context action: true gives the remove text and false
 * the add text. This happens only when the target type is string and the parameter is
 * ContextActionCiderCell, and every other input yields null. Converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using CalleVo.DataAccessLayer.Infrastructure;
using CalleVo.DataAccessLayer.PublicModel;

namespace CalleVo.Infrastructure
{
    public class CiderBoolToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = null;
            if (value != null)
            {
                if (value.GetType() == typeof(bool) && targetType == typeof(string) && parameter?.ToString() == "ContextActionCiderCell")
                {
                    result = (bool)value ? "Remove from Personal Menu" : "Add to Personal Menu";
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
