// Stand-in for Xamarin.Forms, written from this project's calls: the hook through which the platform stand-in
// (the console) answers alerts, opens URIs and runs the UI loop.
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    public interface IPlatformHost
    {
        // accept null → an alert with one button (cancel).
        Task<bool> DisplayAlert(Page page, string title, string message, string accept, string cancel);
        Task<string> DisplayActionSheet(Page page, string title, string cancel, string destruction, string[] buttons);
        void OpenUri(Uri uri);
        // Toasts, share, map, mail...: printed as one line.
        void Print(string line);
        // Camera / gallery pick: asks for a file path.
        Task<string> PickFile(string prompt);
        void BeginInvokeOnMainThread(Action action);
        void StartTimer(TimeSpan interval, Func<bool> callback);
        bool IsMainThread { get; }
    }

    public static class PlatformHost
    {
        public static IPlatformHost Current { get; set; }
    }
}
