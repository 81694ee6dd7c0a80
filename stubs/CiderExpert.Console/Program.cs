// Stand-in for the Android head's MainActivity: registers the platform services the head registers, then creates
// the app and runs it on the console platform (commands from standard input, the screen on standard output).
using CalleVo;
using CalleVo.DataAccessLayer.Interfaces;
using CalleVo.Droid;
using CalleVo.Infrastructure;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Console;

namespace CiderExpert.Console
{
    public static class Program
    {
        public static void Main()
        {
            RegisterPlatformServices();
            ConsoleApp.Run(() => new App(), System.Console.In, System.Console.Out);
        }

        // The services the Android head registers with the DependencyService before it loads the app.
        public static void RegisterPlatformServices()
        {
            DependencyService.Register<ILocalFile, LocalFile>();
            DependencyService.Register<IToastNotificator, ToastNotificatorImplementation>();
            DependencyService.Register<ITwitterSharing, TwitterSharing>();
            DependencyService.Register<CalleVo.Interfaces.IPhotoOptions, PhotoOptions>();
            DependencyService.Register<CalleVo.Pages.IImageResizer, ImageResizer>();
        }
    }
}
