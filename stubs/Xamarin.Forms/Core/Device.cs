// Stand-in for Xamarin.Forms, written from this project's calls: Device (platform constants, the UI loop through
// the platform hook, OpenUri, named font sizes).
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        // The stand-in plays an Android device unless the console platform is told otherwise when it starts.
        public static string RuntimePlatform { get; internal set; } = Android;

        // Without a platform the action runs at once.
        public static void BeginInvokeOnMainThread(Action action)
        {
            var host = PlatformHost.Current;
            if (host == null)
                action();
            else
                host.BeginInvokeOnMainThread(action);
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var host = PlatformHost.Current;
            if (host != null)
            {
                host.StartTimer(interval, callback);
                return;
            }
            Task.Run(async () =>
            {
                do
                    await Task.Delay(interval);
                while (callback());
            });
        }

        public static void OpenUri(Uri uri)
        {
            PlatformHost.Current?.OpenUri(uri);
        }

        // Android's sizes for the named font sizes.
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                default:
                    return 14;
            }
        }
    }
}
