/*
 * Shows a fixed notice that the installed app is an old version, followed by a message supplied by
 * the caller, in a vertically centered stack. It derives from ContentPage directly and needs no
 * data repository.
 */
namespace CalleVo.Pages
{
    using Xamarin.Forms;

    public class ObsoleteVersionMessagePage : ContentPage
    {
        public ObsoleteVersionMessagePage(string message)
        {
            Title = "Old Version";

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 20,
                Spacing = 20,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            layout.Children.Add(new Label
            {
                Text = "You appear to be running an old version of the Cider Expert app.",
                FontSize = 20
            });

            layout.Children.Add(new Label
            {
                Text = message,
                FontSize = 20
            });

            this.Content = layout;
        }
    }
}
