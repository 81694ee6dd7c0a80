/*
 * A notification row whose labels bind by name to TextToDisplay and DetailsToDisplay, and whose
 * background comes from HaveSeen through NotificationsBackgroundColorConverter.
 */
using CalleVo.Infrastructure;
using Xamarin.Forms;

namespace CalleVo.Views
{
    /// <summary>
    /// One notification: its text and details, on gold until seen.
    /// </summary>
    public class NotificationsViewCell : ViewCell
    {
        public NotificationsViewCell()
        {
            var text = new Label { FontSize = 15, TextColor = (Color)Application.Current.Resources["DarkGray"] };
            // The paths are plain strings, so a renamed property leaves the label empty instead of
            // failing to compile.
            text.SetBinding(Label.TextProperty, "TextToDisplay");
            var details = new Label { FontSize = 13, TextColor = (Color)Application.Current.Resources["MediumGray"] };
            details.SetBinding(Label.TextProperty, "DetailsToDisplay");

            var layout = new StackLayout { Padding = 8, Children = { text, details } };
            layout.SetBinding(VisualElement.BackgroundColorProperty, "HaveSeen", converter: new NotificationsBackgroundColorConverter());
            View = layout;
        }
    }
}
