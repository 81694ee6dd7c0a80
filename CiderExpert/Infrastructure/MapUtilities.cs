/*
 * Opens the device's map app at a location, by building a platform-specific URI and passing it to
 * the system launcher. Any launch failure is turned into an alert on the given page.
 */
using CalleVo.DataAccessLayer.PublicModel;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalleVo.Infrastructure
{
    public static class MapUtilities
    {
        public static async Task LaunchMapApp(CalleVo.DataAccessLayer.PublicModel.Location tastingRoom, ContentPageBase page)
        {
            // The name is escaped, so characters such as & in it cannot break the query string.
            var escapedDescription = Uri.EscapeDataString(tastingRoom.Name);

            var loc = $"{tastingRoom.Latitude},{tastingRoom.Longitude}";
            var addr = Uri.EscapeDataString(tastingRoom.GetLocationAddressString());

            string request = null;

            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Device.iOS:
                    // iOS uses an Apple Maps URL with the name as the query and the coordinates as
                    // the search location.
                    request = $"http://maps.apple.com/maps?q={escapedDescription.Replace(' ', '+')}&sll={loc}";
                    break;
                case Device.Android:
                    // Android uses a geo URI. The escaped address is preferred, with "lat,long"
                    // only when the address is blank, and the name follows in parentheses as the
                    // label.
                    request = $"geo:0,0?q={(!string.IsNullOrWhiteSpace(addr) ? addr : loc)}({escapedDescription})";
                    break;
            }

            // Any exception here, including one from a request left null on platforms other than
            // iOS and Android, shows the alert.
            try
            {
                await Launcher.OpenAsync(new Uri(request));
            }
            catch
            {
                await page.DisplayAlert("Error", "No map app installed on device", "Ok");
            }
        }
    }
}
