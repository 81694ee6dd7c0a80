// Stand-in for the Plugin.CurrentActivity package, written from this project's calls in CalleVo.Droid's TwitterSharing:
// CrossCurrentActivity.Current.AppContext (an Android.Content.Context). The context is the Android stand-in's
// application context.
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.Content.Context AppContext { get; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        public Android.Content.Context AppContext => Android.App.Application.Context;
    }
}
