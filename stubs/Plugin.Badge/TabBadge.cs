// Stand-in for the Plugin.Badge package (Xam.Plugin.Badge), written from this project's calls in MainPage:
// `profileNavPage.SetBinding(Plugin.Badge.Abstractions.TabBadge.BadgeTextProperty, "NotificationCountString")` and
// the same for TabBadge.BadgeColorProperty: attached properties on a tab's page. The console platform shows a tab's
// badge text beside the tab.
using Xamarin.Forms;

namespace Plugin.Badge.Abstractions
{
    public static class TabBadge
    {
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.CreateAttached("BadgeText", typeof(string), typeof(TabBadge), default(string));

        public static readonly BindableProperty BadgeColorProperty =
            BindableProperty.CreateAttached("BadgeColor", typeof(Color), typeof(TabBadge), default(Color));
    }
}
