// Stand-in for Xamarin.Essentials, written from this project's calls: Launcher.OpenAsync(Uri) and
// Launcher.OpenAsync(string), Clipboard.SetTextAsync(string), and the Connectivity class (the files name it; on this
// device the network is present). What they open or copy is printed through the console platform.
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            if (PlatformHost.Current != null)
            {
                PlatformHost.Current.OpenUri(uri);
            }
            else
            {
                Console.WriteLine("Open: " + uri);
            }
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            if (PlatformHost.Current != null)
            {
                PlatformHost.Current.Print("Clipboard: " + text);
            }
            else
            {
                Console.WriteLine("Clipboard: " + text);
            }
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }
}
