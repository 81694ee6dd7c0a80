using CalleVo.DataAccessLayer.PublicModel;
using System;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class ProfileToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var rActivity = value as PublicProfile;
            var isVisible = true;

            if (rActivity != null)
            {
                switch (parameter.ToString())
                {
                    case "AboutHeader":
                        if (string.IsNullOrWhiteSpace(rActivity.Blog) && string.IsNullOrWhiteSpace(rActivity.Statement))
                            isVisible = false;
                        break;
                    case "Blog":
                        if (string.IsNullOrWhiteSpace(rActivity.Blog))
                            isVisible = false;
                        break;
                    case "Statement":
                        if (string.IsNullOrWhiteSpace(rActivity.Statement))
                            isVisible = false;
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
