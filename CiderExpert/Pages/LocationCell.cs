/*
 * Defines a list row that shows a bound name and distance side by side above an indented address
 * line. Each label's text is bound by property name to the row's binding context, so items shown
 * in the list must expose Name, DistancefromUser and FullAddress. Colors and the font come from
 * application-level resources, which must be registered before any row is created.
 */
namespace CalleVo.Pages
{
    using Xamarin.Forms;

    public class LocationCell : ViewCell
    {

        // Constructor
        public LocationCell()
        {
            // Text
            var nameText = new Label
            {
                FontSize = 15,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DarkGray"],
                FontFamily = (OnPlatform<string>)Xamarin.Forms.Application.Current.Resources["RalewaySemiBold"],
            };
            nameText.SetBinding(Label.TextProperty, "Name");
           
            // EndAndExpand pushes the distance to the right end of the horizontal row and leaves
            // the name at the left.
            var distanceText = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = 13,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DarkGray"],
            };
            distanceText.SetBinding(Label.TextProperty, "DistancefromUser");
          
            var nameAndDistanceLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            nameAndDistanceLayout.Children.Add(nameText);
            nameAndDistanceLayout.Children.Add(distanceText);

            // TranslationX moves the address 10 units right after layout, which indents it under
            // the name without changing the space it takes.
            var addressLabel = new Label
            {
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DarkGray"],
                TranslationX = 10,
                FontSize = 13
            };
            addressLabel.SetBinding(Label.TextProperty, "FullAddress");

            // Wrap the labels in a StackLayout and set as the View for ViewCell
            var layout = new StackLayout { Padding = 5 };
            layout.Children.Add(nameAndDistanceLayout);
            layout.Children.Add(addressLabel);
            View = layout;
        }
    }
}
