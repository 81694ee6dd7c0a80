/*
 * Decides whether a profile section is visible, with the binding parameter naming the section.
 */
using CalleVo.DataAccessLayer.PublicModel;
using System;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public class ProfileToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var profile = value as PublicProfile;
            // Defaults to visible, so a value that is not a PublicProfile, or an unknown
            // parameter, leaves the section shown.
            var isVisible = true;

            if (profile != null)
            {
                switch (parameter.ToString())
                {
                    case "AboutHeader":
                        // The header hides only when both fields are blank. A blank Blog with a
                        // non-blank Statement keeps it visible.
                        if (string.IsNullOrWhiteSpace(profile.Blog) && string.IsNullOrWhiteSpace(profile.Statement))
                            isVisible = false;
                        break;
                    case "Blog":
                        // Blank means null, empty or whitespace-only, so "  " hides the blog row.
                        if (string.IsNullOrWhiteSpace(profile.Blog))
                            isVisible = false;
                        break;
                    case "Statement":
                        if (string.IsNullOrWhiteSpace(profile.Statement))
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
