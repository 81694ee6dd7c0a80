// Stand-in for the Plugin.Toasts package, written from this project's calls:
// DependencyService.Get<IToastNotificator>() then `await Notify(ToastNotificationType.Info / .Error, title,
// description, duration)` (CiderDetailsView, CiderPropertySlider, CiderPropertyRatingBar).
// ToastNotificatorImplementation is the one the console program registers: it prints the toast through the
// console platform and answers true (the toast was shown).
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Plugin.Toasts
{
    public enum ToastNotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }

    public interface IToastNotificator
    {
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration);
    }

    public class ToastNotificatorImplementation : IToastNotificator
    {
        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration)
        {
            string line = "Toast (" + type + "): " + title + (string.IsNullOrEmpty(description) ? "" : " - " + description);
            if (PlatformHost.Current != null)
            {
                PlatformHost.Current.Print(line);
            }
            else
            {
                Console.WriteLine(line);
            }
            return Task.FromResult(true);
        }
    }
}
